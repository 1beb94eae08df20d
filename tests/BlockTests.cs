using System;
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

public class BlockTests
{
    /// <summary>
    /// Wrapping a fresh named object with Host.Prefab gives a template whose spawned copies are
    /// found as name plus (Clone).
    /// </summary>
    static GameObject P(string name) => Host.Prefab(Scenes.Obj(name));

    // A block at x, 2 (above the level's player), cooled down and ready to be hit.
    static BlockController Block(string blockName, float x, Action<BlockController> set = null)
    {
        BlockController block = null;
        Host.Build(() =>
        {
            // Blocks are tagged Block on layer 6 at height 2, which is the height the bump test
            // expects the block to settle back to.
            GameObject go = Scenes.Obj(blockName + x, tag: "Block", layer: 6);
            go.transform.position = new Vector3(x, 2, 0);
            Scenes.Add<SpriteRenderer>(go);
            Scenes.Add<Animator>(go);
            Scenes.Add<BoxCollider2D>(go);
            block = Scenes.Add<BlockController>(go, b =>
            {
                b.blockName = blockName;
                b.references.Add(P("Debris"));
                b.breakParticles = P("Pieces");
                // The break-particle prefab gets a child with its own SpriteRenderer, so breaking
                // has a piece to render.
                Scenes.Add<SpriteRenderer>(Scenes.Obj("Piece", b.breakParticles.transform));
                // The override runs after the defaults, so a test can replace or clear the Debris
                // reference, as the wide brick and roulette tests do.
                set?.Invoke(b);
            });
        });
        Host.RunSeconds(0.2f);
        return block;
    }

    static PlayerBehavior Level() => Game.Level();

    [Fact]
    public void ASmallPlayerBumpsABrickAndABigOneBreaksIt()
    {
        PlayerBehavior player = Level();
        BlockController brick = Block("Brick", 0);
        // A small player's hit plays Bump and retags the block BumpedBlock. After 0.3 s the tag
        // returns to Block and the height returns to 2.
        Host.Touch(player.gameObject, brick.gameObject);
        Host.Step();
        Assert.True(Game.Playing("Bump"));
        Assert.Equal("BumpedBlock", brick.tag);
        Host.RunSeconds(0.3f);
        Assert.Equal(("Block", 2f), (brick.tag, brick.transform.position.y));

        // With powerup 1 the same hit destroys the brick, which then compares equal to null the
        // Unity way, and spawns both the debris and the particle clones.
        player.powerup = 1;
        Host.Touch(player.gameObject, brick.gameObject);
        Host.Step();
        Assert.True(brick == null && Game.Playing("Break"));
        Assert.NotNull(GameObject.Find("Debris(Clone)"));
        Assert.NotNull(GameObject.Find("Pieces(Clone)"));
    }

    [Fact]
    public void AnItemBlockRaisesItsItemSlowlyThenBecomesUsed()
    {
        PlayerBehavior player = Level();
        // This uses the level's own Brick, not one from the helper. The second touch, one frame
        // after the first, must not yield a second item.
        BlockController brick = GameObject.Find("Brick").GetComponent<BlockController>();
        Host.RunSeconds(0.2f);
        Host.Touch(player.gameObject, brick.gameObject);
        Host.Step();
        Host.Touch(player.gameObject, brick.gameObject);
        Host.RunSeconds(0.3f);
        Assert.Equal("UsedBlock", brick.blockName);
        // The item object stays active while it rises. At 0.3 s no Mushroom exists yet, and by 0.8
        // s there is exactly one while BrickItem is gone.
        Assert.True(GameObject.Find("BrickItem").activeSelf);
        Host.RunSeconds(0.3f);
        Assert.Null(GameObject.Find("Mushroom(Clone)"));
        Host.RunSeconds(0.5f);
        Assert.Single(UnityEngine.Object.FindObjectsOfType<GameObject>(), g => g.name == "Mushroom(Clone)");
        Assert.Null(GameObject.Find("BrickItem"));
    }

    [Fact]
    public void ACoinBrickPaysPerHitUntilItsTimeRunsOut()
    {
        PlayerBehavior player = Level();
        GameObject coin = P("CoinParticle");
        Scenes.Add<Rigidbody2D>(coin);
        Scenes.Add<CoinParticle>(coin, c => c.force = Vector2.up * 5);
        // Two hits each give one coin. After four more seconds a third hit pays the last coin and
        // leaves a UsedBlock, for 3 coins in all.
        BlockController brick = Block("Brick", 0, b => { b.item = coin; b.metadata.Add(5); });
        for (int hit = 0; hit < 2; hit++)
        {
            Host.Touch(player.gameObject, brick.gameObject);
            Host.RunSeconds(0.3f);
        }
        Assert.Equal(2, GameManager.coins);
        Assert.True(Game.Playing("Coin"));
        Host.RunSeconds(4f);
        Host.Touch(player.gameObject, brick.gameObject);
        Host.RunSeconds(0.3f);
        Assert.Equal((3, "UsedBlock"), (GameManager.coins, brick.blockName));
    }

    [Fact]
    public void AStackedBlockGivesASmallPlayerTheMushroomAndAWideBrickSpawnsTwice()
    {
        PlayerBehavior player = Level();
        GameObject[] powerups = player.GetComponent<PlayerPrefabs>().powerups;
        BlockController stacked = Block("Brick", 0, b => { b.item = powerups[2]; b.stacked = true; });
        // The swap to powerups[1] for a small player happens within the Touch call itself, before
        // any frame runs.
        Host.Touch(player.gameObject, stacked.gameObject);
        Assert.Same(powerups[1], stacked.item);

        GameObject bit = P("Bit");
        BlockController wide = Block("WideBrick", 0.5f, b => { b.item = bit; b.references[0] = bit; });
        Host.Touch(player.gameObject, wide.gameObject);
        Host.Step();
        // The wide brick sits at x 0.5 and spawns one Bit on each side one unit away: 0.5 minus 1
        // gives -0.5, and 0.5 plus 1 gives 1.5.
        Assert.Equal(new[] { -0.5f, 1.5f }, UnityEngine.Object.FindObjectsOfType<GameObject>().Where(g => g.name == "Bit(Clone)").Select(g => g.transform.position.x).OrderBy(x => x));
    }

    [Fact]
    public void BouncyBlocksLaunchWhatLandsOnThem()
    {
        PlayerBehavior player = Level();
        BlockController note = Block("NoteBlock", 0);
        BlockController spring = Block("Spring", 3);
        GameObject walker = GameObject.Find("Goomba");
        // The Goomba is placed a unit above the note block. A single Enter contact must set its
        // upward velocity to 22.
        walker.transform.position = new Vector3(0, 3, 0);
        walker.GetComponent<Rigidbody2D>().gravityScale = 3f;
        Host.Contact(walker, note.gameObject, Host.Phase.Enter);
        Assert.Equal(22f, walker.GetComponent<Rigidbody2D>().velocity.y);
        // Landed on from above, it bumps down twice the usual half unit.
        Host.Run(8);
        Assert.Equal(1f, note.transform.position.y, 1);

        // The player's constraints are cleared so the spring can change its velocity. After the
        // touch, the asserts expect a velocity of 6.4, jumpInit set and the Spring sound.
        player.GetComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.None;
        player.powerup = 9;
        player.transform.position = new Vector3(3, 3, 0);
        Host.Touch(player.gameObject, spring.gameObject);
        Assert.Equal((6.4f, true), (player.GetComponent<Rigidbody2D>().velocity.y, player.jumpInit));
        Assert.True(Game.Playing("Spring"));
    }

    [Fact]
    public void OnOffBlocksFlipTheirChannelOnceInAWhileAndDottedBlocksFollow()
    {
        PlayerBehavior player = Level();
        BlockController onOff = Block("OnOffBlock", 0, b => b.metadata.Add(1));
        BlockController other = Block("OnOffBlock", 0.5f, b => b.metadata.Add(1));
        BlockController dotted = Block("DottedLineBlockOn", 5, b => b.metadata.Add(1));
        // Both On/Off blocks share channel 1. The touch on the second block 0.1 s after the first
        // must not flip the channel back, so it ends false with the dotted block's collider off. A
        // touch 0.3 s later flips it back on.
        Host.Touch(player.gameObject, onOff.gameObject);
        Host.RunSeconds(0.1f);
        Host.Touch(player.gameObject, other.gameObject);
        Host.Step();
        Assert.False(GameManager.twoState[1]);
        Assert.True(Game.Playing("OnOff"));
        Assert.False(dotted.GetComponent<Collider2D>().enabled);
        Host.RunSeconds(0.3f);
        Host.Touch(player.gameObject, other.gameObject);
        Host.Step();
        Assert.True(GameManager.twoState[1] && dotted.GetComponent<Collider2D>().enabled);
    }

    [Fact]
    public void ADonutFallsUnderAStillPlayerAndARouletteCycles()
    {
        PlayerBehavior player = Level();
        BlockController donut = Block("Donut", 0, b => b.metadata.AddRange(new float[] { 0, 0, -2, 0, 0, 0 }));
        donut.transform.position = new Vector3(0, -1, 0);
        // Seventy frames of Stay contact move the donut's animator to State 2. Half a second later
        // it must have sunk below -1.5.
        for (int i = 0; i < 70; i++) Host.Step(() => Host.Contact(player.gameObject, donut.gameObject, Host.Phase.Stay));
        Assert.Equal(2, donut.GetComponent<Animator>().GetInteger("State"));
        Host.RunSeconds(0.5f);
        Assert.True(donut.transform.position.y < -1.5f);

        GameObject a = P("PrizeA"), b = P("PrizeB");
        Scenes.Add<SpriteRenderer>(a);
        Scenes.Add<SpriteRenderer>(b);
        BlockController roulette = Block("RouletteBlock", 4, r =>
        {
            // The default Debris reference is cleared, so the roulette cycles over PrizeA and
            // PrizeB only, and its shown item must change within 0.25 s.
            r.references.Clear();
            r.references.AddRange(new[] { a, b });
            r.metadata.AddRange(new float[] { 0, 0 });
            r.child = Scenes.Obj("Shown", r.transform);
            Scenes.Add<SpriteRenderer>(r.child);
        });
        GameObject first = roulette.item;
        Host.RunSeconds(0.25f);
        Assert.NotSame(first, roulette.item);
    }

    [Fact]
    public void ASpikeBlockHurtsUnlessRiddenOver()
    {
        PlayerBehavior player = Level();
        BlockController spikes = Block("SpikeBlock", 0);
        player.Mount("Yoshi");
        // At x 0 the player is straight above the spikes and keeps Yoshi. Beside them at x 1 on
        // the same height, the contact costs the mount.
        player.transform.position = new Vector3(0, 3, 0);
        Host.Step(() => Host.Contact(player.gameObject, spikes.gameObject, Host.Phase.Stay));
        Assert.Equal("Yoshi", player.mount);
        player.transform.position = new Vector3(1, 2, 0);
        Host.Step(() => Host.Contact(player.gameObject, spikes.gameObject, Host.Phase.Stay));
        Assert.Null(player.mount);
    }

    [Fact]
    public void SwitchesStartThePSwitchOrBreakTheirTargetsAndExplosionsBreakBlocks()
    {
        PlayerBehavior player = Level();
        BlockController target = Block("Brick", 6, b => b.breakable = true);
        BlockController pswitch = Block("PSwitch", 0, b => b.metadata.Add(0));
        // The ?Switch replaces the helper's references with the breakable target alone, so hitting
        // it breaks only that brick.
        BlockController qswitch = Block("?Switch", 3, b => { b.metadata.Add(1); b.references = new() { target.gameObject }; });
        // The player is placed a unit above each switch before touching it. After 0.2 s both the
        // PSwitch and the target are destroyed, while the ?Switch remains.
        player.transform.position = new Vector3(0, 3, 0);
        Host.Touch(player.gameObject, pswitch.gameObject);
        player.transform.position = new Vector3(3, 3, 0);
        Host.Touch(player.gameObject, qswitch.gameObject);
        Host.RunSeconds(0.2f);
        Assert.True(GameManager.pSwitchActive);
        Assert.True(pswitch == null && target == null && qswitch != null);
        // Ten seconds later the p-switch has ended and the ?Switch's collider is enabled again.
        Host.RunSeconds(10f);
        Assert.False(GameManager.pSwitchActive);
        Assert.True(qswitch.GetComponent<Collider2D>().enabled);

        BlockController used = Block("UsedBlock", 8);
        // A trigger circle tagged Explosion touching even a used block must destroy it within one
        // step.
        GameObject blast = Scenes.Obj("Blast", tag: "Explosion");
        Scenes.Add<CircleCollider2D>(blast, c => c.isTrigger = true);
        Host.Touch(blast, used.gameObject);
        Host.Step();
        Assert.True(used == null);
    }
}
