/*
 * Catalogue entry that maps one initial sprite to its replacements per game style and theme.
 */
using UnityEngine;

[System.Serializable]
public class SpriteReplace
{
    public string name;
    public Sprite initial;
    public Spriteset[] spritesets;
}
