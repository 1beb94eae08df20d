/*
 * Holds game-wide state in static fields that outlive scene loads: mode and style strings, coins,
 * the countdown timer, held powerups and P-switch status. InitializeLevel resets per-level values
 * according to gamemode. Awake sets the instance, seeds empty lists and gathers players. Update
 * runs the timer, the P-switch countdown, the farthest camera distance, the infinity-mode timer
 * speed and the 100-coin powerup grant.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

public class GameManager : MonoBehaviour
{
    public enum Platform
    {
        Download,
        HTML,
        Mobile
    }

    public static Platform platform = Platform.Mobile;
    public static string gamestyle = "SMB";
    public static string gamemode = "level";

    public static int coins = 0;
    public static float timer = 300f;
    public static string cameraScrollType = "base";

    public static int[] startingPowerup = new int[2];
    public static int playerCount = 1;
    public static List<bool> twoState = new List<bool>();
    public static List<string> charactersUnlocked = new List<string>();
    public static List<int> powerupsHeld = new List<int>();
    public static bool pSwitchActive = false;
    private float pSwitchTimer;
    public static int distance = 0;
    public static float timerMax = 9999;
    public static float timerRate = 1f;

    public static int maxPowerupsStack;

    public static bool allowEntityMovement = true;
    public static bool goalReached = false;

    public List<PlayerBehavior> players;
    private GameObject mainCamera;

    public static GameManager instance;

    public void InitializeLevel()
    {
        goalReached = false;
        AudioManager.playedHurryUp = true;
        AudioManager.globalPitch = 1f;
        distance = 0;
        // Rebuilt each level with three entries, all true.
        twoState = new List<bool>();
        for (int i = 0; i < 3; i++)
        {
            twoState.Add(true);
        }
        pSwitchActive = false;
        pSwitchTimer = 0f;
        if (gamemode == "infinity")
        {
            for (int i = 0; i < startingPowerup.Length; i++)
            {
                startingPowerup[i] = 0;
            }
            coins = 0;
            InfiniteModeGeneration.distanceGenerated = 0;
            InfiniteModeGeneration.powerupSpawn = new Vector3(0f, 90f, 30f);
            InfiniteModeGeneration.moonSpawn = new Vector3(165f, 200f, 10f);
            cameraScrollType = "retro";
            timerMax = 250f;
        }
        if (gamemode == "level" || gamemode == "temple" || gamemode == "bonus")
        {
            cameraScrollType = "base";
            AudioManager.playedHurryUp = false;
        }

        if (gamemode == "bonus" && LevelManager.currentLevel != null && LevelManager.currentLevel.status != Level.Status.Clear)
        {
            LevelManager.currentLevel.status = Level.Status.Used;
        }
    }

    void Awake()
    {
        instance = this;
        allowEntityMovement = true;
        goalReached = false;
        maxPowerupsStack = 9;

        // Static lists survive scene loads, so they are filled only while still empty: one slot
        // per powerup prefab, starting at 6 when Settings.DEBUG is set and 0 otherwise.
        if (powerupsHeld.Count < 1 && FindObjectOfType<PlayerPrefabs>() != null)
        {
            foreach (GameObject powerup in FindObjectOfType<PlayerPrefabs>().powerups)
            {
                powerupsHeld.Add(Settings.DEBUG ? 6 : 0);
            }
        }
        if (charactersUnlocked.Count < 1)
        {
            charactersUnlocked.Add("Mario");
        }

        // Called again from Start; once a player has been found, the early return in ManagePlayers
        // keeps the second call from adding players again.
        ManagePlayers();

        foreach (Tilemap tilemap in FindObjectsOfType<Tilemap>())
        {
            tilemap.RefreshAllTiles();
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        mainCamera = GameObject.FindWithTag("MainCamera");
        ManagePlayers();
    }

    // Update is called once per frame
    void Update()
    {
        if (allowEntityMovement)
        {
            timer -= timerRate * Time.deltaTime;

            // The P-switch stays active until its countdown reaches zero; like the main timer it
            // is paused while entity movement is off.
            if (pSwitchTimer > 0)
            {
                pSwitchTimer -= Time.deltaTime;
            }
            else
            {
                pSwitchActive = false;
            }

            // distance holds the farthest whole x the camera has reached, so it never decreases
            // within a level.
            if (mainCamera != null && Mathf.Floor(mainCamera.transform.position.x) > distance)
            {
                distance = (int)Mathf.Floor(mainCamera.transform.position.x);
            }
        }

        if (gamemode == "infinity")
        {
            if (distance <= 500)
            {
                timerRate = 1f;
            }
            else
            {
                // Continues on from the constant rate: at distance 501 this gives about 1.00, and
                // at 1000 it is 1750^0.05 - 0.25, about 1.20, so the timer drains faster the
                // farther the run goes.
                timerRate = Mathf.Pow(distance + 750, Mathf.Pow(distance, 2f / 3f) / 2000) - 0.25f;
            }
        }
        else if (gamemode == "level" || gamemode == "temple" || gamemode == "bonus")
        {
            timerRate = 1f;

            // Every 100 coins are traded for a powerup and the count restarts at zero.
            if (coins >= 100)
            {
                coins = 0;
                FindObjectOfType<LevelManager>().GrantPowerup();
            }
        }

        // Applied after any change, so timer never stays above timerMax (250 in infinity mode).
        if (timer > timerMax)
        {
            timer = timerMax;
        }
    }

    void ManagePlayers()
    {
        // Keeps any players already set, whether from the Inspector or from an earlier call.
        if (players.Count > 0)
        {
            return;
        }

        players = new List<PlayerBehavior>();

        PlayerBehavior player = FindObjectOfType<PlayerBehavior>();
        if (player != null)
        {
            players.Add(player);
            // With playerCount 2, the first player moves 0.75 right and the copy spawns 1.5 left
            // of it, so the two stand 0.75 either side of the start. The copy takes its number
            // from i and is not added to players.
            for (int i = 2; i <= playerCount; i++)
            {
                foreach (PlayerBehavior otherPlayer in players)
                {
                    otherPlayer.transform.position += 0.75f * Vector3.right;
                }
                PlayerBehavior newPlayer = Instantiate(player.gameObject, player.transform.position - 1.5f * Vector3.right, player.transform.rotation).GetComponent<PlayerBehavior>();
                newPlayer.playerNumber = i;
            }
        }
    }
    public void PSwitch()
    {
        pSwitchActive = true;
        pSwitchTimer = 10f;
    }
    public void PSwitch(float time)
    {
        pSwitchActive = true;
        pSwitchTimer = time;
    }
    public void QuitGame()
    {
        Application.Quit();
        Debug.Log("Game Application Closed");
    }
}
