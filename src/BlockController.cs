/*
 * Runs every kind of level block from one component, picking behavior by comparing blockName with
 * fixed strings; metadata holds per-kind numbers whose meaning depends on that name. Collision and
 * trigger callbacks check that a hitter struck from the right side and call Trigger, which bumps,
 * breaks, toggles or fires a switch. BlockBump starts a 0.25 second sine offset that Update plays
 * out, and when it ends Update hands out the contained item, either as a rising child sprite later
 * swapped for a real instance or as an immediate spawn. On/off channels share static cooldowns
 * sized to GameManager.twoState.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class BlockController : MonoBehaviour
{
    [Tooltip("The name of the block (determines behavior, not sprites).")]
    public string blockName;
    public GameObject item;
    public bool breakable;
    public GameObject breakParticles;
    public Sprite breakSprite;
    public GameObject child;
    [Tooltip("If the block is a container, determines whether any powerup it contains is progressive.")]
    public bool stacked;
    /// <summary>
    /// Width and height in tiles, multiplied by the transform scale in the player hit test and used
    /// as the width in note block side checks.
    /// </summary>
    public Vector2 spriteSize = new Vector2(1,1);
    /// <summary>
    /// Per-kind numbers: hits left and refill timer for a multi-hit Brick, channel index for on/off
    /// blocks, timer, velocity, home position and a per-frame flag for Donut, cycle timer and index
    /// for roulette blocks, and an armed/one-shot flag for switches.
    /// </summary>
    public List<float> metadata = new List<float>();
    /// <summary>
    /// Spawn targets and lists: the break debris and side pieces for bricks, the items cycled by
    /// roulette blocks, and the objects cleared by a ?Switch.
    /// </summary>
    public List<GameObject> references = new List<GameObject>();
    //childOutputType: -1 = null, 1 = vines/powerups, 2 = coins
    sbyte childOutputType = -1;
    /// <summary>
    /// bumpDir is set by ResetBump to half a unit up or down and scales the bump offset; startPos
    /// is the local position the sine offset is added to.
    /// </summary>
    Vector3 bumpDir = Vector3.up, startPos;
    /// <summary>
    /// triggerCooldown starts at 0.1 so Trigger does nothing for the first tenth of a second after
    /// spawn.
    /// </summary>
    float bumpCounter, triggerCooldown = 0.1f;

    Animator animator;
    Collider2D collider_;
    /// <summary>
    /// True while an EntityLoader trigger overlaps this block; it unfreezes the rigidbody, lets the
    /// donut fall away and enables roulette sounds.
    /// </summary>
    bool loaded;
    Rigidbody2D rb;

    // Start is called before the first frame update
    void Start()
    {
        rb = GetComponent<Rigidbody2D>();
        animator = GetComponent<Animator>();
        collider_ = GetComponent<Collider2D>();

        //Roulette block / 1up house block
        if (blockName == "RouletteBlock" || blockName == "1upHouseBlock") {
            if (references.Count > 1) {
                // A roulette or 1up house block starts out offering its first reference.
                item = references[0];
            }
        }
        //Child
        if (child != null){
            // PrepChild runs 0.1 seconds later through Invoke rather than at once.
            Invoke("PrepChild", 0.1f);
        }
        //Two-State Setup
        while (twoStateCooldown.Count < GameManager.twoState.Count){
            twoStateCooldown.Add(0.05f);
        }
        if (blockName == "Donut"){
            // The donut records its home position in metadata[3] and metadata[4] so Update can
            // return it there after it falls.
            metadata[3] = transform.position.x;
            metadata[4] = transform.position.y;
        }
    }

    /// <summary>
    /// Shows the current item on the child sprite, using the item's themed sprite for this block's
    /// zone when both carry a ThemeApplier, else the item's own SpriteRenderer sprite.
    /// </summary>
    public void PrepChild(){
        if (item != null) {
            if (item.GetComponent<ThemeApplier>() != null && GetComponent<ThemeApplier>() != null) {
                child.GetComponent<SpriteRenderer>().sprite = item.GetComponent<ThemeApplier>().GetThemeSprite(GetComponent<ThemeApplier>().thisZone);
            } else {
                child.GetComponent<SpriteRenderer>().sprite = item.GetComponent<SpriteRenderer>().sprite;
            }
        }
    }

    /// <summary>
    /// Shared by all blocks, one entry per on/off channel; a channel can toggle only once its value
    /// drops below zero.
    /// </summary>
    static List<float> twoStateCooldown = new List<float>();
    /// <summary>
    /// Remembers the last frame that counted down twoStateCooldown, so the first block to run
    /// Update each frame does it and the rest skip it.
    /// </summary>
    static int twoStateCooldownFrame = -1;
    void Update()
    {
        // The shared cooldown counts down once a frame, however many blocks there are.
        if (twoStateCooldownFrame != Time.frameCount){
            twoStateCooldownFrame = Time.frameCount;
            for (int i = 0; i < twoStateCooldown.Count; i++){
                twoStateCooldown[i] -= Time.deltaTime;
            }
        }
        // Counts down into negatives freely; Trigger only checks whether it is still positive.
        triggerCooldown -= Time.deltaTime;
        //Bumping
        if (bumpCounter > 0) {
            bumpCounter -= Time.deltaTime;
            // Offset is bumpDir times sin of pi times the remaining fraction: at 0.25 and 0 it is
            // zero, and at 0.125 it peaks at the full bumpDir, half a unit for a normal bump.
            transform.localPosition = startPos + bumpDir*Mathf.Sin(bumpCounter/(0.25f)*Mathf.PI);
            if (bumpCounter <= 0) {
                bumpCounter = 0;
                // Snaps back exactly, since the last frame's sine rarely lands on zero.
                transform.localPosition = startPos;
                // Undoes the BumpedBlock tag set in BlockBump now that the motion is over.
                if (tag == "BumpedBlock") {
                    tag = "Block";
                }
                if (blockName == "Brick" || blockName == "NoteBlock" || blockName == "WideBrick" || blockName == "RouletteBlock") {
                    if (item != null) {
                        // Once a block with an item finishes its bump, its own and all child
                        // colliders stop using effectors and the children move to layer 6.
                        collider_.usedByEffector = false;
                        foreach (Collider2D col in GetComponentsInChildren<Collider2D>()) {
                            col.usedByEffector = false;
                            col.gameObject.layer = 6;
                        }
                        if (blockName == "Brick" && metadata.Count > 0) {
                            // A multi-hit brick given only a hit count gets a 4 second timer in
                            // metadata[1], which Update counts down.
                            if (metadata.Count == 1) {
                                metadata.Add(4f);
                            }
                            // Each bump spends one hit; a brick set to 3 hits yields three items
                            // before turning into UsedBlock.
                            metadata[0] -= 1f;
                            // Coin items were already spawned in BlockBump at bump start, so only
                            // non-coin items appear here, one unit along the bump direction.
                            if (item.GetComponent<CoinParticle>() == null) { //Don't instantiate coins.
                                GameObject o = Instantiate(item, transform.position + Vector3.Normalize(bumpDir), transform.rotation);
                                //Theme support
                                if (o.GetComponent<ThemeApplier>() != null && GetComponent<ThemeApplier>() != null) {
                                    o.GetComponent<ThemeApplier>().ApplyTheme(GetComponent<ThemeApplier>().thisZone);
                                }
                            }
                            if (metadata[0] <= 0) {
                                if (animator != null && animator.runtimeAnimatorController != null) {
                                    animator.SetTrigger("Bumped");
                                }
                                blockName = "UsedBlock";
                            }
                        } else if (item != null) {
                            if (animator != null && animator.runtimeAnimatorController != null) {
                                animator.SetTrigger("Bumped");
                            }
                            if (blockName == "Brick" || blockName == "WideBrick") {
                                blockName = "UsedBlock";
                            } else if (blockName == "RouletteBlock") {
                                blockName = "UsedRoulette";
                            }
                            // For non-coin items, the child sprite is revealed and rises out of
                            // the block instead of spawning the item directly.
                            if (child != null && item.GetComponent<CoinParticle>() == null) {
                                child.SetActive(true);
                                child.GetComponent<SpriteRenderer>().enabled = true;
                                if (item.GetComponent<VineSpawner>() != null) {
                                    AudioManager.instance.PlaySound("Vine");
                                    childOutputType = 1;
                                } else {
                                    AudioManager.instance.PlaySound("Output");
                                    EntityController itemEntity = item.GetComponent<EntityController>();
                                    // Powerup, 1up and Starman entities rise slowly as type 1; any
                                    // other entity or a plain object takes the faster coin motion.
                                    if (itemEntity != null && (itemEntity.entityName == "Powerup" || itemEntity.entityName == "1up" || itemEntity.entityName == "Starman")) {
                                        //powerups: fully displayed on init
                                        childOutputType = 1;
                                    } else {
                                        //coin: special motion
                                        childOutputType = 2;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        //Child bumping
        if (childOutputType >= 0 && child != null && GameManager.allowEntityMovement) {
            bool killChild = false;
            EntityController c = item.GetComponent<EntityController>();
            switch (childOutputType){
                case 1: //Powerups
                    // Rises at 2 units per second, or sinks when the bump pointed down.
                    child.transform.position += Vector3.up*Time.deltaTime*2*Mathf.Sign(bumpDir.y);
                    if (c != null) {
                        // The child is done once its center passes the block's edge by half the
                        // item's spriteSize; for a scale 1 block and a one-tile item, that is 1
                        // unit above or below the block center.
                        if (child.transform.position.y >= transform.position.y + transform.localScale.y / 2f + c.spriteSize.y/2 || 
                            child.transform.position.y <= transform.position.y - transform.localScale.y / 2f - c.spriteSize.y/2) {
                            killChild = true;
                        }
                    } else {
                        // Without an EntityController the limit is one full block height from the
                        // center.
                        if (child.transform.position.y >= transform.position.y + transform.localScale.y || 
                            child.transform.position.y <= transform.position.y - transform.localScale.y) {
                            killChild = true;
                        }
                    }
                    break;
                case 2: //Coins
                    // Coins move four times faster and stop 1.5 block heights above or one below.
                    child.transform.position += Vector3.up*Time.deltaTime*8*Mathf.Sign(bumpDir.y);
                    if (child.transform.position.y >= transform.position.y + transform.localScale.y*1.5f || child.transform.position.y <= transform.position.y - transform.localScale.y) {
                        killChild = true;
                    }
                    break;
            }
            //Destroy Child
            if (killChild){
                // The real item replaces the child at the child's current position, so it appears
                // where the sprite stopped.
                GameObject o = Instantiate(item, child.transform.position, transform.rotation);
                //Theme support
                if (o.GetComponent<ThemeApplier>() != null && GetComponent<ThemeApplier>() != null) {
                    o.GetComponent<ThemeApplier>().ApplyTheme(GetComponent<ThemeApplier>().thisZone);
                }
                Destroy(child);
                childOutputType = -1;
            }
        }
        //Misc Blocks (essentially entities)
        if (blockName == "Brick" && metadata.Count > 1){
            metadata[1] -= Time.deltaTime;
            if (metadata[1] <= 0){
                metadata[0] = 1;
            }
        } else if (blockName == "OnOffBlock" || blockName == "DottedLineBlockOn" || blockName == "DottedLineBlockOff") {
            // The animator mirrors the channel's global state each frame; dotted line blocks are
            // solid only when their state matches, On when true, Off when false.
            animator.SetBool("State", GameManager.twoState[(int)metadata[0]]);
            if (collider_ != null) {
                if ((blockName == "DottedLineBlockOn" && !GameManager.twoState[(int)metadata[0]]) ||
                    (blockName == "DottedLineBlockOff" && GameManager.twoState[(int)metadata[0]])) {
                    collider_.enabled = false;
                } else {
                    collider_.enabled = true;
                }
            }
        } else if (blockName == "Donut" && GameManager.allowEntityMovement) {
            // Clears the once-per-frame flag so OnCollisionStay2D can add standing time again this
            // frame.
            metadata[5] = 0;
            // State 0, set when the player leaves early, resets the standing timer.
            if (animator.GetInteger("State") == 0) {
                metadata[0] = 0;
            }
            // Past one second the donut falls: the timer keeps growing and the block moves by the
            // velocity in metadata[1] and metadata[2].
            if (metadata[0] > 1) {
                metadata[0] += Time.deltaTime;
                transform.position += new Vector3(metadata[1] * Time.deltaTime, metadata[2] * Time.deltaTime, 0);
                if (animator.GetInteger("State") == 3) {
                    // State 3 respawns the donut at its home position and clears the timer.
                    transform.position = new Vector3(metadata[3], metadata[4], 0);
                    metadata[0] = 0;
                } else if (!loaded) {
                    // A donut that has fallen for over 6 seconds, with the timer counted from when
                    // standing began, and is outside the entity loader moves to state 3, which the
                    // next frame uses to reset it.
                    if (metadata[0] > 6) {
                        animator.SetInteger("State", 3);
                    }
                }
            }
        } else if (blockName == "RouletteBlock" || blockName == "1upHouseBlock") {
            if (references.Count > 1 && GameManager.allowEntityMovement) {
                metadata[0] += Time.deltaTime;
                // Every 0.2 seconds the index in metadata[1] advances one step, wraps to 0 at the
                // end of references and becomes the offered item.
                if (metadata[0] > 0.2) {
                    metadata[0] = 0;
                    metadata[1] += 1;
                    if (metadata[1] >= references.Count) {
                        metadata[1] = 0;
                    }
                    item = references[(int)metadata[1]];
                    PrepChild();
                    if (loaded) {
                        AudioManager.instance.PlaySound("Roulette");
                    }
                }
            }
        }

        // While loaded only rotation is frozen; outside the loader the body is fully frozen.
        if (loaded && rb != null) { //Entity loaded: only rotation stays frozen
            GetComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.FreezeRotation;
        } else if (rb != null) {
            rb.constraints = RigidbodyConstraints2D.FreezeAll;
        }
    }

    void OnCollisionEnter2D(Collision2D collider) {
        GameObject m = collider.gameObject;
        //NoteBlock/spring processing
        if (blockName == "NoteBlock" || blockName == "MushroomTrampoline"){
            if (m.GetComponent<BoxCollider2D>() != null){
                // Reacts only when the hitter is tagged KO, sits at least half the combined
                // heights above or below, or overlaps horizontally by more than 0.01 inside half
                // the combined widths, so side contact is ignored.
                if (m.tag == "KO" || Mathf.Abs(m.transform.position.y - transform.position.y) >= (m.transform.localScale.y + transform.localScale.y)/2f || Mathf.Abs(m.transform.position.x - transform.position.x) < (spriteSize.x + m.GetComponent<BoxCollider2D>().size.x)/2f - 0.01f) {
                    Trigger(m);
                    // Bounces only a hitter resting on top, with 0.1 of slack below the top
                    // contact height.
                    if (m.transform.position.y > transform.position.y + (m.transform.localScale.y + transform.localScale.y)/2f - 0.1f) {
                        Bounce(m);
                    }
                }
            } else {
                // Without a BoxCollider2D the horizontal test uses the block's full scale width.
                if (m.tag == "KO" || Mathf.Abs(m.transform.position.y - transform.position.y) >= (m.transform.localScale.y + transform.localScale.y)/2f || Mathf.Abs(m.transform.position.x - transform.position.x) < transform.localScale.x + 0f - 0.01f) {
                    Trigger(m);
                    if (m.transform.position.y > transform.position.y + (m.transform.localScale.y + transform.localScale.y)/2f - 0.1f) {
                        Bounce(m);
                    }
                }
            }
        } else if ((blockName == "PSwitch" || blockName == "?Switch") && metadata[0] >= 0){
            BoxCollider2D box = m.GetComponent<BoxCollider2D>(); if (box == null) {return;}
            Vector2 size = box.size;
            PlayerBehavior player = m.gameObject.GetComponent<PlayerBehavior>();
            if (player != null) {
                // For a player, the BoxCollider2D height is replaced by a fixed height: 1, or 0.75
                // when the player is Mini.
                size.y = 1; //super mushroom default
                if (player.powerup == (int)Utils.Powerup.Mini) {size.y = 0.75f;}
            }
            // A pressing body must be tagged KO or Player, stand high enough above and overlap
            // horizontally; for a non-Mini player on a scale 1 switch that needs a height
            // difference of at least 1 - 1 + 1 - 0.0625 = 0.9375.
            if ((m.tag == "KO" || m.tag == "Player") && 
                (m.transform.position.y - transform.position.y >= size.y - transform.localScale.y + 1f - 0.0625f &&
                    Mathf.Abs(m.transform.position.x - transform.position.x) < (transform.localScale.x + size.x)/2f - 0.01f)) {
                StartCoroutine(PSwitchHit());
            }
        } else if (m.tag == "Player") {
            //Trigger player hit
            PlayerBehavior pb = m.GetComponent<PlayerBehavior>();
            // The horizontal tolerance is widened by 0.42, or by 0.21 when the player is Mini.
            float extra = (pb.powerup == (int)Utils.Powerup.Mini) ? 0.21f : 0.42f;
            // extra2 shifts the player's position toward their head: +1 for a powered-up player
            // not crouching, -0.125 for Mini, 0 otherwise.
            float extra2 = (pb.powerup == (int)Utils.Powerup.Mini) ? -0.125f : ((pb.powerup > 0 && !m.GetComponent<PlayerBehavior>().crouch) ? 1f : 0f);
                // A hit from below needs the shifted position below the block's bottom edge; for a
                // block at y 0 with scale and spriteSize 1 the edge is -0.5, and a big player at
                // -1.6 gives -0.6, which counts.
                if (m.transform.position.y + extra2 < transform.position.y - (transform.localScale.y * spriteSize.y)/2f && 
                        Mathf.Abs(m.transform.position.x - transform.position.x) < (transform.localScale.x * spriteSize.x)/2f + extra) {
                    Trigger(m);
                }
        }
        // Springs react to anything whose center is above the spring's vertical middle.
        if (blockName == "Spring" && m.transform.position.y > transform.position.y + transform.localScale.y/2f){
            animator.SetTrigger("Bumped");
            Bounce(m);
        }
    }

    void OnCollisionStay2D(Collision2D collider) {
        GameObject m = collider.gameObject;
        if (blockName == "NoteBlock" || blockName == "MushroomTrampoline"){
            // Repeated contact is ignored unless the body has an EntityController that is loaded.
            if (m.GetComponent<EntityController>() == null || !m.GetComponent<EntityController>().loaded) {
                return;
            }
            if (m.GetComponent<BoxCollider2D>() != null){
                // Same side test as on enter, but using one full block height as the vertical
                // threshold.
                if (m.tag == "KO" || Mathf.Abs(m.transform.position.y - transform.position.y) >= transform.localScale.y || Mathf.Abs(m.transform.position.x - transform.position.x) < (transform.localScale.x + m.GetComponent<BoxCollider2D>().size.x)/2f - 0.01f) {
                    Trigger(m);
                    if (m.transform.position.y > transform.position.y + transform.localScale.y - 0.1f) {
                        Bounce(m);
                    }
                }
            } else {
                if (m.tag == "KO" || Mathf.Abs(m.transform.position.y - transform.position.y) >= transform.localScale.y || Mathf.Abs(m.transform.position.x - transform.position.x) < transform.localScale.x + 0f - 0.01f) {
                    Trigger(m);
                    if (m.transform.position.y > transform.position.y + transform.localScale.y - 0.1f) {
                        Bounce(m);
                    }
                }
            }
        } else if (blockName == "SpikeBlock") { 
            if(m.tag == "Player") { 
                // Damages a player with no mount, or any player below the block's vertical middle.
                if(m.GetComponent<PlayerBehavior>() == null || m.GetComponent<PlayerBehavior>().mount == null || m.transform.position.y < transform.position.y + transform.localScale.y/2f){ 
                    m.GetComponent<PlayerBehavior>().TakeDamage(); 
                } 
            } 
        }

        if (blockName == "Donut") {
            // The donut counts down only while a player stands still on top of it and is not
            // Mini.
            if (m.tag == "Player" && m.transform.position.y >= transform.position.y && m.GetComponent<PlayerBehavior>().powerup != (int)Utils.Powerup.Mini && Mathf.Abs(m.GetComponent<Rigidbody2D>().velocity.y) < 0.01 && metadata[0] < 1 && metadata[5] == 0) {
                // Only the first matching contact per frame adds time; Update clears the flag.
                metadata[5] = 1;
                animator.SetInteger("State", 1);
                metadata[0] += Time.deltaTime;
                if (metadata[0] >= 1) {
                    // One second of standing starts the drop, and Update takes over from there.
                    animator.SetInteger("State", 2);
                }
            }
        }
    }
    void OnCollisionExit2D(Collision2D collider){
        GameObject m = collider.gameObject;
        if (blockName == "Donut"){
            // Leaving before the one second is reached returns to state 0, which makes Update
            // reset the timer.
            if (m.tag == "Player" && metadata[0] < 1){
                animator.SetInteger("State", 0);
            }
        }
    }

    void OnTriggerEnter2D(Collider2D collider) {
        GameObject o = collider.gameObject;
        if (o.tag == "PlayerMelee") {
            Trigger(o);
        }
    }

    void OnTriggerStay2D(Collider2D collider) {
        // An Object-tagged block rides a MovingPlatform by becoming its child while overlapping.
        if (gameObject.tag == "Object" && collider.gameObject.tag == "MovingPlatform") { //Object-On-Platform movement thingy
            transform.parent = collider.gameObject.transform;
        } else if (collider.gameObject.tag == "EntityLoader"){
            loaded = true;
        } else if (collider.gameObject.tag == "Explosion") {
            // Explosions destroy bricks, used blocks and hard blocks.
            if (blockName == "Brick" || blockName == "UsedBlock" || blockName == "HardBlock") {
                BreakBlock();
            }
        }
    }
    void OnTriggerExit2D(Collider2D collider) {
        GameObject c = collider.gameObject;
        if (c.tag == "EntityLoader"){
            loaded = false;
        }
        if (gameObject.tag == "Object" && c.tag == "MovingPlatform") { //Object-On-Platform movement thingy
            transform.parent = null;
        }
    }

    /// <summary>
    /// Decides what a hit does for the current blockName; the 0.2 second cooldown keeps stacked
    /// callbacks from hitting twice.
    /// </summary>
    public void Trigger(GameObject o){
        if (triggerCooldown > 0){
            return;
        }
        triggerCooldown = 0.2f;
        EntityController playerMeleePetEntity =   o.GetComponent<EntityController>();

        //Basic : bumping a block from below
        if (blockName == "Brick" || blockName == "WideBrick" || blockName == "RouletteBlock") {
            // Valid hitters are players, their melee, a KO object below the top edge, a Thwomp
            // entity whose metadata[2] is positive, or an EmnekoLaser entity.
            if (o.tag == "Player" || o.tag == "PlayerMelee" || 
                (o.tag == "KO" && (o.transform.position.y < transform.position.y + (transform.localScale.y * spriteSize.y)/2)) || //orb on top of brick doesn't break brick
                (playerMeleePetEntity != null && playerMeleePetEntity.entityName == "Thwomp" && playerMeleePetEntity.metadata[2] > 0) || (playerMeleePetEntity != null && playerMeleePetEntity.entityName == "EmnekoLaser")) { //Mallet smashes brick
                ResetBump(o);
                if (item == null) { //Coin
                    // An empty brick breaks for a powered-up player, a player riding "Yoshi", or
                    // any non-player hitter; a Small or Mini player only bumps it.
                    if (o.GetComponent<PlayerBehavior>() == null || (o.GetComponent<PlayerBehavior>().powerup != (int)Utils.Powerup.Small && o.GetComponent<PlayerBehavior>().powerup != (int)Utils.Powerup.Mini) || o.GetComponent<PlayerBehavior>().mount == "Yoshi") {
                        BreakBlock();
                    } else {
                        BlockBump();
                    }
                } else { //Chance to spawn item
                    if (o.tag == "Player") {
                        CheckForStackedItem(o); //Converts item into progressive variant if applicable
                    }
                    if (o.tag == "PlayerMelee") {
                        // For melee the player is the melee object's parent, which decides whether
                        // the item upgrades.
                        CheckForStackedItem(o.transform.parent.gameObject); //Converts item into progressive variant if applicable
                    }
                    BlockBump();
                }
            }
        } else if (blockName == "NoteBlock") {
            if (o.tag == "Player") {
                CheckForStackedItem(o);
            }
            if (o.tag == "PlayerMelee") {
                CheckForStackedItem(o.transform.parent.gameObject);
            }
            ResetBump(o);
            // Doubles the half-unit direction so a note block bumps a full unit.
            bumpDir *= 2;
            BlockBump();
        } else if (blockName == "OnOffBlock") {
            if (o.tag == "Player" || o.tag == "PlayerMelee" || 
                    (o.tag == "KO" && (o.transform.position.y < transform.position.y + (transform.localScale.y * spriteSize.y)/2)) || //orb on top of brick doesn't break brick
                    (playerMeleePetEntity != null && playerMeleePetEntity.entityName == "Thwomp" && playerMeleePetEntity.metadata[2] > 0) || (playerMeleePetEntity != null && playerMeleePetEntity.entityName == "EmnekoLaser")) { //Mallet or wowserker flame
                ResetBump(o);
                BlockBump();
                // The shared cooldown lets one toggle per channel through when several blocks on
                // it are hit together; the others still bump.
                if (twoStateCooldown[(int)metadata[0]] < 0){
                    FindObjectOfType<AudioManager>().PlaySound("OnOff");
                    GameManager.twoState[(int)metadata[0]] = !GameManager.twoState[(int)metadata[0]];
                    twoStateCooldown[(int)metadata[0]] = 0.15f;
                }
            }
        } else if (blockName == "1upHouseBlock") {
            if (o.tag == "Player" || o.tag == "PlayerMelee" || 
                    (o.tag == "KO" && (o.transform.position.y < transform.position.y + (transform.localScale.y * spriteSize.y)/2)) || //orb on top of brick doesn't break brick
                    (playerMeleePetEntity != null && playerMeleePetEntity.entityName == "Thwomp" && playerMeleePetEntity.metadata[2] > 0) || (playerMeleePetEntity != null && playerMeleePetEntity.entityName == "EmnekoLaser")) { //Mallet smashes brick
                ResetBump(o);
                BlockBump();
                blockName = "UsedBlock";
            }
        } else if (blockName == "MushroomHouseBlock") {
            // Only a block with metadata[1] at 1 gives its prize; it becomes 2 and every
            // BlockController whose object name equals this blockName is set to 0.
            if (metadata[1] == 1) {
                if (o.tag == "Player" || o.tag == "PlayerMelee" || 
                        (o.tag == "KO" && (o.transform.position.y < transform.position.y + (transform.localScale.y * spriteSize.y)/2)) || //orb on top of brick doesn't break brick
                        (playerMeleePetEntity != null && playerMeleePetEntity.entityName == "Thwomp" && playerMeleePetEntity.metadata[2] > 0) || (playerMeleePetEntity != null && playerMeleePetEntity.entityName == "EmnekoLaser")) { //Mallet smashes brick
                    ResetBump(o);
                    BlockBump();
                    metadata[1] = 2;
                    foreach (BlockController bc in FindObjectsOfType<BlockController>()) {
                        if (bc.name == blockName) {
                            bc.metadata[1] = 0; //Uncollectible
                        }
                    }
                }
            }
        } else if (blockName == "PSwitch" || blockName == "?Switch") {
            if (metadata[0] >= 0) {
                // Besides pressing, a switch fires from a Thwomp entity with positive metadata[2]
                // above it, an EmnekoLaser or a SpikeBall.
                if ((playerMeleePetEntity != null && playerMeleePetEntity.entityName == "Thwomp" && playerMeleePetEntity.metadata[2]>0 && playerMeleePetEntity.transform.position.y > transform.position.y) || 
                        (playerMeleePetEntity != null && playerMeleePetEntity.entityName == "EmnekoLaser") ||
                        (playerMeleePetEntity != null && playerMeleePetEntity.entityName == "SpikeBall")) {
                    StartCoroutine(PSwitchHit());
                }
            }
        }
    }

    void ResetBump(GameObject o){
        // Bumps upward when the hitter is below the block's top edge or still rising, otherwise
        // downward.
        if (o.transform.position.y < transform.position.y + transform.localScale.y/2f || o.GetComponent<Rigidbody2D>() != null && o.GetComponent<Rigidbody2D>().velocity.y > 0) {
            bumpDir = 0.5f * Vector3.up;
        } else {
            bumpDir = 0.5f * Vector3.down;
        }
    }

    //Bounciness
    void Bounce(GameObject o){
        // Only bodies falling or resting, with vertical speed under 0.01, are launched.
        if (o.TryGetComponent<Rigidbody2D>(out Rigidbody2D r) && r.velocity.y < 0.01){
            if (blockName == "Spring" || blockName == "MushroomTrampoline") {
                FindObjectOfType<AudioManager>().PlaySound("Spring");
            } else {
                FindObjectOfType<AudioManager>().PlaySound("Bump");
            }
            if (blockName == "MushroomTrampoline") {
                foreach (Animator a in GetComponentsInChildren<Animator>()) {
                    a.SetTrigger("Bounce");
                }
            }
            // Bodies with gravityScale under 2 get 8 units per second upward, heavier ones 22,
            // keeping horizontal speed.
            if (r.gravityScale < 2) { //good ol' bump += acts weird here
                r.velocity = new Vector2(o.GetComponent<Rigidbody2D>().velocity.x, 8);
            } else {
                r.velocity = new Vector2(o.GetComponent<Rigidbody2D>().velocity.x, 22);
            }

            if (o.TryGetComponent<PlayerBehavior>(out PlayerBehavior pb)){ //Let the player jump higher on spring
                if (pb.powerup == (int)Utils.Powerup.Mini && pb.mount == null) {
                    // A Mini player without a mount is launched at 80% speed.
                    r.velocity *= 0.8f;
                }
                // Marks the launch as a jump on the player.
                pb.jumpInit = true;
            }
        }
    }

    void CheckForStackedItem(GameObject o) {
        // A stacked block whose powerup has metadata[0] above 1 gives a player who is not big the
        // entry at index 1 of that player's PlayerPrefabs.powerups, and refreshes the child
        // sprite.
        if (stacked && item != null) { //Item check
            EntityController ec = null;
            if (item.TryGetComponent<EntityController>(out ec)) {
                if (ec.entityName == "Powerup" && ec.metadata[0] > 1 && !Utils.isBig(o.GetComponent<PlayerBehavior>().powerup)) {
                    item = o.GetComponent<PlayerPrefabs>().powerups[1];
                    if (child != null) {
                        if (item.GetComponent<ThemeApplier>() != null && GetComponent<ThemeApplier>() != null) {
                            child.GetComponent<SpriteRenderer>().sprite = item.GetComponent<ThemeApplier>().GetThemeSprite(GetComponent<ThemeApplier>().thisZone);
                        } else {
                            child.GetComponent<SpriteRenderer>().sprite = item.GetComponent<SpriteRenderer>().sprite;
                        }
                    }
                }
            }
        }
    }

    void BlockBump() {
        // A second bump during a running one does nothing, which keeps startPos at the resting
        // position.
        if (bumpCounter == 0) {
            startPos = transform.localPosition;
            FindObjectOfType<AudioManager>().PlaySound("Bump");
            bumpCounter = 0.25f;
            if (tag == "Block"){
                tag = "BumpedBlock";
            }
            Color col = GetComponent<SpriteRenderer>().color;
            // Forces full alpha on the sprite's color.
            GetComponent<SpriteRenderer>().color = new Color(col.r, col.g, col.b, 1);
            if (item != null && item.GetComponent<CoinParticle>() != null) { //Don't instantiate coins.
                // Coin items pop out one unit above at once, independent of the bump direction.
                Instantiate(item, transform.position + Vector3.up, transform.rotation);
            }
            if (blockName == "WideBrick"){
                // A wide brick also spawns references[0] one unit to each side along the bump
                // direction.
                GameObject o = Instantiate(references[0], transform.position + Vector3.Normalize(bumpDir) + Vector3.left, transform.rotation);
                GameObject o2 = Instantiate(references[0], transform.position + Vector3.Normalize(bumpDir) + Vector3.right, transform.rotation);
                //Theme support
                if (o.GetComponent<ThemeApplier>() != null && GetComponent<ThemeApplier>() != null) {
                    o.GetComponent<ThemeApplier>().ApplyTheme(GetComponent<ThemeApplier>().thisZone);
                    o2.GetComponent<ThemeApplier>().ApplyTheme(GetComponent<ThemeApplier>().thisZone);
                }
            }
        }
    }
    void BreakBlock(){
        // Spawns references[0] in place, then break particles with every sprite set to
        // breakSprite, before the block is destroyed.
        Instantiate(references[0], transform.position, transform.rotation);
        GameObject p = Instantiate(breakParticles, transform.position, transform.rotation);
        foreach (SpriteRenderer spr in p.GetComponentsInChildren<SpriteRenderer>()){
            spr.sprite = breakSprite;
        }
        FindObjectOfType<AudioManager>().PlaySound("Break");
        Destroy(gameObject);
    }

    IEnumerator PSwitchHit(){
        AudioManager.instance.PlaySound("Blaster");
        // Captured before any changes: a switch whose metadata[0] is 0 is destroyed after use,
        // otherwise it rearms.
        bool destr = (metadata[0] == 0);
        yield return new WaitForSeconds(0.05f);
        if (blockName == "PSwitch") {
            FindObjectOfType<GameManager>().PSwitch();
        } else if (blockName == "?Switch") {
            metadata[0] = 0; //Can't be triggered solongas it's "active"
            foreach (GameObject target in references) {
                BlockController bc = target.GetComponent<BlockController>();
                // Breakable blocks break, entities die through EntityController.Die, and anything
                // else is destroyed.
                if (bc != null && bc.breakable){
                    //break
                    bc.BreakBlock();
                } else {
                    EntityController ec = target.GetComponent<EntityController>();
                    if (ec != null){
                        ec.Die();
                    } else {
                        Destroy(target);
                    }
                }
            }
        }
        GetComponent<Collider2D>().enabled = false;
        animator.SetBool("Hit", true);
        yield return new WaitForSeconds(0.05f);
        if (destr){
            Destroy(gameObject);
        } else {
            // A reusable switch stays pressed and without collision until
            // GameManager.pSwitchActive is false, then rearms with metadata[0] at 1.
            yield return new WaitWhile(() => GameManager.pSwitchActive);
            GetComponent<Collider2D>().enabled = true;
            animator.SetBool("Hit", false);
            metadata[0] = 1;
        }
    }
}
