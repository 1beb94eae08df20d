/*
 * Checks collectables, red coin and note challenges, moons, the level timer, coins turning into
 * powerups, two-player setup and the roulette. Each test loads the level scene and drives frames.
 * Collectable builds one CollectableController at a given x inside Host.Build and steps once
 * before handing it back. Challenge wires a CollectionTimerManager to three facets and a payload.
 * Popup builds the text prefab whose text some assertions read. Outcomes are read from static
 * state such as GameManager.coins, timer and powerupsHeld, and from sounds reported as playing.
 */
using System;
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CollectTests
{
    /// <summary>
    /// Found by name, so it returns whichever object is named Player in the loaded scene.
    /// </summary>
    static GameObject Player() => GameObject.Find("Player");

    static CollectableController Collectable(string name, float x, Action<CollectableController> set = null)
    {
        CollectableController c = null;
        Host.Build(() =>
        {
            // Adding x to the name keeps two collectables of the same kind apart in
            // GameObject.Find.
            GameObject go = Scenes.Obj(name + x);
            go.transform.position = new Vector3(x, 0, 0);
            Scenes.Add<SpriteRenderer>(go);
            Scenes.Add<Animator>(go);
            Scenes.Add<BoxCollider2D>(go);
            Scenes.Add<Rigidbody2D>(go, r => r.gravityScale = 0f);
            // collectableName is set before the caller's callback runs, so the callback can still
            // change it.
            c = Scenes.Add<CollectableController>(go, k => { k.collectableName = name; set?.Invoke(k); });
        });
        Host.Step();
        return c;
    }

    static GameObject Popup()
    {
        GameObject text = Host.Prefab(Scenes.Obj("Popup"));
        // The glyph child serves as baseSprite, the template the display uses for its text.
        Scenes.Add<SpriteFontDisplay>(text, d => d.baseSprite = Scenes.Obj("Glyph", text.transform));
        return text;
    }

    [Fact]
    public void CoinsBigCoinsAndTimersPayTheirValue()
    {
        Game.Load(Scenes.LevelScene);
        // An object tagged KO touching a coin also collects it.
        GameObject ko = Scenes.Obj("Shell", tag: "KO");
        CollectableController coin = Collectable("Coin", 1), pcoin = Collectable("PCoin", 2);
        CollectableController big = Collectable("BigCoin", 3, c => c.data = new[] { 90f });
        CollectableController timer = Collectable("Timer", 4, c => c.data = new[] { 30f });
        timer.gameObject.AddComponent<SpawnBonusParticle>().bonusParticle = Popup();
        // A PCoin starts with its collider off, so the player touching it pays nothing until
        // PSwitch runs.
        Assert.False(pcoin.GetComponent<Collider2D>().enabled);
        Host.Touch(Player(), pcoin.gameObject);
        Host.Step();
        Assert.Equal(0, GameManager.coins);

        Host.Touch(ko, coin.gameObject);
        // The KO touch collects the coin but not the timer; the timer is still there after 1.1 s.
        Host.Touch(ko, timer.gameObject);
        Host.Touch(Player(), big.gameObject);
        Host.Step();
        Assert.True(Game.Playing("Coin"));
        Assert.True(Game.Playing("BigCoin"));
        // Right after the step, coins holds the plain coin plus part of the big coin, 2 or 3.
        Assert.InRange(GameManager.coins, 2, 3);
        Host.RunSeconds(1.1f);
        Assert.True(coin == null && big == null && timer != null);
        // The big coin pays all of its value after it is gone.
        Host.RunSeconds(1f);
        // 1 from the coin plus the big coin's data of 90 gives 91.
        Assert.Equal(91, GameManager.coins);

        float left = GameManager.timer;
        Host.Touch(Player(), timer.gameObject);
        Host.Step();
        // The timer's data of 30 is added to the seconds left, compared to zero decimal places.
        Assert.Equal(left + 30f, GameManager.timer, 0);
        Assert.EndsWith("t30", GameObject.Find("Popup(Clone)").GetComponent<SpriteFontDisplay>().text);

        GameManager.instance.PSwitch();
        Host.Step();
        // PSwitch turns the PCoin's collider on.
        Assert.True(pcoin.GetComponent<Collider2D>().enabled);
    }

    // A challenge of three red coins (or notes) whose payload is handed to each player.
    static CollectionTimerManager Challenge(string facet, bool music, GameObject[] payload, CollectionTimerManager.RewardType reward)
    {
        CollectionTimerManager manager = null;
        Host.Build(() =>
        {
            GameObject go = Scenes.Obj("Ring");
            Scenes.Add<BoxCollider2D>(go);
            manager = Scenes.Add<CollectionTimerManager>(go, m =>
            {
                // Three facets named facet plus 5, 6 and 7. Each has reference set to the ring,
                // and each gets its own BoxCollider2D.
                m.facets = new[] { 5, 6, 7 }.Select(x => Scenes.Add<CollectableController>(Scenes.Obj(facet + x), c =>
                {
                    c.collectableName = facet;
                    c.reference = go;
                    c.gameObject.AddComponent<BoxCollider2D>();
                }).gameObject).ToArray();
                m.payload = payload;
                m.rewardType = reward;
                m.particle = Popup();
                m.isMusicController = music;
                // One pitch per facet.
                m.pitches = new[] { "C4", "E4", "G4" };
            });
        });
        return manager;
    }

    [Fact]
    public void RedCoinsCountUpAndBringTheRewardToEachPlayer()
    {
        Game.Load(Scenes.LevelScene);
        GameObject reward = Host.Prefab(Scenes.Obj("Fire"));
        Scenes.Add<PowerupReward>(reward, r => r.powerup = 2);
        CollectionTimerManager manager = Challenge("RedCoin", false, new[] { reward }, CollectionTimerManager.RewardType.FromPrefab);
        // Facets stay inactive until the ring is touched.
        Assert.False(manager.facets[0].activeSelf);
        Host.Touch(Player(), manager.gameObject);
        Assert.True(manager.facets.All(f => f.activeSelf));
        // Loops over a copy, since the facets are touched and removed one at a time.
        foreach (GameObject coin in manager.facets.ToArray())
        {
            Host.Touch(Player(), coin);
            Host.Step();
        }
        Assert.True(Game.Playing("Collect1") && Game.Playing("Collect2"));
        // The last popup shows the count 3 for the third coin.
        Assert.Equal("{align=center}{color=*/Red}3", UnityEngine.Object.FindObjectsOfType<SpriteFontDisplay>().Last(d => d.name == "Popup(Clone)").text);
        Host.Step();
        // The FromPrefab reward gives the player powerup 2, and coins reach 3.
        Assert.Equal((2, 3), (Player().GetComponent<PlayerBehavior>().powerup, GameManager.coins));
        Assert.True(manager == null);
    }

    [Fact]
    public void NotesPlayTheirPitchesAndTimeRunningOutTakesTheRest()
    {
        Game.Load(Scenes.LevelScene);
        GameObject hidden = Scenes.Obj("Secret");
        CollectionTimerManager manager = Challenge("Note", true, new[] { hidden }, CollectionTimerManager.RewardType.FromScene);
        Assert.False(hidden.activeSelf);
        Host.Touch(Player(), manager.gameObject);
        Host.Touch(Player(), manager.facets[0]);
        Host.Touch(Player(), manager.facets[1]);
        // With two notes taken, the second plays as Note2 at the second pitch, E4.
        Host.Run(2);
        Assert.True(Game.Playing("Note2"));
        // E4 is four semitones above C4, so the ratio is 2^(4/12), about 1.259921.
        Assert.Equal(1.259921f, AudioManager.instance.files[0].sounds.First(s => s.name == "Note2").source.pitch, 4);
        Assert.True(Game.Playing("TakingNotes"));
        // 7.5 s in, the hurry-up music plays. Three seconds later, time has run out: the manager,
        // the FromScene payload and the untaken Note7 are all gone.
        Host.RunSeconds(7.5f);
        Assert.True(Game.Playing("TakingNotesHurryUp"));
        Host.RunSeconds(3f);
        Assert.True(manager == null && hidden == null && GameObject.Find("Note7") == null);
        Host.Step();
        // The level's Ground music returns one step later.
        Assert.True(Game.Playing("Ground"));

        // A manager built without facets removes itself within one step.
        Host.Build(() => Scenes.Add<CollectionTimerManager>(Scenes.Obj("Empty")));
        Host.Step();
        Assert.Null(GameObject.Find("Empty"));
    }

    /// <summary>
    /// data[0] holds the moon's index into LevelManager.moons. The MoonShadow prefab is what a moon
    /// that was already taken shows.
    /// </summary>
    static CollectableController Moon(int index) => Collectable("PowerMoon", 1, c =>
    {
        c.data = new[] { (float)index };
        c.reference = Host.Prefab(Scenes.Obj("MoonShadow"));
        c.gameObject.AddComponent<SpawnBonusParticle>().bonusParticle = Popup();
    });

    [Fact]
    public void MoonsAreMarkedOnceAndPayCoinsInInfinityMode()
    {
        Game.Load(Scenes.LevelScene);
        // Marks index 0 as taken, so the first moon spawns a shadow and loses its collider.
        LevelManager.moons[0] = 1;
        CollectableController taken = Moon(0), moon = Moon(1);
        Host.Step();
        Assert.NotNull(GameObject.Find("MoonShadow(Clone)"));
        Assert.Null(taken.GetComponent<Collider2D>());
        Host.Touch(Player(), moon.gameObject);
        Host.Step();
        Assert.Equal(1, LevelManager.moons[1]);
        Assert.True(Game.Playing("MoonCollect"));
        Host.RunSeconds(2.5f);
        // 2.5 s after the jingle, the first sound's volume is back at 1.
        Assert.Equal(1f, AudioManager.instance.files[0].sounds[0].source.volume, 1);

        GameManager.gamemode = "infinity";
        CollectableController third = Moon(2);
        Host.Touch(Player(), third.gameObject);
        // In infinity mode a new moon pays 50 coins.
        Assert.Equal(50, GameManager.coins);
    }

    [Fact]
    public void TheTemplesLastMoonClearsItAndLeavesForTheMap()
    {
        Game.Load(Scenes.LevelScene);
        GameManager.gamemode = "temple";
        LevelManager.currentWorldMap = Scenes.TitleScene;
        // Moons 0 and 1 are already taken, so taking index 2 completes the temple.
        LevelManager.moons = new[] { 1, 1, 0 };
        PlayerBehavior player = Player().GetComponent<PlayerBehavior>();
        player.Powerup(2);
        Host.Touch(Player(), Moon(2).gameObject);
        Host.Step();
        Assert.Equal(Level.Status.Clear, LevelManager.currentLevel.status);
        Assert.Equal(new[] { true, true, true }, LevelManager.currentLevel.moons);
        // The player's powerup 2 is saved as the first starting powerup.
        Assert.Equal(2, GameManager.startingPowerup[0]);
        Assert.True(GameManager.goalReached);
        Host.RunSeconds(5.5f);
        Assert.Equal(Scenes.TitleScene, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void TheTimerRunsAndEveryHundredCoinsBecomeAPowerup()
    {
        Game.Load(Scenes.LevelScene);
        float start = GameManager.timer;
        Host.RunSeconds(1f);
        Assert.Equal(start - 1f, GameManager.timer, 1);
        GameManager.allowEntityMovement = false;
        Host.RunSeconds(1f);
        // With allowEntityMovement false, the timer does not move.
        Assert.Equal(start - 1f, GameManager.timer, 1);
        GameManager.allowEntityMovement = true;

        GameManager.coins = 105;
        Host.Step();
        // 105 coins give one powerup and leave 0, not 5.
        Assert.Equal(0, GameManager.coins);
        Assert.Equal(1, GameManager.powerupsHeld.Sum());
        Assert.True(Game.Playing("1up"));

        // Every stack is full, so GrantPowerup has no room; the test expects coins to read 99
        // afterwards.
        for (int i = 0; i < GameManager.powerupsHeld.Count; i++) GameManager.powerupsHeld[i] = GameManager.maxPowerupsStack;
        UnityEngine.Object.FindObjectOfType<LevelManager>().GrantPowerup();
        Assert.Equal(99, GameManager.coins);
    }

    [Fact]
    public void ABonusLevelIsUsedOnEntryAndASecondPlayerIsCloned()
    {
        Game.Load(Scenes.LevelScene, () => GameManager.playerCount = 2);
        // The two players stand at -0.75 and 0.75, and the clone is player 2.
        Assert.Equal(new[] { -0.75f, 0.75f }, UnityEngine.Object.FindObjectsOfType<PlayerBehavior>().Select(p => p.transform.position.x).OrderBy(x => x));
        Assert.Contains(UnityEngine.Object.FindObjectsOfType<PlayerBehavior>(), p => p.playerNumber == 2);

        LevelManager.currentLevel.status = Level.Status.Incomplete;
        GameManager.gamemode = "bonus";
        GameManager.instance.InitializeLevel();
        // In bonus mode, InitializeLevel marks an Incomplete level as Used.
        Assert.Equal(Level.Status.Used, LevelManager.currentLevel.status);
    }

    [Fact]
    public void TheRouletteSpendsFiftyCoinsForAPowerup()
    {
        Game.Load(Scenes.LevelScene);
        Roulette roulette = UnityEngine.Object.FindObjectOfType<Roulette>();
        GameManager.coins = 49;
        // 49 coins are too few, so the press leaves the roulette off.
        Host.Press("left ctrl");
        Assert.False(roulette.active);
        GameManager.coins = 60;
        Host.Press("left ctrl");
        // At 60 coins, 50 are spent and 10 remain. After 1.3 s the spin ends with one powerup
        // held.
        Assert.True(roulette.active && GameManager.coins == 10);
        Host.RunSeconds(1.3f);
        Assert.False(roulette.active);
        Assert.Equal(1, GameManager.powerupsHeld.Sum());
    }
}
