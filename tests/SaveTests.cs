/*
 * Tests build save slot 1 through Saved(), then exercise SaveManager loading, saving, copying,
 * erasing and save-code import and export. They check the static GameManager, LevelManager and
 * PlayerBehaviorWorldMap fields that these calls fill. Slots are named by strings and stored in
 * PlayerPrefs under keys such as "SaveFile1/coins", which some tests write directly to shape the
 * stored data. AssertLoadedAsSaved checks every value Saved() changed, so a test can load any slot
 * and compare. Later tests also run the export menu, LevelManager's level setup and world map
 * objects against that progress.
 */
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SaveTests
{
    static SaveManager Title()
    {
        Game.Load(Scenes.TitleScene);
        return Object.FindObjectOfType<SaveManager>();
    }

    // A new game in slot 1 with some progress, saved.
    static SaveManager Saved()
    {
        SaveManager save = Title();
        save.LoadSave("1");
        // The next scene's LevelManager takes the fresh level list.
        Object.FindObjectOfType<LevelManager>().Initialize();
        GameManager.coins = 42;
        GameManager.startingPowerup[0] = 2;
        GameManager.charactersUnlocked.Add("Luigi");
        GameManager.charactersUnlocked.Add("Wario");
        LevelManager.levels[1].status = Level.Status.Clear;
        LevelManager.levels[0].moons[2] = true;
        LevelManager.bonusLevels[0].unlocked = true;
        LevelManager.bonusLevels[0].type = ToadHouseController.Type.Blade;
        LevelManager.currentWorldMap = "World 2 Map";
        PlayerBehaviorWorldMap.spawnPos = new Vector3(3, 4, 0);
        // This write to slot 1 is the state that later loads, copies and exports are compared
        // against.
        save.SaveToFile("1");
        return save;
    }

    static void AssertLoadedAsSaved()
    {
        Assert.Equal(42, GameManager.coins);
        Assert.Equal(2, GameManager.startingPowerup[0]);
        // Saved() adds only Luigi and Wario, so Mario at the front is the new-game default, the
        // same list an absent slot loads.
        Assert.Equal(new[] { "Mario", "Luigi", "Wario" }, GameManager.charactersUnlocked);
        Assert.Equal(Level.Status.Clear, LevelManager.levels[1].status);
        Assert.Equal(new[] { false, false, true }, LevelManager.levels[0].moons);
        Assert.True(LevelManager.bonusLevels[0].unlocked);
        Assert.Equal(ToadHouseController.Type.Blade, LevelManager.bonusLevels[0].type);
        Assert.Equal("World 2 Map", LevelManager.currentWorldMap);
        Assert.Equal(new Vector3(3, 4, 0), PlayerBehaviorWorldMap.spawnPos);
    }

    [Fact]
    public void AnAbsentSlotLoadsAFreshGame()
    {
        SaveManager save = Saved();
        // Slot 2 was never written, so loading it gives new-game values: no level list, a locked
        // bonus level, zero coins, "World 1 Map" and spawnPos Vector3.forward.
        save.LoadSave("2");
        Assert.Equal(new[] { "Mario" }, GameManager.charactersUnlocked);
        Assert.Equal((0, "World 1 Map", Vector3.forward), (GameManager.coins, LevelManager.currentWorldMap, PlayerBehaviorWorldMap.spawnPos));
        Assert.Null(LevelManager.levels);
        Assert.False(LevelManager.bonusLevels[0].unlocked);
    }

    [Fact]
    public void APresentSlotLoadsAsSaved()
    {
        SaveManager save = Saved();
        // Clearing two values before the reload makes the assertions prove the load restores them
        // rather than reading leftovers.
        GameManager.coins = 0;
        LevelManager.bonusLevels[0].unlocked = false;
        save.LoadSave("1");
        AssertLoadedAsSaved();
    }

    [Fact]
    public void AShortStatusStringLeavesTheLaterLevelsAsTheyWere()
    {
        SaveManager save = Saved();
        // The status string is overwritten directly with one character, which covers only the
        // first level. Levels past its end keep the in-memory values Saved() left.
        PlayerPrefs.SetString("SaveFile1/levelStatuses", "i");
        PlayerPrefs.SetString("SaveFile1/moonStatuses", "ccc");
        save.LoadSave("1");
        Assert.Equal(new[] { Level.Status.Incomplete, Level.Status.Clear, Level.Status.Locked }, LevelManager.levels.Select(l => l.status));
    }

    [Fact]
    public void SavingStartsByTheSceneResaveOrClearTheSlot()
    {
        Saved();
        // Zeroing the stored coins lets the next step show that the scene with the "reset"
        // gamemode rewrote the slot from the in-memory 42.
        PlayerPrefs.SetInt("SaveFile1/coins", 0);
        Host.Build(() =>
        {
            Scenes.Add<LevelData>(Scenes.Obj("LevelData"), d => d.gamemode = "reset");
            Scenes.Add<SaveManager>(Scenes.Obj("Resaver"));
        });
        Host.Step();
        Assert.Equal(42, PlayerPrefs.GetInt("SaveFile1/coins"));

        // A SaveManager built with allowSaving off leaves currentSaveFile null after its first
        // step.
        Host.Build(() => Scenes.Add<SaveManager>(Scenes.Obj("NoSaving"), s => s.allowSaving = false));
        Host.Step();
        Assert.Null(SaveManager.currentSaveFile);
    }

    [Fact]
    public void EraseLeavesTheSlotAbsentAndCopyNeedsAPresentSource()
    {
        SaveManager save = Saved();
        // Slot 3 holds nothing, so copying it creates no slot 2, and ExportFile returns null for
        // the absent slot.
        save.CopyFile("3", "2");
        Assert.Null(SaveManager.ExportFile("2"));
        save.CopyFile("1", "2");
        // Slot 2 still loads as saved after slot 1 is erased, so the copy does not depend on its
        // source.
        save.EraseFile("1");
        Assert.Null(SaveManager.ExportFile("1"));
        save.LoadSave("2");
        AssertLoadedAsSaved();
    }

    [Fact]
    public void ASaveCodeFromOneSlotImportsAsTheSameSlot()
    {
        SaveManager save = Saved();
        SaveManager.ImportFile(SaveManager.ExportFile("1"), "2");
        save.LoadSave("2");
        AssertLoadedAsSaved();
    }

    [Fact]
    public void ATamperedOrForeignCodeLeavesTheSlotAndAnOldCodeLocksBonusLevels()
    {
        SaveManager save = Saved();
        string code = SaveManager.ExportFile("1");
        // Editing the payload without rebuilding the key makes the import refuse the code and
        // leave slot 2 absent; the second edit is refused the same way.
        SaveManager.ImportFile(code.Replace("_42_", "_99_"), "2");
        Assert.Null(SaveManager.ExportFile("2"));
        SaveManager.ImportFile(code.Replace("_021", "_022"), "2");
        Assert.Null(SaveManager.ExportFile("2"));

        // A code as made before bonus levels: eleven fields.
        string old = "_021__LM_icl_iicii_42_2_¢2 Map_3_4";
        // A code built as CreateKey of the payload followed by the payload itself is accepted,
        // even though it has no bonus-level fields.
        SaveManager.ImportFile(SaveManager.CreateKey(old) + old, "2");
        // Houses 2 and 3, open in slot 1, are locked again.
        LevelManager.bonusLevels = new[] { new LevelManager.BonusLevel(), new LevelManager.BonusLevel(), new LevelManager.BonusLevel() };
        PlayerPrefs.SetString("SaveFile1/bonusLevelStatuses", "lrc");
        // Loading slot 1 first fills the bonus levels with its statuses, so the assertions show
        // that slot 2's load replaced them.
        save.LoadSave("1");
        save.LoadSave("2");
        Assert.Equal(42, GameManager.coins);
        Assert.DoesNotContain(LevelManager.bonusLevels, b => b.unlocked);
    }

    [Fact]
    public void TheImportScreenImportsIntoTheCurrentSlotAndTheExportScreenCopies()
    {
        SaveManager save = Saved();
        string code = SaveManager.ExportFile("1");
        // The import screen writes into currentSaveFile, so this points it at slot 2.
        SaveManager.currentSaveFile = "2";
        ExportMenu menu = null;
        GameObject main = null;
        Host.Build(() =>
        {
            main = Scenes.Obj("MainMenu", active: false);
            GameObject screen = Scenes.Obj("ExportScreen");
            menu = Scenes.Add<ExportMenu>(screen, m =>
            {
                m.mainMenu = main;
                m.label = Scenes.Display("Label", screen.transform, "");
                m.button = Scenes.Display("Button", screen.transform, "");
                m.inputField = Scenes.Add<InputField>(Scenes.Obj("Field", screen.transform));
            });
        });
        // After the first step, with the field still empty, the button reads CANCEL.
        Host.Step();
        Assert.Equal("{align=center}CANCEL", menu.button.text);
        GUIUtility.systemCopyBuffer = code;
        // In this mode the copy button pastes the clipboard into the field, and the next step
        // turns the button to IMPORT.
        menu.CopyButtonClicked();
        Host.Step();
        Assert.Equal("{align=center}IMPORT", menu.button.text);
        // Setting selectFileAction beforehand lets the test show that ButtonClicked resets it to
        // "open" as it imports and reactivates the main menu.
        save.selectFileAction = "copy";
        menu.ButtonClicked();
        Assert.True(main.activeSelf);
        Assert.Equal(code, SaveManager.ExportFile("2"));
        Assert.Equal("open", save.selectFileAction);

        // With mode false, the reactivated screen's copy button puts slot 2's code on the
        // clipboard and makes the field read-only.
        menu.mode = false;
        menu.gameObject.SetActive(true);
        GUIUtility.systemCopyBuffer = "";
        Host.Step();
        menu.CopyButtonClicked();
        Assert.True(menu.inputField.readOnly);
        Assert.Equal(code, GUIUtility.systemCopyBuffer);
    }

    [Fact]
    public void LevelManagerTakesTheLevelsOnceAndUnlocksByMoons()
    {
        Game.Reset(Scenes.LevelScene);
        Level[] levels = null;
        Host.Build(() => Scenes.Add<LevelManager>(Scenes.Obj("LevelManager"), l =>
        {
            levels = l.levelInfo = new[]
            {
                new Level { id = "a", formattedCode = "2-1", world = "2", sceneName = Scenes.LevelScene, numericID = 1, numberOfMoons = 2 },
                new Level { id = "b", world = "2", sceneName = "Other", numericID = 0, numberOfMoons = 1, status = Level.Status.ReqMoons, moonsToUnlock = 1, moonWorldRestrictions = "2" },
                new Level { id = "c", world = "3", sceneName = "Third", numericID = -1, numberOfMoons = 0, status = Level.Status.ReqMoons, moonsToUnlock = 2 },
            };
            l.highestLevelID = 1;
            l.bonusLevelInfo = new[] { new LevelManager.BonusLevel { world = "2" } };
        }));
        // Level c has numericID -1 and is left out of levelsToSave, which lists the other two IDs
        // in array order.
        Assert.Equal(new[] { 1, 0 }, LevelManager.levelsToSave);
        // Level a shares the loaded scene's name, so it becomes currentLevel and sets currentWorld
        // to "2".
        Assert.Same(levels[0], LevelManager.currentLevel);
        Assert.Equal("2", LevelManager.currentWorld);
        Assert.Same(LevelManager.bonusLevels[0], LevelManager.GetWorldBonusLevel());
        // No moon is collected yet, so level b stays behind its one-moon requirement.
        Assert.Equal(Level.Status.ReqMoons, levels[1].status);

        levels[0].moons[0] = true;
        // A second LevelManager with an empty levelInfo keeps the existing levels but recounts
        // moons. One moon in world 2 opens level b, while level c needs two.
        Host.Build(() => Scenes.Add<LevelManager>(Scenes.Obj("NextScene"), l => l.levelInfo = new Level[0]));
        Assert.Equal((1, 1), (LevelManager.totalMoons, LevelManager.worldMoons));
        Assert.Equal((Level.Status.Incomplete, Level.Status.ReqMoons), (levels[1].status, levels[2].status));

        // With no current level and a world that no bonus level belongs to, GetWorldBonusLevel
        // returns null.
        LevelManager.currentLevel = null;
        LevelManager.currentWorld = "9";
        Assert.Null(LevelManager.GetWorldBonusLevel());
    }

    [Fact]
    public void TheWorldMapShowsWhatTheLevelsOpen()
    {
        SaveManager save = Saved();
        LevelManager.levels[1].status = Level.Status.Locked;
        LevelManager.currentWorld = "1";
        GameObject lockedPath = null, clearPath = null, house = null;
        Host.Build(() =>
        {
            lockedPath = Scenes.Obj("LockedPath");
            Scenes.Add<Rigidbody2D>(lockedPath);
            Scenes.Add<LevelDiorama>(lockedPath, d => d.clearedDeactivators = new[] { "1-1" });
            clearPath = Scenes.Obj("Pipe");
            Scenes.Add<PipeWorldMap>(clearPath, d => d.lockedDeactivators = new[] { "1-2" });
            GameObject spot = Scenes.Obj("Arrow");
            Scenes.Add<SpriteRenderer>(spot);
            Scenes.Add<Animator>(spot);
            house = Host.Prefab(Scenes.Obj("BladeHouse"));
            Scenes.Add<ArrowLevelSpot>(spot, a =>
            {
                a.sprites = new[] { Scenes.Add<ThemeApplier>(Scenes.Obj("Arrow")), Scenes.Add<ThemeApplier>(Scenes.Obj("House")) };
                // Only index 3 holds a prefab. The assertions show a clone of it placed at (0, 2,
                // 0) for the Blade-type bonus level.
                a.toadHousePrefabs = new[] { null, null, null, house };
            });
            // Setting spawnPos before the map player is built overrides the (3, 4, 0) from
            // Saved(), so the player starts at (5, 1, 0).
            PlayerBehaviorWorldMap.spawnPos = new Vector3(5, 1, 0);
            Scenes.Add<PlayerBehaviorWorldMap>(Scenes.Obj("MapPlayer"));
        });
        Host.Step();
        Host.Step();
        Assert.Null(Object.FindObjectOfType<Rigidbody2D>());
        Assert.Null(GameObject.Find("Pipe"));
        Assert.Equal("{font=*/Symbolic}B", Object.FindObjectOfType<ArrowLevelSpot>().formattedName);
        Assert.Equal(new Vector3(0, 2, 0), GameObject.Find("BladeHouse(Clone)").transform.position);
        Assert.Equal(new Vector3(5, 1, 0), GameObject.Find("MapPlayer").transform.position);
    }
}
