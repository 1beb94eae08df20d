using UnityEngine;

/// <summary>
/// Infinite mode's high scores, one PlayerPrefs key per stage: "RTI/highscore" + stage.
/// </summary>
public class RTIManager : MonoBehaviour
{
    public const int STAGE_COUNT = 1;
    public static int thisHighScore;
    static int currentStage;

    //The stage this scene plays, from 0 to STAGE_COUNT - 1
    [SerializeField] int stage;

    void Awake()
    {
        currentStage = stage;
        thisHighScore = PlayerPrefs.GetInt("RTI/highscore" + currentStage, 0);
    }

    public static void UpdateHighScore(int score)
    {
        thisHighScore = score;
        PlayerPrefs.SetInt("RTI/highscore" + currentStage, score);
    }
}
