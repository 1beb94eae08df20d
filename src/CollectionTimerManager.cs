/*
 * This runs a timed collection challenge. Awake hides the facets, and also the payload when it
 * comes from the scene; a player touching the manager starts the countdown and shows the facets.
 * Update counts down only while entities are allowed to move. A facet counts as collected once it
 * is destroyed: if all are gone before time runs out, the payload is granted, and otherwise the
 * facets and any scene payload are destroyed. The static count, max and currentTrack are shared
 * with other code, and count is advanced by note pickups.
 */
using UnityEngine;

public class CollectionTimerManager : MonoBehaviour
{
    public float timeAllowed = 10.0f;

    private float timer;
    [Tooltip("The elements that the player must collect.")]
    public GameObject[] facets;
    [Tooltip("The elements that appear once the facets are all collected.")]
    public GameObject[] payload;
    [Tooltip("The note pitches to play if the facets contain note objects. Formatted such as C4, F#3, Ab5, etc.")]
    public string[] pitches;

    public GameObject particle;

    public RewardType rewardType;
    public enum RewardType
    {
        FromPrefab, FromScene
    }

    public bool isMusicController;

    public static string currentTrack;

    public static int count;
    public static int max;

    void Awake()
    {
        // A manager with no facets or no payload logs a warning with its position and removes
        // itself before doing anything else.
        if (facets == null || facets.Length == 0)
        {
            Debug.LogWarning("Found CollectionTimerManager with no listed facets at (" + transform.position.x + ", " + transform.position.y + ").");
            Destroy(gameObject);
            return;
        }

        if (payload == null || payload.Length == 0)
        {
            Debug.LogWarning("Found CollectionTimerManager with no listed payload at (" + transform.position.x + ", " + transform.position.y + ").");
            Destroy(gameObject);
            return;
        }

        foreach (GameObject obj in facets)
        {
            obj.SetActive(false);
        }
        // Scene payloads stay hidden until success; prefab payloads are only instantiated at that
        // point.
        if (rewardType == RewardType.FromScene)
        {
            foreach (GameObject obj in payload)
            {
                obj.SetActive(false);
            }
        }
    }

    void Update()
    {
        // timer stays 0 until a player touches the manager, so Update does nothing before then;
        // the countdown also pauses while entity movement is blocked.
        if (timer > 0 && GameManager.allowEntityMovement)
        {
            if (isMusicController)
            {
                // The music flag switches to the hurry-up track once 3 s or less remain.
                if (timer > 3)
                {
                    currentTrack = "TakingNotes";
                }
                else
                {
                    currentTrack = "TakingNotesHurryUp";
                }
            }

            timer -= Time.deltaTime;
            // On timeout, facets and scene payload are destroyed, the track is cleared and the
            // manager removes itself.
            if (timer <= 0)
            {
                foreach (GameObject g in facets)
                {
                    Destroy(g);
                }
                if (rewardType == RewardType.FromScene)
                {
                    foreach (GameObject g in payload)
                    {
                        Destroy(g);
                    }
                }
                if (isMusicController)
                {
                    currentTrack = null;
                }
                Destroy(gameObject);
            }
            else
            {
                // A destroyed Unity object compares equal to null, so the challenge is complete
                // only when every facet entry has been destroyed.
                bool complete = true;
                foreach (GameObject g in facets)
                {
                    if (g != null)
                    {
                        complete = false;
                    }
                }
                if (complete)
                {
                    foreach (GameObject g in payload)
                    {
                        // A prefab payload is copied once per object tagged "Player", at that
                        // player's position, so two players and three payload items give six
                        // objects, each PowerupReward set up for its own player.
                        if (rewardType == RewardType.FromPrefab)
                        {
                            foreach (GameObject p in GameObject.FindGameObjectsWithTag("Player"))
                            {
                                GameObject item = Instantiate(g, p.transform.position, p.transform.rotation);
                                if (item.GetComponent<PowerupReward>() != null)
                                {
                                    item.GetComponent<PowerupReward>().Setup(p);
                                }
                            }
                        }
                        else
                        {
                            g.SetActive(true);
                        }
                    }
                    timer = 0;
                    if (isMusicController)
                    {
                        currentTrack = null;
                    }
                    Destroy(gameObject);
                }
            }
        }
    }

    void OnCollisionEnter2D(Collision2D collider)
    {
        if (collider.gameObject.tag == "Player")
        {
            // Removing the collider means only the first player touch starts the challenge, and
            // the sprite, if any, is hidden.
            Destroy(GetComponent<Collider2D>());
            if (GetComponent<SpriteRenderer>() != null)
            {
                Destroy(GetComponent<SpriteRenderer>());
            }
            timer = timeAllowed;
            foreach (GameObject g in facets)
            {
                g.SetActive(true);
            }

            // Each start resets the shared note count to 0 and max to this manager's facet count.
            count = 0;
            max = facets.Length;
        }
    }

    /// <summary>
    /// Counts facets that have been destroyed: five facets with two gone returns 2.
    /// </summary>
    public int GetCollectedFacetCount()
    {
        int collected = 0;

        foreach (GameObject g in facets)
        {
            if (g == null)
            {
                collected++;
            }
        }

        return collected;
    }
}
