/*
 * Checks that Music.stringToPitchShift gives equal-tempered ratios to C4, such as 2^(-6/12) for
 * F#3.
 */
using Xunit;

public class DataTests
{
    [Theory]
    [InlineData("C4", 1f)]
    [InlineData("F#3", 0.7071068f)]
    [InlineData("Ab5", 3.174802f)]
    public void NoteNamesGiveTheirPitchAgainstC4(string note, float pitch)
    {
        Assert.Equal(pitch, Music.stringToPitchShift(note), 4);
    }
}
