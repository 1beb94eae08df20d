/// <summary>
/// Note names to pitch factors against C4: "C5" is 2, "F#3" and "Ab5" follow the semitones.
/// </summary>
public static class Music
{
    static readonly string NOTES = "C D EF G A B";

    public static float stringToPitchShift(string note)
    {
        int semitones = NOTES.IndexOf(char.ToUpper(note[0]));
        int i = 1;
        for (; i < note.Length && (note[i] == '#' || note[i] == 'b'); i++)
        {
            semitones += note[i] == '#' ? 1 : -1;
        }
        semitones += 12 * (int.Parse(note.Substring(i)) - 4);
        return (float)System.Math.Pow(2, semitones / 12.0);
    }
}
