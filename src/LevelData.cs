/*
 * On Awake, copies the scene's configured gamemode and timer into GameManager's statics and asks
 * GameManager to initialise the level. The gamemode "reset" instead clears the checkpoint, timer
 * and cutscene statics and returns without initialising.
 */
using UnityEngine;

public class LevelData : MonoBehaviour
{
    //The current gamemode. Set to "reset" to reset level data instead.
    [Tooltip("The current gamemode. Set to \"reset\" to reset level data instead.")]
    public string gamemode;
    public string world = "1";
    public float timer;
    public string moonColor = "yellow";
    [HideInInspector]
    public int moonColorInt;


    private void Awake()
    {
        // Converted before the reset check, so moonColorInt is set in both paths.
        moonColorInt = StringToMoonColor(moonColor);

        if (gamemode == "reset")
        {
            GameManager.gamemode = "level";
            PlayerBehavior.checkpoint = Vector3.zero;
            PlayerBehavior.timerFromCheckpoint = 0;
            GameManager.timer = 9999;
            GameManager.timerMax = 9999;
            GeneratorMachine.playedCutscene = false;
            return;
        }

        GameManager.gamemode = gamemode;
        GameManager.timer = timer;
        // A positive timer saved at a checkpoint replaces the scene's configured time.
        if (PlayerBehavior.timerFromCheckpoint > 0)
            GameManager.timer = PlayerBehavior.timerFromCheckpoint;
        FindObjectOfType<GameManager>().InitializeLevel();
    }

    int StringToMoonColor(string c)
    {
        // "green" maps to 1; any other string, including "yellow", maps to 0.
        switch (c)
        {
            case "green":
                return 1;
            default:
                return 0;
        }
    }
}
