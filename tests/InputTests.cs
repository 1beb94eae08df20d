/*
 * Tests settings, key and axis bindings, secret codes, input-method prompts and touch controls.
 * Menu builds a settings menu with a music slider and three ON/OFF texts, steps once, and hands
 * back the slider. Controls loads the title scene with a ControlsPanel added. Several checks call
 * Host.Reset and then build again, so that values surviving the reset show that a setting was
 * kept. This covers PlayerPrefs entries and InputController's static binding arrays.
 */
using StandIn;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using Xunit;

public class InputTests
{
    static Settings Menu(out Slider music)
    {
        Slider slider = null;
        Settings settings = null;
        Host.Build(() =>
        {
            GameObject menu = Scenes.Obj("SettingsMenu");
            slider = Scenes.Add<Slider>(Scenes.Obj("Music", menu.transform));
            settings = Scenes.Add<Settings>(menu, s =>
            {
                s.musicSlider = slider;
                s.autoSprintEnabledText = Scenes.Add<Text>(Scenes.Obj("AutoSprint", menu.transform));
                s.fpsCounterEnabledText = Scenes.Add<Text>(Scenes.Obj("Fps", menu.transform));
                s.hitStopsEnabledText = Scenes.Add<Text>(Scenes.Obj("HitStops", menu.transform));
            });
        });
        // The step lets Settings write its texts before the caller reads them.
        Host.Step();
        music = slider;
        return settings;
    }

    [Fact]
    public void SettingsShowAndKeepTheirSwitchesAndVolumes()
    {
        Game.Load(Scenes.TitleScene);
        Settings settings = Menu(out Slider music);
        // Defaults: auto sprint on, FPS counter off, hit stops on.
        Assert.Equal(("ON", "OFF", "ON"), (settings.autoSprintEnabledText.text, settings.fpsCounterEnabledText.text, settings.hitStopsEnabledText.text));
        settings.ToggleAutoSprint();
        settings.ToggleFPSCounter();
        settings.ToggleHitStops();
        // After two runs, the first sound of the first audio file plays at the 0.25 slider volume.
        music.value = 0.25f;
        Host.Run(2);
        Assert.Equal(0.25f, AudioManager.instance.files[0].sounds[0].source.volume);

        Host.Reset();
        // enableFPSCounter is cleared before rebuilding. The ON shown for it afterwards therefore
        // comes from what was kept, not from this static.
        Settings.enableFPSCounter = false;
        settings = Menu(out music);
        Assert.Equal(("OFF", "ON", "OFF"), (settings.autoSprintEnabledText.text, settings.fpsCounterEnabledText.text, settings.hitStopsEnabledText.text));
        Assert.Equal(0.25f, music.value);
    }

    [Fact]
    public void ResetGameDataPutsBackBindingsOrClearsHighScores()
    {
        Game.Load(Scenes.TitleScene);
        Settings settings = Object.FindObjectOfType<Settings>();
        // Refresh saves the new jump binding under InputController/jump, with slots joined by '_'.
        InputController.jumpInputs[0] = "q";
        Object.FindObjectOfType<InputController>().Refresh();
        PlayerPrefs.SetInt("RTI/highscore0", 300);
        // An unrecognised name such as "nothing" changes neither the binding nor the saved high
        // score.
        settings.ResetGameData("nothing");
        Assert.Equal(("q", 300), (PlayerPrefs.GetString("InputController/jump").Split('_')[0], PlayerPrefs.GetInt("RTI/highscore0")));
        // KeyBinds puts jump back to z, and rti clears the RTI high score to 0.
        settings.ResetGameData("KeyBinds");
        settings.ResetGameData("rti");
        Assert.Equal(("z", 0), (InputController.jumpInputs[0], PlayerPrefs.GetInt("RTI/highscore0")));
    }

    /// <summary>
    /// Presses each character as its own key, in order.
    /// </summary>
    static void Type(string letters)
    {
        foreach (char c in letters) Host.Press(c.ToString());
    }

    [Fact]
    public void SecretCodesToggleModesThatTheNextSceneApplies()
    {
        Game.Load(Scenes.TitleScene);
        Host.Build(() => Scenes.Add<SecretSettings>(Scenes.Obj("Secrets"), s => s.acceptTriggers = true));
        Host.Step();
        // Fifty other presses come first, so the codes must still be found after a long run of
        // unrelated keys; the xx before luigi does the same on a small scale.
        Type("qwertyuiopqwertyuiopqwertyuiopqwertyuiopqwertyuiop");
        Type("xxluigi");
        Type("invis");
        Assert.True(SecretSettings.luigiMode);
        // BigCoin is playing once both codes have been typed.
        Assert.True(Game.Playing("BigCoin"));

        // The first SecretSettings is removed and a second one is built next to a PlayerCam and a
        // TilemapRenderer. It is built without acceptTriggers.
        Object.Destroy(GameObject.Find("Secrets"));
        // characterSelection gets a Toad so that the test can check it is replaced.
        Settings.characterSelection.Add("Toad");
        GameObject cam = null;
        TilemapRenderer tiles = null;
        Host.Build(() =>
        {
            cam = Scenes.Obj("Cam", tag: "PlayerCam");
            tiles = Scenes.Add<TilemapRenderer>(Scenes.Obj("Tiles"));
            Scenes.Add<SecretSettings>(Scenes.Obj("NextScene"));
        });
        Host.Step();
        // After typing luigi again, luigiMode is still on and Luigi is unlocked. Every entry in
        // characterSelection reads Luigi, the added Toad included. The camera has turned 180
        // degrees about y, and the tiles are disabled.
        Type("luigi");
        Assert.True(SecretSettings.luigiMode);
        Assert.Contains("Luigi", GameManager.charactersUnlocked);
        Assert.Equal(new[] { "Luigi", "Luigi" }, Settings.characterSelection);
        Assert.Equal(180f, cam.transform.localEulerAngles.y, 3);
        Assert.False(tiles.enabled);
    }

    static void Controls()
    {
        Game.Load(Scenes.TitleScene);
        Host.Build(() => Scenes.Add<MenuPanel>(Scenes.Obj("ControlsPanel")));
    }

    [Fact]
    public void BindingsAnswerForKeysMouseAndAxes()
    {
        Controls();
        Host.Key("z", true);
        Host.Step();
        // The names JUMP and jump both work. GetButtonDown is true only on the step the key goes
        // down, while GetButton stays true as long as it is held.
        Assert.True(InputController.GetButtonDown("JUMP") && InputController.GetButton("jump"));
        Host.Step();
        Assert.True(!InputController.GetButtonDown("jump") && InputController.GetButton("jump"));
        Host.Key("z", false);

        Host.Key("left", true);
        Host.Key("d", true);
        Host.Step();
        // Left and d held together cancel out to 0; with d released, Horizontal reads -1.
        Assert.Equal(0f, InputController.GetAxis("Horizontal"));
        Host.Key("d", false);
        Host.Step();
        Assert.Equal(-1f, InputController.GetAxis("horizontal"));
        Host.Key("left", false);

        // An axis at 0.8 drives Vertical and also counts as pressing Up, with the same down-once
        // rule.
        Host.Axis("Axis 2", 0.8f);
        Host.Step();
        Assert.True(InputController.GetButtonDown("Up"));
        Assert.Equal(0.8f, InputController.GetAxis("Vertical"));
        Host.Step();
        Assert.False(InputController.GetButtonDown("Up"));
        Assert.True(InputController.GetButton("Up"));
        // Dash stays false and Sideways reads 0 while only the Up axis is moved.
        Assert.False(InputController.GetButtonDown("Dash"));
        Assert.Equal(0f, InputController.GetAxis("Sideways"));
    }

    [Fact]
    public void RebindingTakesTheNextKeyAxisOrClearAndIsKept()
    {
        Controls();
        Vector2 jump2 = new Vector2(1, -4);
        // While it waits for input, the slot shows its current key L in red.
        InputController.ChangeMapping(jump2);
        Assert.Equal("{color=*/Red}{align=center}L", InputController.GetFormattedMap(jump2));
        // Left shift is taken as the new key, and the mouse button pressed with it is not.
        Host.Press("left shift", "mouse 1");
        Assert.Equal("{align=center}L. SHIFT", InputController.GetFormattedMap(jump2));

        InputController.ChangeMapping(jump2);
        // Backspace clears the slot.
        Host.Press("backspace");
        Assert.Equal("", InputController.GetFormattedMap(jump2));
        InputController.ChangeMapping(jump2);
        // An empty slot that is waiting shows a red ?.
        Assert.Equal("{color=*/Red}?", InputController.GetFormattedMap(jump2));
        // Mouse 0 ends the wait without binding, so the k that follows is not taken and the slot
        // stays empty.
        Host.Press("mouse 0");
        Host.Press("k");
        Assert.Equal("", InputController.GetFormattedMap(jump2));

        InputController.ChangeMapping(new Vector2(2, -5));
        // With two axes moved, the binding becomes Axis 3 negative, shown as -3 AXIS, and the step
        // logs no errors.
        Host.Axis("Axis 3", -1f);
        Host.Axis("Axis 4", 0.9f);
        Host.Step();
        Assert.Empty(Host.Errors);
        Assert.Equal("{align=center}-3 AXIS", InputController.GetFormattedMap(new Vector2(2, -5)));
        Assert.Equal("{align=center}BUTTON 3", InputController.GetFormattedMap(new Vector2(3, -5)));
        InputController.ChangeMapping(new Vector2(3, -6));
        // Joystick button 10 is shown shortened to BTTN 10.
        Host.Press("joystick button 10");
        Assert.Equal("{align=center}BTTN 10", InputController.GetFormattedMap(new Vector2(3, -6)));

        // An InputController stepped in a further scene, and then a fresh one built after
        // Host.Reset with initiated cleared, read the bindings back from what was saved.
        Host.Build(() => Scenes.Add<InputController>(Scenes.Obj("NextScene")));
        Host.Step();
        Host.Reset();
        InputController.initiated = false;
        Host.Build(() => Scenes.Add<InputController>(Scenes.Obj("AfterRestart")));
        Host.Step();
        // The cleared slot returns as "none" and the rebound axis returns as "-Axis 3".
        Assert.Equal(("z", "none", "-Axis 3"), (InputController.jumpInputs[0], InputController.jumpInputs[1], InputController.fire1Inputs[2]));
    }

    [Fact]
    public void PromptsFollowTheLastInputMethod()
    {
        Game.Load(Scenes.TitleScene);
        Text prompt = Game.Get<Text>("StartText");
        // The start prompt follows the device used last: a joystick button gives L + R, and a
        // keyboard key gives SPACE.
        Host.Press("joystick button 0");
        Host.Step();
        Assert.Equal("PRESS L + R TO START", prompt.text);
        Host.Press("x");
        Host.Step();
        Assert.Equal("PRESS SPACE TO START", prompt.text);

        Game.Load(Scenes.LevelScene);
        UIManager ui = Object.FindObjectOfType<UIManager>();
        // A touch that is already released when the prompt is asked for still sets the prompt to
        // TAP. The leading spaces are part of the expected text.
        Host.Touches(1);
        Host.Step();
        Host.Touches(0);
        ui.PromptNextDialouge();
        Assert.Equal("        TAP", ui.advanceDialouge.text);
        // A joystick press switches the same prompt to PRESS A.
        Host.Press("joystick button 3");
        ui.PromptNextDialouge();
        Assert.Equal("    PRESS A", ui.advanceDialouge.text);
    }

    [Fact]
    public void TouchControlsDriveTheInputAndLetGoWhilePaused()
    {
        Game.Load(Scenes.LevelScene);
        // The input method is set to Mobile before building. The elements are active two steps
        // later.
        CheckInputMethod.currentInputMethod = "Mobile";
        MobileControls controls = null;
        Host.Build(() =>
        {
            GameObject elements = Scenes.Obj("Elements", active: false);
            controls = Scenes.Add<MobileControls>(Scenes.Obj("MobileControls"), m =>
            {
                m.elements = elements;
                m.joystick = Scenes.Add<Joystick>(Scenes.Obj("Stick", elements.transform));
                m.aButton = Scenes.Add<MobileButton>(Scenes.Obj("A", elements.transform));
                m.bButton = Scenes.Add<MobileButton>(Scenes.Obj("B", elements.transform));
                m.zButton = Scenes.Add<MobileButton>(Scenes.Obj("Z", elements.transform));
                m.pauseButton = Scenes.Add<MobileButton>(Scenes.Obj("Pause", elements.transform));
            });
        });
        Host.Step();
        Host.Step();
        Assert.True(controls.elements.activeSelf);

        // A pointer down on the A button acts as a Jump press, down on that step and held after
        // it.
        controls.aButton.OnPointerDown(new PointerEventData());
        Assert.True(InputController.GetButtonDown("Jump"));
        Host.Step();
        Assert.True(!InputController.GetButtonDown("Jump") && InputController.GetButton("Jump"));
        controls.joystick.OnPointerDown(new PointerEventData());
        // A drag 80 to the right gives Horizontal 0.8 and a Right press for one step.
        controls.joystick.OnDrag(new PointerEventData { position = new Vector2(80, 0) });
        Host.Step();
        Assert.True(InputController.GetButtonDown("Right"));
        Assert.Equal(0.8f, InputController.GetAxis("Horizontal"), 3);
        Host.Step();
        Assert.False(InputController.GetButtonDown("Right"));

        // Pausing hides the elements and lets go of the held input, so Jump reads false and
        // Horizontal reads 0.
        PauseMenu.paused = true;
        Host.Step();
        Assert.False(controls.elements.activeSelf);
        Assert.False(InputController.GetButton("Jump"));
        Assert.Equal(0f, InputController.GetAxis("Horizontal"));
    }
}
