/*
 * Each frame sets the shared currentInputMethod from that frame's input. A touch wins first, then
 * a press of joystick buttons 0 to 19, then any other key; a frame with no input keeps the last
 * value.
 */
using UnityEngine;

/// <summary>
/// Tracks the kind of input used last: "Keyboard", "Controller" or "Mobile".
/// </summary>
public class CheckInputMethod : MonoBehaviour
{
    /// <summary>
    /// Set once, from the platform, before any Update runs: "Mobile" on mobile and "Keyboard"
    /// elsewhere.
    /// </summary>
    public static string currentInputMethod = GameManager.platform == GameManager.Platform.Mobile ? "Mobile" : "Keyboard";

    void Update()
    {
        if (Input.touchCount > 0)
        {
            currentInputMethod = "Mobile";
            return;
        }
        for (int i = 0; i < 20; i++)
        {
            if (Input.GetKeyDown("joystick button " + i))
            {
                currentInputMethod = "Controller";
                return;
            }
        }
        if (Input.anyKeyDown)
            currentInputMethod = "Keyboard";
    }
}
