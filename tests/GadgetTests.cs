/*
 * Scene-level tests for the level's gadgets: clouds, falling platforms, pulleys, fire bars,
 * geysers, grinders, area triggers, warps, falling items, claws, P-switch swaps, vines and rule
 * tiles. Most tests load the level through Game.Level, build objects with Scenes helpers, and fake
 * collisions with Host.Contact inside Host.Step. They then advance time with Host.Run for frames
 * or Host.RunSeconds for seconds, and assert on positions, flags and whether objects still exist.
 */
using System;
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.Tilemaps;
using Xunit;

public class GadgetTests
{
    /// <summary>
    /// Shared by every test through LoadLevel; this is workable only because the assembly turns off
    /// test parallelization, so no two tests set it at once.
    /// </summary>
    static PlayerBehavior player;

    /// <summary>
    /// Reloads the level each time, so every test starts with a fresh player and no objects left
    /// from earlier tests.
    /// </summary>
    static void LoadLevel() => player = Game.Level();

    /// <summary>
    /// Builds a cloud at height 3 with a sprite, a box collider and a theme applier, then steps
    /// once so the caller gets it past its first frame. A null rider gives a free cloud that a
    /// player can board, as the second test does.
    /// </summary>
    static Cloud MakeCloud(float x, GameObject rider, float despawn = 5f)
    {
        Cloud cloud = null;
        Host.Build(() =>
        {
            GameObject go = Scenes.Obj("Cloud");
            go.transform.position = new Vector3(x, 3, 0);
            Scenes.Add<SpriteRenderer>(go);
            Scenes.Add<BoxCollider2D>(go);
            Scenes.Add<ThemeApplier>(go);
            cloud = Scenes.Add<Cloud>(go, c =>
            {
                c.rider = rider;
                c.despawnTimer = despawn;
                c.playerBasedObjs = Scenes.Obj("Seat", go.transform);
                // The rider collision prefab holds a "Box" child with its own BoxCollider2D; the
                // first test expects that child to end up under the rider in place of the rider's
                // own collider.
                GameObject collision = Host.Prefab(Scenes.Obj("RiderCollision"));
                Scenes.Add<BoxCollider2D>(Scenes.Obj("Box", collision.transform));
                c.overrideEntityCollision = collision;
            });
        });
        Host.Step();
        return cloud;
    }

    /// <summary>
    /// Each call makes a new trigger tagged EntityLoader; touching it is what the tests use to put
    /// a cloud in range for loading.
    /// </summary>
    static GameObject Loader()
    {
        GameObject loader = Scenes.Obj("Loader", tag: "EntityLoader");
        Scenes.Add<BoxCollider2D>(loader, c => c.isTrigger = true);
        return loader;
    }

    [Fact]
    public void ACloudCarriesItsRiderAcrossTheCameraAndTurnsAtTheEdge()
    {
        LoadLevel();
        GameObject lakitu = Scenes.Obj("Lakitu", tag: "Entity");
        EntityController rider = Scenes.Entity(lakitu, "Goomba", 0f);
        // Cleared so that loading the rider depends on the loader contact below rather than being
        // on from the start.
        rider.alwaysLoaded = false;
        Cloud cloud = MakeCloud(2, lakitu);
        // A Stay contact with the loader, plus the next step, is what the test expects to leave
        // the rider loaded.
        Host.Step(() => Host.Contact(cloud.gameObject, Loader(), Host.Phase.Stay));
        Host.Step();
        Assert.True(rider.loaded);
        // The rider sits exactly half a unit above the cloud's position.
        Assert.Equal(cloud.transform.position + Vector3.up * 0.5f, lakitu.transform.position);
        Assert.Null(lakitu.GetComponent<Collider2D>());
        Assert.NotNull(lakitu.transform.Find("Box"));
        // Right of the camera it heads left, brakes near the edge and turns back.
        Host.RunSeconds(0.5f);
        Assert.True(cloud.transform.position.x < -1f);
        Host.RunSeconds(1.5f);
        float turned = cloud.transform.position.x;
        Host.RunSeconds(0.3f);
        // The cloud has turned once it starts moving right again: the recorded x must lie right of
        // -6 and the later x right of it.
        Assert.True(turned > -6f && cloud.transform.position.x > turned);

        rider.Die();
        Host.Run(2);
        // Two frames after the rider dies, the cloud no longer holds it.
        Assert.Null(cloud.rider);
    }

    [Fact]
    public void AFreeCloudTakesAPlayerAndBlinksAwayAndPlatformsLeaveDust()
    {
        LoadLevel();
        // Rider null and a three-second despawn timer, so the blinking and removal below fit into
        // a few seconds of run time.
        Cloud cloud = MakeCloud(0, null, 3f);
        player.transform.position = new Vector3(0, 4, 0);
        // Freeing the constraints and giving a downward velocity makes the player land on the
        // cloud from above at y 4, one unit over the cloud.
        player.GetComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.None;
        player.GetComponent<Rigidbody2D>().velocity = Vector2.down;
        Host.Step(() => Host.Contact(player.gameObject, cloud.gameObject, Host.Phase.Stay));
        Assert.Same(cloud.gameObject, player.vehicle);
        Host.Step(() => Host.Contact(cloud.gameObject, Loader(), Host.Phase.Stay));
        // Cloud height 3 plus the same half-unit seat offset the rider gets gives 3.5.
        Assert.Equal(3.5f, player.transform.position.y);
        Host.RunSeconds(1.5f);
        // Blinking in its last two seconds.
        var shown = Enumerable.Range(0, 12).Select(i => { Host.Step(); return cloud.GetComponent<SpriteRenderer>().enabled; }).ToList();
        Assert.True(shown.Contains(true) && shown.Contains(false));
        Host.RunSeconds(1.5f);
        // Unity's overloaded == reports a destroyed object as null, which is why this uses == null
        // rather than Assert.Null. By now the cloud is gone and the player has been released from
        // it.
        Assert.True(cloud == null && player.vehicle == null);

        GameObject platform = Scenes.Obj("CloudPlatform");
        // DestroyCloud is called straight away on the new component; the platform must be gone one
        // step later and a "Dust(Clone)" instance must exist.
        Scenes.Add<CloudPlatform>(platform, c => c.dust = Host.Prefab(Scenes.Obj("Dust"))).DestroyCloud();
        Host.Step();
        Assert.True(platform == null && GameObject.Find("Dust(Clone)") != null);
    }

    [Fact]
    public void PlatformsFallUnderAStandingPlayerAndPulleysBalance()
    {
        LoadLevel();
        // Layer 6 is the layer this test and the flaptack test give to ground objects.
        GameObject floor = Scenes.Obj("Floor", layer: 6);
        floor.transform.position = Vector3.down;
        Scenes.Add<BoxCollider2D>(floor);
        FallingPlatform platform = Scenes.Add<FallingPlatform>(floor);
        // Two frames first, so the platform is set up before the player's contact arrives.
        Host.Run(2);
        Host.Step(() => Host.Contact(player.gameObject, floor, Host.Phase.Stay));
        Assert.True(platform.falling);
        Host.RunSeconds(4f);
        // Expected to have settled at exactly -36 after four seconds of falling.
        Assert.Equal(-36f, platform.vel.y);

        FallingPlatform left = null, right = null;
        Pulley pulley = null;
        Host.Build(() =>
        {
            GameObject go = Scenes.Obj("Pulley");
            // Each side platform is a child of the pulley, two units left or right of it and three
            // units below.
            FallingPlatform Side(string name, float x)
            {
                GameObject p = Scenes.Obj(name, go.transform);
                p.transform.localPosition = new Vector3(x, -3, 0);
                return Scenes.Add<FallingPlatform>(p);
            }
            left = Side("Left", -2);
            right = Side("Right", 2);
            pulley = Scenes.Add<Pulley>(go, p => { p.leftPlatform = left.gameObject; p.rightPlatform = right.gameObject; p.leftTether = Scenes.Obj("LeftRope", go.transform); p.rightTether = Scenes.Obj("RightRope", go.transform); });
        });
        Host.Step();
        // Forces the left side to fall each step, for at most 40 steps, until the right side also
        // falls; the bound keeps the test from looping if the right side never starts.
        for (int i = 0; i < 40 && !right.falling; i++) Host.Step(() => left.falling = true);
        Assert.True(left.transform.localPosition.y < -3f);
        // Once both sides fall, the left platform is no longer attached.
        Assert.True(right.falling && left.falling && !left.attached);
        // The right rope's local height is half the right platform's local height, compared to one
        // decimal place.
        Assert.Equal(right.transform.localPosition.y / 2, GameObject.Find("RightRope").transform.localPosition.y, 1);
    }

    [Fact]
    public void FireBarsGeysersAndGrindersHurtOnTheirCycles()
    {
        LoadLevel();
        FireBar bar = null;
        Host.Build(() =>
        {
            GameObject go = Scenes.Obj("FireBar");
            GameObject rotator = Scenes.Obj("Rotator", go.transform);
            Scenes.Add<CapsuleCollider2D>(rotator);
            GameObject fire = Scenes.Obj("Fire");
            Scenes.Add<CircleCollider2D>(fire);
            bar = Scenes.Add<FireBar>(go, f => { f.rotator = rotator.transform; f.fireball = fire; f.bounds = new Vector2(0, 4); f.speed = 90f; });
        });
        Host.Step();
        // The bar spawns its fireballs as children of the rotator; casting the Transform
        // enumerates those children in order.
        Transform[] fires = bar.rotator.Cast<Transform>().ToArray();
        // With bounds (0, 4), the four fireballs are spaced half a unit apart from the centre.
        Assert.Equal(new[] { 0f, 0.5f, 1f, 1.5f }, fires.Select(f => f.localPosition.x));
        // The centre fireball carries no collider; the rotator's capsule, sized below, covers the
        // bar instead.
        Assert.Null(fires[0].GetComponent<Collider2D>());
        Assert.Equal(new Vector2(1.9f, 0.45f), bar.rotator.GetComponent<CapsuleCollider2D>().size);
        Host.RunSeconds(1f);
        // At speed 90, one second of running leaves the rotator near 90 degrees; the range allows
        // for frame-step drift.
        Assert.InRange(bar.rotator.eulerAngles.z, 89f, 93f);

        Geyser geyser = null;
        Host.Build(() =>
        {
            GameObject go = Scenes.Obj("Geyser");
            go.transform.position = new Vector3(6, 4, 0);
            GameObject top = Scenes.Obj("Top", go.transform), column = Host.Prefab(Scenes.Obj("Column"));
            geyser = Scenes.Add<Geyser>(go, g => { g.baseHeight = 0; g.sprites.Add(top); g.sprites.Add(column); g.colliders.Add(Scenes.Obj("Hitbox", go.transform)); });
        });
        Host.Step();
        // After its first frame the geyser sits at y -1, not at the height of 4 it was placed at.
        Assert.Equal(-1f, geyser.transform.position.y);
        Host.RunSeconds(7.5f);
        // After 7.5 seconds it has risen to between 4 and 4.5; 6.8 seconds later it is back at
        // exactly -1.
        Assert.InRange(geyser.transform.position.y, 4f, 4.5f);
        Host.RunSeconds(6.8f);
        Assert.Equal(-1f, geyser.transform.position.y);

        GameObject grinder = Scenes.Obj("Grinder");
        // At y -1 the first contact leaves the Yoshi mount in place; moved to the origin, the same
        // contact removes it.
        grinder.transform.position = new Vector3(0, -1, 0);
        Scenes.Add<Rigidbody2D>(grinder, r => r.gravityScale = 0f);
        Scenes.Add<CircleCollider2D>(grinder, c => c.isTrigger = true);
        Scenes.Add<Grinder>(grinder);
        player.Mount("Yoshi");
        Host.Step(() => Host.Contact(grinder, player.gameObject, Host.Phase.Stay));
        Assert.Equal("Yoshi", player.mount);
        grinder.transform.position = Vector3.zero;
        Host.Step(() => Host.Contact(grinder, player.gameObject, Host.Phase.Stay));
        Assert.Null(player.mount);
    }

    [Fact]
    public void AreaGadgetsFadeScrollWrapAndLinkWarps()
    {
        LoadLevel();
        Tilemap wall = null;
        GameObject panel = null, wrap = null, pipe = null;
        Host.Build(() =>
        {
            // The fake wall is a trigger with a Tilemap child; the test reads that tilemap's
            // alpha.
            GameObject fake = Scenes.Obj("FakeWall");
            Scenes.Add<BoxCollider2D>(fake, c => c.isTrigger = true);
            wall = Scenes.Add<Tilemap>(Scenes.Obj("Tiles", fake.transform));
            Scenes.Add<FakeWall>(fake);
            panel = Scenes.Obj("Credits");
            panel.AddComponent<RectTransform>();
            // Bounds (1, 0) with "up" held for a second is expected to push the panel's pivot y to
            // 1.
            Scenes.Add<Scroller>(panel, s => s.bounds = new Vector2(1, 0));
            wrap = Scenes.Obj("Wrap");
            Scenes.Add<BoxCollider2D>(wrap, c => c.isTrigger = true);
            Scenes.Add<ScreenWrap>(wrap);
            pipe = Scenes.Obj("Pipe");
            Scenes.Add<Warp>(pipe, w => w.type = Warp.WarpType.PipeLeft);
        });
        Host.Step();
        Host.Step(() => Host.Contact(GameObject.Find("FakeWall"), player.gameObject, Host.Phase.Stay));
        Host.RunSeconds(0.5f);
        // Half a second inside the trigger brings alpha to 0.4; half a second after the Exit
        // contact it is back to 1, both to two decimals.
        Assert.Equal(0.4f, wall.color.a, 2);
        Host.Step(() => Host.Contact(GameObject.Find("FakeWall"), player.gameObject, Host.Phase.Exit));
        Host.RunSeconds(0.5f);
        Assert.Equal(1f, wall.color.a, 2);

        Host.Key("up", true);
        Host.RunSeconds(1f);
        Assert.Equal(1f, panel.GetComponent<RectTransform>().pivot.y);
        Host.Key("up", false);

        player.transform.position = new Vector3(1, 0, 0);
        // Two Enter contacts in the same step; the player, starting at x 1, must end up at -13.5.
        Host.Step(() => { Host.Contact(wrap, player.gameObject, Host.Phase.Enter); Host.Contact(wrap, player.gameObject, Host.Phase.Enter); });
        Assert.Equal(-13.5f, player.transform.position.x);

        Warp warp = pipe.GetComponent<Warp>();
        // A single warp in the scene links to itself; PipeLeft gives an entry direction of half a
        // unit left, and the warp picks up the scene's SubareaZone.
        Assert.Same(warp, warp.link);
        Assert.Equal(Vector3.left * 0.5f, warp.inDir);
        Assert.Same(UnityEngine.Object.FindObjectOfType<SubareaZone>(), warp.subarea);
    }

    [Fact]
    public void FallingItemsLandAsTheRealItemAndEffectsShowThenGo()
    {
        LoadLevel();
        // The powerup the player's PlayerPrefabs hold at index 1; a ThemeApplier is added with one
        // SMB spriteset so the falling copy can be checked for that sprite.
        GameObject mushroom = player.GetComponent<PlayerPrefabs>().powerups[1];
        Sprite look = new Sprite();
        Scenes.Add<ThemeApplier>(mushroom, t => t.spritesets = new[] { new Spriteset { gameStyle = "SMB", theme = "", sprite = look } });
        GameObject faller = Scenes.Obj("Falling");
        faller.transform.position = new Vector3(3, 3, 0);
        Scenes.Add<SpriteRenderer>(faller);
        Scenes.Add<Animator>(faller);
        Scenes.Add<Rigidbody2D>(faller, r => r.velocity = Vector2.down * 4);
        // Initialize must copy the real item's themed sprite at once, before any step runs.
        Scenes.Add<FallingPowerup>(faller).Initialize(mushroom, 1f);
        Assert.Same(look, faller.GetComponent<SpriteRenderer>().sprite);
        // Steps until the real item appears, for at most 60 steps.
        for (int i = 0; i < 60 && GameObject.Find("Mushroom(Clone)") == null; i++) Host.Step();
        EntityController item = GameObject.Find("Mushroom(Clone)").GetComponent<EntityController>();
        Assert.True(item.alwaysLoaded && item.vel == 0f);
        // The real item lands with its y between 0.8 and 1, always loaded and not moving.
        Assert.InRange(item.transform.position.y, 0.8f, 1f);
        Host.Step();
        Assert.True(faller == null);

        GameObject blade = Scenes.Obj("Blade");
        GameObject[] pieces = Enumerable.Range(0, 3).Select(i => Scenes.Obj("Piece" + i, blade.transform)).ToArray();
        Scenes.Add<Blade>(blade, b => { b.sprites = pieces; b.parent = player.gameObject; });
        Host.Step();
        Assert.Same(player.transform, blade.transform.parent);
        // After one step only the first piece shows; by 0.15 seconds every piece does.
        Assert.Equal(new[] { true, false, false }, pieces.Select(p => p.activeSelf));
        Host.RunSeconds(0.15f);
        Assert.All(pieces, p => Assert.True(p.activeSelf));

        player.GetComponent<SpriteRenderer>().sprite = look;
        GameObject shadow = Scenes.Obj("Shadow");
        Scenes.Add<SpriteRenderer>(shadow);
        // The shadow copies the player's current sprite at alpha 0.6 and removes itself within 0.6
        // seconds.
        Scenes.Add<TurboShadow>(shadow).Init(player, true);
        Assert.Equal((look, 0.6f), (shadow.GetComponent<SpriteRenderer>().sprite, shadow.GetComponent<SpriteRenderer>().color.a));
        Host.RunSeconds(0.6f);
        Assert.True(shadow == null);
    }

    [Fact]
    public void ClawsMovingObjectsPSwitchSwapsAndVinesDoTheirWork()
    {
        LoadLevel();
        GameObject clawObject = Scenes.Obj("Claw");
        Scenes.Add<BoxCollider2D>(clawObject, c => c.isTrigger = true);
        SwingingClaw claw = Scenes.Add<SwingingClaw>(clawObject);
        EntityController goomba = GameObject.Find("Goomba").GetComponent<EntityController>();
        goomba.grabbable = true;
        Host.Run(2);
        // The Goomba comes from the loaded level and is marked grabbable; after two frames the
        // claw's trigger contact makes it the occupant.
        Host.Step(() => Host.Contact(clawObject, goomba.gameObject, Host.Phase.Enter));
        Assert.Same(goomba.gameObject, claw.occupant);
        Host.Step();
        Assert.Same(clawObject.transform, goomba.transform.parent);
        // After 3.1 seconds the claw has let go: no occupant, no parent, and physics mode back to
        // "default".
        Host.RunSeconds(3.1f);
        Assert.True(claw.occupant == null && goomba.transform.parent == null && goomba.physicsMode == "default");
        // A fresh Enter contact right after the release does not grab the Goomba again.
        Host.Step(() => Host.Contact(clawObject, goomba.gameObject, Host.Phase.Enter));
        Assert.Null(claw.occupant);

        GameObject lift = Scenes.Obj("Lift");
        Scenes.Add<MovingObjects>(lift, m => { m.path = new[] { Vector3.right * 2, Vector3.zero }; m.speed = 2f; });
        Host.RunSeconds(0.5f);
        // Speed 2 for 0.5 seconds covers one unit toward the first path point at x 2, checked to
        // one decimal.
        Assert.Equal(1f, lift.transform.position.x, 1);

        GameObject brick = Host.Prefab(Scenes.Obj("SwapBrick"));
        GameObject coin = Scenes.Obj("SwapCoin");
        Scenes.Add<SpriteRenderer>(coin);
        Scenes.Add<PSwap>(coin, p => p.counterpart = brick);
        // A one-second P-switch hides the coin's renderer and spawns a brick clone; 1.1 seconds
        // later the coin shows again and the clone is gone.
        GameManager.instance.PSwitch(1f);
        Host.Step();
        Assert.False(coin.GetComponent<SpriteRenderer>().enabled);
        Assert.NotNull(GameObject.Find("SwapBrick(Clone)"));
        Host.RunSeconds(1.1f);
        Assert.True(coin.GetComponent<SpriteRenderer>().enabled && GameObject.Find("SwapBrick(Clone)") == null);

        GameObject vine = Host.Prefab(Scenes.Obj("VineBlock"));
        Scenes.Add<VineSpawner>(vine, v => { v.vineSegment = Host.Prefab(Scenes.Obj("Segment")); v.length = 3; });
        // The spawner sits on a prefab instance at y 1 with length 3.
        UnityEngine.Object.Instantiate(vine, Vector3.up, Quaternion.identity);
        Host.RunSeconds(0.5f);
        // After half a second there are three segment clones, one unit apart at heights 1, 2 and
        // 3.
        Assert.Equal(new[] { 1f, 2f, 3f }, UnityEngine.Object.FindObjectsOfType<GameObject>().Where(g => g.name == "Segment(Clone)").Select(g => g.transform.position.y));
    }

    [Fact]
    public void RuleTilesMatchConnectorsStylesAndEditorOnly()
    {
        // Only a reset with no scene is needed here, and it also puts back the static gamestyle
        // that this test changes.
        Game.Reset();
        SMBRuleTile tile = new SMBRuleTile();
        Tile connector = new Tile(), other = new Tile();
        tile.fullTiles = new TileBase[] { connector };
        // A tile listed in fullTiles matches Full and fails None; a tile not listed matches None.
        Assert.True(tile.RuleMatch(SMBRuleTile.Neighbor.Full, connector) && tile.RuleMatch(SMBRuleTile.Neighbor.None, other));
        Assert.False(tile.RuleMatch(SMBRuleTile.Neighbor.None, connector));
        GameManager.gamestyle = "SMB3";
        // With gamestyle "SMB3", only the SMB3 style neighbor matches, whatever the tile.
        Assert.True(tile.RuleMatch(SMBRuleTile.Neighbor.StyleSMB3, null) && !tile.RuleMatch(SMBRuleTile.Neighbor.StyleSMB, null));
        Assert.False(tile.RuleMatch(SMBRuleTile.Neighbor.EditorOnly, null));
    }
}
