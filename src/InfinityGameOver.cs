/*
 * Drives the end-of-run screen. Activate compares GameManager.distance with the stored best,
 * records a new best through RTIManager, fills in both score texts and shows the banner only when
 * the score was beaten. While the object is active, Update cycles the banner's colour.
 */
using UnityEngine;

public class InfinityGameOver : MonoBehaviour
{
    public SpriteFontDisplay score;
    public SpriteFontDisplay highScore;
    public SpriteFontDisplay newHighScore;

    private void Update()
    {
        // Steps through three colours eight times per second. At 0.3 s, floor(2.4) = 2 gives
        // Orange.
        int t = (int)(Mathf.Floor(Time.timeSinceLevelLoad*8) % 3);
        switch (t)
        {
            case 1:
                newHighScore.text = "{color=*/Red}";
                break;

            case 2:
                newHighScore.text = "{color=*/Orange}";
                break;

            default:
                newHighScore.text = "{color=*/Yellow}";
                break;
        }
        newHighScore.text += "NEW HIGH SCORE!";
    }

    public void Activate()
    {
        // Uses a strict comparison, so equalling the best score does not count as new.
        bool isNewHighScore = GameManager.distance > RTIManager.thisHighScore;
        if (isNewHighScore)
            RTIManager.UpdateHighScore(GameManager.distance);

        gameObject.SetActive(true);
        score.text = "SCORE: " + GameManager.distance;
        highScore.text = "HIGH SCORE: " + RTIManager.thisHighScore;
        newHighScore.gameObject.SetActive(isNewHighScore);
    }
}
