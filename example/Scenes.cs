// The engine's part of loading a scene: each scene's objects put in place in code, made of the
// game's own classes and wired as its scripts expect. Art is blank placeholders.
using System;
using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Puts the objects of the title and level scenes in place whenever SceneManager loads one of them.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Build knows only these two names. Any other scene, such as "World 1-2" from the level list,
    /// loads with no objects.
    /// </summary>
    public const string TitleScene = "Title", LevelScene = "World 1-1";

    static bool registered;

    // Builds a scene's objects whenever SceneManager loads it.
    public static void Register()
    {
        // The flag keeps repeated Register calls from adding a second handler, which would build
        // every object twice on each load.
        if (!registered) SceneManager.sceneLoaded += (scene, mode) => Build(scene.name);
        registered = true;
    }

    public static void Build(string name)
    {
        if (name == TitleScene) BuildTitle();
        else if (name == LevelScene) BuildLevel();
    }

    /// <summary>
    /// SetParent keeps local values, so at is a position relative to parent. With no parent it is a
    /// world position on a top-level object.
    /// </summary>
    public static GameObject Obj(string name, Transform parent = null, string tag = "Untagged", int layer = 0, bool active = true, Vector3 at = default)
    {
        var go = new GameObject(name) { tag = tag, layer = layer };
        go.transform.SetParent(parent, false);
        go.transform.localPosition = at;
        go.SetActive(active);
        return go;
    }

    // Components that need no settings.
    static GameObject With(GameObject go, params Type[] parts)
    {
        foreach (Type t in parts) go.AddComponent(t);
        return go;
    }

    /// <summary>
    /// set runs on the new component after AddComponent returns. Callers use it to wire references
    /// and fields before the component is handed back.
    /// </summary>
    public static T Add<T>(GameObject go, Action<T> set = null) where T : Component
    {
        T c = go.AddComponent<T>();
        set?.Invoke(c);
        return c;
    }

    static Sprite Blank(string name) => new Sprite { name = name };

    /// <summary>
    /// A new array is made on each call, so every load gets fresh Level objects. Each numericID
    /// matches its index, 0 to 2. Only 1-1 starts Incomplete; 1-2 leaves Locked through 1-1's
    /// unlockedLevels.
    /// </summary>
    static Level[] Levels() => new[]
    {
        new Level { id = "1-1", name = "FIRST STEPS", formattedCode = "1-1", world = "1", sceneName = LevelScene, status = Level.Status.Incomplete, numericID = 0, numberOfMoons = 3, unlockedLevels = new[] { "1-2" }, unlockedLevelsSecret = new string[0], powerupsEarnable = new[] { 1, 2 } },
        new Level { id = "1-2", name = "SECOND STEPS", formattedCode = "1-2", world = "1", sceneName = "World 1-2", status = Level.Status.Locked, numericID = 1, numberOfMoons = 2, unlockedLevels = new string[0], unlockedLevelsSecret = new string[0], powerupsEarnable = new[] { 1 } },
        new Level { id = "1-B", name = "BONUS HOUSE", formattedCode = "1-B", world = "1", sceneName = "World 1 Bonus", status = Level.Status.Locked, numericID = 2, numberOfMoons = 0, unlockedLevels = new string[0], unlockedLevelsSecret = new string[0], powerupsEarnable = new[] { 1 } },
    };

    // The sound names that the scripts play; music tracks loop and are not effects.
    static readonly string[] Music = { "Ground", "Star", "PSwitch", "GottaGo", "TakingNotes", "TakingNotesHurryUp", "Hurry Up", "Death" };
    /// <summary>
    /// Effects get 0.5 s clips and isSFX. Music gets 60 s clips that loop, except "Death" and
    /// "Hurry Up".
    /// </summary>
    static readonly string[] Effects = { "Knock", "Stomp", "Break", "Blaster", "Bump", "BigCoin", "InventoryClose", "Inventory", "Fireball", "Coin", "Alert", "Vine", "Timer", "Thwomp", "Spring", "Roulette", "Output", "OnOff", "Note", "Note2", "Note3", "Note4", "Note5", "Magic", "Iceball", "Hatch", "Hammer", "Freeze", "DryBones", "1up", "Pause", "Damage", "Powerup", "MoonCollect", "Collect1", "Collect2", "Collect3", "Collect4", "CollectAll5" };

    /// <summary>
    /// level is true only for the level scene. It adds the DeathCoins display under the fader.
    /// </summary>
    static void Common(bool level)
    {
        // One "SMB" sound set holds the music first and then the effects: 8 plus 39 sounds in one
        // array.
        Add<AudioManager>(Obj("AudioManager"), a => a.files = new[]
        {
            new SoundSet { game = "SMB", sounds = Music.Select(n => new Sound { name = n, file = new AudioClip { name = n, length = 60f }, loop = n != "Death" && n != "Hurry Up", isAffectedByGlobalPitch = true, volume = 1f, pitch = 1f })
                .Concat(Effects.Select(n => new Sound { name = n, file = new AudioClip { name = n, length = 0.5f }, isSFX = true, volume = 1f, pitch = 1f })).ToArray() }
        });
        Add<InputController>(Obj("InputController"));
        Add<CheckInputMethod>(Obj("CheckInputMethod"));
        GameObject fonts = Obj("FontManager");
        // Default has one glyph for each character of its string, so only upper-case letters,
        // digits and "!:-." have sprites. Symbolic maps "c" to a coin and "t" to a clock.
        Add<FontManager>(fonts, f => f.fonts = new List<SpriteFont>
        {
            new SpriteFont { fontName = "SMB/Default", characters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789!:-.".Select(c => new FontCharacter { character = c.ToString(), sprite = Blank(c.ToString()) }).ToList() },
            new SpriteFont { fontName = "SMB/Symbolic", characters = new List<FontCharacter> { new FontCharacter { character = "c", sprite = Blank("coin") }, new FontCharacter { character = "t", sprite = Blank("clock") } } },
        });
        GameObject fader = Obj("SceneFader");
        Add<SceneFader>(fader, s =>
        {
            // The fader's Image goes on the fader object itself. The curve rises linearly from 0
            // at time 0 to 1 at time 1.
            s.image = Add<Image>(fader);
            s.fadeCurve = AnimationCurve.Linear(0, 0, 1, 1);
            if (level) s.coinCounter = Display("DeathCoins", fader.transform, "", false);
        });
        Add<LevelManager>(Obj("LevelManager"), l =>
        {
            l.levelInfo = Levels();
            // 2 is the numericID of the last entry in Levels. The single bonus house starts
            // locked.
            l.highestLevelID = 2;
            l.bonusLevelInfo = new[] { new LevelManager.BonusLevel { world = "1", unlocked = false, type = ToadHouseController.Type.Mushroom } };
        });
        // Every scene holds a GameManager: AudioManager reads its players each frame.
        Add<GameManager>(Obj("GameManager"));
    }

    // A sprite-text display whose characters are blank UI images.
    public static SpriteFontDisplay Display(string name, Transform parent, string text, bool active = true)
    {
        // The display gets a RectTransform and an active child, Glyph. Glyph is passed as
        // baseSprite, the template the display's characters are built from.
        GameObject go = Obj(name, parent, active: active);
        go.AddComponent<RectTransform>();
        GameObject glyph = With(Obj("Glyph", go.transform), typeof(RectTransform), typeof(Image));
        return Add<SpriteFontDisplay>(go, d => { d.baseSprite = glyph; d.text = text; });
    }

    static void BuildTitle()
    {
        // false: the title's fader has no coin counter. Settings and SaveManager exist only in
        // this scene.
        Common(false);
        Add<Settings>(Obj("Settings"));
        Add<SaveManager>(Obj("SaveManager"));
        GameObject start = Obj("StartScreen");
        Add<StartScreen>(start, s =>
        {
            s.nextScene = LevelScene;
            s.startText = Add<Text>(Obj("StartText", start.transform));
            s.quitGame = Obj("QuitButton", start.transform);
        });
    }

    static GameObject Prefab(string name, Action<GameObject> build)
    {
        // The bare object goes through Host.Prefab first, and build adds its components
        // afterwards.
        GameObject go = Host.Prefab(Obj(name));
        build(go);
        return go;
    }

    // A walker or item that the stand-in's physics leaves in place: no gravity, always loaded.
    public static EntityController Entity(GameObject go, string entityName, float vel, params float[] metadata) => Entity<EntityController>(go, entityName, vel, metadata);
    /// <summary>
    /// Every entity gets a renderer, an animator, a box collider and a body with no gravity.
    /// groundMask 1 &lt;&lt; 6 matches layer 6, the layer given to the brick. metadata is stored as
    /// passed.
    /// </summary>
    public static T Entity<T>(GameObject go, string entityName, float vel, params float[] metadata) where T : EntityController
    {
        With(go, typeof(SpriteRenderer), typeof(Animator), typeof(BoxCollider2D));
        Add<Rigidbody2D>(go, r => r.gravityScale = 0f);
        return Add<T>(go, e => { e.entityName = entityName; e.vel = vel; e.metadata = metadata; e.alwaysLoaded = true; e.groundMask = 1 << 6; });
    }

    static void BuildLevel()
    {
        Common(true);
        Add<LevelData>(Obj("LevelData"), d => { d.gamemode = "level"; d.world = "1"; d.timer = 300f; });
        // A single global zone on layer 13 sets the "Ground" theme for the whole level.
        Add<SubareaZone>(Obj("Zone", layer: 13), z => { z.global = true; z.theme = "Ground"; });
        With(Obj("Main Camera", tag: "MainCamera", at: new Vector3(0, 0, -10)), typeof(Camera));

        GameObject ui = Obj("UI");
        ui.AddComponent<RectTransform>();
        // The four displays and the message box are children of UI. The Roulette goes on the same
        // object.
        Add<UIManager>(ui, u =>
        {
            u.coinCounter = Display("CoinCounter", ui.transform, "");
            u.timer = Display("Timer", ui.transform, "");
            u.messageBox = Add<Image>(Obj("MessageBox", ui.transform));
            u.dialouge = Display("Dialogue", ui.transform, "");
            u.advanceDialouge = Display("DialoguePrompt", ui.transform, "");
        });
        Add<Roulette>(ui);
        Add<PopupMessage>(Obj("PopupMessage"));

        GameObject pause = Obj("PauseMenu");
        // The pause screen starts inactive and holds one panel, "Resume".
        GameObject pauseScreen = Obj("PauseScreen", pause.transform, active: false);
        Add<MenuPanel>(Obj("Resume", pauseScreen.transform));
        Add<PauseMenu>(pause, p => p.pauseMenu = pauseScreen);
        With(Obj("ItemMenu"), typeof(Animator), typeof(PowerupStorageMenu));

        GameObject mushroom = Prefab("Mushroom", m => Entity(m, "Powerup", 2f, 1f));
        // Ten prefabs, one for each powerup index. Index 1 is the same Mushroom prefab the brick
        // drops. Every other index i gets "Powerup" + i with metadata[0] = i; for example, i = 3
        // gives "Powerup3" with metadata {3}.
        GameObject[] powerups = Enumerable.Range(0, 10).Select(i => i == 1 ? mushroom : Prefab("Powerup" + i, m => Entity(m, "Powerup", 2f, i))).ToArray();

        // The player stands at the origin. PlayerController's ground probe reads the BoxCollider2D
        // added here.
        GameObject player = With(Obj("Player", tag: "Player"), typeof(SpriteRenderer), typeof(Animator), typeof(BoxCollider2D), typeof(PlayerController));
        // Standing on the ground: the stand-in has no collisions, so the body stays at its height.
        Add<Rigidbody2D>(player, r => { r.gravityScale = 0f; r.constraints = RigidbodyConstraints2D.FreezePositionY | RigidbodyConstraints2D.FreezeRotation; });
        Add<PlayerPrefabs>(player, p =>
        {
            p.powerups = powerups;
            // Both prefabs are bare sprite objects.
            p.hitCloud = Prefab("HitCloud", h => With(h, typeof(SpriteRenderer)));
            p.yoshiStomp = Prefab("YoshiStomp", h => With(h, typeof(SpriteRenderer)));
        });
        Add<PlayerBehavior>(player);

        // The coin sits at x = 2, at the player's height.
        GameObject coin = With(Obj("Coin", at: new Vector3(2, 0, 0)), typeof(SpriteRenderer), typeof(BoxCollider2D));
        Add<CollectableController>(coin, c => c.collectableName = "Coin");

        // The brick on layer 6 sits 2 units above the player. Its item is the shared mushroom
        // prefab. BrickItem is a hidden child.
        GameObject brick = With(Obj("Brick", tag: "Block", layer: 6, at: new Vector3(0, 2, 0)), typeof(SpriteRenderer), typeof(Animator), typeof(BoxCollider2D));
        GameObject brickItem = With(Obj("BrickItem", brick.transform, active: false), typeof(SpriteRenderer));
        Add<BlockController>(brick, b => { b.blockName = "Brick"; b.item = mushroom; b.child = brickItem; b.breakable = true; });

        // Walks at -1, toward the player at the origin.
        Entity(Obj("Goomba", tag: "Entity", at: new Vector3(4, 0, 0)), "Goomba", -1f);
        // Placed 1 unit below the player, on the column that holds the brick.
        Entity(Obj("GoombaBelow", tag: "Entity", at: new Vector3(0, -1, 0)), "Goomba", -1f);
    }
}
