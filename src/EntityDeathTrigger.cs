/*
 * Removes this object once its parents are gone, and optionally only after GameManager.goalReached
 * is set. An active object starts a coroutine that destroys it after delay. An inactive one is
 * switched on instead, and only this component is destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EntityDeathTrigger : MonoBehaviour
{
    public List<GameObject> parents;
    public bool requiresGoalReached;
    public float delay;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // Starts as dead. A parent clears the flag only if it exists, has an EntityController and
        // is alive, so null entries, parents without that component and an empty list all count as
        // dead.
        bool dead = true;
        foreach (GameObject obj in parents) {
            if (obj != null)
            if (obj.GetComponent<EntityController>() != null)
            if (obj.GetComponent<EntityController>().alive) {
                dead = false;
                break;
            }
        }
        // The goal test is skipped unless requiresGoalReached is set.
        if (dead && (!requiresGoalReached || (requiresGoalReached && GameManager.goalReached))) {
            if (gameObject.activeSelf)
                StartCoroutine(Die(delay));
            else {
                gameObject.SetActive(true);
                Destroy(this);
            }
        }
    }

    IEnumerator Die(float d) {
        yield return new WaitForSeconds(d);
        Destroy(gameObject);
    }
}
