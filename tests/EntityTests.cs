/*
 * Tests EntityController behaviour for many entity names: stomps, side hits, shells, items and
 * mounts, walking and turning, water, geysers, throwers, fliers and projectiles. Entities are
 * placed beside the player and contacts are raised by hand. Level loads a level and stores the
 * player in a static field that Stomp and Meet move before each touch. Enemy places an entity,
 * lets the caller set its fields and metadata, then runs 11 frames before the test acts. Prefab
 * and Ground build tagged prefabs and floors, and Walker adds wall and edge probes. GameManager
 * state such as powerupsHeld, timer and allowEntityMovement is static and shared.
 */
using System;
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

public class EntityTests
{
    static PlayerBehavior player;

    static PlayerBehavior Level() => player = Game.Level();

    static GameObject Prefab(string name, string entityName, float vel = 1f, params float[] metadata)
    {
        GameObject go = Host.Prefab(Scenes.Obj(name, tag: "Entity"));
        // The metadata values are handed to the entity as given; several tests use metadata[0] as
        // a counter or mode.
        Scenes.Entity(go, entityName, vel, metadata);
        Scenes.Add<ThemeApplier>(go);
        return go;
    }

    // An enemy at x, 0 beside the player, loaded and past its first frames.
    static EntityController Enemy(string entityName, float x, params float[] metadata) => Enemy(entityName, x, null, metadata);
    /// <summary>
    /// Adding x to the object name keeps two entities of the same kind apart.
    /// </summary>
    static EntityController Enemy(string entityName, float x, Action<EntityController> set, params float[] metadata)
    {
        EntityController e = Game.Entity(entityName + x, entityName, x, -1f, set, metadata);
        Host.Run(11);
        return e;
    }

    static void Stomp(EntityController e)
    {
        // One unit above gives a contact from on top.
        player.transform.position = e.transform.position + Vector3.up;
        Host.Step(() => Host.Touch(player.gameObject, e.gameObject));
    }

    static void Meet(EntityController e)
    {
        // Half a unit to the left gives a side contact.
        player.transform.position = e.transform.position + Vector3.left * 0.5f;
        Host.Step(() => Host.Touch(player.gameObject, e.gameObject));
    }

    /// <summary>
    /// The 2.1 s pause the tests take between two hits on the player.
    /// </summary>
    static void Wait() => Host.RunSeconds(2.1f);

    [Fact]
    public void StompsFlattenGoombasAndSideHitsHurt()
    {
        Level();
        EntityController goomba = Enemy("Goomba", 3);
        Stomp(goomba);
        Assert.True(!goomba.alive && Game.Playing("Stomp"));
        // A stomp kills the goomba, bounces the player at 12 and starts a jump combo of 1.
        Assert.Equal((12f, 1), (player.GetComponent<Rigidbody2D>().velocity.y, player.jumpCombo));
        Assert.True(goomba.GetComponent<Animator>().IsTriggerSet("Stomped"));
        Host.RunSeconds(0.6f);
        // The flattened body is removed within 0.6 s.
        Assert.True(goomba == null);

        player.Powerup(2);
        Meet(Enemy("Goomba", 6));
        // A side touch drops powerup 2 to 1.
        Assert.Equal(1, player.powerup);
    }

    [Fact]
    public void KoopasShellAndParatroopasDropTheirNextForm()
    {
        Level();
        GameObject shell = Prefab("Shell", "Shell", 8f, 0f);
        // The koopa's metadata is -1. After the stomp its metadata[0] reads about 10.
        EntityController koopa = Enemy("Koopa", 3, k => k.references.Add(shell), -1f);
        Stomp(koopa);
        Assert.InRange(koopa.metadata[0], 9.9f, 10f);
        Host.RunSeconds(0.5f);
        // Meeting the stomped koopa replaces it with a Shell clone, kicked at 8 with metadata[0]
        // between 0.4 and 0.5.
        Meet(koopa);
        Host.Step();
        EntityController kicked = GameObject.Find("Shell(Clone)").GetComponent<EntityController>();
        Assert.True(koopa == null && kicked.vel == 8f);
        Assert.InRange(kicked.metadata[0], 0.4f, 0.5f);

        GameObject walker = Prefab("Walker", "Koopa", 1f, -1f);
        EntityController para = Enemy("Paratroopa", 8, p => p.references.Add(walker));
        Stomp(para);
        Host.Step();
        Assert.True(para == null);
        // Stomping a Paratroopa swaps it for its Koopa reference, which walks at -1.
        Assert.Equal(-1f, GameObject.Find("Walker(Clone)").GetComponent<EntityController>().vel);
    }

    [Fact]
    public void GaloombasFlipBobOmbsLightAndExplodeAndBulletsFallAway()
    {
        Level();
        EntityController galoomba = Enemy("Galoomba", 3, 0f);
        Stomp(galoomba);
        Host.Step();
        // A stomp flips the galoomba and stops it. A side meet 0.2 s later kicks it at 8 along x,
        // away from the player on its left.
        Assert.Equal(0f, galoomba.vel);
        Host.RunSeconds(0.2f);
        Meet(galoomba);
        Assert.Equal(8f, galoomba.GetComponent<Rigidbody2D>().velocity.x);

        GameObject blast = Host.Prefab(Scenes.Obj("Blast"));
        EntityController bomb = Enemy("Bob-omb", 6, b => b.references.Add(blast), 0f);
        Stomp(bomb);
        // A stomp lights the bomb, setting metadata[0] to 1. About four seconds later it is gone
        // and a Blast clone exists.
        Assert.True(bomb.metadata[0] == 1f && bomb.GetComponent<Animator>().GetBool("Lit"));
        Host.RunSeconds(4.2f);
        Assert.True(bomb == null && GameObject.Find("Blast(Clone)") != null);

        EntityController bullet = Enemy("Bullet", 9, b =>
        {
            Scenes.Obj("PlayerCollision", b.transform);
            Scenes.Obj("EntityCollision", b.transform);
        });
        Stomp(bullet);
        // A stomped bullet falls away: it is dead, has gravity 6 and no collider. It is removed
        // within 10.1 s.
        Assert.True(!bullet.alive && bullet.GetComponent<Rigidbody2D>().gravityScale == 6f && bullet.GetComponent<Collider2D>() == null);
        Host.RunSeconds(10.1f);
        Assert.True(bullet == null);
    }

    [Fact]
    public void SpikyEnemiesHurtUnlessAYoshiRiderStompsThem()
    {
        Level();
        player.Powerup(2);
        EntityController spiny = Enemy("Spiny", 3);
        Stomp(spiny);
        // Stomping a spiny hurts: powerup 2 drops to 1.
        Assert.Equal(1, player.powerup);
        Wait();
        player.Mount("Yoshi");
        Stomp(spiny);
        // Riding Yoshi, the same stomp costs nothing and leaves hit and stomp effects.
        Assert.Equal(("Yoshi", 1), (player.mount, player.powerup));
        Assert.NotNull(GameObject.Find("HitCloud(Clone)"));
        Assert.NotNull(GameObject.Find("YoshiStomp(Clone)"));

        EntityController bones = Enemy("DryBones", 6, -1f);
        player.mount = null;
        Stomp(bones);
        // DryBones starts at -1. A stomp sets metadata[0] above 9.9, which has fallen below 0
        // after 10.1 s, with DryBones alive again.
        Assert.True(bones.metadata[0] > 9.9f && Game.Playing("DryBones"));
        Host.RunSeconds(10.1f);
        Assert.True(bones.metadata[0] < 0f && bones.alive);
    }

    [Fact]
    public void StarPowerKnocksAndAGroundPoundBreaksShellsOutright()
    {
        Level();
        player.GainInvincibility();
        EntityController spiny = Enemy("Spiny", 3);
        Meet(spiny);
        Assert.True(!spiny.alive && Game.Playing("Knock"));
        // With star power, touching a spiny knocks it out and sends it up at 15.
        Assert.Equal(15f, spiny.GetComponent<Rigidbody2D>().velocity.y);

        player.invincibility = 0f;
        EntityController koopa = Enemy("Koopa", 6, -1f);
        // Crouching and falling at 5 onto a koopa counts as a ground pound. It kills the koopa at
        // once instead of shelling it.
        player.crouch = true;
        player.GetComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.None;
        player.GetComponent<Rigidbody2D>().velocity = Vector2.down * 5;
        player.transform.position = koopa.transform.position + Vector3.up;
        Host.Contact(player.gameObject, koopa.gameObject, Host.Phase.Stay);
        Assert.False(koopa.alive);
    }

    [Fact]
    public void ItemsGivePowersStarPowerAndAMount()
    {
        Level();
        Meet(Enemy("Powerup", 3, 3f));
        // The Powerup item's metadata, 3, becomes the player's powerup.
        Assert.Equal(3, player.powerup);
        Meet(Enemy("1up", 5));
        Assert.Equal(1, GameManager.powerupsHeld.Sum());
        EntityController star = Enemy("Starman", 7);
        Meet(star);
        Host.Run(2);
        // Two frames after the Starman, invincibility is above 9 and the Star music plays.
        Assert.True(player.invincibility > 9f && Game.Playing("Star"));
        EntityController yoshi = Enemy("Yoshi", 9);
        Meet(yoshi);
        // A side meet does not mount Yoshi. A falling Enter contact does, and the Yoshi entity is
        // removed.
        Assert.Null(player.mount);
        player.GetComponent<Rigidbody2D>().velocity = Vector2.down * 3;
        player.GetComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.None;
        Host.Contact(player.gameObject, yoshi.gameObject, Host.Phase.Enter);
        Host.Step();
        Assert.True(player.mount == "Yoshi" && yoshi == null);
    }

    static GameObject Ground(float x, float y, float width = 1f)
    {
        // Layer 6 ground, one unit tall and width units wide, centred on x.
        GameObject g = Scenes.Obj("Ground", layer: 6);
        g.transform.position = new Vector3(x, y, 0);
        Scenes.Add<BoxCollider2D>(g, c => c.size = new Vector2(width, 1));
        return g;
    }

    // A walker with wall probes left and right of it and an edge probe below ahead.
    static EntityController Walker(float x, EntityController.EdgeAction edge)
    {
        return Enemy("Goomba", x, e =>
        {
            // Probes 0 and 1 sit level with the walker at -0.55 and 0.55. Probe 2 sits 0.55 ahead
            // and 0.4 down, the spot under the next step where edges are looked for.
            e.wallCheck = new[] { -0.55f, 0.55f, 0.55f }.Select((dx, i) =>
            {
                Transform t = Scenes.Obj("Probe" + i, e.transform).transform;
                t.localPosition = new Vector3(dx, i == 2 ? -0.4f : 0f, 0);
                return t;
            }).ToArray();
            e.edgeAction = edge;
            e.vel = 1f;
        });
    }

    [Fact]
    public void WalkersTurnAtWallsEachOtherAndEdges()
    {
        Level();
        // Ground centred at 3, four wide, runs from x 1 to 5. The block at 4.6, 0 is a wall on the
        // right.
        Ground(3, -1, 4);
        Ground(4.6f, 0);
        EntityController walker = Walker(3, EntityController.EdgeAction.Turn);
        Host.RunSeconds(0.5f);
        // Walking right at 1, the walker meets the wall within 0.5 s and turns, flipping its x
        // scale.
        Assert.True(walker.vel < 0 && walker.transform.localScale.x < 0);
        Host.RunSeconds(2.2f);
        Assert.True(walker.vel > 0);
        // Walking left, it reaches the edge near x 1 and turns back, ending between 1.4 and 2.1.
        Assert.InRange(walker.transform.position.x, 1.4f, 2.1f);

        EntityController other = Enemy("Goomba", walker.transform.position.x + 0.8f);
        Host.Step(() => Host.Contact(other.gameObject, walker.gameObject, Host.Phase.Stay));
        // Two walkers in contact each turn away from the other.
        Assert.True(other.vel > 0 && walker.vel < 0);

        // A green goomba turns toward the player.
        EntityController green = Enemy("GreenGoomba", 12, 0.25f);
        player.transform.position = new Vector3(20, 0, 0);
        Host.RunSeconds(0.3f);
        Assert.True(green.vel > 0);

        GameManager.allowEntityMovement = false;
        Host.Step();
        Vector3 at = walker.transform.position;
        Host.RunSeconds(0.5f);
        // While allowEntityMovement is false, the walker does not move at all.
        Assert.Equal(at, walker.transform.position);
    }

    [Fact]
    public void WaterSlowsGeysersLiftPlatformsCarryAndFallsAreCapped()
    {
        Level();
        EntityController goomba = Enemy("Goomba", 3);
        Rigidbody2D rb = goomba.GetComponent<Rigidbody2D>();
        rb.gravityScale = 1f;
        rb.velocity = Vector2.down * 20;
        Host.Step();
        // A fall of 20 is capped at 12 after one step.
        Assert.Equal(-12f, rb.velocity.y, 1);
        GameObject water = Scenes.Obj("Water", layer: 4);
        Host.Step(() => Host.Contact(goomba.gameObject, water, Host.Phase.Stay));
        // In water the mode becomes water, vel becomes -0.6 and gravityScale becomes 0.4. The fall
        // then slows to about 4.2.
        Assert.Equal(("water", -0.6f, 0.4f), (goomba.physicsMode, goomba.vel, rb.gravityScale));
        Host.Step();
        Assert.InRange(rb.velocity.y, -4.21f, -4.19f);

        GameObject geyser = Scenes.Obj("Geyser", tag: "Geyser");
        Scenes.Add<BoxCollider2D>(geyser, c => c.isTrigger = true);
        Host.Step(() => Host.Contact(goomba.gameObject, geyser, Host.Phase.Stay));
        Host.Run(10);
        // In a geyser the mode becomes geyser and vel becomes -1, with the body pushed up faster
        // than 6.
        Assert.Equal(("geyser", -1f), (goomba.physicsMode, goomba.vel));
        Assert.True(rb.velocity.y > 6f);

        GameObject platform = Scenes.Obj("Lift", tag: "MovingPlatform");
        Scenes.Add<BoxCollider2D>(platform, c => c.isTrigger = true);
        Host.Step(() => Host.Contact(goomba.gameObject, platform, Host.Phase.Stay));
        // A moving platform carries the entity as its child until the Exit contact.
        Assert.Same(platform.transform, goomba.transform.parent);
        Host.Step(() => Host.Contact(goomba.gameObject, platform, Host.Phase.Exit));
        Assert.Null(goomba.transform.parent);
    }

    [Fact]
    public void KickedEntitiesKillWhatTheyHitAndBumpedBlocksKillWalkers()
    {
        Level();
        EntityController galoomba = Enemy("Galoomba", 3, 0f);
        Stomp(galoomba);
        Host.RunSeconds(0.2f);
        Meet(galoomba);
        EntityController victim = Enemy("Goomba", 5);
        Host.Step(() => Host.Contact(galoomba.gameObject, victim.gameObject, Host.Phase.Stay));
        // A kicked galoomba kills the goomba it runs into.
        Assert.False(victim.alive);

        EntityController walker = Enemy("Goomba", 8);
        GameObject block = Scenes.Obj("Bumped", tag: "BumpedBlock");
        block.transform.position = new Vector3(8, -1, 0);
        Host.Step(() => Host.Contact(walker.gameObject, block, Host.Phase.Stay));
        // A BumpedBlock contact kills the walker above it.
        Assert.False(walker.alive);
    }

    [Fact]
    public void ThrowersThrowOnTheirCycles()
    {
        Level();
        GameObject hammer = Prefab("Hammer", "Hammer", 3f);
        EntityController bro = Enemy("Bro", 4, b => b.references.Add(hammer));
        // Stops stepping as soon as a hammer clone appears, up to 180 steps.
        for (int i = 0; i < 180 && GameObject.Find("Hammer(Clone)") == null; i++) Host.Step();
        EntityController thrown = GameObject.Find("Hammer(Clone)").GetComponent<EntityController>();
        // Thrown objects are retagged EnemyProjectile.
        Assert.Equal("EnemyProjectile", thrown.tag);
        Assert.True(Game.Playing("Hammer"));

        GameObject spiny = Prefab("SpinyEgg", "SpinyEgg", 2f);
        EntityController lakitu = Enemy("Lakitu", 7, l => l.references.Add(spiny));
        Host.RunSeconds(4.1f);
        Assert.NotNull(GameObject.Find("SpinyEgg(Clone)"));

        EntityController crab = Enemy("HuckitCrab", 10, c =>
        {
            c.references.Add(Prefab("Rock", "Coconut", 2f));
            c.references.Add(Scenes.Obj("Hand", c.transform));
            Scenes.Add<SpriteRenderer>(c.references[1]);
        }, 0.5f);
        Host.RunSeconds(1.6f);
        Assert.NotNull(GameObject.Find("Rock(Clone)"));
        Assert.Equal(12f, crab.GetComponent<Rigidbody2D>().velocity.y, 0);
    }

    [Fact]
    public void FliersHomeChaseAndThwompsSlam()
    {
        Level();
        EntityController bullet = Enemy("Bullet", 5, b => { b.vel = 2f; b.transform.position = new Vector3(5, 5, 0); }, 0f);
        float z = bullet.transform.eulerAngles.z;
        Host.Run(10);
        // The difference is folded into -180 to 180: a change of 350 degrees gives (350 + 540) %
        // 360 - 180 = -10. Ten frames must turn the bullet 10 degrees clockwise.
        Assert.Equal(-10f, (bullet.transform.eulerAngles.z - z + 540f) % 360f - 180f, 1);

        EntityController bird = Enemy("SeekerBird", -4, b => b.vel = 2f);
        Host.Run(2);
        // The bird starts left of the player and moves right at 2.
        Assert.Equal(new Vector2(2, 0), bird.GetComponent<Rigidbody2D>().velocity);

        EntityController thwomp = Enemy("Thwomp", 1, t => { t.transform.position = new Vector3(1, 4, 0); t.vel = 0; }, 0f, -10f, 0f);
        Host.Step();
        // metadata[2] tracks the thwomp's phase: 1 while falling, 2 on landing with its sound.
        // After 2.2 s it rises.
        Assert.Equal(1f, thwomp.metadata[2]);
        Host.RunSeconds(1f);
        Assert.True(thwomp.GetComponent<Rigidbody2D>().velocity.y < 0);
        GameObject floor = Ground(1, 0);
        Host.Step(() => Host.Contact(thwomp.gameObject, floor, Host.Phase.Enter));
        Assert.True(thwomp.metadata[2] == 2f && Game.Playing("Thwomp"));
        Host.RunSeconds(2.2f);
        Assert.True(thwomp.GetComponent<Rigidbody2D>().velocity.y > 0);
    }

    [Fact]
    public void ProjectilesKillFreezeOrHurtAndGiveAmmoBack()
    {
        Level();
        EntityController goomba = Enemy("Goomba", 3), immune = Enemy("Goomba", 5, e => e.immuneToFire = true);
        GameObject fire = Prefab("Fireball", "Fireball", 4f, 0f, 2f);
        fire.tag = "PlayerProjectile";
        fire.GetComponent<Collider2D>().isTrigger = true;
        EntityController ball = UnityEngine.Object.Instantiate(fire).GetComponent<EntityController>();
        // Linking the ball back to the player returns ammo to it: 1 goes to 2 when the goomba
        // dies.
        ball.references.Add(player.gameObject);
        player.powerup = 2;
        player.ammo = 1;
        Host.Step(() => Host.Contact(ball.gameObject, goomba.gameObject, Host.Phase.Enter));
        // A fireball does not kill an entity marked immuneToFire.
        Host.Step(() => Host.Contact(UnityEngine.Object.Instantiate(fire), immune.gameObject, Host.Phase.Enter));
        Assert.True(!goomba.alive && immune.alive);
        Assert.Equal(2, player.ammo);

        GameObject block = Host.Prefab(Scenes.Obj("IceBlock"));
        Scenes.Add<Rigidbody2D>(block, r => r.gravityScale = 0f);
        Scenes.Add<BoxCollider2D>(block);
        Scenes.Add<FrozenEnemy>(block, f =>
        {
            f.enemy = Scenes.Add<SpriteRenderer>(Scenes.Obj("Inside", block.transform));
            f.sizes = new[] { new Vector2(2, 1) };
            f.frozenSprites = new[] { Scenes.Add<ThemeApplier>(block) };
            f.spriteRenderers = new[] { Scenes.Add<SpriteRenderer>(Scenes.Obj("Ice", block.transform)), Scenes.Add<SpriteRenderer>(Scenes.Obj("Frame", block.transform)) };
        });
        GameObject ice = Prefab("Iceball", "Iceball", 4f, 0f, 4f);
        ice.tag = "PlayerProjectile";
        ice.GetComponent<Collider2D>().isTrigger = true;
        // The ice ball finds the ice block at references[2].
        ice.GetComponent<EntityController>().references.AddRange(new[] { null, null, block });
        EntityController frozen = Enemy("Goomba", 7, e => e.spriteSize = new Vector2(2, 1));
        Host.Step(() => Host.Contact(UnityEngine.Object.Instantiate(ice), frozen.gameObject, Host.Phase.Enter));
        Host.Step();
        Assert.True(frozen.frozen && GameObject.Find("IceBlock(Clone)") != null);
        // A block two wide sits over the middle of the enemy.
        Assert.Equal(0.5f, GameObject.Find("IceBlock(Clone)").transform.Find("Ice").localPosition.x);
        // A frozen enemy is moved far below the level while its block stands in the scene.
        Assert.True(frozen.transform.position.y < -1000f);

        GameObject hammer = Scenes.Obj("Hammer", tag: "EnemyProjectile");
        Scenes.Entity(hammer, "Hammer", 0f);
        hammer.GetComponent<Collider2D>().isTrigger = true;
        player.powerup = 6;
        player.crouch = true;
        Host.Contact(hammer, player.gameObject, Host.Phase.Enter);
        // Crouching at powerup 6 avoids the hammer. Standing, the hammer drops the player to 1.
        Assert.Equal(6, player.powerup);
        player.crouch = false;
        Host.Contact(hammer, player.gameObject, Host.Phase.Enter);
        Assert.Equal(1, player.powerup);

        EntityController stray = UnityEngine.Object.Instantiate(fire).GetComponent<EntityController>();
        stray.alwaysLoaded = false;
        GameObject loader = Scenes.Obj("Loader", tag: "EntityLoader");
        Scenes.Add<BoxCollider2D>(loader, c => c.isTrigger = true);
        // A projectile that is not alwaysLoaded and leaves the loader area is removed.
        Host.Step(() => Host.Contact(stray.gameObject, loader, Host.Phase.Exit));
        Host.Step();
        Assert.True(stray == null);

        GameManager.gamemode = "infinity";
        EntityController bonus = Enemy("Goomba", 9, e => e.gameObject.AddComponent<SpawnBonusParticle>().bonusParticle = Host.Prefab(Scenes.Display("Bonus", null, "").gameObject));
        float timer = GameManager.timer;
        bonus.DropTimers();
        bonus.DropTimers();
        // In infinity mode, two calls to DropTimers add 2 seconds to the timer.
        Assert.Equal(timer + 2f, GameManager.timer);

        // A melee hit kills enemies, not items.
        GameObject swipe = Scenes.Obj("Swipe", tag: "PlayerMelee");
        Scenes.Add<BoxCollider2D>(swipe, c => c.isTrigger = true);
        EntityController item = Enemy("Powerup", 11, e => e.tag = "Untagged", 1f);
        Host.Contact(swipe, item.gameObject, Host.Phase.Enter);
        Host.Contact(swipe, immune.gameObject, Host.Phase.Enter);
        Assert.True(item.alive && !immune.alive);
    }
}
