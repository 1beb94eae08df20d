/*
 * A coin effect is launched by an impulse when it spawns, which also counts one coin and plays the
 * coin sound; it destroys itself once it falls below its starting height.
 */
using UnityEngine;

public class CoinParticle : MonoBehaviour
{
    private Rigidbody2D rb;
    private float y0;

    public Vector2 force;

    void Start()
    {
        rb = this.GetComponent<Rigidbody2D>();
        y0 = rb.transform.position.y;
        rb.AddForce(force, ForceMode2D.Impulse);

        FindObjectOfType<AudioManager>().PlaySound("Coin");
        GameManager.coins += 1;
    }

    void Update()
    {
        if (rb.transform.position.y < y0)
        {
            Destroy(this.gameObject);
        }
    }
}
