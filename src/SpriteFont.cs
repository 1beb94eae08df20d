/*
 * Holds a serializable font definition: a name and its character entries.
 */
using System.Collections.Generic;

[System.Serializable]
public class SpriteFont
{
    // Editor properties.
    public string fontName;
    /// <summary>
    /// Starts as an empty list, never null, so entries can be added directly.
    /// </summary>
    public List<FontCharacter> characters = new List<FontCharacter>();
}
