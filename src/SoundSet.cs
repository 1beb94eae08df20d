using System;
using UnityEngine;

// ===============================================================
// SoundSet: a list of sounds for a given folder of sounds.
// ===============================================================

[Serializable]
public class SoundSet
{
    /// <summary>
    /// Label for the folder whose sounds this set groups.
    /// </summary>
    public string game;
    public Sound[] sounds;
}
