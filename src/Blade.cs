/*
 * Attaches itself to parent and hides every sprite, then shows them in order 0.05 seconds apart;
 * shown sprites stay visible.
 */
using System.Collections;
using UnityEngine;

public class Blade : MonoBehaviour
{
    public GameObject[] sprites;

    [HideInInspector] public GameObject parent;

    private void Start()
    {
        transform.parent = parent.transform;

        foreach (GameObject g in sprites) g.SetActive(false);

        StartCoroutine(Activate());
    }

    IEnumerator Activate()
    {
        foreach (GameObject g in sprites)
        {
            g.SetActive(true);
            yield return new WaitForSeconds(0.05f);
        }
    }
}
