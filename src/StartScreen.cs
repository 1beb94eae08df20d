/*
 * Waits for a start input and fades to nextScene, wording the prompt for the current input method.
 * The start input is either the Start Game button or controller buttons 4 and 5 held together.
 */
using UnityEngine;
using UnityEngine.UI;

public class StartScreen : MonoBehaviour
{
    public string nextScene;
    public Button startButton;
    public Text startText;
    public GameObject quitGame;

    void Start()
    {
        gameObject.SetActive(true);
        // The quit button is kept only on the desktop (Download) platform.
        if (GameManager.platform != GameManager.Platform.Download)
        {
            Destroy(quitGame);
        }
    }

    void Update()
    {
        // The prompt and the start input are both handled only when startText is assigned.
        if (startText != null)
        {
            if (CheckInputMethod.currentInputMethod == "Controller")
            {
                startText.text = "PRESS L + R TO START";
            }
            else
            {
                startText.text = "PRESS SPACE TO START";
            }
            if (Input.GetButtonDown("Start Game") ||
               (Input.GetKey("joystick button " + 4.ToString()) && Input.GetKey("joystick button " + 5.ToString())))
            {
                // A start button that exists but is inactive or disabled blocks starting.
                if (startButton == null || startButton.isActiveAndEnabled)
                {
                    StartGame();
                }
            }
        }
    }

    public void StartGame()
    {
        FindObjectOfType<SceneFader>().FadeTo(nextScene);
    }
}
