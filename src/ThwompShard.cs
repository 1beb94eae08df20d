/*
 * Spinning projectile linked to a ThwompKingController boss. It breaks on touching anything on
 * layer 6, the boss itself, or an invincible player. While metadata[0] is zero it hurts a player
 * who touches it, unless they stomp it on a Yoshi mount. With any other value, and for player
 * projectiles or melee at any time, it is parried: it flies back toward the boss, notifies the
 * boss and breaks.
 */
using UnityEngine;
using System.Collections;

public class ThwompShard : EntityController {
    [HideInInspector]
    public ThwompKingController boss;
    bool parried;

    protected override void Start() {
        base.Start();
        // Set after the base Start so that this value stands.
        terminalVelocity = -6f;
    }

	protected override void Update() {
        base.Update();
        if (alive && loaded && GameManager.allowEntityMovement) {
            Vector3 euler = transform.rotation.eulerAngles;
            // Spins 720 degrees per second clockwise while active.
            transform.rotation = Quaternion.Euler(euler.x, euler.y, euler.z - 720f * Time.deltaTime);
        }
    }

    protected override void OnCollisionStay2D(Collision2D collider) {
        if (collider.gameObject.layer == 4)
            EnterWater(true);
        if (alive) {
            GameObject other = collider.gameObject;
            if (other.tag == "Player") {
                if (other.GetComponent<PlayerBehavior>().invincibility > 0f) {
                    EnableMovement(false);
                    FindObjectOfType<AudioManager>().PlaySound("Break");
                    DropTimers();
                    StartCoroutine(DieAfterTime());
                    return;
                } else if (metadata[0] == 0f) {
                    if (IsStompedBy(other) && other.GetComponent<PlayerBehavior>().mount == "Yoshi") {
                        StompedByYoshi(other.GetComponent<PlayerBehavior>(), true);
                        return;
                    }
                    other.GetComponent<PlayerBehavior>().TakeDamage();
                    return;
                }
                StartCoroutine(Parried());
                return;
            } else if (other.tag == "PlayerProjectile" || other.tag == "PlayerMelee") {
                StartCoroutine(Parried());
                return;
            } else if (other.layer == 6) {
                FindObjectOfType<AudioManager>().PlaySound("Break");
                StartCoroutine(DieAfterTime());
            } else if (boss != null && other == boss.gameObject) {
                FindObjectOfType<AudioManager>().PlaySound("Break");
                StartCoroutine(DieAfterTime());
            }
        }
    }

    /// <summary>
    /// Gravity is switched off and it moves 4% of the way per step toward the boss's current
    /// position, with a 0.015 s wait between steps. After about 20 steps, 80% of the way, the boss
    /// is told and the shard breaks.
    /// </summary>
    private IEnumerator Parried() {
        // One parry for one hit, however many physics steps the contact lasts.
        if (parried) yield break;
        parried = true;
        Vector3 startPos = transform.position;
        rb.gravityScale = 0f;
        float t = 0f;
        while (t < 0.8) {
            t += 0.04f;
            transform.position = Vector3.Lerp(startPos, boss.transform.position, t);
            yield return new WaitForSeconds(0.015f);
        }
        boss.Parried();
        FindObjectOfType<AudioManager>().PlaySound("Break");
        StartCoroutine(DieAfterTime());
    }
}
