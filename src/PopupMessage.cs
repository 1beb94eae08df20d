/*
 * Shows a sequence of dialogue lines in the UI message box, blocking entity movement until the
 * player dismisses the last one. Each line waits one second, shows an input-specific prompt, then
 * waits for a confirm press or, on mobile, any touch.
 */
using UnityEngine;
using System.Collections;

public class PopupMessage : MonoBehaviour
{
    public static bool showedTemplePopup = false;
    
    public void NewPopup(string s, float waitTime = 0) {
        this.NewPopup(new string[]{s}, waitTime);
    }
    public void NewPopup(string[] messages, float waitTime = 0) {
        StartCoroutine(Popup(messages, waitTime));
    }

    IEnumerator Popup (string[] messages, float waitTime)
	{
		UIManager ui = FindObjectOfType<UIManager> ();
        GameManager.allowEntityMovement = false;

        yield return new WaitForSeconds (waitTime);
        ui.messageBox.enabled = true;

        foreach (string s in messages)
        {
            ui.dialouge.text = s;

            // The one-second delay means a press cannot skip a line before its prompt appears.
            yield return new WaitForSeconds (1f);

            ui.PromptNextDialouge();

            yield return new WaitUntil (() => Input.GetButtonDown("Start Game") || InputController.GetButtonDown("Jump") || InputController.GetButtonDown("Fire1") || InputController.GetButtonDown("Pause") || (CheckInputMethod.currentInputMethod == "Mobile" && Input.touchCount > 0));
            ui.advanceDialouge.text = "";
        }

        ui.dialouge.text = "";
        ui.messageBox.enabled = false;

		yield return new WaitForSeconds (0.1f);
        GameManager.allowEntityMovement = true;
    }
}
