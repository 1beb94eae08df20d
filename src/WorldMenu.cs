/*
 * Opens and closes the world menu from the Fire2 button or the on-screen button, and closes it on
 * Pause. Opening freezes scaled time and blocks entity movement until the menu closes, and
 * inTransition stays set for half a second of real time after each toggle. Start also sets the
 * open button's sprite from the world button matching the current world map or scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class WorldMenu : MonoBehaviour
{
    public bool menuOpen = false;
    [HideInInspector]
    public bool inTransition;
    Animator animator;

    public GameObject openButton;
    public List<GameObject> worldButtons = new List<GameObject>();

    private void Start()
    {
        animator = GetComponent<Animator>();
        inTransition = false;

        powerupStorageMenu = FindObjectOfType<PowerupStorageMenu>();

        foreach (GameObject g in worldButtons)
        {
            // The first world button whose metadata names the current world map or the active
            // scene supplies the sprite; return stops at that match.
            if (g.GetComponent<MenuPanel>().panelMetadataString == LevelManager.currentWorldMap || g.GetComponent<MenuPanel>().panelMetadataString == SceneManager.GetActiveScene().name)
            {
                openButton.GetComponent<Image>().sprite = g.GetComponent<ThemeApplier>().GetThemeSprite(FindObjectOfType<SubareaZone>());
                return;
            }
        }
    }

    PowerupStorageMenu powerupStorageMenu;

    void Update()
    {
        animator.SetBool("MenuOpen", menuOpen);

        if (!PauseMenu.paused) {
            // Closing bypasses the movement check, since an open menu has turned movement off.
            if (GameManager.allowEntityMovement || menuOpen) 
            {
                if (!inTransition) 
                {
                    // The two menus exclude each other: this one will not toggle while the storage
                    // menu is open.
                    if (powerupStorageMenu == null || powerupStorageMenu.menuOpen == false)
                    {
                        if (InputController.GetButtonDown("Fire2"))
                        {
                            StartCoroutine(OpenMenu(!menuOpen));
                        }
                    }
                }
            }
        }

        // Pause closes the menu; PauseMenu reads these flags and does not pause on the same press.
        if (menuOpen && InputController.GetButtonDown("Pause") && !inTransition) {
            StartCoroutine(OpenMenu(false));
        }
    }

    public IEnumerator OpenMenu(bool open) {
        
        inTransition = true;
        menuOpen = open;
        GameManager.allowEntityMovement = !open;

        if (menuOpen) {
            FindObjectOfType<AudioManager>().PlaySound("Inventory");
        }
        else {
            FindObjectOfType<AudioManager>().PlaySound("InventoryClose");
        }

        Time.timeScale = open ? 0 : 1;
        if (FindObjectOfType<MenuPanel>() != null) {
            FindObjectOfType<MenuPanel>().ResetSelection();
        }
        // Realtime wait, since timeScale is 0 while the menu is open.
        yield return new WaitForSecondsRealtime(0.5F);
        
        inTransition = false;
    }

    /// <summary>
    /// Entry point for the on-screen button. It applies the same checks as Fire2, so a click during
    /// a transition is ignored.
    /// </summary>
    public void ButtonClicked() {
        if (!PauseMenu.paused && !inTransition) 
        {
            if (GameManager.allowEntityMovement || menuOpen) 
            {
                if (powerupStorageMenu == null || powerupStorageMenu.menuOpen == false)
                {
                    StartCoroutine(OpenMenu(!menuOpen));
                }
            }
        }
    }
}
