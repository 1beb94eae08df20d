/*
 * Opens and closes the powerup storage menu on the Item button and closes it on Pause. Opening
 * freezes scaled time, blocks entity movement and hides the world menu; closing reverses this and
 * shows the world menu again once the half-second transition ends. PauseMenu, WorldMenu and
 * MobileControls read the public flags to stand down.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PowerupStorageMenu : MonoBehaviour
{
    public bool menuOpen = false;
    [HideInInspector]
    public bool inTransition;
    Animator animator;
    WorldMenu worldMenu;
    
    void Start()
    {
        animator = GetComponent<Animator>();
        worldMenu = FindObjectOfType<WorldMenu>();
        inTransition = false;
    }
    
    void Update()
    {
        animator.SetBool("MenuOpen", menuOpen);

        if (!inTransition) {
        
            if (!PauseMenu.paused) 
            {
                // Opening needs movement allowed, but closing must bypass that check because an
                // open menu has turned movement off.
                if (GameManager.allowEntityMovement || menuOpen) 
                {
                    if (worldMenu == null || worldMenu.menuOpen == false)
                    {
                        if (InputController.GetButtonDown("Item")) 
                        {
                            StartCoroutine(OpenMenu(!menuOpen));
                        }
                    }
                }
            }

            // OpenMenu sets inTransition before its first yield, so PauseMenu, reading these flags
            // the same frame, sees the menu open or in transition and does not pause.
            if (menuOpen && InputController.GetButtonDown("Pause")) {
                StartCoroutine(OpenMenu(false));
            }
        }
    }

    public IEnumerator OpenMenu(bool open) {
        inTransition = true;

        if (worldMenu != null & open)
        {
            worldMenu.gameObject.SetActive(false);
        }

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
        // Realtime wait, because timeScale is 0 while the menu is open.
        yield return new WaitForSecondsRealtime(0.5F);
        if (worldMenu != null && open == false)
        {
            worldMenu.gameObject.SetActive(true);
        }
        inTransition = false;
    }

    
}
