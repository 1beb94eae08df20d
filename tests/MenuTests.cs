/*
 * Tests menu scenes: the title's start and quit buttons, scene fades and coin loss on death,
 * pausing, the item and world menus, the level HUD, dialogue popups, and sprite-font text. Most
 * tests load a named scene with Game.Load and add or replace objects with Host.Build. They advance
 * time with Host.Step, Run and RunSeconds, then check the active scene name, static GameManager
 * and PauseMenu flags, and displayed text. WorldMenu swaps the scene's ItemMenu for a freshly
 * built item menu and world menu pair, so the two menus can be checked opening one at a time.
 */
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class MenuTests
{
    [Fact]
    public void TheTitleStartsOnItsButtonsUnlessTheStartButtonIsHidden()
    {
        Game.Load(Scenes.TitleScene);
        // The title has no QuitButton by default; the Download platform is checked at the end of
        // this test.
        Assert.Null(GameObject.Find("QuitButton"));
        // The start button is replaced by an inactive one. Space then does not start the game, and
        // after 3 seconds the title is still the active scene.
        Button hidden = Scenes.Add<Button>(Scenes.Obj("StartButton", active: false));
        Object.FindObjectOfType<StartScreen>().startButton = hidden;
        Host.Press("space");
        Host.RunSeconds(3f);
        Assert.Equal(Scenes.TitleScene, SceneManager.GetActiveScene().name);

        hidden.gameObject.SetActive(true);
        // With the button active, pressing joystick button 5 while 4 is held starts the level
        // within 2.1 seconds.
        Host.Key("joystick button 4", true);
        Host.Press("joystick button 5");
        Host.Key("joystick button 4", false);
        Host.RunSeconds(2.1f);
        Assert.Equal(Scenes.LevelScene, SceneManager.GetActiveScene().name);

        Game.Reset();
        // The platform is set between the reset and the load, and the reloaded title then shows
        // the QuitButton.
        GameManager.platform = GameManager.Platform.Download;
        SceneManager.LoadScene(Scenes.TitleScene);
        Host.Run(2);
        Assert.NotNull(GameObject.Find("QuitButton"));
    }

    [Fact]
    public void FadesInThenOutToTheSceneAndADeathTakesUpToFiftyCoins()
    {
        Game.Load(Scenes.LevelScene);
        Image image = Game.Get<Image>("SceneFader");
        // The fader image is on when the level opens and off after 2.1 seconds.
        Assert.True(image.enabled);
        Host.RunSeconds(2.1f);
        Assert.False(image.enabled);

        // A death fade shows DeathCoins within 2.6 seconds. By the time the new scene is active,
        // 50 of the 60 coins are gone, leaving 10, and movement is allowed again.
        GameManager.coins = 60;
        GameManager.allowEntityMovement = false;
        Object.FindObjectOfType<SceneFader>().FadeToFromDeath(Scenes.TitleScene);
        Host.RunSeconds(2.6f);
        Assert.True(GameObject.Find("DeathCoins").activeSelf);
        Host.RunSeconds(3f);
        Assert.Equal((10, true, Scenes.TitleScene), (GameManager.coins, GameManager.allowEntityMovement, SceneManager.GetActiveScene().name));
    }

    [Fact]
    public void PauseStopsTheGameAndRetryOrQuitLeave()
    {
        Game.Load(Scenes.LevelScene);
        Host.Press("escape");
        // Escape pauses with timeScale 0 and movement blocked. A second escape restores both and
        // plays the Pause sound.
        Assert.True(PauseMenu.paused && Time.timeScale == 0 && !GameManager.allowEntityMovement);
        Assert.True(GameObject.Find("PauseScreen").activeSelf);
        Host.Press("escape");
        Assert.True(!PauseMenu.paused && Time.timeScale == 1 && GameManager.allowEntityMovement);
        Assert.True(Game.Playing("Pause"));

        // While movement is already blocked, escape does not pause.
        GameManager.allowEntityMovement = false;
        Host.Press("escape");
        Assert.False(PauseMenu.paused);
        GameManager.allowEntityMovement = true;

        PauseMenu pause = Object.FindObjectOfType<PauseMenu>();
        // Retry reloads the level with its Coin for both Used and Incomplete status. The Coin is
        // destroyed between the two retries, so its return shows that the level was reloaded.
        LevelManager.currentLevel.status = Level.Status.Used;
        pause.Retry();
        Host.RunSeconds(2.1f);
        Assert.NotNull(GameObject.Find("Coin"));
        LevelManager.currentLevel.status = Level.Status.Incomplete;
        Object.Destroy(GameObject.Find("Coin"));
        pause.Retry();
        Host.RunSeconds(2.1f);
        Assert.NotNull(GameObject.Find("Coin"));

        // Quit with an empty quitToScene clears currentLevel at once. The scene that then loads is
        // the title scene, which currentWorldMap was set to.
        LevelManager.currentWorldMap = Scenes.TitleScene;
        Host.Build(() => Scenes.Add<PauseMenu>(Scenes.Obj("QuitMenu"), p => p.quitToScene = ""));
        Host.Step();
        GameObject.Find("QuitMenu").GetComponent<PauseMenu>().Quit();
        Assert.Null(LevelManager.currentLevel);
        Host.RunSeconds(2.1f);
        Assert.Equal(Scenes.TitleScene, SceneManager.GetActiveScene().name);
    }

    // A world menu, and an item menu beside it, as a level scene holds them.
    static WorldMenu WorldMenu(Sprite worldIcon)
    {
        WorldMenu menu = null;
        // The scene's ItemMenu is destroyed, and a step taken, before building, so
        // FindObjectOfType finds only the new PowerupStorageMenu.
        Object.Destroy(GameObject.Find("ItemMenu"));
        Host.Step();
        Host.Build(() =>
        {
            GameObject items = Scenes.Obj("Items");
            Scenes.Add<Animator>(items);
            Scenes.Add<PowerupStorageMenu>(items);
            GameObject go = Scenes.Obj("WorldMenu");
            Scenes.Add<Animator>(go);
            GameObject button = Scenes.Obj("OpenButton");
            Scenes.Add<Image>(button);
            GameObject world1 = Scenes.Obj("World1");
            Scenes.Add<MenuPanel>(world1, p => p.panelMetadataString = "World 1 Map");
            // The metadata World 1 Map and this SMB spriteset are what let the open button show
            // the given icon when the current world map is World 1 Map.
            Scenes.Add<ThemeApplier>(world1, t => t.spritesets = new[] { new Spriteset { gameStyle = "SMB", theme = "", sprite = worldIcon } });
            menu = Scenes.Add<WorldMenu>(go, w => { w.openButton = button; w.worldButtons.Add(world1); });
        });
        Host.Step();
        return menu;
    }

    [Fact]
    public void TheItemAndWorldMenusOpenOneAtATimeAndStopTheGame()
    {
        Game.Load(Scenes.LevelScene);
        LevelManager.currentWorldMap = "World 1 Map";
        Sprite icon = new Sprite();
        WorldMenu world = WorldMenu(icon);
        PowerupStorageMenu items = Object.FindObjectOfType<PowerupStorageMenu>();
        Assert.Same(icon, GameObject.Find("OpenButton").GetComponent<Image>().sprite);

        // Minus opens the item menu, stops time and movement, and hides the world menu; pressing
        // it again at once leaves the menu open.
        Host.Press("-");
        Assert.True(items.menuOpen && Time.timeScale == 0 && !GameManager.allowEntityMovement);
        Assert.False(world.gameObject.activeSelf);
        Host.Press("-");
        Assert.True(items.menuOpen);
        // After 0.6 seconds, escape closes the item menu rather than pausing. Another 0.6 seconds
        // restores time and the world menu.
        Host.RunSeconds(0.6f);
        Host.Press("escape");
        Assert.False(PauseMenu.paused);
        Host.RunSeconds(0.6f);
        Assert.True(!items.menuOpen && Time.timeScale == 1 && world.gameObject.activeSelf);

        // P opens the world menu. While it is open, minus does not open the item menu, and
        // ButtonClicked closes the world menu within 0.6 seconds.
        Host.Press("p");
        Assert.True(world.menuOpen && Time.timeScale == 0);
        Host.RunSeconds(0.6f);
        Host.Press("-");
        Assert.False(items.menuOpen);
        world.ButtonClicked();
        Host.RunSeconds(0.6f);
        Assert.False(world.menuOpen);

        // After escape, neither p nor minus opens a menu.
        Host.Press("escape");
        Host.Press("p");
        Host.Press("-");
        Assert.False(world.menuOpen || items.menuOpen);
    }

    [Fact]
    public void TheHudShowsCoinsTimeMoonsDistanceRouletteAndGains()
    {
        Game.Load(Scenes.LevelScene);
        Sprite collected = new Sprite(), uncollected = new Sprite(), mushroom = new Sprite();
        UIManager hud = null;
        Host.Build(() =>
        {
            GameObject go = Scenes.Obj("Hud");
            go.AddComponent<RectTransform>();
            // The moon icon and the gain image are prefabs, so the HUD spawns copies of them; the
            // gain copy is found below as Gain(Clone).
            GameObject icon = Host.Prefab(Scenes.Obj("MoonIcon"));
            icon.AddComponent<RectTransform>();
            GameObject gain = Host.Prefab(Scenes.Obj("Gain"));
            gain.AddComponent<RectTransform>();
            Scenes.Add<Image>(gain);
            hud = Scenes.Add<UIManager>(go, u =>
            {
                u.timer = Scenes.Display("HudTimer", go.transform, "");
                u.moons = Scenes.Obj("Moons", go.transform);
                u.moonIcon = Scenes.Add<Image>(icon);
                u.moonUncollectedIcon = uncollected;
                u.moonCollectedIcons = new[] { Scenes.Add<ThemeApplier>(Scenes.Obj("Yellow"), t => t.spritesets = new[] { new Spriteset { gameStyle = "SMB", theme = "", sprite = collected } }) }.ToList();
                u.totalMoons = Scenes.Display("TotalMoons", go.transform, "");
                u.distanceCounter = Scenes.Display("Distance", go.transform, "");
                u.roulette = Scenes.Add<Image>(Scenes.Obj("Roulette", go.transform));
                u.rouletteItem = Scenes.Add<Image>(Scenes.Obj("RouletteItem", go.transform));
                u.rouletteLabel = Scenes.Display("RouletteLabel", go.transform, "");
                u.fpsCounter = Scenes.Display("Fps", go.transform, "");
                u.getPowerup = gain;
            });
        });
        // Gives powerup 1 a mushroom sprite for the SMB style, which the gain animation is
        // expected to show.
        Scenes.Add<ThemeApplier>(Object.FindObjectOfType<PlayerPrefabs>().powerups[1], t => t.spritesets = new[] { new Spriteset { gameStyle = "SMB", theme = "", sprite = mushroom } });
        // Only moons[1] is set, so of the three moon icons just the second one shows the collected
        // sprite.
        LevelManager.moons[1] = 1;
        LevelManager.totalMoons = 7;
        GameManager.distance = 57;
        GameManager.timer = 9.2f;
        Host.Run(2);
        Assert.Equal(new[] { uncollected, collected, uncollected }, hud.moonIcons.Select(i => i.sprite));
        Assert.Equal(("7", "57M"), (hud.totalMoons.text, hud.distanceCounter.text));
        // A timer of 9.2 is shown as 010 after the time symbol, and the text starts in red.
        Assert.EndsWith("{font=*/Symbolic}t{font=*/Default}010", hud.timer.text);
        Assert.StartsWith("{color=*/Red", hud.timer.text);
        // The roulette sits at alpha 80 with its label hidden, and the HUD's fpsCounter ends up
        // null.
        Assert.Equal(80, ((Color32)hud.roulette.color).a);
        Assert.False(hud.rouletteLabel.gameObject.activeSelf);
        Assert.Null(hud.fpsCounter);

        // A timer of 1500 is shown as --- and is set to 9999. The powerup gain lifts the roulette
        // to full alpha and, with keyboard input, labels it CTRL. It spawns a Gain copy with the
        // mushroom sprite, which is gone after 2.1 seconds.
        GameManager.timer = 1500f;
        GameManager.coins = 50;
        CheckInputMethod.currentInputMethod = "Keyboard";
        hud.PowerupGetAnimation(1);
        Host.Step();
        Assert.Equal("{font=*/Symbolic}t{font=*/Default}---", hud.timer.text);
        Assert.Equal(9999f, GameManager.timer);
        Assert.Equal(255, ((Color32)hud.roulette.color).a);
        Assert.EndsWith("CTRL", hud.rouletteLabel.text);
        Assert.Same(mushroom, GameObject.Find("Gain(Clone)").GetComponent<Image>().sprite);
        Host.RunSeconds(2.1f);
        Assert.Null(GameObject.Find("Gain(Clone)"));
    }

    [Fact]
    public void ADialogueHoldsTheGameUntilEachMessageIsDismissed()
    {
        Game.Load(Scenes.LevelScene);
        UIManager ui = Object.FindObjectOfType<UIManager>();
        CheckInputMethod.currentInputMethod = "Keyboard";
        // After one step the two-message popup shows HELLO and blocks movement.
        Object.FindObjectOfType<PopupMessage>().NewPopup(new[] { "HELLO", "BYE" });
        Host.Step();
        Assert.Equal("HELLO", ui.dialouge.text);
        Assert.False(GameManager.allowEntityMovement);
        // Space pressed at once does not advance the message.
        Host.Press("space");
        Assert.Equal("HELLO", ui.dialouge.text);
        // After a second the keyboard prompt appears, and z moves on to BYE.
        Host.RunSeconds(1f);
        Assert.Equal("PRESS SPACE", ui.advanceDialouge.text);
        Host.Press("z");
        Host.Step();
        Assert.Equal("BYE", ui.dialouge.text);
        Host.RunSeconds(1f);
        // Escape dismisses the last message, clearing the text and hiding the box. Movement
        // returns after a further 0.2 seconds.
        Host.Press("escape");
        Host.Step();
        Assert.Equal(("", false), (ui.dialouge.text, ui.messageBox.enabled));
        Host.RunSeconds(0.2f);
        Assert.True(GameManager.allowEntityMovement);
    }

    [Fact]
    public void SpriteTextDrawsOneGlyphPerCharacterWithItsTags()
    {
        Game.Load(Scenes.LevelScene);
        FontManager fonts = Object.FindObjectOfType<FontManager>();
        // Registers SMB/Red as pure red; the glyphs below come out in that red with the style set
        // to SMB3.
        fonts.colors.Add(new FontColor { colorName = "SMB/Red", baseColor = Color.red });
        Settings.characterSelection.Add("Luigi");
        GameManager.gamestyle = "SMB3";
        SpriteFontDisplay text = null;
        Host.Build(() => text = Scenes.Display("Sign", null, "AB"));
        Host.Step();
        // Images named Glyph are left out, so only the drawn characters are counted.
        Image[] glyphs() => text.GetComponentsInChildren<Image>(true).Where(i => i.name != "Glyph").ToArray();
        // Right after the build step there are no glyphs yet; the two appear one step later.
        Assert.Empty(glyphs());
        Host.Step();
        Assert.Equal(2, glyphs().Length);

        // {playername} is written as Luigi, so A, ? and five letters make seven images. The ?
        // image is inactive, and {n} puts the L on a second line one unit lower, aligned with the
        // A at x -3.
        text.text = "{align=center}{color=*/Red}A?{n}{playername}";
        Host.Step();
        Image[] g = glyphs();
        Assert.Equal(7, g.Length);
        Assert.Equal(Color.red, g[0].color);
        Assert.Equal(new Vector3(-3f, 0, 0), g[0].transform.localPosition);
        Assert.False(g[1].gameObject.activeSelf);
        Assert.Equal("L", g[2].sprite.name);
        Assert.Equal(new Vector3(-3f, -1, 0), g[2].transform.localPosition);

        // Right alignment ends the line at x 0, with the B at 0 and the A at -1.
        text.text = "{align=right}AB";
        Host.Step();
        Assert.Equal((-1f, 0f), (glyphs()[0].transform.localPosition.x, glyphs()[1].transform.localPosition.x));

        // With these font and color tags, the result after two steps is a single A in white.
        text.text = "{font=SMB/Symbolic}{color=blue}A";
        Host.Step();
        Host.Step();
        Assert.Single(glyphs());
        Assert.Equal(("A", Color.white), (glyphs()[0].sprite.name, glyphs()[0].color));
    }
}
