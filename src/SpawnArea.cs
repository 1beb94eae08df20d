/*
 * Spawns a copy of spawn at the camera position plus spawnOffset while a player stays in this
 * trigger and the last copy is gone. The first copy comes after 3 seconds and later ones after 10.
 */
using UnityEngine;

public class SpawnArea : MonoBehaviour
{
    bool active;
    bool spawnedBefore = false;
    public GameObject spawn;
    public Vector2 spawnOffset;
    protected GameObject child;
    float timer;
    GameObject cam;

    void Start()
    {
        cam = GameObject.FindGameObjectWithTag("MainCamera");
    }

    void Update()
    {
        if (active && child == null)
        {
            timer += Time.deltaTime;
            if (timer >= (spawnedBefore ? 10 : 3))
            {
                spawnedBefore = true;
                child = Instantiate(spawn, new Vector3(cam.transform.position.x + spawnOffset.x, cam.transform.position.y + spawnOffset.y, 0), Quaternion.identity);
            }
        }
        else
        {
            // The timer restarts whenever no player is inside or a child still exists, so each
            // wait begins only after the previous copy is destroyed.
            timer = 0;
        }
    }

    void OnTriggerStay2D(Collider2D collision)
    {
        if (collision.gameObject.tag == "Player")
        {
            active = true;
        }
    }

    void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.gameObject.tag == "Player")
        {
            active = false;
        }
    }
}
