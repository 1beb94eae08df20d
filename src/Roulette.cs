using System.Collections;
using UnityEngine;

/// <summary>
/// The HUD's item roulette. With 50 coins or more, its input (Ctrl, L + R, or a tap) spends the
/// coins, spins, and grants a powerup as LevelManager grants them.
/// </summary>
public class Roulette : MonoBehaviour
{
    // A spin costs 50 coins and lasts 1.2 s, six steps of the roulette block's 0.2 s.
    const int COST = 50;
    const float SPIN_TIME = 1.2f;

    [HideInInspector]
    public bool active;
    int lastTouchCount;

    void Update()
    {
        bool input = Input.GetKeyDown("left ctrl") || Input.GetKeyDown("right ctrl")
            || (Input.GetKey("joystick button 4") && Input.GetKey("joystick button 5") && (Input.GetKeyDown("joystick button 4") || Input.GetKeyDown("joystick button 5")))
            || (CheckInputMethod.currentInputMethod == "Mobile" && Input.touchCount > 0 && lastTouchCount == 0);
        lastTouchCount = Input.touchCount;

        if (input && !active && GameManager.coins >= COST && GameManager.allowEntityMovement && !PauseMenu.paused)
            StartCoroutine(Spin());
    }

    IEnumerator Spin()
    {
        active = true;
        GameManager.coins -= COST;
        AudioManager.instance.PlaySound("Roulette");
        yield return new WaitForSeconds(SPIN_TIME);
        FindObjectOfType<LevelManager>().GrantPowerup();
        active = false;
    }
}
