/*
 * Periodically emits copies of spawn at spawnPos + outputDir relative to itself. A timer runs only
 * while all of these hold: the spawner is loaded (inside an EntityLoader trigger, or
 * alwaysLoaded), entity movement is allowed, a player is on the outputDir side when checkPlayer is
 * set, and no player is touching it. When the interval elapses, it either spawns directly or, if a
 * child preview exists, shows the child and slides it out, spawning once it arrives. Spawned
 * entities are flipped to face outputDir and themed from the prefab's ThemeApplier.
 */
using UnityEngine;

public class Spawner : MonoBehaviour
{
    public GameObject spawn;
    public float interval = 3;
    public Vector3 spawnPos;
    public Vector3 outputDir;
    public bool checkPlayer;
    public GameObject child;
    public string sound;
    public bool alwaysLoaded;
    private GameObject spawned;
    float time = 0;
    bool loaded;
    bool playerInPlace;
    bool spawnBlock;

    void Start()
    {
        if (child != null)
        {
            child.SetActive(false);
        }
        loaded = alwaysLoaded;
    }
    
    void Update()
    {
        if (checkPlayer)
        {
            playerInPlace = false;
            GameObject[] players = GameObject.FindGameObjectsWithTag("Player");
            foreach (GameObject player in players)
            {
                // A player counts as in place when on the side outputDir.x points to; an x of zero
                // counts as right.
                if (outputDir.x < 0 && player.transform.position.x < transform.position.x) playerInPlace = true;
                if (outputDir.x >= 0 && player.transform.position.x > transform.position.x) playerInPlace = true;
            }
        } else
        {
            playerInPlace = true;
        }
        if (loaded && GameManager.allowEntityMovement && playerInPlace && !spawnBlock)
        {
            time += Time.deltaTime;
            if (time > interval)
            {
                if (sound != "")
                {
                    FindObjectOfType<AudioManager>().PlaySound(sound);
                }
                if (child == null)
                {
                    Spawn();
                } else
                {
                    child.GetComponent<SpriteRenderer>().sprite = spawn.GetComponent<SpriteRenderer>().sprite;
                    ThemeApplier themeApplier = spawn.GetComponent<ThemeApplier>();
                    if (themeApplier != null && themeApplier.thisZone != null)
                    {
                        child.GetComponent<SpriteRenderer>().sprite = themeApplier.GetThemeSprite(themeApplier.thisZone);
                    } else if (themeApplier != null)
                    {
                        child.GetComponent<SpriteRenderer>().sprite = themeApplier.GetThemeSprite(FindObjectOfType<SubareaZone>());
                    }
                    child.SetActive(true);
                }
                // Subtracting the interval keeps the overshoot: with interval 3 and time 3.02, the
                // next count starts at 0.02.
                time -= interval;
            }
        } else
        {
            if (time > 0)
            {
                // While paused, the timer drains at twice real time, so 1 s of blocking loses 2 s
                // of progress.
                time -= Time.deltaTime * 2;
            }
        }
        if (child != null && child.activeSelf)
        {
            // The preview moves 2.5 units per second toward the exit point; MoveTowards lands
            // exactly on it, so the equality test ends the slide.
            child.transform.position = Vector3.MoveTowards(child.transform.position, transform.position + spawnPos + outputDir, 2.5f * Time.deltaTime);
            if (transform.position + spawnPos + outputDir == child.transform.position)
            {
                // The preview is reset to spawnPos and hidden, and the real entity takes its place
                // at the exit point.
                child.transform.localPosition = spawnPos;
                child.SetActive(false);
                Spawn();
            }
        }
    }

    void Spawn()
    {
        spawned = Instantiate(spawn, transform.position + spawnPos + outputDir, transform.rotation);
        EntityController entity = spawned.GetComponent<EntityController>();
        if (entity != null)
        {
            // A rightward outputDir mirrors the sprite and reverses the entity's velocity.
            if (outputDir.x > 0)
            {
                Vector3 scale = spawned.transform.localScale;
                spawned.transform.localScale = new Vector3(-scale.x, scale.y, scale.z);
                entity.vel *= -1;
            }
            // The spawner's alwaysLoaded setting is copied onto the entity together with loaded.
            if (alwaysLoaded)
            {
                entity.loaded = true;
                entity.alwaysLoaded = true;
            }
        }
        SpriteRenderer sprite = spawned.GetComponent<SpriteRenderer>();
        if (sprite != null)
        {
            sprite.sprite = spawn.GetComponent<SpriteRenderer>().sprite;
            // The prefab's ThemeApplier chooses the sprite and animator: its own zone if set,
            // otherwise the first SubareaZone found in the scene.
            ThemeApplier themeApplier = spawn.GetComponent<ThemeApplier>();
            if (themeApplier != null)
            {
                if (themeApplier.thisZone != null)
                {
                    sprite.sprite = themeApplier.GetThemeSprite(themeApplier.thisZone);
                    if (spawned.GetComponent<Animator>() != null)
                        spawned.GetComponent<Animator>().runtimeAnimatorController = themeApplier.GetThemeAnimation(themeApplier.thisZone);
                }
                else
                {
                    sprite.sprite = themeApplier.GetThemeSprite(FindObjectOfType<SubareaZone>());
                    if (spawned.GetComponent<Animator>() != null)
                    {
                        spawned.GetComponent<Animator>().runtimeAnimatorController = themeApplier.GetThemeAnimation(FindObjectOfType<SubareaZone>());
                    }
                }
            }
        }
    }

    private void OnCollisionStay2D(Collision2D collision)
    {
        if (collision.gameObject.tag == "Player")
        {
            spawnBlock = true;
        }
    }

    private void OnCollisionExit2D(Collision2D collision)
    {
        if (collision.gameObject.tag == "Player")
        {
            spawnBlock = false;
        }
    }

    private void OnTriggerStay2D(Collider2D collider)
    {
        if (collider.gameObject.tag == "EntityLoader")
        {
            loaded = true;
        }
    }

    private void OnTriggerExit2D(Collider2D collider)
    {
        if (collider.gameObject.tag == "EntityLoader")
        {
            // Leaving the loader trigger unloads only spawners that are not alwaysLoaded.
            loaded = alwaysLoaded;
        }
    }


}
