/*
 * A balloon in the ToadHouseController minigame launches upward with a random drift and shows the
 * item it holds. A negative type uses the controller's first reference; any other type uses the
 * powerup prefab at that index. When a player projectile touches it, the balloon reports the pop
 * to the controller, kills the projectile and spawns themed break pieces. Touching a death barrier
 * removes it.
 */
using System.Collections.Generic;
using UnityEngine;

public class MinigameBalloon : MonoBehaviour
{
    ToadHouseController controller;
    public int type;
    public Sprite itemSprite;
    public List<ThemeApplier> breakParticles;
    public GameObject breakParticleObject;

    // Start is called before the first frame update
    void Start()
    {
        controller = ToadHouseController.instance;
        // Horizontal speed is picked from -0.5 to 0.5 and upward speed from 5 to 8.
        GetComponent<Rigidbody2D>().velocity = new Vector2(Random.Range(-0.5f, 0.5f), Random.Range(5f, 8f));

        if (type < 0)
        {
            itemSprite = controller.references[0].GetComponent<ThemeApplier>().GetThemeSprite(FindObjectOfType<SubareaZone>());
        }
        else
        {
            itemSprite = FindObjectOfType<PlayerPrefabs>().powerups[type].GetComponent<ThemeApplier>().GetThemeSprite(FindObjectOfType<SubareaZone>());
        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    private void OnCollisionStay2D(Collision2D collision)
    {
        if (collision.gameObject.tag == "DeathBarrier")
        {
            Destroy(gameObject);
        }
    }

    private void OnTriggerStay2D(Collider2D collision)
    {
        if (collision.gameObject.tag == "PlayerProjectile")
        {
            controller.BalloonPopped(this);
            collision.gameObject.GetComponent<EntityController>().Kill();
            // Each sprite in the spawned break object gets a random entry from breakParticles,
            // themed for the current SubareaZone; the integer Random.Range excludes its upper
            // bound, so the index stays in the list.
            SpriteRenderer[] breaks = Instantiate(breakParticleObject, transform.position, transform.rotation).GetComponentsInChildren<SpriteRenderer>();
            foreach (SpriteRenderer s in breaks)
            {
                s.sprite = breakParticles[Random.Range(0, breakParticles.Count)].GetThemeSprite(FindObjectOfType<SubareaZone>());
            }
        }
    }
}
