/*
 * One component runs many kinds of enemies, items and projectiles, and it picks each behaviour by
 * comparing entityName against literal strings. Start caches components, sorts the wall-probe
 * offsets and does per-name setup. Each frame, Update first runs the shared walking, wall-flip and
 * edge logic for loaded, living entities, then one per-name branch whose state lives in the
 * metadata floats and the shared timer, and finally a terminal-velocity clamp. Unity collision and
 * trigger callbacks handle stomps, damage, kicks, water, geysers, loader zones, moving platforms
 * and swinging claws. Removal goes through Die or Kill, which both reach the DieAfterTime
 * coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EntityController : MonoBehaviour {
    /// <summary>
    /// EdgeAction sets what happens when the downward probe from wallCheck[2] finds no ground: None
    /// does nothing, Turn flips the entity and reverses vel, and Jump starts the EdgeJump coroutine
    /// once.
    /// </summary>
    public enum EdgeAction {None, Turn, Jump}
    /// <summary>
    /// Start, Update, Flip, the collision handlers and the death code compare this against literal
    /// names. A YoshiEgg clears it to "" in Update so that its hatch sequence is scheduled only
    /// once.
    /// </summary>
    [Tooltip("The name of the entity (determines behavior, not sprites).")]
    public string entityName;
    [Tooltip("The visual size of the entity (used when getting frozen state size).")]
    public Vector2 spriteSize = new Vector2(1f, 1f);
    public bool alwaysLoaded;
    /// <summary>
    /// vel is signed. Its sign is the walking direction, which wall probes, entity contacts, edge
    /// turns and facing helpers reverse. EnterWater scales it by 0.6, and Thwomp, Goombuf and
    /// EdgeJump overwrite it.
    /// </summary>
    [Tooltip("The entity's base move speed.")]
    public float vel;
    /// <summary>
    /// bVel is applied as upward velocity on contact with a layer 6 object below, and 0 turns the
    /// bounce off. DryBones forces it to 0 or 3 each frame, and Tweeter alternates between 3.5 and
    /// 8.
    /// </summary>
    [Tooltip("The amount of force applied to the entity when they are touching the ground (to create a bounce effect).")]
    public float bVel;
    /// <summary>
    /// flip only controls mirroring of localScale in Flip. The names that Flip destroys are still
    /// killed even when this is false.
    /// </summary>
    [Tooltip("If the entity flips when touching a wall.")]    
    public bool flip = true;
    /// <summary>
    /// StompedBy and StompedByYoshi increase this by floor(jumpCombo/2). DropTimers pays it into
    /// GameManager.timer and zeroes it, so the bonus is paid at most once.
    /// </summary>
    [Tooltip("The time replensished when killed during special gamemodes.")]    
    public float timeDrop = 2;
    /// <summary>
    /// When this is set, Start moves the Rigidbody2D gravity scale into gravityScale and sets the
    /// body's own scale to 0, and Update applies gravity by hand along gravityDir. Because the
    /// body's scale is then 0, the terminal-velocity clamp at the end of Update is skipped.
    /// </summary>
    public bool useExperimentalGravitySystem;
    public Vector2 gravityDir = Vector2.down;
    /// <summary>
    /// gravityScale holds the rigidbody scale captured in Start. It is used only by the
    /// experimental gravity path.
    /// </summary>
    protected float gravityScale;
    /// <summary>
    /// terminalVelocity is the lowest vertical speed allowed when the body has nonzero gravity. In
    /// water it is multiplied by 0.35, so -12 becomes -4.2.
    /// </summary>
    protected float terminalVelocity = -12f;
    /// <summary>
    /// bCooldown is the time before another ground bounce is allowed. A bounce sets it to 0.2, it
    /// only counts down while entity movement is allowed, and leaving a layer 6 object below resets
    /// it to 0.
    /// </summary>
    protected float bCooldown;
    /// <summary>
    /// The meaning of references depends on the name. [0] is usually a prefab to spawn (projectile,
    /// shell, Koopa, Spiny, explosion, drop shard) or a controlled child (RiverPlant), and [1] is a
    /// spawn anchor or hit effect. An Iceball's [2] is the freeze prefab. For DeepCheep and
    /// SpinyCheepCheep the list instead holds the PlayerPoint objects they are chasing.
    /// </summary>
    public List<GameObject> references = new List<GameObject>();
    /// <summary>
    /// metadata holds per-name float state: countdowns for Koopa, DryBones, Shell, Spike and
    /// others, the direction and state of a Thwomp, the state and multiplier of a Goombuf, and so
    /// on. Start destroys a Thwomp with fewer than 3 values, while other names index it without a
    /// length check, so their prefabs must supply enough entries.
    /// </summary>
    public float[] metadata;
    /// <summary>
    /// wallCheck[0] and [1] are the left and right wall probes, and [2] is the edge probe aimed
    /// downward. SpikeBall also casts ground rays from [0] and [1].
    /// </summary>
    public Transform[] wallCheck;
    /// <summary>
    /// wallCheckPositions holds local probe offsets captured in Start and sorted so that [0] has
    /// the smaller x. Update places the probes at the world position plus these offsets, so
    /// mirroring the sprite does not swap the left and right rays.
    /// </summary>
    protected List<Vector3> wallCheckPositions = new List<Vector3>();
    public EdgeAction edgeAction;
    /// <summary>
    /// edgeJumping stops a second EdgeJump from starting while one is running. It is cleared when
    /// the entity lands on layer 6 in jump state 3.
    /// </summary>
    private bool edgeJumping = false;
    /// <summary>
    /// DieAfterTime clears alive, and so do pickups and some stomp paths directly. Update, most
    /// callbacks and both coroutines check it, so a cleared flag stops almost all further
    /// behaviour.
    /// </summary>
    [Tooltip("Wether or not the entity is alive/active.")]
    [HideInInspector]
    public bool alive = true;
    [Tooltip("If the entity is immune to projectiles.")]    
    public bool immuneToProjectiles;
    [Tooltip("If the entity is immune to the player fireballs.")]
    public bool immuneToFire;
    [Tooltip("If the entity is immune to the player iceballs.")]
    public bool immuneToIce;
    [Tooltip("If the entity dies instanly when touching an iceball. If this is false, they will be frozen instead.")]
    public bool dieWhenFrozen;
    [Tooltip("If the entity can be grabbed by swinging claws.")]
    public bool grabbable;
    /// <summary>
    /// drop is spawned by DieAfterTime only on the call that actually kills the entity. Paths that
    /// call Destroy directly spawn no drop.
    /// </summary>
    [Tooltip("Object dropped when killed.")]
    public GameObject drop;
    public LayerMask groundMask;
    protected Rigidbody2D rb;
    protected Animator animator;
    protected SpriteRenderer spriteRenderer;
    protected GameObject cam;
    /// <summary>
    /// lifetime counts Update frames, not seconds, while the entity is alive and loaded. Bro
    /// reverses every 50 frames, Hammer is launched during frames 1 and 2, and Koopa and DryBones
    /// ignore player contact until frame 11.
    /// </summary>
    private int lifetime = 0;
    /// <summary>
    /// loaded is set by staying in an EntityLoader trigger or on a moving platform. It is cleared
    /// on leaving the loader unless alwaysLoaded or onGlobalGround holds, and most of Update runs
    /// only while it is true.
    /// </summary>
    [Tooltip("If the entity is currently active and moving.")]
    [HideInInspector]
    public bool loaded;
    /// <summary>
    /// inLoadZone tracks whether the entity is inside an EntityLoader trigger right now. It is set
    /// on stay and cleared on exit.
    /// </summary>
    protected bool inLoadZone;
    /// <summary>
    /// onGlobalGround is true while the entity is parented to a moving platform. It keeps the
    /// entity loaded when it leaves the loader zone.
    /// </summary>
    [HideInInspector]
    public bool onGlobalGround = false;
    /// <summary>
    /// Freeze sets frozen. LeaveSubarea does not destroy a frozen Cheep or Bullet.
    /// </summary>
    [Tooltip("If the entity is frozen.")]
    [HideInInspector]
    public bool frozen = false;
    /// <summary>
    /// promptFlip makes the wall rays run only every other frame. One frame sets it, and the next
    /// casts both rays and clears it.
    /// </summary>
    protected bool promptFlip;
    /// <summary>
    /// physicsMode takes the values "default", "water", "geyser" and "swingingClaw". EnterWater
    /// rescales speed and gravity only on a change between default and water, which keeps repeated
    /// calls from compounding.
    /// </summary>
    [HideInInspector]
    public string physicsMode;
    /// <summary>
    /// kicked is set by Kicked. While it is true, Update leaves horizontal velocity to physics and
    /// entity contacts kill the other entity. It clears on the first frame with vertical speed
    /// under 0.01.
    /// </summary>
    private bool kicked;
    /// <summary>
    /// kickedCooldown is a short window, 0.15 s from ResetKickedCooldown, after a stomp or kick.
    /// During it a lit Bob-omb or a flipped Galoomba ignores player contact instead of being kicked
    /// again.
    /// </summary>
    private float kickedCooldown;
    /// <summary>
    /// swingingClaw is the claw that grabbed this entity. Update parents the entity under it every
    /// frame while physicsMode is "swingingClaw".
    /// </summary>
    [HideInInspector]
    public SwingingClaw swingingClaw;
    /// <summary>
    /// swingingClawCooldown counts down in Update. A claw can grab the entity only once it is
    /// negative.
    /// </summary>
    [HideInInspector]
    public float swingingClawCooldown;
    /// <summary>
    /// spawnPoint is the position at Start. It anchors the DeepCheep bob, the SpinyCheepCheep
    /// patrol, the Thwomp return, and the BladeShuriken or EmnekoLaser height limit. DeepCheep
    /// moves it while chasing, and a geyser resets it for BladeShuriken.
    /// </summary>
    private Vector3 spawnPoint;
    /// <summary>
    /// Start caches components and the main camera, sorts the wall probes and runs per-name setup.
    /// It resets flags that Update depends on, which include physicsMode "default",
    /// terminalVelocity and the kick state.
    /// </summary>
    protected virtual void Start() {
        spriteRenderer = GetComponent<SpriteRenderer>();
        rb = GetComponent<Rigidbody2D>();
        animator = GetComponent<Animator>();
        cam = GameObject.FindGameObjectWithTag("MainCamera");
        spawnPoint = transform.position;
        // Records each probe's local offset before Update begins moving the probes in world space.
        foreach (Transform t in wallCheck) {
            wallCheckPositions.Add(t.localPosition);
        }
        // Swaps the first two offsets when they are in the wrong order. For example, offsets (0.4,
        // 0) and (-0.4, 0) are swapped, so the left ray in Update starts from -0.4.
        if (wallCheck.Length > 1 && wallCheckPositions[0].x > wallCheckPositions[1].x) {
            Vector3 temp = wallCheckPositions[0];
            wallCheckPositions[0] = wallCheckPositions[1];
            wallCheckPositions[1] = temp;
        }
        physicsMode = "default";
        terminalVelocity = -12f;
        kicked = false;
        kickedCooldown = 0f;

        // Bro starts its throwing coroutine. Magic starts at scale 0.01 and grows in Update. Spike
        // and HuckitCrab show the themed sprite of their projectile prefab references[0] on the
        // held-item renderer references[1], chosen for the first SubareaZone found.
        if (entityName == "Bro") {
            StartCoroutine(BrosController());
        }
        else if (entityName == "Magic") {
            transform.localScale = new Vector3(0.01f, 0.01f, 1f);
        }
        else if (entityName == "Spike" || entityName == "HuckitCrab") {
            ThemeApplier sprite = references[0].GetComponent<ThemeApplier>();
            references[1].GetComponent<SpriteRenderer>().sprite = sprite.GetThemeSprite(FindObjectOfType<SubareaZone>());
        }
        else if (entityName == "Thwomp" && metadata.Length < 3) {
            Debug.LogWarning("Thwomps need 3 md values!");
            Destroy(gameObject);
        }
        if (useExperimentalGravitySystem) {
            gravityScale = rb.gravityScale;
            rb.gravityScale = 0f;
        }
        // Unless alwaysLoaded is set, the entity stays idle until an EntityLoader trigger marks it
        // loaded.
        loaded = alwaysLoaded;
        bCooldown = 0f;
        edgeJumping = false;
        frozen = false;
    }
    /// <summary>
    /// timer adds seconds only while movement is allowed and the entity is alive and loaded.
    /// Lakitu, RiverPlant and Bob-omb use it as a phase clock and reset it, Thwomp holds it at 0
    /// while attacking, and a flipped Galoomba has it set to -10.
    /// </summary>
    protected float timer;
    protected virtual void Update() {
        // Clocks and hand-applied gravity advance only while the game allows entity movement, so a
        // pause freezes every per-name countdown that uses them.
        if (GameManager.allowEntityMovement && alive && loaded) {
            timer += Time.deltaTime;
            kickedCooldown -= Time.deltaTime;
            swingingClawCooldown -= Time.deltaTime;
            if (useExperimentalGravitySystem) {
                // Gravity applied by hand. With gravityScale 3, gravityDir down and a deltaTime of
                // 0.02, vertical velocity changes by 2 × (-1) × 3 × 0.02 = -0.12 each frame.
                rb.velocity = rb.velocity + 2f*gravityDir*gravityScale*Time.deltaTime;
            }
            // Clearing the name makes this branch run once. The hatch sound plays after 0.25 s and
            // Kill runs after 1 s.
            if (entityName == "YoshiEgg") {
                entityName = "";
                Invoke("PlayHatchSound", 0.25f);
                Invoke("Kill", 1f);
            }
        }

        // Fuzzy, Flaptack and any object with MovingObjects skip everything below except the
        // terminal-velocity clamp.
        if (entityName is not "Fuzzy" and not "Flaptack" && GetComponent<MovingObjects>() == null) {
            if (alive && loaded) {
                lifetime += 1;
                if (rb != null) {
                    // While paused, position is locked and the animator is stopped. The
                    // constraints are released on the first frame that movement is allowed again.
                    if (!GameManager.allowEntityMovement) {
                        EnableMovement(false);
                        if (animator != null) {
                            animator.enabled = false;
                        }
                    }
                    else {
                        bCooldown -= Time.deltaTime;
                        EnableMovement(true);
                        // A kicked entity keeps its launch velocity rather than being set to vel.
                        // Normal walking resumes after a frame where vertical speed falls under
                        // 0.01.
                        if (kicked) {
                            if (Mathf.Abs(rb.velocity.y) < 0.01f) {
                                kicked = false;
                            }
                        }
                        else if (entityName == "Bullet") {
                            Vector3 rot = transform.rotation.eulerAngles;
                            if (metadata.Length != 0) {
                                if (metadata[0] != 0) {
                                    transform.rotation = Quaternion.Euler(rot + Vector3.forward*metadata[0]*Time.deltaTime);
                                }
                                else {
                                    Vector3 targetDir = GetClosestPlayer();
                                    targetDir = new Vector3(targetDir.x, targetDir.y, 0f);
                                    // The signed angle around z from the current velocity to the
                                    // player. A positive value means the player is
                                    // counter-clockwise, so the bullet turns +1° that frame, or by
                                    // the exact angle if it is under 1°.
                                    float angle = Vector3.SignedAngle(rb.velocity, targetDir, Vector3.forward);
                                    Debug.DrawRay(transform.position, targetDir, Color.red);
                                    if (Mathf.Abs(angle) < 1f) {
                                        transform.rotation = Quaternion.Euler(rot + new Vector3(0f, 0f, angle));
                                    }
                                    else if (angle < 0) {
                                        transform.rotation = Quaternion.Euler(rot + new Vector3(0f, 0f, -1f));
                                    }
                                    else {
                                        transform.rotation = Quaternion.Euler(rot + new Vector3(0f, 0f, 1f));
                                    }
                                }
                            }
                            rb.velocity = new Vector2(vel*Mathf.Cos(rot.z*(Mathf.PI/180)), vel*Mathf.Sin(rot.z*(Mathf.PI/180)));
                        }
                        else if (entityName == "SeekerBird") {
                            Vector3 targetDir = GetClosestPlayer();
                            targetDir = new Vector3(targetDir.x, targetDir.y, 0f);
                            Debug.DrawRay(transform.position, targetDir, Color.magenta);
                            rb.velocity = Vector3.Normalize(targetDir)*vel;
                            spriteRenderer.flipX = rb.velocity.x > 0;
                        }
                        else if (entityName == "Magic") {
                            rb.velocity = new Vector2(vel*Mathf.Cos(metadata[0]), -vel*Mathf.Sin(metadata[0]));
                        }
                        else {
                            // Default walkers only overwrite x velocity, so gravity and bounces
                            // keep control of y.
                            rb.velocity = new Vector2(vel, rb.velocity.y);
                        }
                        if (animator != null) {
                            animator.enabled = true;
                        }
                    }
                }

                // Bro reverses direction every 50 frames and keeps facing the closest player. From
                // these checks, a positive x scale counts as facing left.
                if (entityName == "Bro") {
                    if (lifetime % 50 == 0) vel *= -1;
                    Vector3 targetDir = GetClosestPlayer();
                    if (targetDir.x <= 0 && transform.localScale.x < 0) {
                        Flip();
                    }
                    else if (targetDir.x >= 0 && transform.localScale.x > 0) {
                        Flip();
                    }
                }
                else if (entityName is not "Flaptack" && wallCheck.Length != 0 && loaded) {
                    if (promptFlip) {
                        wallCheck[0].position = transform.position + wallCheckPositions[0];
                        wallCheck[1].position = transform.position + wallCheckPositions[1];
                        RaycastHit2D hit = Physics2D.Raycast(wallCheck[0].position, Vector3.left, 0.12f, groundMask);
                        if (hit.collider != null) {
                            // This is true only when vel is negative, so the entity flips only if
                            // it was moving into this wall.
                            if (vel != Mathf.Abs(vel)) {
                                Flip();
                            }
                            vel = Mathf.Abs(vel);
                            TriggerBlock(hit.collider.gameObject);
                        }
                        hit = Physics2D.Raycast(wallCheck[1].position, Vector3.right, 0.12f, groundMask);
                        if (hit.collider != null) {
                            if (vel != -Mathf.Abs(vel)) {
                                Flip();
                            }
                            vel = -Mathf.Abs(vel);
                            TriggerBlock(hit.collider.gameObject);
                        }
                        promptFlip = false;
                    }
                    else {
                        promptFlip = true;
                    }
                }
                else {
                    promptFlip = false;
                }

                // Edge detection runs only when vertical speed is under 0.1, so a jump or fall
                // does not count as an edge. It is skipped while the entity is held by a claw.
                if (GameManager.allowEntityMovement && wallCheck.Length > 2 && Mathf.Abs(rb.velocity.y) < 0.1f && physicsMode != "swingingClaw") {
                    RaycastHit2D hit = Physics2D.Raycast(wallCheck[2].position, Vector3.down, 1f, groundMask);
                    if (hit.collider == null) {
                        if (edgeAction == EdgeAction.Turn) {
                            Flip();
                            vel *= -1;
                        }
                        else if (edgeAction == EdgeAction.Jump && !edgeJumping) {
                            edgeJumping = true;
                            StartCoroutine(EdgeJump());
                        }
                    }
                }

                // For Koopa, metadata[0] is the shell countdown. A stomp sets it to 10, and while
                // it is positive the Koopa stands still. The animator's Recover parameter receives
                // it, and player contact treats values below 9.8 as a kickable shell.
                if (entityName == "Koopa") {
                    metadata[0] -= Time.deltaTime;
                    animator.SetFloat("Recover", metadata[0]);
                    if (metadata[0] > 0) {
                        rb.velocity = new Vector2(0, rb.velocity.y);
                    }
                }
                else if (entityName == "DryBones") {
                    metadata[0] -= Time.deltaTime;
                    animator.SetFloat("Recover", metadata[0]);
                    bVel = 0;
                    if (metadata[0] > 0) {
                        rb.velocity = new Vector2(0, rb.velocity.y);
                        if (metadata[0] < 1.5 && metadata[0] > 0.3) {
                            bVel = 3f;
                        }
                    }
                }
                else if (entityName == "Shell" || entityName == "SpinyShell") {
                    metadata[0] -= Time.deltaTime;
                }
                else if (entityName == "Goombuf") {
                    metadata[0] -= Time.deltaTime;
                    if (metadata[0] < 0.05 && metadata[1] == -1f) {
                        metadata[1] = 1f;
                        vel *= metadata[2];
                        metadata[0] = -10;
                    }
                    else if (metadata[0] > 0f) {
                        EnableMovement(false);
                    }
                    animator.SetBool("Attack", metadata[1] == 1f);
                }
                else if (entityName == "Galoomba") {
                    if (metadata[0] == 0f) {
                        metadata[0] = -Mathf.Abs(vel);
                    }
                    animator.SetFloat("Flip", timer);
                    if (vel == 0f) {
                        if (timer > 0f) {
                            vel = metadata[0];
                        }
                        else {
                            vel = 0f;
                        }
                    }
                    else if (timer < 0f) {
                        vel = 0f;
                    }
                }
                else if (entityName == "Hammer" && lifetime < 3) {
                    rb.velocity = new Vector2(vel, 14.7f);
                }
                else if (entityName == "GreenGoomba") {
                    metadata[0] -= Time.deltaTime;
                    if (metadata[0] < 0) {
                        if (GetClosestPlayer().x > 0 ^ vel > 0) {
                            vel *= -1;
                            Flip();
                        }
                        metadata[0] = 0.25f;
                    }
                }
                else if (entityName == "Magic" && GameManager.allowEntityMovement) {
                    transform.localScale += Time.deltaTime*new Vector3(metadata[1], metadata[1], 1f);
                    if (transform.localScale.x < 1) {
                        metadata[1] = 2;
                    }
                    else if (transform.localScale.x > 1.125) {
                        metadata[1] = -2;
                    }
                }
                else if (entityName == "Yoshi" && animator != null) {
                    animator.SetBool("Running", Mathf.Abs(rb.velocity.x) > 0.1f);
                }
                else if (entityName == "BladeShuriken" || entityName == "EmnekoLaser") {
                    rb.velocity = new Vector2(rb.velocity.x, 0);
                    if (physicsMode == "geyser"){
                        spawnPoint = transform.position;
                    }
                    else if (Mathf.Abs(transform.position.y - spawnPoint.y) > 0.1f) {
                        Kill();
                    }
                }
                else if (entityName == "SpikeBall" && GameManager.allowEntityMovement) {
                    Vector3 rot = transform.rotation.eulerAngles;
                    transform.rotation = Quaternion.Euler(rot + new Vector3(0f, 0f, vel*-100f*Time.deltaTime));
                    for (int i = 0; i <= 1; i++) {
                        RaycastHit2D hit = Physics2D.Raycast(wallCheck[i].position, Vector2.down, 0.75f, groundMask);
                        if (hit.collider != null) {
                            rb.gravityScale = 3.5f;
                        }
                    }
                    if (rb.gravityScale == 0) {
                        rb.velocity = rb.velocity.x*Vector2.right;
                    }
                }
                else if (entityName == "Spike" && GameManager.allowEntityMovement) {
                    metadata[0] -= Time.deltaTime;
                    if (metadata[0] > 1.8f) {
                        EnableMovement(false);
                    }
                    if (metadata[0] < -10f) {
                        EnableMovement(true);
                        GameObject sp = Instantiate(references[0], references[1].transform.position, Quaternion.identity);
                        sp.GetComponent<EntityController>().vel *= -vel/Mathf.Abs(vel);
                        sp.GetComponent<ThemeApplier>().ApplyTheme(GetComponent<ThemeApplier>().thisZone);
                        metadata[0] = 2f;
                        animator.SetBool("Throwing", false);
                    }
                    else if (metadata[0] < -5f) {
                        EnableMovement(false);
                    }
                    else if (metadata[0] > -5f && metadata[0] < 0f) {
                        animator.SetBool("Throwing", true);
                        metadata[0] = -9f;
                        OrientToPlayer(true);
                    }
                }
                else if (entityName == "HuckitCrab" && GameManager.allowEntityMovement) {
                    OrientToPlayer(false);
                    metadata[0] -= Time.deltaTime;
                    if (metadata[0] < 0f) {
                        animator.SetBool("Throwing", true);
                    }
                    if (metadata[0] < -1f) {
                        rb.velocity = rb.velocity.x*Vector2.right + 12f*Vector2.up;
                        GameObject sp = Instantiate(references[0], references[1].transform.position, Quaternion.identity);
                        sp.GetComponent<EntityController>().vel *= transform.localScale.x/Mathf.Abs(transform.localScale.x);
                        sp.GetComponent<ThemeApplier>().ApplyTheme(GetComponent<ThemeApplier>().thisZone);
                        sp.transform.localScale = transform.localScale;
                        metadata[0] = 3f;
                        animator.SetBool("Throwing", false);
                    }
                }
                else if (entityName == "Coconut" && GameManager.allowEntityMovement) {
                    Vector3 rot = transform.rotation.eulerAngles;
                    transform.rotation = Quaternion.Euler(rot + new Vector3(0f, 0f, vel*-100f*Time.deltaTime));
                    rb.velocity = rb.velocity.x*Vector2.right;
                }
                else if (entityName == "Lakitu" && GameManager.allowEntityMovement) {
                    OrientToPlayer(false);
                    if (timer > 3f) {
                        animator.SetBool("Throwing", true);
                    }
                    if (timer > 4f) {
                        GameObject sp = Instantiate(references[0], transform.position+Vector3.up, Quaternion.identity);
                        Vector3 targetDir = -GetClosestPlayer();
                        sp.GetComponent<EntityController>().vel *= targetDir.x/Mathf.Abs(targetDir.x);
                        sp.GetComponent<ThemeApplier>().ApplyTheme(GetComponent<ThemeApplier>().thisZone);
                        timer = 0;
                        animator.SetBool("Throwing", false);
                    }
                }
                else if (entityName == "DeepCheep" && GameManager.allowEntityMovement) {
                    if (references.Count == 0) {
                        float yPoint = spawnPoint.y + 0.5f*Mathf.Sin(timer*1.2f);
                        Vector3 pos = transform.position;
                        if (Mathf.Abs(pos.y - yPoint) <= Time.deltaTime) {
                            transform.position = new Vector3(pos.x, yPoint, pos.z);
                        }
                        else if (pos.y < yPoint) {
                            transform.position += Vector3.up*Time.deltaTime;
                        }
                        else {
                            transform.position += Vector3.down*Time.deltaTime;
                        }
                    }
                    else if (references[0].transform.position.y > transform.position.y) {
                        transform.position += Vector3.up*Time.deltaTime;
                        spawnPoint += Vector3.up*Time.deltaTime;
                    }
                    else {
                        transform.position += Vector3.down*Time.deltaTime;
                        spawnPoint += Vector3.down*Time.deltaTime;

                    }
                }
                else if (entityName == "SpinyCheepCheep" && GameManager.allowEntityMovement) {
                    if (references.Count == 0) {
                        rb.velocity = rb.velocity.x*Vector2.right;
                        float yPoint = spawnPoint.y;
                        Vector3 pos = transform.position;
                        if (Mathf.Abs(pos.y - yPoint) <= Time.deltaTime) {
                            transform.position = new Vector3(pos.x, yPoint, pos.z);
                        }
                        else if (pos.y < yPoint) {
                            transform.position += 0.5f*Vector3.up*Time.deltaTime;
                        }
                        else {
                            transform.position += 0.5f*Vector3.down*Time.deltaTime;
                        }

                        if (transform.position.x - spawnPoint.x > 3f) {
                            Vector3 temp = transform.localScale;
                            temp.x = Mathf.Abs(temp.x);
                            transform.localScale = temp;
                            vel = -Mathf.Abs(vel);
                        }
                        else if (transform.position.x - spawnPoint.x < -3f) {
                            Vector3 temp = transform.localScale;
                            temp.x = -Mathf.Abs(temp.x);
                            transform.localScale = temp;
                            vel = Mathf.Abs(vel);
                        }
                    }
                    else {
                        // While chasing, it flies at 2.5 × |vel| toward the closest player. Beyond
                        // 10 units it clears references and goes back to idle, which is the only
                        // way its chase ends.
                        OrientToPlayer(false);
                        Vector3 targetDir = GetClosestPlayer();
                        targetDir = new Vector3(targetDir.x, targetDir.y, 0f);
                        Debug.DrawRay(transform.position, targetDir, Color.magenta);
                        rb.velocity = Vector3.Normalize(targetDir)*2.5f*Mathf.Abs(vel);
                        if (targetDir.magnitude > 10){
                            references = new List<GameObject>();
                        }
                    }
                }
                else if (entityName == "RiverPlant") {
                    if (metadata[0] != 0) {
                        transform.position += Vector3.up/50*metadata[0];
                    }
                    // The child references[0] spins at 400° per second on a 10 s cycle. It bobs at
                    // height 1 for 4 s, rises to 6 over 1 s, bobs there for 4 s and falls back
                    // over 1 s. At timer 4.5, for example, its height is 1 + 5 × 0.5 = 3.5.
                    if (GameManager.allowEntityMovement && references[0] != null) {
                        Vector3 rot = references[0].transform.rotation.eulerAngles;
                        references[0].transform.rotation = Quaternion.Euler(rot + new Vector3(0f, 0f, -400f*Time.deltaTime));
                        if (timer < 4f) {
                            references[0].transform.localPosition = Vector3.up*(1f + 0.125f*Mathf.Sin(timer*10));
                        }
                        else if (timer < 5f) {
                            references[0].transform.localPosition = Vector3.up*(1f + 5*(timer-4));
                        }
                        else if (timer < 9f) {
                            references[0].transform.localPosition = Vector3.up*(6f + 0.125f*Mathf.Sin(timer*10));
                        }
                        else if (timer < 10f) {
                            references[0].transform.localPosition = Vector3.up*(6f - 5*(timer-9));
                        }
                        else {
                            timer = 0f;
                        }
                    }
                }
                else if (entityName == "Bob-omb" && GameManager.allowEntityMovement) {
                    if (metadata[0] == 0f) {
                        timer = 0f;
                    }
                    else if (timer > 4f) {
                        AudioManager.instance.PlaySound("Blaster");
                        if (references.Count != 0) {
                            Instantiate(references[0], transform.position, Quaternion.identity);
                        }
                        Destroy(gameObject);
                    }
                }
                else if (entityName == "Thwomp" && GameManager.allowEntityMovement) {
                    spriteRenderer.flipX = metadata[0] > 0;
                    animator.SetBool("Side", metadata[0] != 0);
                    if (metadata[2] == -1f) {
                        animator.SetInteger("State", 0);
                        // The Thwomp returns opposite to its attack at 0.3 of the attack speed
                        // until it passes spawnPoint on the attack axis. It then waits, nudged 0.1
                        // along the attack direction. With attack (0, -10), it rises at 3 units
                        // per second and stops once above its spawn y.
                        rb.velocity = new Vector2(-metadata[0], -metadata[1])*0.3f;
                        if ((metadata[0] < 0 && transform.position.x > spawnPoint.x) || (metadata[0] > 0 && transform.position.x < spawnPoint.x) || (metadata[1] < 0 && transform.position.y > spawnPoint.y) || (metadata[1] > 0 && transform.position.y < spawnPoint.y)){
                            rb.velocity = Vector2.zero;
                            metadata[2] = 0f;
                            transform.position += 0.1f*new Vector3(metadata[0], metadata[1], 0).normalized;
                        }
                    }
                    else if (metadata[2] == 1f) {
                        animator.SetInteger("State", 2);
                        rb.velocity += 5f*Time.deltaTime*new Vector2(metadata[0], metadata[1]);
                        if (Mathf.Abs(rb.velocity.x) > Mathf.Abs(metadata[0])) {
                            rb.velocity = new Vector2(metadata[0], rb.velocity.y);
                        }
                        if (Mathf.Abs(rb.velocity.y) > Mathf.Abs(metadata[1])) {
                            rb.velocity = new Vector2(rb.velocity.x, metadata[1]);
                        }
                        vel = rb.velocity.x;
                        timer = 0f;
                    }
                    else if (metadata[2] == 2f) {
                        vel = 0f;
                        rb.velocity = Vector2.zero;
                        if (timer > 2f) {
                            metadata[2] = -1f;
                        }
                    }
                    else if (metadata[2] == 0f) {
                        animator.SetInteger("State", 0);
                        GameObject[] players = GameObject.FindGameObjectsWithTag("Player");
                        foreach (GameObject p in players) {
                            if (metadata[1] < 0) {
                                if (Mathf.Abs(transform.position.x - p.transform.position.x) < 3f && transform.position.y > p.transform.position.y) {
                                    metadata[2] = 1f;
                                }
                                else if (Mathf.Abs(transform.position.x - p.transform.position.x) < 5f && transform.position.y > p.transform.position.y) {
                                    animator.SetInteger("State", 1);
                                }
                                else {
                                    animator.SetInteger("State", 0);
                                }
                            }
                            else if (metadata[0] != 0) {
                                if ((metadata[0] > 0 && p.transform.position.x - transform.position.x > 0 && p.transform.position.x - transform.position.x < 20f) || (metadata[0] < 0 && p.transform.position.x - transform.position.x < 0 && p.transform.position.x - transform.position.x > -20f)) {
                                    if (Mathf.Abs(transform.position.y - p.transform.position.y) < 2f) {
                                        metadata[2] = 1f;
                                    }
                                    else if (Mathf.Abs(transform.position.y - p.transform.position.y) < 4f) {
                                        animator.SetInteger("State", 1);
                                    }
                                    else {
                                        animator.SetInteger("State", 0);
                                    }
                                }
                                else {
                                    animator.SetInteger("State", 0);
                                }
                            }
                        }
                    }
                }
                
                // A geyser raises vertical speed by 120 per second up to 8 and halves horizontal
                // speed each frame. With a deltaTime of 0.02, -4 becomes -1.6.
                if (physicsMode == "geyser") {
                    float targetVel = rb.velocity.y;
                    if (targetVel < 8f) {
                        targetVel = Mathf.Min(8f, targetVel + 120f*Time.deltaTime);
                    }
                    rb.velocity = new Vector2(rb.velocity.x*0.5f, targetVel);
                }
                else if (physicsMode == "swingingClaw") {
                    transform.SetParent(swingingClaw.transform);
                    transform.localPosition = 0.875f*Vector3.down;
                    rb.velocity = Vector2.zero;
                }
            }
            else if(alive && !loaded){
                EnableMovement(false);
            }
        }
        // The terminal-velocity clamp runs whatever the name, loaded or alive state, as long as
        // the body has nonzero gravity. In water, -12 becomes -4.2.
        if (rb != null && rb.gravityScale != 0) {
            float limit = terminalVelocity;
            if (physicsMode == "water") {
                limit *= 0.35f;
            }
            if (rb.velocity.y < limit) {
                rb.velocity = new Vector2(rb.velocity.x, limit);
            }
        }
    }

    /// <summary>
    /// Flip is called on walls, edges, contacts and facing changes. Projectile-like names are
    /// destroyed here, with Fireball, Iceball and EmnekoLaser first spawning the effect
    /// references[1]. Otherwise only the x scale is mirrored, and callers reverse vel themselves.
    /// </summary>
    protected void Flip() {
        if (entityName == "Coconut") {
            Kill();
        }
        else if (entityName == "BladeShuriken") {
            AudioManager.instance.PlaySound("Bump");
            Kill();
        }
        else if (entityName == "Fireball" || entityName == "Iceball") {
            Instantiate(references[1], transform.position, Quaternion.identity);
            AudioManager.instance.PlaySound("Bump");
            Kill();
        }
        else if (entityName == "EmnekoLaser") {
            Instantiate(references[1], transform.position, Quaternion.identity);
            Kill();
        }
        else if (entityName == "SpikeBall") {
            AudioManager.instance.PlaySound("Knock");
            Kill();
        }
        // Ends a Goombuf charge by dividing vel by the multiplier applied in Update. Resetting
        // state 0 lets the Goombuf be alerted again.
        if (entityName == "Goombuf" && metadata[1] == 1) {
            metadata[1] = 0;
            vel /= metadata[2];
        }
        if (flip) {
            Vector3 tempScale = transform.localScale;
            tempScale.x *= -1;
            transform.localScale = tempScale;
        }
    }

    /// <summary>
    /// Turns the entity to face the closest player, using the convention that a positive x scale
    /// faces left. With turnVel set, vel is reversed as well, so movement follows facing.
    /// </summary>
    protected virtual void OrientToPlayer(bool turnVel) {
        Vector3 targetDir = GetClosestPlayer();
        if (targetDir.x <= 0 && transform.localScale.x < 0) {
            Flip();
            if (turnVel) vel *= -1;
        }
        else if (targetDir.x >= 0 && transform.localScale.x > 0) {
            Flip();
            if (turnVel) vel *= -1;
        }
    }

    /// <summary>
    /// EdgeJump stores vel and stands still for 1 s in animator state 1. It then launches at 2.5 ×
    /// the stored speed with y velocity 16 and enters state 3 after 0.2 s. Landing on layer 6 in
    /// state 3 divides vel by 2.5 again, and the coroutine stops early if the entity dies.
    /// </summary>
    protected IEnumerator EdgeJump() {
        float v = vel;
        animator.SetInteger("State", 1);
        vel = 0f;
        yield return new WaitForSeconds(1f);
        if (!alive) yield break;
        animator.SetInteger("State", 2);
        vel = 2.5f*v;
        rb.velocity = new Vector2(vel, 16f);
        yield return new WaitForSeconds(0.2f);
        if (!alive) yield break;
        animator.SetInteger("State", 3);
    }

    /// <summary>
    /// Forwards a hit to a BlockController, passing this entity as the hitter. Objects without one
    /// are ignored.
    /// </summary>
    private void TriggerBlock(GameObject b) {
        if (b.GetComponent<BlockController>() != null) {
            b.GetComponent<BlockController>().Trigger(gameObject);
        }
    }

    /// <summary>
    /// OnCollisionEnter2D handles first contact. An invincible player kills Entity and KO entities,
    /// and pickups (Powerup, 1up, Starman, Yoshi) are consumed. It also handles the death barrier,
    /// RiverPlant water counting and Thwomp impacts. Any block hit is then triggered.
    /// </summary>
    protected virtual void OnCollisionEnter2D(Collision2D collider) {
        GameObject g = collider.gameObject;
        if (g.tag == "Player") {
            // The return skips TriggerBlock for an entity killed by an invincible player.
            if (alive && (tag == "Entity" || tag == "KO") && g.GetComponent<PlayerBehavior>().invincibility > 0) {
                EnableMovement(false);
                AudioManager.instance.PlaySound("Knock");
                DropTimers();
                Die();
                return;
            }
            else if (entityName == "Powerup" && alive) {
                // metadata[0] is the powerup id passed to the player. The time bonus is dropped
                // when the player already has a powerup and either that powerup is above 1 or the
                // id is 1. For example, player 2 with any id drops it, player 1 with id 1 drops
                // it, and player 0 never does.
                if (g.GetComponent<PlayerBehavior>().powerup > 1 || metadata[0] == 1) {
                    if (g.GetComponent<PlayerBehavior>().powerup > 0) {
                        DropTimers();
                    }
                }
                g.GetComponent<PlayerBehavior>().Powerup((int)metadata[0]);
                alive = false;
                Destroy(gameObject);
            }
            else if (entityName == "1up" && alive) {
                FindObjectOfType<LevelManager>().GrantPowerup();
                alive = false;
                Destroy(gameObject);
            }
            else if (entityName == "Starman") {
                AudioManager.bgmDefault = false;
                AudioManager.instance.PlaySound("Star");
                g.GetComponent<PlayerBehavior>().GainInvincibility();
                alive = false;
                Destroy(gameObject);
            }
            else if (entityName == "Yoshi") {
                // Yoshi is mounted only by an unmounted player falling faster than 1.5.
                if (g.GetComponent<Rigidbody2D>().velocity.y < -1.5f && g.GetComponent<PlayerBehavior>().mount == null) { 
                    g.GetComponent<PlayerBehavior>().Mount("Yoshi");
                    alive = false;
                    Destroy(gameObject);
                }
            }
            else if (alive && entityName == "Robokoopa") {
                if (IsStompedBy(g)) {
                    g.GetComponent<PlayerBehavior>().Bounce(1f);
                    AudioManager.instance.PlaySound("Stomp");
                }
                else {
                    g.GetComponent<PlayerBehavior>().TakeDamage();
                }
            }
        }
        else if (g.tag == "DeathBarrier") {
            // Touching a death barrier removes the entity at once. Because it goes through
            // DieAfterTime, a drop is still spawned.
            StartCoroutine(DieAfterTime(0f));
        }
        else if (collider.gameObject.layer == 4 && entityName == "RiverPlant" && alive) {
            metadata[0] += 1;
        }
        else if (collider.gameObject.layer == 6 && entityName == "Thwomp") {
            if (metadata[2] == -1) {
                metadata[2] = 0;
                transform.position += 0.1f*new Vector3(metadata[0], metadata[1], 0).normalized;
            }
            else if (metadata[2] > 0) {
                CloudPlatform cloud;
                if (g.gameObject.TryGetComponent<CloudPlatform>(out cloud)) {
                    cloud.DestroyCloud();
                }
                if (metadata[2] == 1) {
                    AudioManager.instance.PlaySound("Thwomp");
                }
                metadata[2] = 2;
            }
        }
        TriggerBlock(g);
    }

    /// <summary>
    /// OnCollisionStay2D runs on every physics step of contact, so stomps, damage, kicks, bounces
    /// and entity-to-entity turns are decided here. The player branches use IsStompedBy and whether
    /// the player is mounted on Yoshi.
    /// </summary>
    protected virtual void OnCollisionStay2D(Collision2D collider) {
        // Touching layer 4 calls EnterWater(true) every step. Its mode check applies the slowdown
        // only on the first call.
        if (collider.gameObject.layer == 4) {
            EnterWater(true);
        }
        if (alive) {
            GameObject g = collider.gameObject;
            if (g.tag == "Player") {
                if ((tag == "Entity" || tag == "KO") && g.GetComponent<PlayerBehavior>().invincibility > 0) {
                    EnableMovement(false);
                    AudioManager.instance.PlaySound("Knock");
                    DropTimers();
                    Die();
                    return;
                }
                else if (entityName == "Magic" || entityName == "SpikeBall" || entityName.Contains("Cheep") || entityName == "Hazard" || entityName == "Thwomp") {
                    g.GetComponent<PlayerBehavior>().TakeDamage();
                }
                else if (entityName == "Spiny" || entityName == "Fuzzy" || entityName == "RiverPlant" || entityName == "SpinyEgg" || entityName == "PiranhaPlant") {
                    if (IsStompedBy(g) && g.GetComponent<PlayerBehavior>().mount == "Yoshi") {
                        StompedByYoshi(g.GetComponent<PlayerBehavior>(), false);
                    }
                    else {
                        g.GetComponent<PlayerBehavior>().TakeDamage();
                    }
                }
                else if (entityName == "Bro" || entityName == "Spike" || entityName == "Coconut" || entityName == "HuckitCrab" || entityName == "Lakitu" || entityName == "Tweeter" || entityName == "ShyGuy") {
                    if (IsStompedBy(g)) {
                        EnableMovement(false);
                        if (g.GetComponent<PlayerBehavior>().mount == "Yoshi") {
                            StompedByYoshi(g.GetComponent<PlayerBehavior>());
                            Kill();
                        }
                        else {
                            StompedBy(g.GetComponent<PlayerBehavior>());
                            Die();
                        }                        
                        DropTimers();
                    }
                    else {
                        g.GetComponent<PlayerBehavior>().TakeDamage();
                    }
                }
                else if (entityName == "Goomba" || entityName == "Goombuf" || entityName == "GreenGoomba" || entityName == "BoneGoomba") {
                    if (IsStompedBy(g)) {
                        if (g.GetComponent<PlayerBehavior>().mount == "Yoshi") {
                            StompedByYoshi(g.GetComponent<PlayerBehavior>());
                            StartCoroutine(DieAfterTime(0f));
                        }
                        else {
                            StompedBy(g.GetComponent<PlayerBehavior>());
                            StartCoroutine(DieAfterTime(0.5f));
                        }
                        EnableMovement(false);
                        DropTimers();
                        animator.SetTrigger("Stomped");
                    }
                    else {
                        g.GetComponent<PlayerBehavior>().TakeDamage();
                    }
                }
                else if (entityName == "Galoomba") {
                    if (IsStompedBy(g) && g.GetComponent<PlayerBehavior>().mount == "Yoshi") {
                        StompedByYoshi(g.GetComponent<PlayerBehavior>());
                        StartCoroutine(DieAfterTime(0f));
                        EnableMovement(false);
                        DropTimers();
                    }
                    else if (IsStompedBy(g) && g.GetComponent<PlayerBehavior>().IsHeavyAttacking()) {
                        StompedBy(g.GetComponent<PlayerBehavior>());
                        DropTimers();
                        Die();
                    }
                    else if (timer >= 0f) {
                        if (IsStompedBy(g)) {
                            StompedBy(g.GetComponent<PlayerBehavior>());
                            ResetKickedCooldown();
                            timer = -10f;
                        }
                        else {
                            g.GetComponent<PlayerBehavior>().TakeDamage();
                        }
                    }
                    else if (kickedCooldown < 0f) {
                        timer = -10f;
                        Kicked(g);
                    }
                }
                else if (entityName == "Bullet" || entityName == "SeekerBird") {
                    if (IsStompedBy(g)) {
                        if (g.GetComponent<PlayerBehavior>().mount == "Yoshi") {
                            StompedByYoshi(g.GetComponent<PlayerBehavior>());
                            StartCoroutine(DieAfterTime(0f));
                        }
                        else {
                            StompedBy(g.GetComponent<PlayerBehavior>());
                            rb.gravityScale = 6f;
                            vel = 0f;
                            Destroy(transform.Find("PlayerCollision").gameObject);
                            Destroy(transform.Find("EntityCollision").gameObject);
                            Destroy(GetComponent<Collider2D>());
                            StartCoroutine(DieAfterTime(10f));
                        }
                        alive = false;
                        DropTimers();
                    }
                    else {
                        g.GetComponent<PlayerBehavior>().TakeDamage();
                    }
                }
                else if (entityName == "Koopa" && lifetime > 10) {
                    if (metadata[0] < 0) {
                        if (IsStompedBy(g)) {
                            if (g.GetComponent<PlayerBehavior>().mount == "Yoshi") {
                                StompedByYoshi(g.GetComponent<PlayerBehavior>());
                                StartCoroutine(DieAfterTime(0f));
                            }
                            else if (g.GetComponent<PlayerBehavior>().IsHeavyAttacking()) {
                                StompedBy(g.GetComponent<PlayerBehavior>());
                                DropTimers();
                                Die();
                            }
                            else {
                                StompedBy(g.GetComponent<PlayerBehavior>());
                                animator.SetTrigger("Stomped");
                                metadata[0] = 10;
                            }
                            DropTimers();
                        }
                        else {
                            g.GetComponent<PlayerBehavior>().TakeDamage();
                        }
                    }
                    else if (metadata[0] < 9.80f) {
                        AudioManager.instance.PlaySound("Knock");
                        GameObject shell = Instantiate(references[0], transform.position, new Quaternion(0,0,0,0));
                        float velMag = Mathf.Abs(shell.GetComponent<EntityController>().vel);
                        shell.GetComponent<EntityController>().vel = g.transform.position.x < transform.position.x ? velMag : -velMag;
                        shell.GetComponent<EntityController>().metadata[0] = 0.5f;
                        shell.GetComponent<ThemeApplier>().ApplyTheme(GetComponent<ThemeApplier>().thisZone);
                        alive = false;
                        Destroy(gameObject);
                    }
                }
                else if (entityName == "Paratroopa") {
                    if (IsStompedBy(g)) {
                        if (g.GetComponent<PlayerBehavior>().mount == "Yoshi") {
                            StompedByYoshi(g.GetComponent<PlayerBehavior>());
                            StartCoroutine(DieAfterTime(0f));
                            DropTimers();
                        }
                        else if (g.GetComponent<PlayerBehavior>().IsHeavyAttacking()) {
                            StompedBy(g.GetComponent<PlayerBehavior>());
                            DropTimers();
                            Die();
                        }
                        else {
                            StompedBy(g.GetComponent<PlayerBehavior>());
                            GameObject koopa = Instantiate(references[0], transform.position, new Quaternion(0,0,0,0));
                            koopa.GetComponent<EntityController>().vel = Mathf.Abs(koopa.GetComponent<EntityController>().vel)*Mathf.Abs(vel)/vel;
                            koopa.transform.localScale = transform.localScale;
                            koopa.GetComponent<ThemeApplier>().ApplyTheme(GetComponent<ThemeApplier>().thisZone);
                            Destroy(gameObject);
                        }
                        alive = false;
                    }
                    else {
                        g.GetComponent<PlayerBehavior>().TakeDamage();
                    }
                }
                // A Shell past its grace time reacts to a Yoshi stomp by being removed and to a
                // heavy stomp by dying. A plain stomp swaps it back into a references[0] Koopa
                // with countdown 10, so it starts retreated and recovers in Update. Side contact
                // hurts the player.
                if (entityName == "Shell" && metadata[0] < 0) {
                    if (IsStompedBy(g)) {
                        if (g.GetComponent<PlayerBehavior>().mount == "Yoshi") {
                            StompedByYoshi(g.GetComponent<PlayerBehavior>());
                            StartCoroutine(DieAfterTime(0f));
                        }
                        else if (g.GetComponent<PlayerBehavior>().IsHeavyAttacking()) {
                            StompedBy(g.GetComponent<PlayerBehavior>());
                            DropTimers();
                            Die();
                        }
                        else {
                            StompedBy(g.GetComponent<PlayerBehavior>());
                            GameObject koopa = Instantiate(references[0], transform.position, transform.rotation);
                            koopa.GetComponent<EntityController>().metadata[0] = 10;
                            koopa.GetComponent<ThemeApplier>().ApplyTheme(GetComponent<ThemeApplier>().thisZone);
                            alive = false;
                            Destroy(gameObject);
                        }
                    }
                    else {
                        g.GetComponent<PlayerBehavior>().TakeDamage();
                    }
                }
                else if (entityName == "SpinyShell" && metadata[0] < 0) {
                    if (IsStompedBy(g) && g.GetComponent<PlayerBehavior>().mount == "Yoshi") {
                        StompedByYoshi(g.GetComponent<PlayerBehavior>(), false);
                    }
                    else {
                        g.GetComponent<PlayerBehavior>().TakeDamage();
                    }
                }
                else if (entityName == "DryBones" && lifetime > 10) {
                    if (metadata[0] < 0) {
                        if (IsStompedBy(g)) {
                            g.GetComponent<PlayerBehavior>().Bounce(1f);
                            g.GetComponent<PlayerBehavior>().jumpCombo += 1;
                            DropTimers();
                            AudioManager.instance.PlaySound("DryBones");
                            metadata[0] = 10;
                        }
                        else {
                            g.GetComponent<PlayerBehavior>().TakeDamage();
                        }
                    }
                }
                else if (entityName == "Robokoopa") {
                    if (IsStompedBy(g)) {
                        g.GetComponent<PlayerBehavior>().Bounce(1f);
                        AudioManager.instance.PlaySound("Stomp");
                    }
                    else {
                        g.GetComponent<PlayerBehavior>().TakeDamage();
                    }
                }
                else if (entityName == "Bob-omb") {
                    if (metadata[0] == 0f) {
                        if (IsStompedBy(g)) {
                            StompedBy(g.GetComponent<PlayerBehavior>());
                            vel = 0;
                            metadata[0] = 1f;
                            animator.SetBool("Lit", true);
                            ResetKickedCooldown();
                        }
                        else {
                            g.GetComponent<PlayerBehavior>().TakeDamage();
                        }
                    }
                    else if (kickedCooldown < 0f) {
                        Kicked(g);
                    }
                }
            }
            // Contact between two loaded Entity-tagged objects: SeekerBird turns 5° per step, and
            // a kicked entity kills the other. Otherwise the entity turns away, flipping only if
            // it is moving toward the other.
            if (g.tag == "Entity" && loaded && tag == "Entity" && entityName != "Thwomp") {
                if (entityName == "SeekerBird") {
                    Vector3 rot = transform.rotation.eulerAngles;
                    transform.rotation = Quaternion.Euler(rot + new Vector3(0f, 0f, 5f));
                }
                else if (kicked && g.GetComponent<EntityController>() != null) {
                    EntityController ec = g.GetComponent<EntityController>();
                    AudioManager.instance.PlaySound("Knock");
                    ec.DropTimers();
                    ec.Die();
                }
                else if (transform.position.x > g.transform.position.x) {
                    if (vel < 0) {
                        Flip();
                        vel *= -1;
                    }
                } 
                else {
                    if (vel > 0) {
                        Flip();
                        vel *= -1;
                    }
                }
            }
            // A bounce on a layer 6 object below needs a nonzero bVel and an expired cooldown.
            // Tweeter counts bounces in metadata[0]: after 1, 2 and 3 the next bounce is 3.5, and
            // the 4th resets the count to 0 and the next bounce is 8.
            if (g.layer == 6) {
                if (bVel != 0 && g.transform.position.y < transform.position.y && bCooldown <= 0) {
                    rb.velocity = new Vector2(rb.velocity.x, bVel);
                    bCooldown = 0.2f;
                    if (entityName == "Tweeter") {
                        metadata[0] += 1;
                        if (metadata[0]%4 == 0) {
                            metadata[0] = 0;
                            bVel = 8;
                        }
                        else {
                            bVel = 3.5f;
                        }
                    }
                }
                // The post-increment compares before adding, so on the third physics step touching
                // layer 6 (values 0, 1, 2) the Iceball spawns references[1] and is killed.
                if (entityName == "Iceball") {
                    if (metadata[2]++ > 1) {
                        Instantiate(references[1], transform.position, transform.rotation);
                        Kill();
                    }
                }
                else if (entityName == "SpikeBall") {
                    rb.gravityScale = 3.5f;
                }
                else if (entityName == "SpinyEgg") {
                    GameObject spiny = Instantiate(references[0], transform.position, Quaternion.identity);
                    spiny.GetComponent<EntityController>().vel = -(spiny.GetComponent<EntityController>().vel*vel/Mathf.Abs(vel));
                    if (spiny.GetComponent<EntityController>().vel > 0) {
                        spiny.GetComponent<EntityController>().Flip();
                    }
                    spiny.GetComponent<ThemeApplier>().ApplyTheme(GetComponent<ThemeApplier>().thisZone);
                    Kill();
                }
                // State 3 is set by EdgeJump 0.2 s after launch. Landing in that state undoes the
                // 2.5× boost and allows another edge jump.
                if (edgeAction == EdgeAction.Jump && animator.GetInteger("State") == 3) {
                    vel /= 2.5f;
                    animator.SetInteger("State", 0);
                    edgeJumping = false;
                }
            }
            // Any KO-tagged object kills a loaded entity on contact, except a Thwomp.
            if (g.tag == "KO" && loaded && !(entityName == "Thwomp")) {
                AudioManager.instance.PlaySound("Knock");
                DropTimers();
                Die();
            }
            // A block bumped from more than 0.9 units below this entity pops an Object up with y
            // velocity 2. It kills an Entity other than a Thwomp, and lights and kicks a Bob-omb
            // instead.
            if (g.tag == "BumpedBlock" && transform.position.y > g.transform.position.y + 0.9f) {
                if (tag == "Object") {
                    rb.velocity = new Vector2(rb.velocity.x, 2f);
                }
                else if (tag == "Entity" && !(entityName == "Thwomp")) {
                    if (entityName == "Bob-omb") {
                        metadata[0] = 1;
                        animator.SetBool("Lit", true);
                        vel = 0;
                        Kicked(g);
                    }
                    else {
                        AudioManager.instance.PlaySound("Knock");
                        DropTimers();
                        Die();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Leaving a layer 6 object below clears the bounce cooldown. Leaving layer 4 lowers the
    /// RiverPlant contact count, or restores default physics for any other name.
    /// </summary>
    private void OnCollisionExit2D(Collision2D collider) {
        GameObject g = collider.gameObject;
        if (g.layer == 6 && bVel != 0 && g.transform.position.y < transform.position.y) {
            bCooldown = 0;
        }
        if (collider.gameObject.layer == 4) {
            if (entityName == "RiverPlant" && alive) {
                metadata[0] -= 1;
            }
            else {
                EnterWater(false);
            }
        }
    }

    /// <summary>
    /// OnTriggerEnter2D handles enemy projectiles hitting players, detection by PlayerPoint
    /// objects, hits from player projectiles and melee, and swinging-claw grabs.
    /// </summary>
    protected virtual void OnTriggerEnter2D(Collider2D collider) {
        GameObject g = collider.gameObject;
        if (g.tag == "Player") {
            if (tag == "EnemyProjectile") {
                PlayerBehavior player = g.GetComponent<PlayerBehavior>();
                if (player != null) {
                    // A crouching player with the Hammer powerup knocks an enemy projectile away
                    // instead of being hurt.
                    if (player.powerup == (int)Utils.Powerup.Hammer && player.crouch) {
                        Die();
                    }
                    else {
                        player.TakeDamage();
                    }
                }
            }
        }
        else if (g.tag == "PlayerPoint") {
            // An idle Goombuf (metadata[1] 0) whose countdown has run out spawns references[0] and
            // enters the alerted state that Update turns into a charge. DeepCheep and
            // SpinyCheepCheep start chasing by storing the PlayerPoint.
            if (entityName == "Goombuf" && metadata[0] < 0 && metadata[1] == 0 && alive && GameManager.allowEntityMovement) {
                Instantiate(references[0], transform.position, transform.rotation);
                animator.SetTrigger("Alert");
                AudioManager.instance.PlaySound("Alert");
                metadata[1] = -1f;
                metadata[0] = 0.6f;
            }
            else if ((entityName == "DeepCheep" || entityName == "SpinyCheepCheep") && !references.Contains(g)) {
                references.Add(g);
            }
        }
        else if ((tag == "Entity" || tag == "KO") && (g.tag == "PlayerProjectile" || g.tag == "PlayerMelee")) {
            // An immune entity returns before the projectile is consumed, so the projectile keeps
            // going.
            if (immuneToProjectiles) return;
            EntityController ec = g.GetComponent<EntityController>();
            // The player's projectile is consumed on hit, except a Hammer, which passes through.
            if (ec != null && ec.entityName != "Hammer") {
                ec.Kill();
            }
            if (entityName == "Bob-omb") {
                metadata[0] = 1;
                animator.SetBool("Lit", true);
                vel = 0;
                Kicked(g);
            }
            else if (ec != null && ec.entityName == "Fireball") {
                if (!immuneToFire) {
                    DropTimers();
                    AudioManager.instance.PlaySound("Knock");
                    Die();
                }
            }
            else if (ec != null && ec.entityName == "Iceball") {
                // The freeze prefab comes from the Iceball's references[2].
                if (!immuneToIce) {
                    Freeze(g.GetComponent<EntityController>().references[2]);
                }
            } else {
                DropTimers();
                AudioManager.instance.PlaySound("Knock");
                Die();
            }
        }
        else if (grabbable && swingingClawCooldown < 0f && g.GetComponent<SwingingClaw>() != null) {
            SwingingClaw claw = g.GetComponent<SwingingClaw>();
            // A grab needs the entity to be grabbable, its cooldown expired, it not already held,
            // and the claw empty with its own grabDelay expired.
            if (swingingClawCooldown < 0f && physicsMode != "swingingClaw" && claw.occupant == null && claw.grabDelay < 0f) {
                physicsMode = "swingingClaw";
                swingingClaw = claw;
                claw.Grab(gameObject);
            }
        }
    }

    /// <summary>
    /// OnTriggerStay2D keeps loaded set inside loader zones, lets entities with gravity ride moving
    /// platforms by parenting to them, kills Entity-tagged objects in explosions and switches to
    /// geyser physics.
    /// </summary>
    protected virtual void OnTriggerStay2D(Collider2D collider) {
        if (collider.gameObject.tag == "EntityLoader") {
            loaded = true;
            inLoadZone = true;
        }
        else if (collider.gameObject.tag == "MovingPlatform" && entityName != "Thwomp" && rb != null && rb.gravityScale != 0) {
            transform.SetParent(collider.transform);
            onGlobalGround = true;
            loaded = true;
        }
        else if (collider.gameObject.tag == "Explosion" && tag == "Entity") {
            DropTimers();
            AudioManager.instance.PlaySound("Knock");
            Die();
        }
        else if (collider.gameObject.tag == "Geyser") {
            // Water is left first so that its speed and gravity scaling is undone. If the mode
            // changed to geyser first, a later EnterWater(false) would not restore them.
            if (physicsMode == "water") {
                EnterWater(false);
            }
            physicsMode = "geyser";
        }
    }

    /// <summary>
    /// OnTriggerExit2D unloads entities that leave a loader zone and schedules LeaveSubarea on
    /// leaving layer 13. It also detaches from a moving platform, ends DeepCheep's chase and ends
    /// geyser physics.
    /// </summary>
    private void OnTriggerExit2D(Collider2D collider) {
        GameObject g = collider.gameObject;
        if (g.tag == "EntityLoader") {
            if (!alwaysLoaded && !onGlobalGround) {
                loaded = false;
                // Projectiles, Magic and Coconut are removed rather than parked when they leave
                // the loaded area.
                if (tag == "PlayerProjectile" || tag == "EnemyProjectile" || entityName == "Magic" || entityName == "Coconut") {
                    Kill();
                }
            }
            inLoadZone = false;
        }
        else if (g.layer == 13) {
            Invoke("LeaveSubarea", 0.1f);
        }
        else if (g.tag == "MovingPlatform" && transform.parent == g.transform) {
            transform.SetParent(null);
            onGlobalGround = false;
        }
        else if (g.tag == "PlayerPoint") {
            if (entityName == "DeepCheep" && references.Contains(g)) {
                references.Remove(g);
            }
        }
        else if (collider.gameObject.tag == "Geyser") {
            physicsMode = "default";
        }
    }

    /// <summary>
    /// Runs 0.1 s after the entity leaves a layer 13 trigger. A living Cheep or Bullet that is not
    /// frozen is destroyed directly, so no drop is spawned.
    /// </summary>
    protected virtual void LeaveSubarea() {
        if (alive && !frozen) {
            if (entityName.Contains("Cheep") || entityName == "Bullet") {
                Destroy(gameObject);
            }
        }
    }
    /// <summary>
    /// Returns the offset from this entity to the nearest Player-tagged object. With no players it
    /// returns (9999, 9999, 0), about 14,141 units long, and any player farther than that is
    /// ignored.
    /// </summary>
    protected Vector3 GetClosestPlayer() {
        GameObject[] players = GameObject.FindGameObjectsWithTag("Player");
        Vector3 targetDir = new Vector3(9999, 9999, 0);
        foreach (GameObject p in players) {
            if ((transform.position - p.transform.position).magnitude < targetDir.magnitude) {
                targetDir = p.transform.position - transform.position;
            }
        }
        return targetDir;
    }

    /// <summary>
    /// Counts as a stomp when the other object's pivot is more than 0.25 above this one's, or when
    /// it falls faster than 1 while no more than 0.25 below. With this at y 0, a player at y 0.1
    /// falling at -3 counts. The other object must have a Rigidbody2D.
    /// </summary>
    protected bool IsStompedBy(GameObject o) {
        bool overlap = o.transform.position.y > transform.position.y + 0.25;
        bool falling = o.GetComponent<Rigidbody2D>().velocity.y < -1f && o.transform.position.y > transform.position.y - 0.25;
        return overlap || falling;
    }

    /// <summary>
    /// Plays a sound that depends on whether the player is heavy attacking, bounces the player and
    /// raises the combo. timeDrop then grows by floor(jumpCombo/2), so a combo of 5 adds 2 seconds.
    /// </summary>
    protected virtual void StompedBy(PlayerBehavior player) {
        if (player.IsHeavyAttacking()) {
            AudioManager.instance.PlaySound("Knock");
        }
        else {
            AudioManager.instance.PlaySound("Stomp");
        }
        player.Bounce(1f);
        player.jumpCombo += 1;
        timeDrop += Mathf.Floor(player.jumpCombo/2);
    }

    /// <summary>
    /// Callers pass false for entities that survive a Yoshi stomp, so they add no combo or time. It
    /// spawns the PlayerPrefabs hit cloud one unit below the player and the Yoshi stomp effect at
    /// this entity.
    /// </summary>
    protected void StompedByYoshi(PlayerBehavior player, bool incrementCombo = true) {
        AudioManager.instance.PlaySound("Stomp");
        player.Bounce(1f);
        if (incrementCombo) {
            player.jumpCombo += 1;
            timeDrop += Mathf.Floor(player.jumpCombo/2);
        }
        Instantiate(FindObjectOfType<PlayerPrefabs>().hitCloud, player.transform.position + Vector3.down, transform.rotation);
        Instantiate(FindObjectOfType<PlayerPrefabs>().yoshiStomp, transform.position, transform.rotation);
    }

    /// <summary>
    /// Water scales vel by 0.6, gravity by 0.4 and bVel by 0.7, and leaving divides them back. The
    /// physicsMode checks apply each step once, so vel 2 becomes 1.2 and then 2 again however often
    /// OnCollisionStay2D calls this.
    /// </summary>
    protected void EnterWater(bool inWater) {
        if (inWater) {
            if (physicsMode == "default") {
                vel *= 0.6f;
                rb.gravityScale = rb.gravityScale*0.4f;
                bVel *= 0.7f;
            }
            physicsMode = "water";
        }
        else {
            if (physicsMode == "water") {
                vel /= 0.6f;
                rb.gravityScale = rb.gravityScale/0.4f;
                bVel /= 0.7f;
            }
            physicsMode = "default";
        }
    }

    /// <summary>
    /// With enable, only rotation is frozen. Without it, position is also locked, and the animator
    /// stops only during a global pause, so local holds such as Goombuf or Spike waits keep
    /// animating.
    /// </summary>
    protected void EnableMovement(bool enable) {
        if (rb == null) return;
        if (enable) {
            rb.constraints = RigidbodyConstraints2D.FreezeRotation;
            if (animator != null) animator.speed = 1f;
        }
        else {
            rb.constraints = RigidbodyConstraints2D.FreezePositionX | RigidbodyConstraints2D.FreezePositionY | RigidbodyConstraints2D.FreezeRotation;
            if (animator != null && !GameManager.allowEntityMovement) animator.speed = 0f;
        }
    }

    /// <summary>
    /// An entity that does not die from freezing is replaced visually by a freeze prefab copying
    /// its sprite and facing, which keeps a reference back to it. The entity itself is moved a
    /// million units down rather than destroyed. A RiverPlant first drops its child.
    /// </summary>
    public void Freeze(GameObject f) {
        DropTimers();
        if (!dieWhenFrozen) {
            if (entityName == "RiverPlant" && references[0] != null) {
                references[0].GetComponent<Rigidbody2D>().gravityScale = 1.5f;
                references[0].transform.SetParent(null);
                references[0] = null;
            }
            frozen = true;
            GameObject freeze = Instantiate(f, transform.position, transform.rotation);
            freeze.GetComponent<FrozenEnemy>().enemy.sprite = spriteRenderer.sprite;
            float sign = transform.localScale.x/Mathf.Abs(transform.localScale.x);
            freeze.GetComponent<FrozenEnemy>().enemy.transform.localScale = new Vector3(sign, 1f, 1f);
            freeze.GetComponent<FrozenEnemy>().reference = gameObject;
            transform.position -= Vector3.up*1000000;
            AudioManager.instance.PlaySound("Freeze");
        }
        else {
            Kill();
        }
    }

    /// <summary>
    /// Pays the time bonus only in the "infinity" gamemode and only when a SpawnBonusParticle is
    /// present. Zeroing timeDrop makes later calls pay nothing.
    /// </summary>
    public void DropTimers() {
        SpawnBonusParticle bp = GetComponent<SpawnBonusParticle>();
        if (GameManager.gamemode == "infinity" && bp != null && timeDrop > 0) {
            GameManager.timer += timeDrop;
            bp.Particle();
            timeDrop = 0f;
        }
    }

    /// <summary>
    /// BrosController loops while alive. Every 1.25 to 2.5 s, if the Bro is loaded and unpaused, it
    /// throws references[0] from one unit above, tagged EnemyProjectile, with vel multiplied by
    /// -sign(x scale). A positive scale therefore throws a prefab with positive speed to the left.
    /// </summary>
    IEnumerator BrosController(){
        while(alive){
            yield return new WaitForSeconds(Random.Range(1.25f, 2.5f));
            if (alive && loaded && GameManager.allowEntityMovement) {
                animator.SetBool("Throw", true);
                yield return new WaitForSeconds(0.2f);
                GameObject projectile = Instantiate(references[0], transform.position + Vector3.up, transform.rotation);
                projectile.tag = "EnemyProjectile";
                projectile.transform.localScale = transform.localScale;
                EntityController ec = projectile.GetComponent<EntityController>();
                if (ec != null) {
                    ec.vel *= -transform.localScale.x/Mathf.Abs(transform.localScale.x);
                    switch (ec.entityName) {
                        case "Hammer":
                            AudioManager.instance.PlaySound("Hammer");
                            break;
                        case "Iceball":
                            AudioManager.instance.PlaySound("Iceball");
                            break;
                        default:
                            AudioManager.instance.PlaySound("Fireball");
                            break;
                    }
                }
                animator.SetBool("Throw", false);
            }
        }
    }

    private void PlayHatchSound() {
        AudioManager.instance.PlaySound("Hatch");
    }

    /// <summary>
    /// Kicked launches the entity at (±8, 7.5) away from the kicker. If the kicker is a player
    /// moving the same way, 12% of its xVel is added, so xVel 5 gives 8.6.
    /// </summary>
    private void Kicked(GameObject o) {
        kicked = true;
        ResetKickedCooldown();
        AudioManager.instance.PlaySound("Knock");
        if (o.transform.position.x < transform.position.x) {
            rb.velocity = new Vector2(8, 7.5f);
        }
        else {
            rb.velocity = new Vector2(-8, 7.5f);
        }
        PlayerBehavior p;
        if (o.TryGetComponent<PlayerBehavior>(out p) && p.xVel*rb.velocity.x > 0) {
            rb.velocity += Vector2.right*p.xVel*0.12f;
        }
    }

    /// <summary>
    /// Sets the 0.15 s kick cooldown, which stops the contact that caused a stomp or kick from
    /// immediately kicking again.
    /// </summary>
    private void ResetKickedCooldown() {
        kickedCooldown = 0.15f;
    }

    /// <summary>
    /// Die knocks a living entity off the screen: it unlocks movement, rotates it, makes it dynamic
    /// with y velocity 15 and gravity 3.5, and removes any hinge. DieAfterTime(4) strips its
    /// colliders so it falls through the level, and destroys it after 4 s.
    /// </summary>
    public virtual void Die() {
        if (alive) {
            if (entityName == "RiverPlant" && references[0] != null) {
                references[0].GetComponent<Rigidbody2D>().gravityScale = 1.5f;
                references[0].transform.SetParent(null);
            }
            EnableMovement(true);
            transform.rotation = new Quaternion(0f, 0f, 180, 0f);
            rb.bodyType = RigidbodyType2D.Dynamic;
            rb.velocity = new Vector2(0, 15);
            if (GetComponent<HingeJoint2D>() != null)  {
                Destroy(GetComponent<HingeJoint2D>());
            }
            rb.gravityScale = 3.5f;
            StartCoroutine(DieAfterTime(4));
        }
    }

    /// <summary>
    /// Kill removes the entity at once through DieAfterTime(0), without the knock-off fall.
    /// </summary>
    public virtual void Kill() {
        StartCoroutine(DieAfterTime(0f));
    }

    /// <summary>
    /// DieAfterTime runs up to its first wait during the call, so by then alive is cleared and the
    /// colliders are gone. wasAlive is captured before that, so a repeated call only waits and
    /// destroys.
    /// </summary>
    public virtual IEnumerator DieAfterTime(float t = 0f) {
        bool wasAlive = alive;
        if (alive) {
            // SpikeBall and ThwompShard are replaced by references[0] and destroyed at once, so
            // they spawn no drop.
            if (entityName == "SpikeBall" || entityName == "ThwompShard") {
                Instantiate(references[0], transform.position, Quaternion.identity);
                Destroy(gameObject);
                yield break;
            }
            alive = false;
            // Removing every collider, including those on children, stops further collision and
            // trigger callbacks for this entity.
            foreach (Collider2D c in GetComponentsInChildren<Collider2D>()) {
                Destroy(c);
            }
            // With a short delay the rigidbody is removed so nothing moves. With a longer one the
            // body keeps falling and the animator is stopped, except for Lakitu and BoneGoomba,
            // which play Dead.
            if (t < 1) {
                Destroy(rb);
            }
            else if (animator != null) {
                if (entityName == "Lakitu" || entityName == "BoneGoomba") {
                    animator.SetTrigger("Dead");
                }
                else {
                    animator.enabled = false;
                }
            }
            PlayerBehavior p;
            // A player projectile refunds one ammo to the player in references[0] when that
            // player's powerup still equals metadata[1].
            if (tag == "PlayerProjectile" && references.Count > 0 && references[0].TryGetComponent<PlayerBehavior>(out p) && p.powerup == metadata[1]) {
                p.ammo += 1;
            }
        }
        // Only the call that killed it creates the drop, so a second call spawns no second drop.
        if (drop != null && wasAlive) {
            GameObject d = Instantiate(drop, transform.position, transform.rotation);
            if (d.GetComponent<ThemeApplier>() != null && GetComponent<ThemeApplier>() != null) {
                d.GetComponent<ThemeApplier>().ApplyTheme(GetComponent<ThemeApplier>().thisZone);
            }
        }
        // Destruction waits t seconds, 4 for Die and 0 for Kill.
        yield return new WaitForSeconds(t);
        Destroy(gameObject);
    }
}
