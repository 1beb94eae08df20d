/*
 * Exercises infinite mode and the level maker through the Host and Scenes helpers. It checks chunk
 * spawning and removal behind the camera, the fresh start and timer speed-up of the infinity mode,
 * and the game-over high score. It also checks how maker tiles are sorted into chunks and erased,
 * and the base-64 code helpers. Chunks builds the scene that the first three tests share: a
 * camera, a GameManager, and LevelData set to "infinity". It also places one instance, named
 * First, of two chunk prefabs that point at each other. Static fields such as distanceGenerated,
 * moonSpawn and powerupSpawn are read or set between steps.
 */
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.Tilemaps;
using Xunit;

public class InfiniteTests
{
    /// <summary>
    /// Static handle set by Chunks; tests move it to drive generation ahead of it and removal
    /// behind it.
    /// </summary>
    static GameObject camera;

    /// <summary>
    /// Builds a prefab with a child Tiles tilemap and a generator of length 20. Its three special
    /// variants, Plain, Powerup and Moon, start inactive, so Variants can tell which one each
    /// spawned chunk switched on.
    /// </summary>
    static GameObject ChunkPrefab(string name)
    {
        GameObject chunk = Host.Prefab(Scenes.Obj(name));
        Scenes.Add<Tilemap>(Scenes.Obj("Tiles", chunk.transform));
        Scenes.Add<InfiniteModeGeneration>(chunk, c =>
        {
            c.length = 20;
            c.specialGens = new[] { "Plain", "Powerup", "Moon" }.Select(n => Scenes.Obj(n, chunk.transform, active: false)).ToArray();
        });
        return chunk;
    }

    // A camera and two chunk prefabs of length 20, each followed by the other.
    static void Chunks()
    {
        Game.Reset();
        GameObject a = ChunkPrefab("ChunkA"), b = ChunkPrefab("ChunkB");
        // Each prefab lists only the other as its next generation.
        a.GetComponent<InfiniteModeGeneration>().nextGeneration = new[] { b };
        b.GetComponent<InfiniteModeGeneration>().nextGeneration = new[] { a };
        Host.Build(() =>
        {
            camera = Scenes.Obj("Camera", tag: "MainCamera");
            Scenes.Add<Camera>(camera);
            Scenes.Add<GameManager>(Scenes.Obj("GameManager"));
            Scenes.Add<LevelData>(Scenes.Obj("LevelData"), d => { d.gamemode = "infinity"; d.timer = 400f; });
            // This is the only chunk in the scene at the start. The name First lets Variants skip
            // it and lets the first test see it removed.
            Object.Instantiate(a).name = "First";
        });
    }

    /// <summary>
    /// Orders the spawned chunks by x and names the active special variant of each. Single throws
    /// unless exactly one variant is active, so this also asserts that.
    /// </summary>
    static string[] Variants() => Object.FindObjectsOfType<InfiniteModeGeneration>().Where(c => c.name != "First")
        .OrderBy(c => c.transform.position.x).Select(c => c.specialGens.Single(g => g != null && g.activeSelf).name).ToArray();

    [Fact]
    public void ChunksSpawnOneSuccessorEachWithTheirVariantsAndGoBehindTheCamera()
    {
        Chunks();
        // With the moon spawn at x 10, the third successor is expected to be the Moon variant.
        InfiniteModeGeneration.moonSpawn = new Vector3(10, 200, 10);
        Host.Step();
        Tilemap first = GameObject.Find("First").GetComponentInChildren<Tilemap>();
        // Records the first chunk's tilemap refresh count, so exactly one more refresh within 0.15
        // seconds can be checked.
        int refreshed = first.refreshCount;
        Host.RunSeconds(0.15f);
        Assert.Equal(refreshed + 1, first.refreshCount);
        // Past 0 the powerup chunk, then past 10 the moon chunk, one successor per chunk.
        Assert.Equal(new[] { "Plain", "Powerup", "Moon" }, Variants());
        // Three successors of length 20 give 60.
        Assert.Equal(60, InfiniteModeGeneration.distanceGenerated);
        Assert.Equal(new Vector3(90, 120, 30), InfiniteModeGeneration.powerupSpawn);

        // Moving the camera to x 130 leads to 180 generated in total, which is nine chunks of 20,
        // and to First being destroyed.
        camera.transform.position = new Vector3(130, 0, 0);
        Host.RunSeconds(0.2f);
        Assert.Equal(180, InfiniteModeGeneration.distanceGenerated);
        Assert.Equal(new Vector3(210, 150, 30), InfiniteModeGeneration.powerupSpawn);
        Assert.Null(GameObject.Find("First"));
    }

    [Fact]
    public void InfinityStartsAfreshAndTheDistanceSpeedsUpTheTimer()
    {
        Chunks();
        GameManager.coins = 50;
        GameManager.startingPowerup[0] = 3;
        // Non-zero values are set first so that the reset done by InitializeLevel is visible in
        // the assertion below.
        InfiniteModeGeneration.distanceGenerated = 99;
        GameManager.instance.InitializeLevel();
        Assert.Equal((0, 0, 0, 250f), (GameManager.coins, GameManager.startingPowerup[0], InfiniteModeGeneration.distanceGenerated, GameManager.timerMax));
        Assert.Equal(new Vector3(0, 90, 30), InfiniteModeGeneration.powerupSpawn);
        // Distance is taken from the camera x rounded down: 1000.7 gives 1000.
        camera.transform.position = new Vector3(1000.7f, 0, 0);
        Host.Step();
        Assert.Equal(1000, GameManager.distance);
        // timerRate is read after one more step; at distance 1000 it is about 1.2, compared to one
        // decimal place.
        Host.Step();
        Assert.Equal(1.2f, GameManager.timerRate, 1);
        // Moving the camera back to 0 leaves distance at 1000, so the distance does not fall.
        camera.transform.position = Vector3.zero;
        Host.Step();
        Assert.Equal(1000, GameManager.distance);
    }

    [Fact]
    public void GameOverKeepsABetterScoreAsTheHighScore()
    {
        Chunks();
        InfinityGameOver over = null;
        Host.Build(() =>
        {
            Scenes.Add<FontManager>(Scenes.Obj("Fonts"));
            Scenes.Add<RTIManager>(Scenes.Obj("RTI"));
            GameObject screen = Scenes.Obj("GameOver", active: false);
            over = Scenes.Add<InfinityGameOver>(screen, g =>
            {
                g.score = Scenes.Display("Score", screen.transform, "");
                g.highScore = Scenes.Display("High", screen.transform, "");
                g.newHighScore = Scenes.Display("New", screen.transform, "");
            });
        });
        // In this first game over, a 300 score becomes the high score and the new-high-score line
        // is shown.
        GameManager.distance = 300;
        over.Activate();
        Host.Step();
        Assert.Equal(("SCORE: 300", "HIGH SCORE: 300", true), (over.score.text, over.highScore.text, over.newHighScore.gameObject.activeSelf));
        Assert.StartsWith("{color=*/", over.newHighScore.text);
        Assert.EndsWith("NEW HIGH SCORE!", over.newHighScore.text);

        // After Host.Reset, a second game over with the same 300 keeps HIGH SCORE: 300 but hides
        // the new-high-score line, because an equal score is not better.
        Host.Reset();
        Host.Build(() => Scenes.Add<RTIManager>(Scenes.Obj("RTI")));
        GameManager.distance = 300;
        Host.Build(() =>
        {
            GameObject screen = Scenes.Obj("GameOver", active: false);
            over = Scenes.Add<InfinityGameOver>(screen, g => { g.score = Scenes.Display("Score", null, ""); g.highScore = Scenes.Display("High", null, ""); g.newHighScore = Scenes.Display("New", null, ""); });
        });
        over.Activate();
        Assert.Equal(("HIGH SCORE: 300", false), (over.highScore.text, over.newHighScore.gameObject.activeSelf));
    }

    /// <summary>
    /// A bare maker tile with the collider it needs, not yet placed in any chunk.
    /// </summary>
    static MakerTile Tile(string name)
    {
        GameObject go = Scenes.Obj(name);
        Scenes.Add<BoxCollider2D>(go);
        return Scenes.Add<MakerTile>(go);
    }

    [Fact]
    public void MakerTilesGoIntoTheirChunksAndTheEraserRemovesThem()
    {
        Game.Reset();
        MakerManager maker = null;
        Host.Build(() =>
        {
            Scenes.Add<Camera>(Scenes.Obj("Camera", tag: "MainCamera"));
            maker = Scenes.Add<MakerManager>(Scenes.Obj("Maker"));
        });
        Host.Step();
        MakerTile a = Tile("A"), b = Tile("B");
        // The chunk index is floored from x, so -0.5 falls in chunk -1 and 17 falls in chunk 1.
        maker.AddTile(a, new Vector2(-0.5f, 3));
        maker.AddTile(b, new Vector2(17, 3));
        Assert.Equal(new Vector2Int(-1, 0), a.parentChunk.chunkPos);
        Assert.Equal(new Vector2Int(1, 0), b.parentChunk.chunkPos);
        MakerManager.Chunk chunk = a.parentChunk;
        // A move within chunk -1 keeps the same chunk object.
        maker.MoveTile(a, new Vector2(-3, 3));
        Assert.Same(chunk, a.parentChunk);
        // Moving to x 20 puts a into b's chunk, and chunk -1, now empty, disappears from
        // maker.chunks.
        maker.MoveTile(a, new Vector2(20, 3));
        Assert.Same(b.parentChunk, a.parentChunk);
        Assert.Equal(new[] { new Vector2Int(1, 0) }, maker.chunks.Select(c => c.chunkPos));

        // B is moved under the mouse. Holding the button in the default pointer mode leaves B in
        // place, and only after the switch to Erase does a held step remove it.
        b.transform.position = new Vector3(2, 0, 0);
        Host.Mouse(new Vector3(800 + 180, 450, 0));
        Host.Key("mouse 0", true);
        Host.Step();
        Assert.NotNull(GameObject.Find("B"));
        maker.pointerMode = MakerManager.PointerMode.Erase;
        Host.Step();
        Host.Key("mouse 0", false);
        Host.Step();
        Assert.Null(GameObject.Find("B"));
        // Erasing also takes B out of its chunk, leaving a as the only tile in the only chunk.
        Assert.Equal(new[] { a }, maker.chunks.Single().tiles);
    }

    [Fact]
    public void MakerCodesRoundTrip()
    {
        // With no width given, 64 comes out as "0", while "z" stands for 63.
        Assert.Equal((63, "z", "0"), (Utils.base64ToInt("z"), Utils.intToBase64(63), Utils.intToBase64(64)));
        // Two digits hold up to 4095, which is 64 × 64 − 1.
        Assert.Equal(4095, Utils.base64ToInt(Utils.intToBase64(4095, 2)));
        // With two digits, -1 is written "zz" and reads back as -1 through the signed decoder.
        Assert.Equal((-1, "zz"), (Utils.base64ToSInt(Utils.intToBase64(-1, 2)), Utils.intToBase64(-1, 2)));
        bool[] flags = { true, false, true, true, false, true };
        Assert.Equal(flags, Utils.base64ToBoolpack(Utils.boolpackToBase64(flags)));
        Assert.Equal("Level 1-1!", Utils.base64ToString(Utils.stringToBase64("Level 1-1!")));
        // Trimming the trailing '=' makes the decoder return its no-terminator error text.
        Assert.Equal("ERROR: String with no terminator", Utils.base64ToString(Utils.stringToBase64("abc").TrimEnd('=')));
        Assert.Equal(new[] { false, true, true, false }, new[] { 0, 1, 8, 9 }.Select(Utils.isBig));
    }
}
