using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The bonus house's balloon game. A popped balloon of type 0 or more pays that powerup into the
/// stock; a negative type releases the house's prize, references[0].
/// </summary>
public class ToadHouseController : MonoBehaviour
{
    public enum Type { Mushroom, OneUp, Blade, Mini }

    public static ToadHouseController instance;
    public List<GameObject> references;

    void Awake()
    {
        instance = this;
    }

    public void BalloonPopped(MinigameBalloon balloon)
    {
        if (balloon.type >= 0)
        {
            // Stocked up to the stack cap, as LevelManager grants them.
            if (GameManager.powerupsHeld[balloon.type] < GameManager.maxPowerupsStack)
            {
                AudioManager.instance.PlaySound("1up");
                GameManager.powerupsHeld[balloon.type]++;
                FindObjectOfType<UIManager>().PowerupGetAnimation(balloon.type);
            }
        }
        else
        {
            Instantiate(references[0], balloon.transform.position, Quaternion.identity);
        }
        Destroy(balloon.gameObject);
    }
}
