/*
 * A falling object takes on a powerup prefab's themed sprite and animation, then replaces itself
 * with the real powerup once it drops to yEnd or a player touches it. Initialize must run first
 * because it stores the prefab and the target height, and a Super Leaf is spawned at once.
 */
using UnityEngine;

public class FallingPowerup : MonoBehaviour
{
    private GameObject spawnPowerup;
    private float yEnd;

    public void Initialize(GameObject powerup, float y)
    {
        spawnPowerup = powerup;
        yEnd = y;

        ThemeApplier p;
        if (powerup.TryGetComponent(out p))
        {
            GetComponent<SpriteRenderer>().sprite = p.GetThemeSprite();
            GetComponent<Animator>().runtimeAnimatorController = p.GetThemeAnimation();
        }

        if (powerup.GetComponent<SuperLeaf>() != null)
        {
            SpawnItem();
        }
    }

    void Update()
    {
        if (transform.position.y <= yEnd)
        {
            SpawnItem();
        }
    }

    void OnTriggerStay2D(Collider2D collision)
    {
        if (collision.gameObject.tag == "Player")
        {
            SpawnItem();
        }
    }

    private void SpawnItem()
    {
        // The new item is created as a child so it starts at this position, then detached; it
        // keeps the fall velocity with rotation frozen.
        GameObject o = Instantiate(spawnPowerup, transform);
        o.transform.SetParent(null);

        Rigidbody2D rb;
        if (o.TryGetComponent(out rb))
        {
            rb.constraints = RigidbodyConstraints2D.FreezeRotation;
            rb.velocity = GetComponent<Rigidbody2D>().velocity;
        }

        EntityController e;
        if (o.TryGetComponent(out e))
        {
            // Spawned entities are marked always loaded and their vel and bVel are cleared.
            e.alwaysLoaded = true;
            e.vel = 0.0f;
            e.bVel = 0.0f;
        }

        // Destroy takes effect only at the end of the frame, so the component is disabled first to
        // stop further Update calls before then.
        this.enabled = false;
        Destroy(gameObject);
    }
}
