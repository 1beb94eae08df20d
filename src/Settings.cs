/*
 * Holds game options in static fields so any scene can read them, and persists them in PlayerPrefs
 * under "settings/..." keys. Awake seeds the character selections, and Start loads saved values
 * and shows them on whichever labels and sliders are assigned. Update copies slider positions back
 * every frame, and the Toggle methods flip a flag, relabel it and save it. ResetGameData deletes
 * stored key bindings or challenge high scores by name.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Settings : MonoBehaviour
{
    public static float musicVolume = 1;
    public static float sfxVolume = 1;
    public static bool enableAutoSprint = false;
    public static bool enableFPSCounter = false;
    public static bool enableHitStops = true;
    public static List<string> characterSelection = new List<string>();
    public static List<int> characterColorSelection = new List<int>();
    /// <summary>
    /// Copied once when the Settings type is initialized, so later changes to GameManager.gamestyle
    /// are not seen here.
    /// </summary>
    public static string gamestyle = GameManager.gamestyle;
    public static bool DEBUG = false;
    public Slider musicSlider;
    public Slider sfxSlider;
    public Text autoSprintEnabledText;
    public Text fpsCounterEnabledText;
    public Text hitStopsEnabledText;

    void Awake()
    {
        // Static lists outlive scene loads, so the defaults are added only when a list is empty,
        // and a selection made earlier is kept.
        if (characterSelection.Count == 0)
        {
            characterSelection.Add("Mario");
        }
        if (characterColorSelection.Count == 0)
        {
            characterColorSelection.Add(0);
        }
    }

    void Start()
    {
        musicVolume = PlayerPrefs.GetFloat("settings/musicVolume", 1);
        sfxVolume = PlayerPrefs.GetFloat("settings/sfxVolume", 1);
        // With nothing saved, auto-sprint defaults to on for the Mobile platform and off
        // elsewhere; flags are stored as 1 or 0.
        enableAutoSprint = PlayerPrefs.GetInt("settings/autosprintI", GameManager.platform == GameManager.Platform.Mobile ? 1 : 0) == 1;
        enableFPSCounter = PlayerPrefs.GetInt("settings/fpsCounterI", 0) == 1;
        enableHitStops = PlayerPrefs.GetInt("settings/hitStops", 1) == 1;
        if (autoSprintEnabledText != null)
        {
            autoSprintEnabledText.text = enableAutoSprint ? "ON" : "OFF";
        }
        if (fpsCounterEnabledText != null)
        {
            fpsCounterEnabledText.text = enableFPSCounter ? "ON" : "OFF";
        }
        if (hitStopsEnabledText != null)
        {
            hitStopsEnabledText.text = enableHitStops ? "ON" : "OFF";
        }
        if (musicSlider != null)
        {
            musicSlider.value = musicVolume;
        }
        if (sfxSlider != null)
        {
            sfxSlider.value = sfxVolume;
        }
    }

    void Update()
    {
        // Sliders are the source of truth while present: their value overwrites the static volume
        // and is saved on every frame.
        if (musicSlider != null)
        {
            musicVolume = musicSlider.value;
            PlayerPrefs.SetFloat("settings/musicVolume", musicVolume);
        }
        if (sfxSlider != null)
        {
            sfxVolume = sfxSlider.value;
            PlayerPrefs.SetFloat("settings/sfxVolume", sfxVolume);
        }
    }

    /// <summary>
    /// Unlike Start, the toggles use their label without a null check, so each one needs its label
    /// assigned.
    /// </summary>
    public void ToggleAutoSprint()
    {
        enableAutoSprint = !enableAutoSprint;
        autoSprintEnabledText.text = enableAutoSprint ? "ON" : "OFF";
        PlayerPrefs.SetInt("settings/autosprintI", enableAutoSprint ? 1 : 0);
    }

    public void ToggleFPSCounter()
    {
        enableFPSCounter = !enableFPSCounter;
        fpsCounterEnabledText.text = enableFPSCounter ? "ON" : "OFF";
        PlayerPrefs.SetInt("settings/fpsCounterI", enableFPSCounter ? 1 : 0);
    }

    public void ToggleHitStops()
    {
        enableHitStops = !enableHitStops;
        hitStopsEnabledText.text = enableHitStops ? "ON" : "OFF";
        PlayerPrefs.SetInt("settings/hitStops", enableHitStops ? 1 : 0);
    }

    public void ResetGameData(string reset)
    {
        // Matched case-insensitively; any other string does nothing.
        switch (reset.ToLower())
        {
            case "keybinds":
                PlayerPrefs.DeleteKey("InputController/left");
                PlayerPrefs.DeleteKey("InputController/right");
                PlayerPrefs.DeleteKey("InputController/up");
                PlayerPrefs.DeleteKey("InputController/down");
                PlayerPrefs.DeleteKey("InputController/jump");
                PlayerPrefs.DeleteKey("InputController/fire1");
                PlayerPrefs.DeleteKey("InputController/fire2");
                PlayerPrefs.DeleteKey("InputController/pause");
                PlayerPrefs.DeleteKey("InputController/item");
                InputController.initiated = false;
                FindObjectOfType<InputController>().Refresh();
                break;
            case "rti":
                // Deletes RTI/highscore0 up to RTI/highscore(STAGE_COUNT - 1).
                for (int i = 0; i < RTIManager.STAGE_COUNT; i++)
                {
                    PlayerPrefs.DeleteKey("RTI/highscore" + i);
                }
                break;
            default:
                break;
        }
    }
}
