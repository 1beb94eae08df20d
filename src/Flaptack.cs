/*
 * Enemy driven by a state machine held in metadata[0] as a POD_STATE, with timer reset at each
 * change. It waits idle, charges after a player once a "PlayerPoint" trigger touches it, pauses,
 * dives straight down, and recoils on landing before rising back to idle. Update runs the timed
 * moves, while OnTriggerStay2D starts the charge and OnCollisionStay2D ends the dive. Players can
 * stomp it only in states from PAUSED onward in enum order.
 */
using UnityEngine;

public class Flaptack : EntityController {
    private Rigidbody2D target;
    private bool groundCast;

    protected override void Update() {
        base.Update();
        // The animator state is set before the alive check, so a dead Flaptack still shows its
        // last state.
        animator.SetInteger("State", (int)metadata[0]);
        if (!alive)
            return;
        if (!loaded || !GameManager.allowEntityMovement)
            EnableMovement(false);
        else {
            EnableMovement(true);
            // Recovery sets timer to -1, so it keeps rising at 5 units per second until timer
            // passes zero and it is held in place.
            if (metadata[0] == (int)POD_STATE.IDLE && timer > 0f) {
                rb.velocity = Vector2.zero;
            } else if (metadata[0] == (int)POD_STATE.CHARGING && timer > .5f) {
                Vector2 v = rb.velocity;
                Debug.Log(v);
                if (target.transform.position.x > transform.position.x + 2f || v.x == 0f)
                    v.x = Mathf.Max(4f, target.velocity.x + 2f);
                else if (target.transform.position.x < transform.position.x - 2f)
                    v.x = Mathf.Min(-4f, target.velocity.x - 2f);
                // Vertically it tries to keep the target between 4.5 and 6.5 units below itself:
                // it climbs when the target is less than 4.5 below and drops when it is more than
                // 6.5 below.
                if (target.transform.position.y > transform.position.y - 4.5 || v.y == 0f)
                    v.y = Mathf.Max(+2f, target.velocity.y + 1f);
                else if (target.transform.position.y < transform.position.y - 6.5)
                    v.y = Mathf.Min(-2f, target.velocity.y - 1f);
                rb.velocity = v;
                // The charge ends after 2.2 s: it stops and pauses.
                if (timer > 2.2) {
                    rb.velocity = Vector2.zero;
                    metadata[0] = (int)POD_STATE.PAUSED;
                    timer = 0f;
                }
            } else if (metadata[0] == (int)POD_STATE.PAUSED && timer > 1.5f) {
                // After 1.5 s paused it dives at 30 units per second.
                rb.velocity = Vector2.down * 30f;
                metadata[0] = (int)POD_STATE.DIVING;
            } else if (metadata[0] == (int)POD_STATE.DIVING) {
                groundCast = false;
                // A box 1.5 by 1 is cast 0.1 units down. A CloudPlatform under it is destroyed and
                // the dive goes on. Any other ground sets groundCast, which the collision handler
                // needs before it switches to RECOILED.
                if (GameManager.allowEntityMovement && wallCheck.Length > 1) {
                    RaycastHit2D hit = Physics2D.BoxCast(transform.position, new Vector2(1.5f, 1f), 0f, Vector3.down, 0.1f, groundMask);
                    if (hit.collider != null) {
                        if (hit.collider.TryGetComponent<CloudPlatform>(out CloudPlatform c)) {
                            c.DestroyCloud();
                            rb.velocity = Vector2.down * 30f;
                        } else groundCast = true;
                    }
                }
            } else if (metadata[0] == (int)POD_STATE.RECOILED && timer > 5f) {
                metadata[0] = (int)POD_STATE.IDLE;
                timer = -1f;
                rb.gravityScale = 0f;
                rb.velocity = Vector2.up * 5f;
            }
        }
    }

    protected override void OnTriggerStay2D(Collider2D collider) {
        base.OnTriggerStay2D(collider);
        if (this.alive)
            if (metadata[0] == (int)POD_STATE.IDLE && collider.gameObject.tag == "PlayerPoint") {
                metadata[0] = (int)POD_STATE.CHARGING;
                target = collider.transform.parent.GetComponent<Rigidbody2D>();
                timer = 0f;
            }
    }

    protected override void OnCollisionStay2D(Collision2D collider) {
        if (collider.gameObject.layer == 4)
            EnterWater(true);
        if (this.alive) {
            GameObject other = collider.gameObject;
            if (other.tag == "Player") {
                // A stomp only counts once it is PAUSED or later. Stomping on a Yoshi mount uses
                // the Yoshi stomp. In other states, a Yoshi stomp only triggers the Yoshi
                // response, and any other contact hurts the player.
                if (metadata[0] >= (int)POD_STATE.PAUSED && IsStompedBy(other)) {
                    if (other.GetComponent<PlayerBehavior>().mount == "Yoshi")
                        StompedByYoshi(other.GetComponent<PlayerBehavior>(), true);
                    else
                        StompedBy(other.GetComponent<PlayerBehavior>());
                    DropTimers();
                    this.Die();
                } else if (IsStompedBy(other) && other.GetComponent<PlayerBehavior>().mount == "Yoshi")
                    StompedByYoshi(other.GetComponent<PlayerBehavior>(), false);
                else
                    other.GetComponent<PlayerBehavior>().TakeDamage();
            }
            // While loaded, it kills any touching entity that is not immune to projectiles. The
            // return skips the landing check for that contact.
            if (other.tag == "Entity" && loaded && this.tag == "Entity") {
                EntityController entity = other.GetComponent<EntityController>();
                if (!entity.immuneToProjectiles) {
                    entity.Kill();
                    return;
                }
            } else if (metadata[0] == (int)POD_STATE.DIVING && groundCast && collider.gameObject.layer == LayerMask.NameToLayer("Ground")) {
                rb.velocity = Vector2.zero;
                rb.gravityScale = 3f;
                metadata[0] = (int)POD_STATE.RECOILED;
                timer = 0f;
            }
        }
    }
}
