using StandIn;
using UnityEngine;
using Xunit;

public class SaveTests
{
    static SaveManager Title()
    {
        Game.Load(Scenes.TitleScene);
        return Object.FindObjectOfType<SaveManager>();
    }

    [Fact]
    public void ASaveCodeFromOneSlotImportsAsTheSameSlot()
    {
        SaveManager save = Title();
        save.LoadSave("1");
        // The next scene's LevelManager takes the fresh level list.
        Object.FindObjectOfType<LevelManager>().Initialize();
        GameManager.coins = 42;
        GameManager.charactersUnlocked.Add("Luigi");
        LevelManager.levels[1].status = Level.Status.Clear;
        LevelManager.levels[0].moons[2] = true;
        LevelManager.bonusLevels[0].unlocked = true;
        save.SaveToFile("1");

        SaveManager.ImportFile(SaveManager.ExportFile("1"), "2");
        save.LoadSave("2");

        Assert.Equal(42, GameManager.coins);
        Assert.Contains("Luigi", GameManager.charactersUnlocked);
        Assert.Equal(Level.Status.Clear, LevelManager.levels[1].status);
        Assert.True(LevelManager.levels[0].moons[2]);
        Assert.True(LevelManager.bonusLevels[0].unlocked);
        Assert.Equal(SaveManager.ExportFile("1"), SaveManager.ExportFile("2"));
    }
}
