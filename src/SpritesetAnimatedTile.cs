using System;

using UnityEngine;

// ===== CONTENTS =====
// PUBLIC CLASSES
// SpritesetAnimatedTile: template for an animated tile.

// PUBLIC CLASSES
// --------------------------------------------------------
// SpritesetAnimatedTile: template for an animated tile.
// --------------------------------------------------------
[Serializable]
public class SpritesetAnimatedTile : Spriteset
{
    // Editor properties
    public Sprite[] sprites;
    public float animationSpeed = 1;

    // Misc properties
    [HideInInspector] public float delta;
    /// <summary>
    /// Hidden playback state; frameIndex indexes sprites, so it must stay below sprites.Length.
    /// </summary>
    [HideInInspector] public int frameIndex;
}
