/*
 * Scene tests for enemies and helpers that act in groups or hand things on: fire snakes and their
 * tails, flaptacks, podoboos, leaves and propellers, spike tops, emnekos, Yoshi's tongue, pokey
 * stacks, spawners and death-triggered payloads. Each test loads the level, builds entities
 * through Make, which wraps Game.Entity, fakes collisions with Host.Contact, and advances time to
 * check state, speed, parenting and destruction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

public class GroupTests
{
    static PlayerBehavior Level() => Game.Level();

    /// <summary>
    /// Places the entity at (x, 0) with a theme applier, runs the optional setter and steps once;
    /// metadata is passed through unchanged.
    /// </summary>
    static T Make<T>(string name, string entityName, float x, float vel, Action<T> set = null, params float[] metadata) where T : EntityController =>
        Game.Entity(name, entityName, x, vel, set, metadata);

    [Fact]
    public void AFireSnakeLeapsAndItsTailFollowsAndDiesWithIt()
    {
        Level();
        // bVel 9 sets up the leap checked below; the tail sits one unit right of the snake and
        // points back at it.
        FireSnake snake = Make<FireSnake>("Snake", "FireSnake", 3, 2f, s => s.bVel = 9f);
        FireSnakeTail tail = Make<FireSnakeTail>("Tail", "FireSnake", 4, 0f, t => { t.parent = snake; t.parentSegment = snake.gameObject; t.posOffset = Vector3.right; });
        Assert.Equal(0f, snake.vel);
        Host.RunSeconds(0.6f);
        // Before its first leap the snake's speed reads 0; by 0.6 seconds it is 2 and it is rising
        // faster than 8.
        Assert.True(snake.vel == 2f && snake.GetComponent<Rigidbody2D>().velocity.y > 8f);
        Host.RunSeconds(0.3f);
        // The tail trails the snake's path a few steps behind.
        Assert.InRange(tail.transform.position.y, 1f, snake.transform.position.y);
        // Killing only the tail must remove the snake as well, within two frames.
        tail.Kill();
        Host.Run(2);
        Assert.True(snake == null && tail == null);
    }

    [Fact]
    public void AFlaptackChargesPausesDivesAndRecoils()
    {
        PlayerBehavior player = Level();
        // Both wall checks point at the pod itself, and metadata slot 0 holds its state as a float
        // cast of POD_STATE.
        Flaptack pod = Make<Flaptack>("Pod", "Flaptack", 0, 0f, f => { f.transform.position = new Vector3(0, 6, 0); f.wallCheck = new[] { f.transform, f.transform }; }, 0f);
        GameObject point = Scenes.Obj("PlayerPoint", player.transform, tag: "PlayerPoint");
        Scenes.Add<BoxCollider2D>(point, c => c.isTrigger = true);
        // Called outside Host.Step, and the state is checked right after, so the charge starts on
        // the contact itself.
        Host.Contact(pod.gameObject, point, Host.Phase.Stay);
        Assert.Equal((float)POD_STATE.CHARGING, pod.metadata[0]);
        Host.RunSeconds(2.3f);
        Assert.Equal((float)POD_STATE.PAUSED, pod.metadata[0]);
        Host.RunSeconds(1.6f);
        // After 2.3 seconds charging it pauses; 1.6 seconds later it dives at exactly -30.
        Assert.Equal(((float)POD_STATE.DIVING, -30f), (pod.metadata[0], pod.GetComponent<Rigidbody2D>().velocity.y));
        GameObject ground = Scenes.Obj("Ground", layer: 6);
        ground.transform.position = pod.transform.position + Vector3.down;
        Scenes.Add<BoxCollider2D>(ground);
        // One step so the new ground exists before the contact that makes the pod recoil; 5.1
        // seconds later it is idle.
        Host.Step();
        Host.Step(() => Host.Contact(pod.gameObject, ground, Host.Phase.Stay));
        Assert.Equal((float)POD_STATE.RECOILED, pod.metadata[0]);
        Host.RunSeconds(5.1f);
        Assert.Equal((float)POD_STATE.IDLE, pod.metadata[0]);
    }

    [Fact]
    public void APodobooHidesInLavaAndJumpsAgainAfterFourSeconds()
    {
        Level();
        Podoboo podoboo = Make<Podoboo>("Podoboo", "Podoboo", 3, 0f);
        // Eight frames to settle; then it is pushed down at 10 into a DeathObject trigger.
        Host.Run(8);
        podoboo.GetComponent<Rigidbody2D>().velocity = Vector2.down * 10;
        GameObject lava = Scenes.Obj("Lava", tag: "DeathObject");
        Scenes.Add<BoxCollider2D>(lava, c => c.isTrigger = true);
        Host.Contact(podoboo.gameObject, lava, Host.Phase.Stay);
        Assert.False(podoboo.GetComponent<SpriteRenderer>().enabled);
        Host.RunSeconds(4.1f);
        Assert.True(podoboo.GetComponent<SpriteRenderer>().enabled);
        // After 4.1 seconds it shows again and moves up at 10, rounded to whole units.
        Assert.Equal(10f, podoboo.GetComponent<Rigidbody2D>().velocity.y, 0);
    }

    [Fact]
    public void LeavesAndPropellersRiseThenDriftDown()
    {
        Level();
        SuperLeaf leaf = Make<SuperLeaf>("Leaf", "Powerup", 3, 0f, null, 5f, 10f);
        Host.Step();
        // One step after being built, each powerup is rising faster than 9; within about 0.6 to
        // 0.7 seconds it has stopped rising.
        Assert.True(leaf.GetComponent<Rigidbody2D>().velocity.y > 9f);
        Host.RunSeconds(0.6f);
        Assert.True(leaf.GetComponent<Rigidbody2D>().velocity.y < 0f);

        PropellerMushroom propeller = Make<PropellerMushroom>("Propeller", "Powerup", 5, 0f, null, 8f, 10f);
        Host.Step();
        Assert.True(propeller.GetComponent<Rigidbody2D>().velocity.y > 9f);
        Host.RunSeconds(0.7f);
        Assert.True(propeller.GetComponent<Rigidbody2D>().velocity.y <= 0f);
        // Past its drift path it falls.
        Host.RunSeconds(7.5f);
        // 7.5 seconds later the propeller falls faster than 1 unit per second.
        Assert.True(propeller.GetComponent<Rigidbody2D>().velocity.y < -1f);
    }

    [Fact]
    public void ASpikeTopFallsWithoutGroundAndAnEmnekoThrowsAndIsStunned()
    {
        PlayerBehavior player = Level();
        SpikeTop spike = Make<SpikeTop>("SpikeTop", "SpikeTop", 3, 1f, s => s.wallCheck = new[] { s.transform, s.transform });
        Host.Step();
        // After one step its gravity scale has been set to 3.5.
        Assert.Equal(3.5f, spike.GetComponent<Rigidbody2D>().gravityScale);

        GameObject fireball = Host.Prefab(Scenes.Obj("EmnekoFire"));
        Scenes.Entity(fireball, "Fireball", 1f);
        // State 1, and the fireball prefab in references, is what this emneko throws once it is
        // loaded.
        Emneko emneko = Make<Emneko>("Emneko", "Emneko", 6, 0f, e => { e.state = 1; e.references.Add(fireball); });
        GameObject loader = Scenes.Obj("Loader", tag: "EntityLoader");
        Scenes.Add<BoxCollider2D>(loader, c => c.isTrigger = true);
        // The player is moved far to the left, which fixes the direction of the throw checked
        // below.
        player.transform.position = Vector3.left * 100;
        Host.Contact(emneko.gameObject, loader, Host.Phase.Stay);
        Host.RunSeconds(2.5f);
        // Thrown toward the player at three times the walking speed.
        Assert.Equal(-15f, GameObject.Find("EmnekoFire(Clone)").GetComponent<EntityController>().vel);
        player.transform.position = emneko.transform.position + Vector3.up;
        Host.Contact(player.gameObject, emneko.gameObject, Host.Phase.Enter);
        Host.Step();
        // A player coming in from one unit above leaves the emneko in state 3 and stopped.
        Assert.Equal((3, 0f), (emneko.state, emneko.vel));
    }

    [Fact]
    public void YoshisTongueHandsOverWhatItCatches()
    {
        PlayerBehavior player = Level();
        player.Mount("Yoshi");
        GameObject egg = Host.Prefab(Scenes.Obj("Egg"));
        Scenes.Entity(egg, "YoshiEgg", 0f);
        GameObject berryObject = Scenes.Obj("Berry");
        Scenes.Add<CircleCollider2D>(berryObject);
        // The berry holds a juice particle, the egg prefab, and powerup index 2.
        Scenes.Add<Berry>(berryObject, b => { b.particle = Host.Prefab(Scenes.Obj("Juice")); b.egg = egg; b.powerups = new[] { 2 }; });

        // Each tongue is a trigger child of the player with a "Tip" child; caught things are
        // checked against that tip.
        YoshiTongue Tongue()
        {
            GameObject tongue = Scenes.Obj("Tongue", player.transform);
            Scenes.Add<BoxCollider2D>(tongue, c => c.isTrigger = true);
            return Scenes.Add<YoshiTongue>(tongue, t => t.tongueTip = Scenes.Obj("Tip", tongue.transform));
        }

        YoshiTongue first = Tongue();
        EntityController fire = GameObject.Find("Goomba").GetComponent<EntityController>();
        // The level's Goomba is renamed to a Powerup with metadata 2, to match the berry's index.
        fire.entityName = "Powerup";
        fire.metadata = new[] { 2f };
        Host.Contact(first.gameObject, fire.gameObject, Host.Phase.Stay);
        // The berry is touched second by the same tongue; the test expects it to survive while the
        // powerup is eaten and the tongue removed.
        Host.Contact(first.gameObject, berryObject, Host.Phase.Stay);
        Host.RunSeconds(0.6f);
        Assert.Same(player.GetComponent<PlayerPrefabs>().powerups[2], player.eaten);
        Assert.True(fire == null && first == null && berryObject != null);

        YoshiTongue second = Tongue();
        Host.Contact(second.gameObject, berryObject, Host.Phase.Stay);
        Host.RunSeconds(0.6f);
        // Eating the berry lays an egg whose drop is powerups[2]; 1.2 seconds later that powerup's
        // clone exists.
        EntityController hatching = GameObject.Find("Egg(Clone)").GetComponent<EntityController>();
        Assert.Same(player.GetComponent<PlayerPrefabs>().powerups[2], hatching.drop);
        Host.RunSeconds(1.2f);
        Assert.NotNull(GameObject.Find("Powerup2(Clone)"));

        // A fire snake caught by its tail is eaten whole.
        FireSnake snake = Make<FireSnake>("Snake", "FireSnake", 3, 2f);
        FireSnakeTail tail = Make<FireSnakeTail>("Tail", "FireSnake", 4, 0f, t => { t.parent = snake; t.parentSegment = snake.gameObject; });
        Host.Contact(Tongue().gameObject, tail.gameObject, Host.Phase.Stay);
        // Touching only the tail pulls the head under the tongue tip; both are gone 0.6 seconds
        // later.
        Assert.Equal("Tip", snake.transform.parent.name);
        Host.RunSeconds(0.6f);
        Assert.True(snake == null && tail == null);
    }

    [Fact]
    public void APokeyStaysStackedAndFallsApartWithItsLastPiece()
    {
        Level();
        EntityController bottom = Make<EntityController>("Bottom", "Pokey", 3, 1f), top = Make<EntityController>("Top", "Pokey", 3, 1f);
        EntityStack stack = null;
        // The list order makes the first entry the bottom piece.
        Host.Build(() => stack = Scenes.Add<EntityStack>(Scenes.Obj("Pokey"), s => { s.type = "Pokey"; s.stackComponents = new List<GameObject> { bottom.gameObject, top.gameObject }; }));
        Host.Run(3);
        // After three frames the top rests one unit above the bottom and both speeds read -1.
        Assert.Equal((1f, -1f, -1f), (top.transform.position.y - bottom.transform.position.y, bottom.vel, top.vel));
        // A stopped member's speed becomes the stack's.
        Host.RunSeconds(0.2f);
        bottom.vel = 0f;
        Host.Step();
        Host.Step();
        // Once the bottom stops, two steps bring the top to speed 0 with x scale 1.
        Assert.Equal((0f, 1f), (top.vel, top.transform.localScale.x));
        // The top piece carried off leaves the stack, and the rest falls apart.
        GameObject tip = Scenes.Obj("Tip");
        // Reparenting the top to an unrelated object stands in for a tongue carrying it off.
        top.transform.SetParent(tip.transform);
        Host.Step();
        Assert.True(top.transform.parent == tip.transform && top.alive && !bottom.alive);
    }

    [Fact]
    public void SpawnersSpawnOnTheirSideAndAreasNearTheCamera()
    {
        PlayerBehavior player = Level();
        GameObject shell = Host.Prefab(Scenes.Obj("Spawned"));
        Scenes.Entity(shell, "Goomba", 2f);
        Spawner spawner = null;
        SpawnArea area = null;
        Host.Build(() =>
        {
            // One-second interval, output to the right, player check on, always loaded, with the
            // "Blaster" sound.
            spawner = Scenes.Add<Spawner>(Scenes.Obj("Cannon"), s => { s.spawn = shell; s.interval = 1f; s.outputDir = Vector3.right; s.checkPlayer = true; s.alwaysLoaded = true; s.sound = "Blaster"; });
            spawner.transform.position = new Vector3(-3, 0, 0);
            area = Scenes.Add<SpawnArea>(Scenes.Obj("Area"), a => { a.spawn = shell; a.spawnOffset = new Vector2(8, 1); });
            Scenes.Add<BoxCollider2D>(area.gameObject, c => c.isTrigger = true);
        });
        Host.RunSeconds(1.1f);
        EntityController spawned = GameObject.Find("Spawned(Clone)").GetComponent<EntityController>();
        // At 1.1 seconds one shot has appeared, between x -2.2 and -2, moving at -2 with the sound
        // playing.
        Assert.InRange(spawned.transform.position.x, -2.2f, -2f);
        Assert.True(spawned.vel == -2f && Game.Playing("Blaster"));
        Host.Step(() => Host.Contact(player.gameObject, spawner.gameObject, Host.Phase.Stay));
        Host.RunSeconds(1.5f);
        // While the player touches the spawner, 1.5 seconds pass with no second spawn, though the
        // interval is 1 second.
        Assert.Single(UnityEngine.Object.FindObjectsOfType<EntityController>(), e => e.name == "Spawned(Clone)");

        // Both are removed so the Find below can only return the spawn area's clone.
        UnityEngine.Object.Destroy(spawner.gameObject);
        UnityEngine.Object.Destroy(spawned.gameObject);
        Host.Step(() => Host.Contact(area.gameObject, player.gameObject, Host.Phase.Stay));
        Host.RunSeconds(3.1f);
        Vector3 near = GameObject.Find("Spawned(Clone)").transform.position;
        // After 3.1 seconds a clone stands at height 1 and from x 8 up to 8.3, which matches the
        // area's offset of (8, 1).
        Assert.True(near.y == 1f && near.x >= 8f && near.x < 8.3f);

        // A themed spawn with no animator.
        GameObject plain = Host.Prefab(Scenes.Obj("Plain"));
        Scenes.Add<SpriteRenderer>(plain);
        Scenes.Add<ThemeApplier>(plain, t => t.thisZone = UnityEngine.Object.FindObjectOfType<SubareaZone>());
        // A 0.1-second spawner whose prefab has a sprite renderer and theme but no Animator.
        Host.Build(() => Scenes.Add<Spawner>(Scenes.Obj("Dropper"), s => { s.spawn = plain; s.interval = 0.1f; s.alwaysLoaded = true; s.sound = ""; }));
        Host.RunSeconds(0.2f);
        // At least one clone must exist, and Host must have logged no errors while spawning it.
        Assert.True(GameObject.Find("Plain(Clone)") != null && Host.Errors.Count == 0);
    }

    [Fact]
    public void PayloadsShowOnceTheirTargetsAreDead()
    {
        Level();
        EntityController goomba = GameObject.Find("Goomba").GetComponent<EntityController>();
        // The reward and the secret start inactive; the gate starts active.
        GameObject reward = Scenes.Obj("Reward", active: false), gate = Scenes.Obj("Gate"), secret = Scenes.Obj("Secret", active: false);
        Host.Build(() =>
        {
            Scenes.Add<ActivateUponDefeat>(Scenes.Obj("Watch"), a => { a.targets = new List<GameObject> { goomba.gameObject }; a.payload = reward; });
            Scenes.Add<EntityDeathTrigger>(gate, t => t.parents = new List<GameObject> { goomba.gameObject });
            // An empty parent list with requiresGoalReached; the secret must stay hidden here,
            // since no goal is reached.
            Scenes.Add<EntityDeathTrigger>(secret, t => { t.parents = new List<GameObject>(); t.requiresGoalReached = true; });
        });
        Host.Run(3);
        // While the Goomba lives, the reward stays hidden and the gate stays in place.
        Assert.True(!reward.activeSelf && gate != null);
        goomba.Die();
        Host.Run(3);
        // Three frames after the Goomba dies, the reward is active and the gate is destroyed.
        Assert.True(reward.activeSelf && gate == null && !secret.activeSelf);
    }
}
