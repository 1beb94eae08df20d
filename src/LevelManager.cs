using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LevelManager : MonoBehaviour
{
    public static int totalMoons;
    public static int worldMoons;

    //Bonus level for a world
    [System.Serializable]
    public class BonusLevel
    {
        public string world;
        public bool unlocked;
        //-2 is placeholder, -1 nothing, 0 toad, 1 princess, 2 bowser
        public ToadHouseController.Type type;
    }

    //All levels and bonus levels available in the game
    public static Level[] levels;
    public Level[] levelInfo;
    public static BonusLevel[] bonusLevels;
    public BonusLevel[] bonusLevelInfo;

    //This value controls how data is saved. If you want to add levels to the game,
    //increment this value to match the number of levels in the game, then fill in the
    //numericID for all levels. Skipped IDs will cause the game to stop working, for those who
    //know coding. The game at max should support ~1,000 levels
    public int highestLevelID;
    public static int[] levelsToSave;

    public static Level currentLevel;
    //0-TotalWorld, 1-World1, 2-World2, 3-World3, 4-Infinite
    public static string currentWorld;
    //World map scene name, by worlds as above
    public static string currentWorldMap;
    //Determines all collected moons as true/false array
    public static int[] moons;

    /// <summary>
    /// Levels stay static across scenes: the inspector arrays are taken only from the first
    /// LevelManager, and later ones are ignored.
    /// </summary>
    private void Awake()
    {
        Initialize();
    }

    public void Initialize()
    {
        //Activates all level info
        if (levels == null)
        {
            levels = levelInfo;

            //Array used to save which levels have been beaten and which are being played
            levelsToSave = new int[highestLevelID + 1];

            //Saves level index to object array
            int index = 0;
            foreach (Level l in levels)
            {
                // This resets the moons array to all false on first load only.
                l.moons = new bool[l.numberOfMoons];
                if (Settings.DEBUG && l.numericID < 40)
                    l.status = Level.Status.Incomplete;

                if (l.numericID >= 0)
                {
                    levelsToSave[l.numericID] = index;
                }
                index++;
            }
        }


        //Sets with the level data on scene change
        if (currentLevel == null)
        {
            //Fetches the data of this level from the scene directory.
            moons = new int[0];
            foreach (Level l in levels)
            {
                if (l.sceneName == SceneManager.GetActiveScene().name)
                {
                    currentLevel = l;
                    //Fetch moon save data for use in level
                    moons = new int[l.moons.Length];
                    for (int i = 0; i < currentLevel.moons.Length; i++)
                    {
                        moons[i] = currentLevel.moons[i] ? 1 : 0;
                    }
                    break;
                }
            }
        }

        if(bonusLevels == null)
            bonusLevels = bonusLevelInfo;



        //Sets the current world depending on level data or LevelData component. By default, current world is "", AKA infinity
        if (currentLevel != null && currentLevel.formattedCode.Length > 0)
            currentWorld = currentLevel.formattedCode[0].ToString();
        else if (FindObjectOfType<LevelData>() != null)
            currentWorld = FindObjectOfType<LevelData>().world;
        else
            currentWorld = "";


        //REQMOONS LEVELS UNLOCK BY MOON COUNT
        totalMoons = 0;
        // Recounted on every Initialize, so unlocks reflect moons gained since the last scene.
        worldMoons = 0;

        foreach(Level l in levels)
        {
            foreach(bool m in l.moons)
            {
                totalMoons += m ? 1 : 0;
                worldMoons += (l.world == currentWorld && m) ? 1 : 0;
            }
        }

        foreach (Level l in levels)
        {
            if(l.status == Level.Status.ReqMoons)
            {
                // World-restricted levels unlock only while that world is current; unrestricted
                // ones use the total count.
                if (l.moonsToUnlock <= worldMoons && l.moonWorldRestrictions == currentWorld)
                    l.status = Level.Status.Incomplete;
                else if(l.moonsToUnlock <= totalMoons && l.moonWorldRestrictions == "")
                    l.status = Level.Status.Incomplete;
            }
        }
    }

    private void Start()
    {
        Debug.Log("Current world: " + currentWorld + "   Current level: " + currentLevel);
    }






    /// <summary>
    /// Returns null if no bonus level matches the current world.
    /// </summary>
    public static BonusLevel GetWorldBonusLevel()
    {
        foreach(BonusLevel b in bonusLevels)
        {
            if (b.world == currentWorld)
                return b;
        }
        return null;
    }







    /// <summary>
    /// A 20% roll first tries item 0 or item 9 at 50% each, with 9 skipped in world 1; a failure
    /// falls through to the level's list.
    /// </summary>
    public void GrantPowerup()
    {
        /*
            Grant a powerup to the player based on the current level's allowed rewards.
            ...or substitute the powerup with coins if that's not doable.
            Chance for leaf powerups instead of level's allowed rewards: 20%
            Chance for P-Switch instead of level's allowed rewards: 20%
            >Chance for leaf powerups instead of P-Switch: 50%>
        */
        if (Random.value <= .2f)
        {
            if (Random.value <= .5f)
            {
                if (GrantPowerup(0))
                    return;
            }
            else
            {
                if (currentWorld != "1" && GrantPowerup(9))
                    return;
            }
        }

        if (currentLevel != null)
        {
            //Grant a certain powerup to the player
            List<int> possiblePowerups = new List<int>();
            //All default powerups
            foreach (int i in currentLevel.powerupsEarnable)
            {
                possiblePowerups.Add(i);
            }


            //Smart grant algorithm
            int selection;
            int power;

            // Picks randomly without replacement until a grant succeeds, so each listed powerup is
            // tried at most once.
            while(possiblePowerups.Count > 0)
            {
                selection = Random.Range(0, possiblePowerups.Count);
                power = possiblePowerups[selection];
                if (GrantPowerup(power))
                    return;
                possiblePowerups.RemoveAt(selection);
            }




            // A second pass over items 0 and 9, which may retry ones that already failed.
            possiblePowerups.Add(0);

            //In the worlds, P - Switch
            if (currentWorld != "1")
                possiblePowerups.Add(9);

            while(possiblePowerups.Count > 0)
            {
                selection = Random.Range(0, possiblePowerups.Count);
                power = possiblePowerups[selection];
                if (GrantPowerup(power))
                    return;
                possiblePowerups.RemoveAt(selection);
            }
        }

        // If every option is at the stack cap, or there is no current level, coins are set to 99.
        GameManager.coins = 99;
    }

        bool GrantPowerup(int powerup)
    {
        // A grant fails only at the stack cap; the index must be within powerupsHeld.
        if(GameManager.powerupsHeld[powerup] < GameManager.maxPowerupsStack)
        {
            FindObjectOfType<AudioManager>().PlaySound("1up");

            GameManager.powerupsHeld[powerup]++;
            FindObjectOfType<UIManager>().PowerupGetAnimation(powerup);
            return true;
        }
        return false;
    }
}
