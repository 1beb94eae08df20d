/*
 * Toggles a pause screen on the Pause button and leaves the level by restarting or quitting.
 * Pausing sets the static paused flag, freezes scaled time, blocks entity movement and pauses
 * sounds; resuming undoes each of these, hides every submenu and refreshes player sprites. Other
 * scripts read paused to stand down, and Retry and Quit disable further pause input before fading
 * to a scene.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class PauseMenu : MonoBehaviour
{
    public static bool paused = false;
    public GameObject pauseMenu;

    PowerupStorageMenu powerupStorageMenu;
    WorldMenu worldMenu;

    public List<GameObject> submenus;

    void Start()
    {
        powerupStorageMenu = FindObjectOfType<PowerupStorageMenu>();
        worldMenu = FindObjectOfType<WorldMenu>();

        // An empty quitToScene falls back to the current world map; any other value, starting with
        // Title, is kept.
        if (quitToScene == "")
        {
            quitToScene = LevelManager.currentWorldMap;
        }
    }

    [HideInInspector]
    public string quitToScene = "Title";
    /// <summary>
    /// Cleared by Retry and Quit so pause input is ignored while the scene fades out.
    /// </summary>
    bool canTriggerPause = true;
    
    void Update()
    {
        if (InputController.GetButtonDown("Pause") && canTriggerPause)
        {
            if (paused)
            {
                ResumeGame();
            }
			else
			{
                // Pausing also needs movement allowed and both menus closed and not animating, so
                // the pause screen never opens over a menu that has frozen time itself.
                if (GameManager.allowEntityMovement)
                {
                    if (powerupStorageMenu == null ||
                     (!powerupStorageMenu.menuOpen && !powerupStorageMenu.inTransition)
                    )
                    {
                        if (worldMenu == null ||
                         (!worldMenu.menuOpen && !worldMenu.inTransition)
                        )
                        {
                            PauseGame();
                        }
                    }
                }
			}
        }
    }

    public void ResumeGame ()
	{
        paused = false;
		FindObjectOfType<AudioManager> ().PauseSounds (paused);
		FindObjectOfType<AudioManager> ().PlaySound ("Pause");
        pauseMenu.SetActive (paused);
		Time.timeScale = 1;
		GameManager.allowEntityMovement = true;

        if (!paused)
        {
            foreach (GameObject submenu in submenus)
            {
                submenu.SetActive(false);
            }

            foreach (PlayerBehavior player in FindObjectsOfType<PlayerBehavior>())
            {
                player.RefreshSprites();
            }
        }
	}

    public void PauseGame ()
	{
		paused = true;
		FindObjectOfType<AudioManager> ().PauseSounds (paused);
		FindObjectOfType<AudioManager> ().PlaySound ("Pause");
        pauseMenu.SetActive (paused);

        // Re-themes the pause screen's children with the subarea zone found at this moment.
        foreach (ThemeApplier applier in GetComponentsInChildren<ThemeApplier>())
        {
            applier.ApplyTheme(FindObjectOfType<SubareaZone>());
        }

        FindObjectOfType<MenuPanel>().ResetSelection();

        Time.timeScale = 0;
		GameManager.allowEntityMovement = false;
	}

    public void Retry ()
	{
        // Retry does nothing when the current level's status is Used.
        if (LevelManager.currentLevel.status != Level.Status.Used)
        {
            MenuPanel.currentSelection = null;
            MenuPanel.allowSelection = false;
            canTriggerPause = false;
            GameManager.allowEntityMovement = false;
            // Normal time is restored before fading, since a paused game still has timeScale 0.
            Time.timeScale = 1;
            FindObjectOfType<SceneFader>().FadeTo(SceneManager.GetActiveScene().name);
        }
	}

    public void Quit ()
	{
        MenuPanel.currentSelection = null;
        MenuPanel.allowSelection = false;
        canTriggerPause = false;
        LevelManager.currentLevel = null;
        GameManager.allowEntityMovement = false;
        Time.timeScale = 1;
        FindObjectOfType<SceneFader>().FadeTo(quitToScene);
    }
}
