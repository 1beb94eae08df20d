using StandIn;
using UnityEngine;
using Xunit;

public class DataTests
{
    [Theory]
    [InlineData("C4", 1f)]
    [InlineData("C5", 2f)]
    [InlineData("F#3", 0.7071068f)]
    [InlineData("Ab5", 3.174802f)]
    public void NoteNamesGiveTheirPitchAgainstC4(string note, float pitch)
    {
        Assert.Equal(pitch, Music.stringToPitchShift(note), 4);
    }

    [Fact]
    public void AHighScoreIsKeptAcrossARestart()
    {
        Game.Reset();
        Host.Build(() => Scenes.Add<RTIManager>(Scenes.Obj("RTI")));
        RTIManager.UpdateHighScore(420);
        Host.Reset();
        RTIManager.thisHighScore = 0;
        Host.Build(() => Scenes.Add<RTIManager>(Scenes.Obj("RTI")));
        Assert.Equal(420, RTIManager.thisHighScore);
    }
}
