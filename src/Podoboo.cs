/*
 * Fire enemy that leaps, vanishes when it hits its base, and reappears 4 seconds later. While
 * hidden (pActive false), its colliders and sprite are off and movement is disabled;
 * PodobooActivate turns them back on and relaunches it. Invincible players and explosions knock it
 * out, and any other player contact hurts the player.
 */
using UnityEngine;

public class Podoboo : EntityController {
    private Vector2 savedVel;
    private bool hitBefore,
        pActive;
    /// <summary>
    /// Frames left after reappearing during which a base hit cannot hide it again.
    /// </summary>
    private int reset;

    protected override void Start() {
        base.Start();
        hitBefore = false;
        pActive = true;
    }

    protected override void Update() {
        if (GameManager.allowEntityMovement && alive) {
            timer += Time.deltaTime;
            // The sprite is flipped upside down while falling.
            spriteRenderer.flipY = rb.velocity.y < 0f;
            // Counts down once per frame while visible, so the six-frame grace runs out.
            if (pActive)
                reset--;
            // The timer is not reset on reappearing; while visible, this call returns early each
            // frame.
            if (timer >= 4f)
                PodobooActivate();
            EnableMovement(pActive);
        } else if (alive)
            EnableMovement(false);
    }

    protected override void OnCollisionEnter2D(Collision2D collider) {
        if (collider.gameObject.tag == "DeathBarrier")
            HitBase();
    }

    protected override void OnCollisionStay2D(Collision2D collider) {
        if (collider.gameObject.layer == 4)
            EnterWater(true);
        if (this.alive) {
            GameObject other = collider.gameObject;
            if (other.tag == "Player") {
                // Only with its tag "Entity" or "KO" can an invincible player knock it out.
                // Otherwise, every touch hurts the player.
                if ((this.tag == "Entity" || this.tag == "KO")) {
                    if (other.GetComponent<PlayerBehavior>().invincibility > 0f) {
                        EnableMovement(false);
                        FindObjectOfType<AudioManager>().PlaySound("Knock");
                        DropTimers();
                        this.Die();
                        return;
                    }
                }
                other.GetComponent<PlayerBehavior>().TakeDamage();
            }
        }
    }

    protected override void OnTriggerStay2D(Collider2D collider) {
        if (collider.gameObject.tag == "DeathObject")
            HitBase();
        else if (collider.gameObject.tag == "Explosion") {
            DropTimers();
            FindObjectOfType<AudioManager>().PlaySound("Knock");
            this.Die();
        }
    }

    protected void HitBase() {
        if (!this.alive || !pActive)
            return;
        // Within the grace frames a base hit only restarts the six-frame window, so steady contact
        // right after reappearing never hides it.
        if (reset > 0)
            reset = 6;
        else {
            if (!hitBefore) {
                hitBefore = true;
                // Only the first hit is recorded, reversed, so every later relaunch uses that same
                // velocity. Falling at (0, -12) relaunches it at (0, 12).
                savedVel = -rb.velocity;
            }
            pActive = false;
            foreach (Collider2D c in GetComponentsInChildren<Collider2D>())
                c.enabled = false;
            spriteRenderer.enabled = false;
            // Restarting the timer means reappearance comes 4 seconds of allowed movement later.
            timer = 0f;
        }
    }

    protected void PodobooActivate() {
        if (!alive || pActive)
            return;
        pActive = true;
        foreach (Collider2D c in GetComponentsInChildren<Collider2D>())
            c.enabled = true;
        spriteRenderer.enabled = true;
        rb.velocity = savedVel;
        reset = 6;
    }
}
