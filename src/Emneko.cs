/*
 * Runs a walking enemy that faces the player and shoots projectiles, driven by the integer state
 * that is also fed to the animator. State 1 walks and fires, a hit turns it into the idle state 3,
 * and state 3 becomes state 4 after five seconds. A further hit in state 3 or 4 goes through state
 * 2, which spawns an effect and returns to walking a third of a second later. Collisions and
 * triggers feed hits into EmnekoHit, which holds every state change caused by a hit.
 */
using UnityEngine;

public class Emneko : EntityController
{
    /// <summary>
    /// Sets the animator's "State" integer each frame; 1 walks, 2 recovers, 3 idles until it
    /// becomes 4, and any other value stands still.
    /// </summary>
    public int state;
    /// <summary>
    /// Counts shot windows since walking began; a projectile is fired only when this count is even.
    /// </summary>
    private int pCount;
    /// <summary>
    /// Arms one shot window after each reorientation, so at most one window opens per 0.9 second
    /// cycle.
    /// </summary>
    private bool pActive;
    protected override void Start()
    {
        base.Start();
        // Only an entity placed in state 1 gets its walking setup here; other starting states are
        // left as they are.
        if (state == 1)
        {
            state = 1;
            vel = -5f;
            pCount = 0;
            OrientToPlayer(true);
        }
    }
    protected override void Update()
    {
        base.Update();
        // Keeps vel pointing against the sign of localScale.x: with scale.x = 1 and vel = 5 the
        // product is positive, so vel becomes -5.
        if (vel * gameObject.transform.localScale.x > 0)
        {
            vel *= -1;
        }
        if (alive && loaded && GameManager.allowEntityMovement)
        {
            animator.SetInteger("State", state);
            switch (state)
            {
                case 1:
                    // pActive starts false, so the first window opens only after a 0.9 second
                    // reorientation. Trace: pCount goes to 1 with no shot, then to 2 and fires, so
                    // a shot comes every other cycle.
                    if (timer > 0.9f)
                    {
                        OrientToPlayer(true);
                        pActive = true;
                        timer = 0;
                    }
                    else if (timer > 0.45f && pActive)
                    {
                        pActive = false;
                        pCount++;
                        if (pCount % 2 == 0)
                        {
                            if (references.Count > 0 && inLoadZone)
                            {
                                FindObjectOfType<AudioManager>().PlaySound("Fireball");
                                // The projectile spawns 0.375 units above the enemy at three times
                                // its speed, so vel = -5 gives -15.
                                Instantiate(references[0], gameObject.transform.position + 0.375f * Vector3.up, gameObject.transform.rotation).GetComponent<EntityController>().vel = vel * 3;
                            }
                        }
                    }
                    break;
                case 2:
                    vel = 0;
                    // After a third of a second in state 2, walking restarts as in Start, with
                    // pCount reset so shots pause for two more windows.
                    if (timer > 1f / 3f)
                    {
                        state = 1;
                        vel = -5f;
                        pCount = 0;
                        OrientToPlayer(true);
                    }
                    break;
                case 3:
                    if (timer > 5f)
                    {
                        state = 4;
                    }
                    vel = 0;
                    break;
                default:
                    vel = 0;
                    break;
            }
        }
    }
    protected override void OnCollisionEnter2D(Collision2D collider)
    {
        base.OnCollisionEnter2D(collider);
        if (alive)
        {
            GameObject collidingWith = collider.gameObject;
            if (collidingWith.tag == "Player")
            {
                // Only an entity whose entityName is "Emneko" stomps or damages the player here.
                if (entityName == "Emneko")
                {
                    if (IsStompedBy(collidingWith))
                    {
                        StompedBy(collidingWith.GetComponent<PlayerBehavior>());
                        EmnekoHit();
                    }
                    else
                    {
                        collidingWith.GetComponent<PlayerBehavior>().TakeDamage();
                    }
                }
            }
            else
            {
                if (collidingWith.tag == "Entity" && loaded && tag == "Entity")
                {
                    // Turns only when moving toward the other entity, so two entities moving apart
                    // are left alone.
                    if (gameObject.transform.position.x > collidingWith.transform.position.x)
                    {
                        if (vel < 0)
                        {
                            Flip();
                            vel = -1 * vel;
                        }
                    }
                    else
                    {
                        if (vel > 0)
                        {
                            Flip();
                            vel = -1 * vel;
                        }
                    }
                }
            }

            if (collidingWith.tag == "KO" && loaded)
            {
                EmnekoHit();
            }

            if (collidingWith.tag == "BumpedBlock")
            {
                // Counts only when this entity is more than 0.9 units above the bumped block; it
                // gets a small upward push as well as the hit.
                if (gameObject.transform.position.y > collidingWith.transform.position.y + 0.9f)
                {
                    rb.velocity = new Vector2(rb.velocity.x, 2);
                    EmnekoHit();
                }
            }
        }
    }
    protected override void OnCollisionStay2D(Collision2D collider)
    {
        // Layer 4 is Unity's built-in Water layer.
        if (collider.gameObject.layer == 4)
        {
            EnterWater(true);
        }
    }
    protected override void OnTriggerEnter2D(Collider2D collider)
    {
        GameObject collidingWith = collider.gameObject;
        if (collidingWith.tag == "EntityLoader")
        {
            loaded = true;
        }
        else if (((tag == "Entity" || tag == "KO") && collidingWith.tag == "PlayerProjectile") || (collidingWith.tag == "PlayerMelee"))
        {
            if (collidingWith.GetComponent<EntityController>() != null)
            {
                if (collidingWith.GetComponent<EntityController>().entityName != "Hammer")
                {
                    collidingWith.GetComponent<EntityController>().Kill();
                }
            }
            // An Iceball freezes the enemy instead of hitting it, using the Iceball's
            // references[1], so ice never changes the state.
            if (collidingWith.GetComponent<EntityController>() != null && collidingWith.GetComponent<EntityController>().entityName == "Iceball")
            {
                if (!immuneToIce)
                {
                    Freeze(collidingWith.GetComponent<EntityController>().references[1]);
                }
            }
            else
            {
                FindObjectOfType<AudioManager>().PlaySound("Knock");
                EmnekoHit();
            }
        }
    }
    protected override void StompedBy(PlayerBehavior player)
    {
        FindObjectOfType<AudioManager>().PlaySound("Stomp");
        // The state change from a stomp comes from the EmnekoHit call that follows this method in
        // OnCollisionEnter2D.
        player.Bounce(1);
    }
    protected void EmnekoHit()
    {
        if (state == 1)
        {
            state = 3;
            timer = 0;
        }
        else if (state != 2 && timer > 0.1f)
        {
            state = 2;
            timer = 0;
            Instantiate(references[1], gameObject.transform.position, gameObject.transform.rotation);
            FindObjectOfType<AudioManager>().PlaySound("Alert");
        }
    }
}
