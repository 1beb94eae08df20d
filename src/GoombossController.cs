/*
 * Runs a stomp boss as a string state machine. In idle it walks faster as health drops. A stomp, a
 * KO entity or enough projectile damage moves it to hit. From hit it leaps above the camera, flies
 * back upside down and drops minions, then returns to idle. At zero health the hit state destroys
 * every spawned minion and calls CheckDeath 2 s later. Contacts and triggers act only while idle,
 * so the boss can't be hurt during that sequence. An invincible player kills it outright.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// GoombossController - 
/// Derives from EntityController. Just a very simple implementation of the boss from SMBA, it takes three bounces to beat it.
/// </summary>
public class GoombossController : EntityController
{
    [Tooltip("The number of hits required to kill the boss.")]
    public int health = 3;
    [Tooltip("The number of projectile shots required for one hit.")]
    public int projThreshold = 8;
    /// <summary>
    /// Counted since the last hit; a Hammer adds 2 and anything else adds 1.
    /// </summary>
    private float projDamage;

    [Tooltip("Enemies to spawn in after each hit.")]
    public GameObject minions;

    private string state;
    /// <summary>
    /// In hit it guards the one-time minion cleanup. In summon its last digit picks the phase and
    /// its tens count the drops.
    /// </summary>
    private int stateData;        // Varies depending on state, see Update()
    /// <summary>
    /// Every minion spawned, so they can all be removed when the boss dies.
    /// </summary>
    private List<GameObject> children;
    // Start is called before the first frame update
    protected override void Start()
    {
        base.Start();
        state = "idle";
        stateData = 0;
        timer = 0;
        children = new List<GameObject>();

        // cam is needed by the jump and summon states, which place the boss relative to it.
        if (cam == null) {
            Debug.LogWarning("There's no tagged camera! Oh no!");
        }
    }

    // Update is called once per frame
    protected override void Update()
    {
        base.Update();
        if (alive) {
            if (loaded) {
                if (state == "idle") {
                    // A zero vel would divide by zero below, so it becomes -1 first.
                    if (vel == 0) {
                        vel = -1f;
                    }
                    // The speed is 2 × (4 - health) and keeps its sign: 2 at 3 health, 4 at 2 and
                    // 6 at 1.
                    vel = (4 - health) * 2 * vel / Mathf.Abs(vel);
                    animator.SetInteger("State", health == 1 ? 2 : 0);

                } else if (state == "hit") {
                    // Setting 100 makes the cleanup run only once. A minion with an
                    // EntityController dies normally; anything else is destroyed.
                    if (health == 0 && stateData < 99) {
                        stateData = 100;
                        foreach (GameObject g in children) {
                            if (g != null) {
                                EntityController ec = g.GetComponent<EntityController>();
                                if (ec != null) {
                                    ec.Die();
                                } else {
                                    Destroy(g);
                                }
                            }
                        }
                    }

                    vel = 0;
                    animator.SetInteger("State", health == 0 ? 9 : 1);
                    // With health left, the jump starts after 1 s. At zero health the boss waits 2
                    // s and then dies.
                    if (timer > 1f && health > 0) {
                        timer = 0;
                        state = "jump";
                    } else if (timer > 2f) {
                        CheckDeath();
                    }
                }
            } else if (GameManager.allowEntityMovement) {
                timer += Time.deltaTime;
            }

            if (state == "jump") {
                animator.SetInteger("State", health == 1 ? 2 : 0);
                // After a 0.5 s pause it rises at 25 units per second until it is 10 above the
                // camera, then enters summon with stateData 2.
                if (timer > 0.5f) {
                    transform.position += Vector3.up * 25 * Time.deltaTime;
                }
                if (transform.position.y > cam.transform.position.y + 10) {
                    stateData = 2;
                    timer = 0;
                    state = "summon";
                }
            }

            if (state == "summon") {
                GetComponent<SpriteRenderer>().flipY = true;
                // Phase 2 parks the boss 9 above the camera; after 1 s it picks a random x within
                // 8 of the camera, and stateData goes from 2 to 10.
                if (stateData % 10 == 2) { // Move to random position in set distance
                    transform.position = new Vector3(transform.position.x, cam.transform.position.y + 9, 0);
                    if (timer > 1f) {
                        transform.position = new Vector3(cam.transform.position.x + Random.Range(-8f, 8f), transform.position.y, 0);
                        stateData += 8;
                        timer = 0;
                    }
                } else if (stateData % 10 == 1) {
                    // timer × 4 runs from 0 to 1 over 0.25 s, lifting the boss from 7 to 9 above
                    // the camera before phase 2 picks a new x.
                    transform.position = new Vector3(transform.position.x, cam.transform.position.y, 0) +  Vector3.LerpUnclamped(Vector3.up * 7, Vector3.up * 9, timer *4);
                    if (timer > 0.25f) {
                        stateData++;
                        timer = 0;
                    }
                } else {
                    // The drop phase: it comes down from 9 to 7 over 0.25 s, holds until 0.75 s,
                    // then spawns. stateData passes 10, 20, 30 and 40, so four drops happen; at 50
                    // it returns to idle.
                    if (timer < 0.25f) {
                        transform.position = new Vector3(transform.position.x, cam.transform.position.y, 0) + Vector3.LerpUnclamped(Vector3.up * 9, Vector3.up * 7, timer * 4f);
                    } else if (timer < 0.75) {
                        transform.position = new Vector3(transform.position.x, cam.transform.position.y + 7, 0);
                    } else if (stateData < 50) {
                        timer = 0;
                        stateData++;
                        GameObject r = Instantiate(minions, transform.position + Vector3.up, transform.rotation); 
                        GameObject l = Instantiate(minions, transform.position + Vector3.up, transform.rotation);
                        // Minions take the boss's zone theme. r, and c when spawned, walk opposite
                        // to l.
                        r.GetComponent<ThemeApplier>().ApplyTheme(GetComponent<ThemeApplier>().thisZone);
                        r.GetComponent<EntityController>().vel *= -1;
                        l.GetComponent<ThemeApplier>().ApplyTheme(GetComponent<ThemeApplier>().thisZone);
                        children.Add(r);
                        children.Add(l);
                        // Two minions are placed 0.5 either side. At the last health point a third
                        // one is added in the middle and the outer two sit 1 away.
                        if (health > 1) {
                            r.transform.position = transform.position + Vector3.left * 0.5f;
                            l.transform.position = transform.position + Vector3.right * 0.5f;
                        } else {
                            var c = Instantiate(minions, transform.position + Vector3.up, transform.rotation);
                            c.GetComponent<ThemeApplier>().ApplyTheme(GetComponent<ThemeApplier>().thisZone);
                            c.GetComponent<EntityController>().vel *= -1;
                            children.Add(c);
                            r.transform.position = transform.position + Vector3.left;
                            l.transform.position = transform.position + Vector3.right;
                        }
                    } else {
                        state = "idle";
                    }
                }
            } else {
                GetComponent<SpriteRenderer>().flipY = false;
            }
        }
    }

    protected override void OnCollisionStay2D(Collision2D collider) {
        if (alive && loaded) {
            GameObject o = collider.gameObject;
            if (state == "idle") {
                if (o.tag == "Player") {
                    if (tag == "Entity" || tag == "KO") {
                        // The boss dies at once without losing health.
                        if (o.GetComponent<PlayerBehavior>().invincibility > 0f) {
                            EnableMovement(false);
                            FindObjectOfType<AudioManager>().PlaySound("Knock");
                            DropTimers();
                            Die();
                            return;
                        }
                    }
                    // Counts as a stomp if the player is more than 0.25 above the centre or
                    // falling faster than 1.
                    if (o.transform.position.y > transform.position.y + 0.25f || o.GetComponent<Rigidbody2D>().velocity.y < -1f) { // To be stomped from the top or from above
                        FindObjectOfType<AudioManager>().PlaySound("Stomp");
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

                if (o.tag == "KO" && loaded) {
                    TakeDamage();
                }
            }
        }
    }


    protected override void OnTriggerEnter2D(Collider2D collider) {
        // Triggers are ignored outside idle, including the EntityLoader trigger.
        if (state != "idle")
            return;

        GameObject o = collider.gameObject;
        if (o.tag == "EntityLoader") {
            loaded = true;
        }

        if (o.tag == "PlayerProjectile" || o.tag == "PlayerMelee") {
            if (o.GetComponent<EntityController>() != null) {
                ProjDamage(o.GetComponent<EntityController>().entityName);
                o.GetComponent<EntityController>().Kill();
            } else if (o.GetComponent<Blade>() != null) {
                ProjDamage("Blade");
                Destroy(o.GetComponent<Blade>());
            }
        }
    }

    private void ProjDamage(string s) {
        if (state != "shell") {
            if (s == "Hammer") {
                projDamage += 2;
            } else {
                projDamage += 1;
            }
            // Uses >=, so with the default of 8 the eighth ordinary hit or the fourth Hammer
            // counts as a real hit.
            if (projDamage >= projThreshold) {
                TakeDamage();
            }
        }
    }

    /// <summary>
    /// Health is not checked here; the hit state handles death after its 2 s wait.
    /// </summary>
    private void TakeDamage() {
        DropTimers();
        projDamage = 0;
        health--;
        timer = 0;
        state = "hit";
        stateData = 0;
    }

    private void CheckDeath() {
        if (alive && health == 0) {
            animator.SetInteger("State", 9);
            Die();
        }
    }

    public override IEnumerator DieAfterTime(float t) {
        // Captured before alive is cleared, so only the first call spawns the drop.
        bool wasAlive = alive;
        if (alive) {
            alive = false;
            Destroy(GetComponent<Collider2D>());
            foreach (Collider2D c in GetComponentsInChildren<Collider2D>()) {
                Destroy(c);
            }
        }
        if (drop != null && wasAlive) {
            Instantiate(drop, transform.position, transform.rotation);
        }
        yield return new WaitForSeconds(t);
        Destroy(gameObject);
    }
}
