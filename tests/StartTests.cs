/*
 * Runs Program.Main against scripted console input and checks the printed text, cut into screens
 * at each '['. Because of that split, screens[0] holds whatever precedes the first '['.
 */
using System;
using System.IO;
using Xunit;

public class StartTests
{
    [Fact]
    public void TheExamplePlaysTheReadmeSession()
    {
        Game.Reset();
        var output = new StringWriter();
        Console.SetOut(output);
        // Each joined line is read as one input command, from the opening space press through the
        // two escape presses at the end.
        Console.SetIn(new StringReader(string.Join("\n", "space", "200", "touch Player Coin", "touch Player Brick", "60",
            "touch Player Mushroom(Clone)", "touch Player GoombaBelow", "touch Player Goomba", "200", "touch Player Goomba", "400",
            "escape", "escape")));
        Program.Main();
        // Restoring an auto-flushing standard output keeps later console writes visible after the
        // capture ends.
        Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
        string[] screens = output.ToString().Split('[');

        Assert.Contains("PRESS SPACE TO START", screens[1]);
        Assert.Contains("World 1-1]", screens[3]);
        Assert.Contains("CoinCounter: c1", screens[4]);
        Assert.Contains("appeared: Mushroom(Clone)", screens[6]);
        Assert.Contains("powerup Super", screens[7]);
        Assert.Contains("powerup Super, bouncing", screens[8]);
        Assert.Contains("powerup Small", screens[9]);
        Assert.Contains("gone: GoombaBelow", screens[10]);
        // Dead: back in the level, the death penalty took the coin.
        Assert.Contains("CoinCounter: c0", screens[12]);
        Assert.Contains("menu: Resume (selected)", screens[13]);
        // The second escape closes the menu, so the last screen lists no menu lines.
        Assert.DoesNotContain("menu:", screens[14]);
    }
}
