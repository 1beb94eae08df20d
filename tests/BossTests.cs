/*
 * Drives boss fights and level-end objects through whole frames of a loaded level, then checks the
 * results in the scene, in the sounds that play and in static game state such as GameManager. Each
 * test first calls LoadLevel, which stores the player in a static field. Stomp and the contact
 * steps use that field, so they need LoadLevel to have run first. Bosses come from Boss, which
 * places a named entity and lets the test fill its fields before play. Shot builds projectile
 * prefabs for a boss's references. Contacts are raised by hand between chosen objects, and time
 * moves in steps or in seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class BossTests
{
    /// <summary>
    /// Only LoadLevel assigns this. Because it is static, a helper called before LoadLevel in a
    /// test sees whatever an earlier test left here.
    /// </summary>
    static PlayerBehavior player;

    static void LoadLevel() => player = Game.Level();

    /// <summary>
    /// Uses entityName as both the object name and the entity name, at the given x and y -1. The
    /// optional callback is how each test wires references, probes and thresholds into the boss.
    /// </summary>
    static T Boss<T>(string entityName, float x, Action<T> set = null) where T : EntityController =>
        Game.Entity<T>(entityName, entityName, x, -1f, set);

    /// <summary>
    /// Builds a prefab that is meant to go into a boss's references list. Its clones appear under
    /// the object name plus "(Clone)", such as Magic(Clone), and that is the name the assertions
    /// count.
    /// </summary>
    static GameObject Shot(string name, string entityName)
    {
        GameObject shot = Host.Prefab(Scenes.Obj(name));
        Scenes.Entity(shot, entityName, 5f, 0f);
        return shot;
    }

    static void Stomp(EntityController boss)
    {
        // One unit above the boss, so the Stay contact lands from on top. The tests then see
        // health drop and the player bounce at 12.
        player.transform.position = boss.transform.position + Vector3.up;
        Host.Step(() => Host.Contact(player.gameObject, boss.gameObject, Host.Phase.Stay));
    }

    /// <summary>
    /// Does not step, so the assertions that follow see the health change from this single Enter
    /// contact at once.
    /// </summary>
    static void Fire(EntityController boss, string entityName)
    {
        GameObject shot = Scenes.Obj("Shot", tag: "PlayerProjectile");
        Scenes.Entity(shot, entityName, 0f, 0f);
        shot.GetComponent<Collider2D>().isTrigger = true;
        Host.Contact(shot, boss.gameObject, Host.Phase.Enter);
    }

    [Fact]
    public void ABossFiresRoundsGoesIntoItsShellWhenHitAndDropsItsWand()
    {
        LoadLevel();
        // The wand prefab is what the boss drops. Its SpriteRenderer is where the last assertion
        // looks for wandSprite.
        GameObject wand = Host.Prefab(Scenes.Obj("Wand"));
        Scenes.Add<SpriteRenderer>(wand);
        Scenes.Add<Rigidbody2D>(wand);
        Scenes.Add<Goal>(wand, g => g.type = Goal.GoalType.Wand);
        Sprite wandSprite = new Sprite();
        BossController boss = Boss<BossController>("Lemmy", 4, b =>
        {
            b.references.Add(Shot("Magic", "Magic"));
            b.wallCheck = new[] { b.transform, b.transform, b.transform };
            b.magicSprites = new Spriteset[0];
            // Only one spriteset is given, and it holds the exact sprite the dropped wand is
            // expected to show.
            b.wandSprites = new[] { new Spriteset { gameStyle = "SMB", sprite = wandSprite } };
            b.drop = wand;
            // Set to 3, the same count of Magic clones the test expects after the first 7.2
            // seconds.
            b.projThreshold = 3;
        });
        Host.RunSeconds(7.2f);
        // Counts Magic(Clone) entities alive at this moment, so rounds already destroyed do not
        // count.
        Assert.Equal(3, UnityEngine.Object.FindObjectsOfType<EntityController>().Count(e => e.name == "Magic(Clone)"));
        Assert.True(Game.Playing("Magic"));

        Stomp(boss);
        // One stomp leaves health at 2, and the Animator State -1 marks the boss as in its shell.
        Assert.Equal((2, -1), (boss.health, boss.GetComponent<Animator>().GetInteger("State")));
        Assert.Equal(12f, player.GetComponent<Rigidbody2D>().velocity.y);
        Host.RunSeconds(1f);
        // While the boss is in its shell, touching it from inside still hurts the player: powerup
        // 2 drops to 1.
        player.Powerup(2);
        player.transform.position = boss.transform.position;
        Host.Step(() => Host.Contact(player.gameObject, boss.gameObject, Host.Phase.Stay));
        Assert.Equal(1, player.powerup);

        Host.RunSeconds(4.5f);
        // Neither the Hammer nor the first Fireball lowers health. Only the second Fireball takes
        // it from 2 to 1.
        Fire(boss, "Hammer");
        Fire(boss, "Fireball");
        Assert.Equal(2, boss.health);
        Fire(boss, "Fireball");
        Assert.Equal(1, boss.health);
        Host.RunSeconds(5.5f);
        // With invincibility on, a plain body contact finishes the boss at 1 health.
        player.invincibility = 5f;
        Host.Step(() => Host.Contact(player.gameObject, boss.gameObject, Host.Phase.Stay));
        Assert.False(boss.alive);
        // GameObject.Find returns the dropped clone of drop. Its sprite must be the wandSprite
        // from the SMB spriteset.
        Assert.Same(wandSprite, GameObject.Find("Wand(Clone)").GetComponent<SpriteRenderer>().sprite);
    }

    [Fact]
    public void MortonGroundPoundsIntoTwoShots()
    {
        LoadLevel();
        BossController morton = Boss<BossController>("Morton", 4, b =>
        {
            b.references.Add(Shot("Magic", "Magic"));
            // The Quake prefab carries the SpikeBall entity name. The ground pound's shots are
            // counted as Quake(Clone).
            b.references.Add(Shot("Quake", "SpikeBall"));
            b.wallCheck = new[] { b.transform, b.transform, b.transform };
        });
        // Layer 6 is the ground layer in every test here, and the landing contacts below hit this
        // floor.
        GameObject ground = Scenes.Obj("Floor", layer: 6);
        ground.transform.position = new Vector3(4, -1, 0);
        // Three hops on landing, then the jump and the landing of the ground pound.
        for (int i = 0; i < 5; i++)
        {
            // Zeroing the velocity before each landing keeps every Enter contact a landing from
            // rest.
            morton.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
            Host.Step(() => Host.Contact(morton.gameObject, ground, Host.Phase.Enter));
            // The first four landings are 0.7 s apart, and an extra second follows the fourth. The
            // fifth, the ground pound landing, gets only 0.1 s, within which both Quake shots must
            // already exist.
            Host.RunSeconds(i < 4 ? 0.7f : 0.1f);
            if (i == 3) Host.RunSeconds(1f);
        }
        Assert.Equal(2, UnityEngine.Object.FindObjectsOfType<EntityController>().Count(e => e.name == "Quake(Clone)"));
        // State 4 is the Animator value this test expects right after the pound.
        Assert.Equal(4, morton.GetComponent<Animator>().GetInteger("State"));
    }

    [Fact]
    public void TheGoombossSpeedsUpSummonsItsMinionsAndTakesThemAlong()
    {
        LoadLevel();
        GameObject minion = Host.Prefab(Scenes.Obj("Minion", tag: "Entity"));
        Scenes.Entity(minion, "Goomba", 1f);
        Scenes.Add<ThemeApplier>(minion);
        // Health starts at 2 so that one more stomp later finishes the boss.
        GoombossController boss = Boss<GoombossController>("Goomboss", 4, b => { b.minions = minion; b.health = 2; });
        Host.Step();
        // After a single step the boss already moves at -4.
        Assert.Equal(-4f, boss.vel);
        Stomp(boss);
        // Two stomps in a row take only one health, 2 to 1.
        Stomp(boss);
        Assert.Equal(1, boss.health);
        Host.RunSeconds(4f);
        // At least three minion clones are expected within four seconds; the count is a lower
        // bound, not an exact one.
        Assert.True(UnityEngine.Object.FindObjectsOfType<EntityController>().Count(e => e.name == "Minion(Clone)") >= 3);
        Host.RunSeconds(12f);
        // Twelve more seconds bring the speed from -4 to -6.
        Assert.Equal(-6f, boss.vel);
        // Puts the boss back at a known spot so Stomp places the player right over it.
        boss.transform.position = new Vector3(4, 0, 0);
        Stomp(boss);
        Host.RunSeconds(2.2f);
        Assert.False(boss.alive);
        // Every Minion(Clone) still present must be dead along with the boss.
        Assert.All(UnityEngine.Object.FindObjectsOfType<EntityController>().Where(e => e.name == "Minion(Clone)"), m => Assert.False(m.alive));
    }

    [Fact]
    public void TheShardBossThrowsShardsThatBreakOrComeBackToHitIt()
    {
        LoadLevel();
        GameObject harmful = Host.Prefab(Scenes.Obj("Shard", tag: "Entity"));
        Scenes.Add<SpriteRenderer>(harmful);
        Scenes.Add<Animator>(harmful);
        // Zero gravity keeps thrown shards on the path their velocity gives them.
        Scenes.Add<Rigidbody2D>(harmful, r => r.gravityScale = 0f);
        Scenes.Add<BoxCollider2D>(harmful);
        // Each shard clone carries vel 2, metadata 1 and a Shatter prefab in references. The
        // Shatter clone later shows the shard broke.
        Scenes.Add<ThwompShard>(harmful, s => { s.entityName = "ThwompShard"; s.vel = 2f; s.metadata = new[] { 1f }; s.alwaysLoaded = true; s.references.Add(Host.Prefab(Scenes.Obj("Shatter"))); });
        ThwompKingController king = Boss<ThwompKingController>("ThwompKing", 6, k => k.references.Add(harmful));
        Host.RunSeconds(2.1f);
        // Single fails unless exactly one shard exists after 2.1 s. The shard must point back at
        // the king that threw it.
        ThwompShard shard = UnityEngine.Object.FindObjectsOfType<ThwompShard>().Single();
        Assert.Same(king, shard.boss);
        // A contact over two physics steps of one frame is one parry.
        Host.Step(() => { Host.Contact(player.gameObject, shard.gameObject, Host.Phase.Stay); Host.Contact(player.gameObject, shard.gameObject, Host.Phase.Stay); });
        Host.RunSeconds(0.6f);
        // A destroyed Unity object compares equal to null, so this checks that the parried shard
        // is gone and that it left a Shatter clone.
        Assert.True(shard == null && GameObject.Find("Shatter(Clone)") != null);
        // Calling Parried directly: three calls leave the king alive and the fourth defeats it.
        for (int i = 0; i < 3; i++) king.Parried();
        Assert.True(king.alive);
        king.Parried();
        Assert.False(king.alive);

        // A fresh shard tied to the king touching the king is expected to be gone within two
        // steps.
        ThwompShard ground = UnityEngine.Object.Instantiate(harmful).GetComponent<ThwompShard>();
        ground.boss = king;
        Host.Step(() => Host.Contact(ground.gameObject, king.gameObject, Host.Phase.Stay));
        Host.Step();
        Assert.True(ground == null);
    }

    static void OnGround()
    {
        GameObject floor = Scenes.Obj("Floor", layer: 6);
        // One unit below the player's origin, so the player stands on this floor.
        floor.transform.position = Vector3.down;
        Scenes.Add<BoxCollider2D>(floor);
    }

    [Fact]
    public void TheBossKeyClearsTheLevelOnceAndLeavesForTheMap()
    {
        LoadLevel();
        OnGround();
        // Setting the world map to the title scene means the final scene-name check shows the
        // level handed control back to the map.
        LevelManager.currentWorldMap = Scenes.TitleScene;
        GameObject key = Scenes.Obj("Key");
        Scenes.Add<Animator>(key);
        Scenes.Add<BoxCollider2D>(key, c => c.isTrigger = true);
        Scenes.Add<BossKey>(key);
        Host.Step();
        // Two touches in the same step must still clear the level only once.
        Host.Step(() => { Host.Touch(player.gameObject, key); Host.Touch(player.gameObject, key); });
        Host.RunSeconds(0.2f);
        Assert.False(GameManager.allowEntityMovement);
        Assert.False(Game.Playing("Ground"));
        Assert.Equal(global::Level.Status.Clear, LevelManager.currentLevel.status);
        // levels[1] is expected to be Incomplete after the clear.
        Assert.Equal(global::Level.Status.Incomplete, LevelManager.levels[1].status);
        Assert.Equal("victory", player.GetComponent<Animator>().GetStateName());
        Host.RunSeconds(5.5f);
        // 5.5 s after the key, the active scene is the world map set above.
        Assert.Equal(Scenes.TitleScene, SceneManager.GetActiveScene().name);
    }

    /// <summary>
    /// Builds the machine in one Build call and steps once. The player's touch comes in the
    /// following step, and the machine is returned to the caller.
    /// </summary>
    static GeneratorMachine Generator(GameObject wall, GameObject star)
    {
        GeneratorMachine machine = null;
        Host.Build(() =>
        {
            GameObject go = Scenes.Obj("Generator");
            Scenes.Add<BoxCollider2D>(go, c => c.isTrigger = true);
            Scenes.Add<ThemeApplier>(go);
            machine = Scenes.Add<GeneratorMachine>(go, g =>
            {
                g.crystalStar = star;
                g.cage = Scenes.Obj("Cage");
                g.beam = Scenes.Obj("Beam");
                g.explosion = Host.Prefab(Scenes.Obj("Boom"));
                // wall goes into destroyables and a Rock into destroyables2. The test expects both
                // gone after the cutscene.
                g.destroyables.Add(wall);
                g.destroyables2.Add(Scenes.Obj("Rock"));
            });
        });
        Host.Step();
        Host.Step(() => Host.Touch(player.gameObject, machine.gameObject));
        return machine;
    }

    [Fact]
    public void TheGeneratorShowsTheStarOnceThenBlowsUpTheWay()
    {
        LoadLevel();
        OnGround();
        GameObject wall = Scenes.Obj("Wall"), star = Scenes.Obj("Star");
        Generator(wall, star);
        Host.RunSeconds(3.2f);
        // Three seconds after the touch, the dialogue shows this exact text.
        Assert.Equal("     YOU GOT A{n}   CRYSTAL STAR!", UnityEngine.Object.FindObjectOfType<UIManager>().dialouge.text);
        Assert.True(star.activeSelf && wall != null);
        // The star stays shown and the wall stays standing until z is pressed.
        Host.Press("z");
        Host.RunSeconds(2f);
        Assert.True(wall == null && GameObject.Find("Rock") == null && GameObject.Find("Boom(Clone)") != null);
        // The SubareaZone's file becomes the escape music name.
        Assert.Equal("GottaGo", UnityEngine.Object.FindObjectOfType<SubareaZone>().file);
        Host.RunSeconds(0.5f);
        // playedCutscene is static, so it is still true when the second run below starts.
        Assert.True(GameManager.allowEntityMovement && GeneratorMachine.playedCutscene);
        // The range allows for the 0.5 s that has passed since the escape began.
        Assert.InRange(GameManager.timer, 29f, 30f);
        // The hurry-up jingle first, then the escape music.
        Assert.True(Game.Playing("Hurry Up"));
        Host.RunSeconds(3f);
        Assert.True(Game.Playing("GottaGo"));

        // A later run skips the star.
        GameObject second = Scenes.Obj("Wall2");
        Generator(second, star);
        Host.RunSeconds(1f);
        // On the second run the star must stay hidden and the new wall must be gone within one
        // second.
        Assert.True(second == null && !star.activeSelf);
    }

    [Fact]
    public void GoalsCycleCardsLaunchWandsAndSetSmasFlags()
    {
        LoadLevel();
        Sprite[] faces = Enumerable.Range(0, 4).Select(i => new Sprite { name = "face" + i }).ToArray();
        RuntimeAnimatorController spin = new RuntimeAnimatorController();
        Goal card = null, wand = null, pole = null;
        // Must match the SMAS gameStyle of the spritesets below, or the card would find no sprite
        // for its faces.
        Settings.gamestyle = "SMAS";
        Host.Build(() =>
        {
            Scenes.Add<SubareaZone>(Scenes.Obj("Area"));
            GameObject face = Scenes.Obj("Face");
            Scenes.Add<SpriteRenderer>(face);
            Scenes.Add<Animator>(face);
            Scenes.Add<Rigidbody2D>(face, r => r.gravityScale = 0f);
            card = Scenes.Add<Goal>(Scenes.Obj("Card"), g =>
            {
                g.type = Goal.GoalType.Card;
                g.flag = face;
                // Four ThemeAppliers, one per face sprite, all sharing the spin controller.
                g.themeAppliers = faces.Select(f => Scenes.Add<ThemeApplier>(Scenes.Obj(f.name), t => t.spritesets = new[] { new Spriteset { gameStyle = "SMAS", theme = "", sprite = f, animation = spin } })).ToList();
            });
            GameObject holder = Scenes.Obj("Holder");
            holder.transform.position = new Vector3(3, 2, 0);
            GameObject wandObject = Scenes.Obj("WandGoal", holder.transform);
            Scenes.Add<Rigidbody2D>(wandObject, r => r.gravityScale = 2f);
            wand = Scenes.Add<Goal>(wandObject, g => g.type = Goal.GoalType.Wand);
            pole = Scenes.Add<Goal>(Scenes.Obj("Pole"), g => { g.flag = Scenes.Obj("Flag", g.transform); g.playerFlag = Scenes.Obj("PlayerFlag", g.transform); });
        });
        Host.RunSeconds(0.25f);
        // After 0.25 s the card is expected to show faces[1].
        Assert.Same(faces[1], card.flag.GetComponent<SpriteRenderer>().sprite);
        // Hit swaps the face to the spin controller and launches it upward at 10.
        card.Hit();
        Assert.Same(spin, card.flag.GetComponent<Animator>().runtimeAnimatorController);
        Assert.True(card.spinning && card.flag.GetComponent<Rigidbody2D>().velocity.y == 10f);

        // The wand goal, which was never hit, has already left Holder. It keeps world x 3 and is
        // spinning upward.
        Assert.Null(wand.transform.parent);
        Assert.Equal(3f, wand.transform.position.x);
        Assert.True(wand.spinning && wand.GetComponent<Rigidbody2D>().velocity.y > 0);
        Host.RunSeconds(1.2f);
        GameObject floor = Scenes.Obj("Floor", layer: 6);
        Host.Step(() => Host.Contact(wand.gameObject, floor, Host.Phase.Enter));
        Host.Step();
        Assert.False(wand.spinning);
        // After landing it stops spinning and rests at 270 degrees, checked to one decimal place.
        Assert.Equal(270f, wand.transform.eulerAngles.z, 1);

        // The pole's flag sits at local y 4 and the player flag at -4.
        Assert.Equal((4f, -4f), (pole.flag.transform.localPosition.y, pole.playerFlag.transform.localPosition.y));
    }

    [Fact]
    public void TheBonusHousesBalloonsPayWhenPopped()
    {
        LoadLevel();
        GameObject prize = Host.Prefab(Scenes.Obj("Prize"));
        Scenes.Add<ThemeApplier>(prize);
        // The power balloon's reward is powerups[2], so that prefab gets a ThemeApplier as well.
        Scenes.Add<ThemeApplier>(player.GetComponent<PlayerPrefabs>().powerups[2]);
        MinigameBalloon powerBalloon = null, prizeBalloon = null;
        Host.Build(() =>
        {
            Scenes.Add<ToadHouseController>(Scenes.Obj("House"), h => h.references = new List<GameObject> { prize });
            MinigameBalloon Balloon(string name, int type)
            {
                GameObject b = Scenes.Obj(name);
                Scenes.Add<Rigidbody2D>(b, r => r.gravityScale = 0f);
                Scenes.Add<BoxCollider2D>(b);
                return Scenes.Add<MinigameBalloon>(b, m => { m.type = type; m.breakParticleObject = Host.Prefab(Scenes.Obj("Pieces")); m.breakParticles = new List<ThemeApplier> { prize.GetComponent<ThemeApplier>() }; });
            }
            // Type 2 is a power balloon paying powerup 2. Type -1 pays the Prize from the house's
            // references.
            powerBalloon = Balloon("Fire", 2);
            prizeBalloon = Balloon("Gift", -1);
        });
        Host.Step();
        // One step after setup, the balloon is already rising at between 5 and 8.
        Assert.InRange(powerBalloon.GetComponent<Rigidbody2D>().velocity.y, 5f, 8f);

        GameObject shot = Scenes.Obj("Fireball", tag: "PlayerProjectile");
        Scenes.Entity(shot, "Fireball", 0f, 0f);
        shot.GetComponent<Collider2D>().isTrigger = true;
        // One fireball pops both balloons in the same step, and the assertions that follow expect
        // the fireball consumed too.
        Host.Contact(powerBalloon.gameObject, shot, Host.Phase.Stay);
        Host.Contact(prizeBalloon.gameObject, shot, Host.Phase.Stay);
        Host.Step();
        // Popping the type 2 balloon adds one held powerup at index 2.
        Assert.Equal(1, GameManager.powerupsHeld[2]);
        Assert.True(powerBalloon == null && prizeBalloon == null && shot == null);
        Assert.NotNull(GameObject.Find("Prize(Clone)"));
        Assert.NotNull(GameObject.Find("Pieces(Clone)"));
    }
}
