/*
 * Shows the touch controls only while the input method is Mobile and no pause, powerup storage or
 * world menu is open. Otherwise, each frame, it hides them, releases the joystick and resets every
 * child button to Released with its coroutines stopped, so no input stays held.
 */
using UnityEngine;

public class MobileControls : MonoBehaviour
{
    public static MobileControls instance;

    public GameObject elements;
    public Joystick joystick;
    public MobileButton aButton, bButton, zButton;
    public MobileButton pauseButton;
    
    PowerupStorageMenu powerupStorageMenu;
    WorldMenu worldMenu;

    void Start()
    {
        powerupStorageMenu = FindObjectOfType<PowerupStorageMenu>();
        worldMenu = FindObjectOfType<WorldMenu>();

        instance = this;
    }
    
    void Update()
    {
        if (CheckInputMethod.currentInputMethod != "Mobile" || 
            PauseMenu.paused || 
            (powerupStorageMenu != null && powerupStorageMenu.menuOpen) ||
            (worldMenu != null && worldMenu.menuOpen)
            )
        {
            joystick.OnPointerUp(null);
            elements.SetActive(false);

            // Passing true also finds buttons that are already inactive.
            foreach (MobileButton button in elements.GetComponentsInChildren<MobileButton>(true))
            {
                button.StopAllCoroutines();
                button.state = MobileButton.ButtonState.Released;
            }

        }
        else
        {
            elements.SetActive(true);
        }
    }
}
