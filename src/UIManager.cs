/*
 * Drives the level HUD each frame from static game state: coin count, countdown timer, moon icons,
 * moon total, distance, roulette availability and an optional FPS readout. Start builds one moon
 * icon per level moon and picks the collected-moon theme; Update then swaps each icon's sprite by
 * collection state. PopupMessage uses the message box and PromptNextDialouge, and
 * PowerupGetAnimation shows a powerup icon for two seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class UIManager : MonoBehaviour {
    public SpriteFontDisplay coinCounter;
    public SpriteFontDisplay timer;

    public SpriteFontDisplay fpsCounter;
    /// <summary>
    /// Seconds, in unscaled time, until the FPS text is next refreshed.
    /// </summary>
    float fpsDelay = 0f;

    public SpriteFontDisplay worldName;
    public SpriteFontDisplay levelName;

    public Image messageBox;
    public SpriteFontDisplay dialouge;
    public SpriteFontDisplay advanceDialouge;

    public GameObject moons;
    public Image moonIcon;
    [HideInInspector]
    public ThemeApplier moonCollectedTA = null;

    public Sprite moonUncollectedIcon;
    public List<ThemeApplier> moonCollectedIcons;

    public SpriteFontDisplay totalMoons;
    
    /// <summary>
    /// Set only when Start has built the moon icons; gates the icon update in Update.
    /// </summary>
    bool moonTracker = false;
    public SpriteFontDisplay distanceCounter;

    public Image roulette;
    public Image rouletteItem;
    public SpriteFontDisplay rouletteLabel;
    Roulette rouletteController;

    public GameObject getPowerup;

    private void Start() {
        rouletteController = GetComponent<Roulette>();

        if (moonCollectedIcons.Count > 0)
        {
            // The level's moonColorInt picks which themed collected icon to use, so it must be a
            // valid index into this list.
            moonCollectedTA = moonCollectedIcons[FindObjectOfType<LevelData>().moonColorInt];
        }

        if (moons != null && moonIcon != null && LevelManager.currentLevel != null && LevelManager.moons.Length > 0 && GameManager.gamemode != "reset") {
            moonTracker = true;

            for (int i = 0; i < LevelManager.moons.Length; i++) {
                Image icon = Instantiate(moonIcon);
                icon.transform.SetParent(moons.transform);
                // Lays icons in rows of five, 25 units apart; icon 7 sits at column 2, row 1, so
                // at (-316, 129.675).
                icon.GetComponent<RectTransform>().anchoredPosition = new Vector2(-366f+25f*(i%5), 154.675f-25f*(i/5));
                // SetParent keeps world-space values by default, so the local scale is reset to 1
                // under the new parent.
                icon.GetComponent<RectTransform>().localScale = new Vector3(1,1,1);
                moonIcons.Add(icon);
            }
        }

        // Runs FPSCounter once, 0.01 seconds after Start.
        Invoke("FPSCounter", 0.01f);
    }

    public List<Image> moonIcons = new List<Image>();

    private void FPSCounter()
    {
        Debug.Log(Settings.enableFPSCounter);
        if (fpsCounter != null && !Settings.enableFPSCounter)
        {
            // This destroys only the display component; clearing the field stops Update from
            // writing to it.
            Destroy(fpsCounter);
            fpsCounter = null;
        }
        else
        {
            fpsDelay = 0.0f;
        }
    }

    void Update () {
        if (coinCounter != null) {
            coinCounter.text = "{font=*/Symbolic}c{font=*/Default}" + GameManager.coins;
        }

        if (timer != null) {
            if (GameManager.timer <= 999) {
                // Times up to 999 are rounded up and padded to three digits, so 7.2 shows as 008.
                timer.text = Mathf.Ceil(GameManager.timer).ToString();
                while (timer.text.Length < 3) {
                    timer.text = "0" + timer.text;
                }
            } 
            else {
                timer.text = "---";
                // Larger values show --- and the stored timer is set to 9999.
                GameManager.timer = 9999;
            }
            
            timer.text = "{font=*/Symbolic}t{font=*/Default}" + timer.text;

            if (GameManager.timer < 10) {
                // Under ten seconds the text flashes between two reds in quarter-second steps: at
                // 0.6 s ceil(2.4) is 3, giving Red; at 0.3 s it is 2, giving Red2.
                if (Mathf.Ceil(Time.timeSinceLevelLoad*4) % 3 == 0)
                {
                    timer.text = "{color=*/Red}" + timer.text;
                }
                else {
                    timer.text = "{color=*/Red2}" + timer.text;
                }
            }
        }

        if (moonTracker) {
            // Bounded by both counts, so a mismatch between built icons and the moons array cannot
            // index past either.
            for (int i = 0; i < moonIcons.Count && i < LevelManager.moons.Length; i++) {
                if (LevelManager.moons[i] == 1) {
                    moonIcons[i].sprite = moonCollectedTA.GetThemeSprite();
                }
                else {
                    moonIcons[i].sprite = moonUncollectedIcon;
                }
            }
        }

        if (totalMoons != null) {
            totalMoons.text = LevelManager.totalMoons.ToString();
        }

        if (distanceCounter != null) {
            distanceCounter.text = GameManager.distance + "M";
        }

        if (roulette != null && rouletteItem != null)
        {
            // The roulette is drawn opaque when 50 coins are held or it is already running;
            // otherwise it is faded.
            if (GameManager.coins >= 50 || (rouletteController != null && rouletteController.active))
            {
                roulette.color = new Color32(220, 220, 220, 255); 
                rouletteItem.color = new Color32(255, 255, 225, 255);
            }
            else
            {
                roulette.color = new Color32(220, 220, 220, 80); 
                rouletteItem.color = new Color32(255, 255, 225, 60);
            }
        }
        if (rouletteLabel != null)
        {
            rouletteLabel.gameObject.SetActive(GameManager.coins >= 50);
            if (CheckInputMethod.currentInputMethod == "Controller")
            {
                rouletteLabel.text = "L/R";
            }
            else if (CheckInputMethod.currentInputMethod == "Keyboard")
            {
                rouletteLabel.text = "CTRL";
            }
            else if (CheckInputMethod.currentInputMethod == "Mobile")
            {
                rouletteLabel.text = "TAP!";
            }
            else
            {
                rouletteLabel.text = "ITEM";
            }

            // The label takes the Default2 colour for the first third of each timer second, making
            // it blink.
            if (GameManager.timer - Mathf.Floor(GameManager.timer) < 0.33)
            {
                rouletteLabel.text = "{color=*/Default2}" + rouletteLabel.text;
            }
            rouletteLabel.text = "{align=center}" + rouletteLabel.text;
        }


        if (fpsCounter != null)
        {
            fpsDelay -= Time.unscaledDeltaTime;
            if (fpsDelay <= 0.0f)
            {
                // Estimates FPS from the last frame only, every 0.75 seconds; a 0.016 second frame
                // shows 62.
                fpsCounter.text = "FPS: " + (int)(1f / Time.unscaledDeltaTime);
                fpsDelay = 0.75f;
            }
        }
    }

    /// <summary>
    /// The leading spaces pad each prompt to the 11-character width of PRESS SPACE.
    /// </summary>
    public void PromptNextDialouge()
    {
        if (CheckInputMethod.currentInputMethod == "Controller")
        {
            advanceDialouge.text = "    PRESS A";
        }
        else if (CheckInputMethod.currentInputMethod == "Mobile")
        {
            advanceDialouge.text = "        TAP";
        }
        else
        {
            advanceDialouge.text = "PRESS SPACE";
        }
    }

    public void PowerupGetAnimation(int p)
    {
        if (getPowerup != null)
        {
            GameObject icon = Instantiate(getPowerup);
            icon.GetComponent<RectTransform>().SetParent(GetComponent<RectTransform>());
            icon.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
            StartCoroutine(PowerupGetAnimationCoroutine(p, icon));
        }
    }

    IEnumerator PowerupGetAnimationCoroutine(int p, GameObject icon)
    {
        // p indexes the player prefabs' powerup list; a null entry keeps the template's own
        // sprite.
        GameObject powerup = FindObjectOfType<PlayerPrefabs>().powerups[p];
        if (powerup != null)
        {
            icon.GetComponent<Image>().sprite = powerup.GetComponent<ThemeApplier>().GetThemeSprite(FindObjectOfType<SubareaZone>());
        }

        icon.SetActive(true);
        // Scaled-time wait, so the icon stays up while timeScale is 0.
        yield return new WaitForSeconds(2);

        icon.SetActive(false);
        Destroy(icon);
    }
    
}
