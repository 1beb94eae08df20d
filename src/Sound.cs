using UnityEngine;

// ===============================================================
// Sound: represents a single sound in the game.
// ===============================================================

[System.Serializable]
public class Sound
{
    // -----------------------------
    // Properties
    // -----------------------------
    public string name;  // The name of the sound, used in code to reference it.
    /// <summary>
    /// Range only limits the inspector slider; values assigned from code are not clamped.
    /// </summary>
    public AudioClip file;  // The audio clip file for the sound.
    public bool loop;  // Whether or not the sound should loop.
    public bool isSFX;  // Whether or not it is a sound effect (will go to SFX mixer track). Only matters for background music layering.
    public bool preventOverlap;  // Whether to prevent the same sound from playing over itself. Only applies to SFX.
    public bool isAffectedByGlobalPitch;  // Whether or not the global pitch modulation affects the sound.

    /// <summary>
    /// Hidden from the inspector but still public and serialized.
    /// </summary>
    [HideInInspector] public AudioSource source;  // The source that actually produces the sound.

    // -----------------------------
    // Properties with constraints
    // -----------------------------
    [Range(0f, 1f)]
    public float volume = 1f;  // Between 0-1.
    [Range(.1f, 2f)]
    public float pitch = 1f;  // Between 0.1-2.
}
