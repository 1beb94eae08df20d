/*
 * Runs a boss as a state machine keyed by a string: idle, prepAttack, attack, shell, and for
 * Morton also jump and groundPound. The state is stepped each frame in Update, where btimer counts
 * seconds in the current state and pauses while entity movement is off. What stateData means
 * depends on the state. Collision callbacks detect landings, stomps and contact with an invincible
 * player, and they drive the hop counts for Iggy and Larry. Trigger callbacks add up projectile
 * damage. TakeDamage takes one health point and puts the boss in shell. DieAfterTime removes the
 * colliders, spawns the drop and gives a wand drop a sprite that fits the theme.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// BossController - 
/// The subtype of EntityController that describes behavior for bosses. The bosses share similar behaviors, differing in a few signature moves, so it makes sense to have them collectively derive from EntityController.
/// </summary>
public class BossController : EntityController
{
    [Tooltip("The number of hits required to kill the boss.")]
    public int health = 3;
    [Tooltip("The number of projectile shots required for one hit.")]
    public int projThreshold = 8;
    /// <summary>
    /// Projectile hits counted since the last real hit. A Hammer adds 2 and anything else adds 1.
    /// TakeDamage sets it back to zero.
    /// </summary>
    private float projDamage;

    /// <summary>
    /// Sprites the attack projectile can use; GetThemeSprite picks the one whose gameStyle matches
    /// GameManager.gamestyle.
    /// </summary>
    public Spriteset[] magicSprites;
    public Spriteset[] wandSprites; // Used only if dropping a wand powerup

    /// <summary>
    /// Compared as a plain string throughout, so a misspelt state name silently matches no branch.
    /// </summary>
    private string state;
    /// <summary>
    /// In idle it counts Morton's hops, in attack the volleys fired, in shell -1 marks the still
    /// wind-up before the charge, and in jump it marks phase 0, 1 or 2.
    /// </summary>
    private float stateData;        // Varies depending on state, see Update()
    private bool landed;                // Only used by some character Types

    /// <summary>
    /// Time offset within a volley at which the next shot fires. It steps by the fire rate, so
    /// shots go at 0, 0.12 and 0.24 s, which makes three shots per volley.
    /// </summary>
    float shotCounter;
    /// <summary>
    /// Aim in radians, set by TargetPlayer and passed to each projectile as metadata[0].
    /// </summary>
    float shotAngle;                // For shooting

    float btimer;
    
    int flash;

    /// <summary>
    /// Walking speed captured at Start. Leaving attack or shell restores it, and Morton's hops use
    /// it as their speed.
    /// </summary>
    float storedVel;
    // Start is called before the first frame update
    protected override void Start()
    {
        base.Start();
        state = "idle";
        stateData = 1;
        btimer = 0;
        projDamage = 0;
        storedVel = vel;
        landed = false;
    }

    // Update is called once per frame
    protected override void Update()
    {

        base.Update();
        if (alive && loaded) {
            btimer += GameManager.allowEntityMovement ? Time.deltaTime : 0;

            // Masses of code all need to consider pausing past this point
            if (state == "idle") {
                animator.SetInteger("State", 0);
                TargetPlayer();
                // Morton hops up to three times on landing, then jumps for a ground pound; landed is
                // set when he touches ground.
                if (entityName == "Morton" && btimer > 0.6f && landed) {
                    // stateData counts hops. Starting from 0 after an attack, three hops happen
                    // and then the next landing starts the jump.
                    if (stateData >= 3) {
                        btimer = 0f;
                        vel = 0;
                        state = "jump";
                        stateData = 0;
                    } else {
                        stateData++;
                        rb.velocity = new Vector2(rb.velocity.x, 16);
                        // Random.Range above 0.45 happens about 55% of the time, so the hop goes
                        // toward +storedVel slightly more often than the other way.
                        vel = (Random.Range(0f, 1f) > 0.45f) ? storedVel : -storedVel;
                        // Cleared so the next hop waits until OnCollisionEnter2D reports ground
                        // again.
                        landed = false;
                    }
                } else if (btimer > 6) {
                    vel = 0;
                    state = "prepAttack";
                    stateData = 0;
                    btimer = 0;
                }
            } else if (state == "prepAttack") {
                animator.SetInteger("State", 1);
                // The wind-up lasts 0.8 s, or 0.6 s when it follows a volley, because that path
                // starts btimer at 0.2.
                if (btimer > 0.8) {
                    btimer = 0;
                    state = "attack";
                    shotCounter = 0;
                }
            } else if (state == "attack") {
                animator.SetInteger("State", 2);

                // shotCounter is zeroed when entering attack, so the sound plays once per volley.
                if (shotCounter == 0) {
                    AudioManager.instance.PlaySound("Magic");
                }

                float firerate = 0.12f;

                if (btimer > shotCounter && shotCounter <= firerate * 2 && references[0] != null) {
                    GameObject proj = Instantiate(references[0], wallCheck[2].position, transform.rotation);
                    
                    // Set the sprite based on style
                    proj.GetComponent<SpriteRenderer>().sprite = GetThemeSprite(magicSprites);

                    // Resolve death trigger 
                    EntityDeathTrigger edt = proj.GetComponent<EntityDeathTrigger>();
                    if (edt != null) {
                        edt.parents.Add(gameObject);
                        edt.enabled = true;
                    }

                    // Set the proj to move in the right direction and accelerate if needed
                    EntityController ec = proj.GetComponent<EntityController>();
                    if (ec != null) {
                        // The projectile travels along shotAngle; Iggy's projectiles also get 1.5
                        // times their speed.
                        ec.metadata[0] = shotAngle;
                        if (entityName == "Iggy") {
                            ec.vel *= 1.5f;
                        }
                    }
                    shotCounter += firerate;
                }

                // Each volley window lasts 0.8 s. stateData must exceed 3 - health, so the number
                // of volleys before going idle is 4 - health: one at 3 health, two at 2 and three
                // at 1.
                if (btimer > 0.8f) {
                    stateData++;
                    if (stateData > (3 - health)) {
                        btimer = 0f;
                        stateData = 0;

                        // Also enable jumping for Morton's resulting state
                        if (entityName == "Morton") {
                            // With landed already true, the idle hop branch fires as soon as
                            // btimer passes 0.6 s, without waiting for a new touchdown.
                            landed = true;
                            vel = 0;
                        } else {
                        vel = storedVel;
                        }
                        state = "idle";
                    } else {
                        TargetPlayer();
                        btimer = 0.2f;
                        state = "prepAttack";
                    }
                }
            } else if (state == "shell") {
                animator.SetInteger("State", -1);
                // The wind-up after a hit: the boss stands still for 0.8 s, then aims at the
                // player and charges at speed 9. The sign comes from its facing after the flip.
                if (stateData == -1) {
                    vel = 0;
                    if (btimer > 0.8f) {
                        TargetPlayer();
                        vel = (transform.localScale.x) < 0 ? 9 : -9;
                        btimer = 0f;
                        stateData = 0;
                    }
                } else {

                    // The charge ends 4.2 s after it starts. From 3.95 s the boss stops walking,
                    // and past 4.1 s its rigidbody velocity is also zeroed.
                    if (btimer > 4.2f) {
                        animator.SetInteger("State", 0);
                        btimer = 0;
                        state = "idle";

                        // Also enable jumping for Morton's resulting state
                        if (entityName == "Morton") {
                            landed = true;
                            vel = 0;
                            // Morton skips idle and goes straight into the ground-pound jump, with
                            // stateData 0 as the first phase.
                            state = "jump";
                        } else {
                        vel = storedVel;
                        }
                        stateData = 0;
                    } else if (btimer > 3.95f) {
                        vel = 0; // So he stays still when he lands
                        if (btimer > 4.1f) {
                            rb.velocity = new Vector2(0, 0); // To prevent the snap-to-the-wall thing
                        }
                    }

                }
            } else if (state == "jump") {
                animator.SetInteger("State", 3);
                // Phase 0 rises with velocity 25 - 38t, falling from 25 to 6 over 0.5 s. Phase 1
                // hovers with zero gravity until 0.8 s. Phase 2 drops with gravity 19 until a
                // landing.
                if (stateData == 0) {
                    landed = false;
                    rb.velocity = Vector2.up * (25 - 38 * btimer);
                    if (btimer > 0.5)
                        stateData = 1;
                } else if(stateData == 1) {
                    rb.velocity = Vector2.zero;
                    rb.gravityScale = 0;
                    if (btimer > 0.8f)
                        stateData = 2;
                } else if (stateData == 2) {
                    rb.gravityScale = 19;
                    // landed is set again by OnCollisionEnter2D on landing, and the ground pound
                    // then sends two projectiles in opposite directions.
                    if (landed) {
                        state = "groundPound";
                        btimer = 0;
                        stateData = 0;
                        AudioManager.instance.PlaySound("Blaster");
                        Instantiate(references[1], transform.position + Vector3.down * 0.25f, transform.rotation);
                        var b = Instantiate(references[1], transform.position + Vector3.down * 0.25f, transform.rotation);
                        // The second copy is reversed and mirrored, which needs references[1] to
                        // carry an EntityController.
                        b.GetComponent<EntityController>().vel *= -1;
                        b.transform.localScale = new Vector3(-1, 1, 1);
                    }
                }
            } else if (state == "groundPound") {
                animator.SetInteger("State", 4);
                // Resets gravity from the slam value of 19 to Morton's normal 7.
                rb.gravityScale = 7;
                // After 1.5 s the ground pound leads straight into a wind-up and volley instead of
                // idle.
                if (btimer > 1.5) {
                    TargetPlayer();
                    vel = 0;
                    state = "prepAttack";
                    stateData = 0;
                    btimer = 0;
                }
            }

            CheckDeath();
        }
    }

    protected override void OnCollisionEnter2D(Collision2D collider) {
        base.OnCollisionEnter2D(collider);
        if (alive && loaded) {
            // Contact with a layer-6 object while not rising faster than 0.1 counts as a landing;
            // only Morton tracks it.
            if (collider.gameObject.layer == 6 && rb.velocity.y <= 0.1f) {
                if (entityName == "Morton") {
                    landed = true;
                    if (state == "idle") {
                        // In idle this restarts btimer, so the 0.6 s pause before the next hop is
                        // timed from touchdown.
                        vel = 0;
                        btimer = 0f;
                    }
                }
            }
        }
    }

    protected override void OnCollisionStay2D(Collision2D collider) {
        if (alive && loaded) {
            GameObject o = collider.gameObject;
            if (o.tag == "Player") {
                // An invincible player damages the boss on contact, except while it is in shell.
                if ((tag == "Entity" || tag == "KO") && o.GetComponent<PlayerBehavior>().invincibility > 0f) {
                    if (state != "shell") {
                        AudioManager.instance.PlaySound("Knock");
                        TakeDamage();
                    }
                } else if (state == "shell") {
                    // In shell, player contact changes gravity and hurts the player only once the
                    // charge has begun (stateData 0). During the -1 wind-up the player is not
                    // hurt.
                    if (entityName == "Morton") {
                        rb.gravityScale = 7;
                    } else {
                        rb.gravityScale = 3.5f;
                    }
                    if (stateData >= 0) {
                        o.GetComponent<PlayerBehavior>().TakeDamage();
                    }
                } else  if (o.transform.position.y > transform.position.y + 0.25f || o.GetComponent<Rigidbody2D>().velocity.y < -1f) { // To be stomped from the top or from above
                    AudioManager.instance.PlaySound("Stomp");
                    o.GetComponent<PlayerBehavior>().Bounce();
                    TakeDamage();
                } else {
                    o.GetComponent<PlayerBehavior>().TakeDamage();
                }
            } 

            // When two entities touch, the boss turns to walk away from the other one.
            if (o.tag == "Entity" && loaded && tag == "Entity") {
                if (transform.position.x > o.transform.position.x) {
                    if (vel < 0) {
                        Flip();
                        vel = -vel;
                    }
                } else {
                    if (vel > 0) {
                        Flip();
                        vel = -vel;
                    }
                }
            }

            // Ground below while not rising. OnCollisionStay2D runs every physics step, so
            // stateData counts contact steps with nonzero velocity, not whole hops.
            if (o.layer == 6 && rb.velocity.y <= 0 && o.transform.position.y < transform.position.y) {
                if (bVel != 0) {
                    rb.velocity = new Vector2(rb.velocity.x, bVel);
                }
                if (entityName == "Iggy" && state == "idle") {
                    if (rb.velocity != Vector2.zero) {
                        stateData++;
                    }
                    // Iggy makes small hops of 4 and winds up after more than 7 counts. Larry
                    // makes hops of 16 and winds up after more than 3.
                    if (stateData > 7) {
                        btimer = 0;
                        vel = 0;
                        state = "prepAttack";
                        stateData = 0;
                    } else {
                        rb.velocity = new Vector2(rb.velocity.x, 4);
                        vel = (Random.Range(0f, 1f) > 0.45f) ? vel : -vel;
                    }
                } else if (entityName == "Larry" && state == "idle") {
                    if (rb.velocity != Vector2.zero) {
                        stateData++;
                    }
                    if (stateData > 3) {
                        btimer = 0;
                        vel = 0;
                        state = "prepAttack";
                        stateData = 0;
                    } else {
                        rb.velocity = new Vector2(rb.velocity.x, 16);
                        vel = (Random.Range(0f, 1f) > 0.45f) ? vel : -vel;
                    }
                } else if (entityName == "Morton" && state == "idle") {
                    // Keeps Morton from walking while grounded; his sideways motion comes only
                    // from the hops set in Update.
                    vel = 0;
                }
            }

            if (o.tag == "KO" && loaded) {
                TakeDamage();
            }
        }
    }

    protected override void OnTriggerEnter2D(Collider2D collider) {
        GameObject o = collider.gameObject;
        // Until an EntityLoader trigger sets loaded, Update and the collision handlers do nothing.
        if (o.tag == "EntityLoader") {
            loaded = true;
        }

        if (o.tag == "PlayerProjectile" || o.tag == "PlayerMelee") {
            if (o.GetComponent<EntityController>() != null) {
                // The projectile's entityName decides its damage, and the projectile is then
                // killed. For a Blade, only its Blade component is destroyed.
                ProjDamage(o.GetComponent<EntityController>().entityName);
                o.GetComponent<EntityController>().Kill();
            } else if (o.GetComponent<Blade>() != null) {
                ProjDamage("Blade");
                Destroy(o.GetComponent<Blade>());
            }
        }
    }

    private void TargetPlayer() {
        // shotAngle is the signed angle from this vector to the right axis about z, in radians;
        // for example (1,1) gives -45 degrees, about -0.785.
        Vector3 nearest = GetClosestPlayer();
        if (nearest.x <= 0 && transform.localScale.x < 0) {
            Flip();
        } else if (nearest.x >= 0 && transform.localScale.x > 0) {
            Flip();
        }

        shotAngle = Mathf.Deg2Rad * (Vector3.SignedAngle(nearest, Vector3.right, Vector3.forward));
    }

    /// <summary>
    /// Returns the sprite of the first entry whose gameStyle matches the current style, or null
    /// when none match.
    /// </summary>
    private Sprite GetThemeSprite(Spriteset[] spriteset) {
        foreach (Spriteset s in spriteset) {
            if (s.gameStyle == GameManager.gamestyle)
                return s.sprite;
        }
        foreach (Spriteset s in spriteset) {
            if (s.gameStyle == GameManager.gamestyle)
                return s.sprite;
        }
        return null;
    }

    private void ProjDamage(string s) {
        if (state != "shell") {
            if (s == "Hammer") {
                projDamage += 2;
            } else {
                projDamage += 1;
            }
            // The check is strictly greater, so with the default threshold of 8 the ninth ordinary
            // hit or the fifth Hammer counts as a real hit. Hits are ignored in shell.
            if (projDamage > projThreshold) {
                TakeDamage();
            }
        }
    }

    /// <summary>
    /// Loses one health point and checks for death, then enters shell with stateData -1, which
    /// gives the still wind-up before the charge.
    /// </summary>
    private void TakeDamage() {
        DropTimers();
        projDamage = 0;
        health--;
        CheckDeath();
        state = "shell";
        btimer = 0;
        stateData = -1;
    }

    private void CheckDeath() {
        // Death needs health to be exactly zero.
        if (alive && health == 0) {
            animator.SetInteger("State", 9);
            Die();
        }
    }

    public override IEnumerator DieAfterTime(float t) {
        // Captured before alive is cleared, so a repeat call spawns no second drop. The coroutine
        // still waits t seconds and then destroys the object.
        bool wasAlive = alive;
        if (alive) {
            alive = false;
            Destroy(GetComponent<Collider2D>());
            foreach (Collider2D c in GetComponentsInChildren<Collider2D>()) {
                Destroy(c);
            }
        }
        if (drop != null && wasAlive) {
            GameObject d = Instantiate(drop, transform.position, transform.rotation);
            // A wand Goal drop gets its sprite from wandSprites for the current style.
            if (d.GetComponent<Goal>() != null && d.GetComponent<Goal>().type == Goal.GoalType.Wand) {
                d.GetComponent<SpriteRenderer>().sprite = GetThemeSprite(wandSprites);
            }
        }
        yield return new WaitForSeconds(t);
        Destroy(gameObject);
    }
    
}
