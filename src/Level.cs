using UnityEngine;

/// <summary>
/// Serialized so levels can be edited as an inspector array on LevelManager.
/// </summary>
[System.Serializable]
public class Level
{
    //ID to search
    public string id;
    //Name of the level. Displayed on the world map.
    [Tooltip("Name of the level. Displayed on the world map.")]
    public string name;
    //X-X-X
    public string formattedCode;
    //X
    public string world;
    public string sceneName;

    //Tells whether the player is able to access the level.
    public enum Status {Locked, Incomplete, Clear, Used, ReqMoons};
    /// <summary>
    /// ReqMoons levels turn Incomplete in LevelManager.Initialize once enough moons are collected.
    /// </summary>
    public Status status;

    public int moonsToUnlock;

    //Saves which moon have been collected.
    [HideInInspector]
    public bool[] moons;
    /// <summary>
    /// Unlock targets are listed as level id strings.
    /// </summary>
    public string[] unlockedLevels;
    public string[] unlockedLevelsSecret;
    [Tooltip("Used for saving. Leave as negative to ignore when saving.")]
    public int numericID = -1;
    /// <summary>
    /// Empty counts moons from all worlds; a world value counts only that world's moons when
    /// currentWorld matches.
    /// </summary>
    public string moonWorldRestrictions = "";

    /// <summary>
    /// Sets the size of the moons array, allocated when levels first initialize.
    /// </summary>
    public int numberOfMoons = 3;
    //Main progressive powerup in the level. This variable is used by red rings.
    [Tooltip("Main progressive powerup in the level. This variable is used by red rings.")]
    public int mainProgPowerup = 2;

    //Lists all powerups that can be earned in this level
    //0 - coins, 1 - mushroom, 2 - leaf, 3 - fire, 4 - ice, 5 - invincibility, 6 - mystery, 7 - koopa shell, 8 - 1up, 9 - star coin
    public int[] powerupsEarnable = new int[] { 1 };
}
