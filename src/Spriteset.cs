/*
 * One replacement: the sprite and animator used when its game style and theme match.
 */
using UnityEngine;

[System.Serializable]
public class Spriteset
{
    public string gameStyle;
    public string theme;
    public Sprite sprite;
    public RuntimeAnimatorController animation;
}
