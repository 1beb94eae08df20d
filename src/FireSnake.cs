/*
 * An enemy that waits in place, hops, then waits again. Start saves its move speed and zeroes it;
 * Update launches it upward once a charge has lasted half a second and restores that speed, signed
 * by facing. Landing on something below it starts the next charge. Collisions also kill it on
 * layer 4, harm the player, or kill it when it touches an invincible player, a KO object or a
 * bumped block.
 */
using UnityEngine;

public class FireSnake : EntityController
{
    protected bool chargingJump;
    protected float sVel;

    protected override void Start()
    {
        base.Start();
        chargingJump = true;
        sVel = vel;
        vel = 0;
    }

    protected override void Update()
    {
        base.Update();
        // The timer restarts at 0 when a charge begins, so launch comes just over 0.5 seconds
        // after landing.
        if (timer > 0.5f && chargingJump)
        {
            chargingJump = false;
            rb.velocity = new Vector2(rb.velocity.x, bVel);
            // This cooldown keeps the ground contact at takeoff from starting a new charge at
            // once.
            bCooldown = 0.2f;
            vel = transform.localScale.x < 0 ? -sVel : sVel;
        }
    }
    protected override void OnCollisionStay2D(Collision2D collider)
    {
        if (collider.gameObject.layer == 4)
        {
            Kill();
        }
        if (alive)
        {
            GameObject other = collider.gameObject;
            if (other.tag == "Player")
            {
                if (other.GetComponent<PlayerBehavior>().invincibility > 0f)
                {
                    EnableMovement(false);
                    AudioManager.instance.PlaySound("Knock");
                    DropTimers();
                    Die();
                    return;
                }
                else
                {
                    other.GetComponent<PlayerBehavior>().TakeDamage();
                }
            }
            else if (other.layer == 6 && !chargingJump)
            {
                // A bVel of zero stops charging, so the snake stays still after its first hop.
                if (bVel != 0 && other.transform.position.y < transform.position.y && bCooldown <= 0)
                {
                    OrientToPlayer(true);
                    chargingJump = true;
                    timer = 0;
                    vel = 0;
                }
            }
            else if (other.tag == "KO")
            {
                AudioManager.instance.PlaySound("Knock");
                DropTimers();
                Die();
            }

            if (other.tag == "BumpedBlock")
            {
                // It dies only if it is more than 0.9 units above the block's position.
                if (transform.position.y > other.transform.position.y + 0.9f)
                {
                    AudioManager.instance.PlaySound("Knock");
                    DropTimers();
                    Die();
                }
            }
        }
    }
}
