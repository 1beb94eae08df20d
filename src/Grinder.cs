/*
 * Hazard that hurts any player touching its trigger. The exception is a player on a Yoshi mount
 * above its top, who gets a stomp sound and a bounce instead. Its rigidbody constraints are
 * cleared while entity movement is allowed; otherwise rotation is frozen.
 */
using UnityEngine;

public class Grinder : MonoBehaviour {
    private Rigidbody2D rb;

    private void Start() {
        rb = GetComponent<Rigidbody2D>();
    }

    private void Update() {
        rb.constraints = GameManager.allowEntityMovement ? 0 : RigidbodyConstraints2D.FreezeRotation;
    }

    private void OnTriggerStay2D(Collider2D collision) {
        if (collision.gameObject.TryGetComponent<PlayerBehavior>(out PlayerBehavior p)) {
            // The top is taken as the centre plus half the transform's y scale.
            if (p.mount == "Yoshi" && p.transform.position.y > transform.position.y + transform.localScale.y/2f) {
                AudioManager.instance.PlaySound("Stomp");
                p.Bounce(1f);
            } else p.TakeDamage();
        }
    }
}
