using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Level goal. Its behaviour depends on type: flagpole flags, a wand that launches and spins, or a
/// card that cycles faces.
/// </summary>
public class Goal : MonoBehaviour
{
    public enum GoalType
    {
        Flagpole,
        ClassicFlagpole,
        Object,
        Wand,
        Card
    }

    public GoalType type;
    public bool secret;
    public GameObject flag;
    public GameObject playerFlag;
    public GameObject castleFront;
    public GameObject castleFlag;
    public List<ThemeApplier> themeAppliers;
    private List<Sprite> sprites;
    private List<RuntimeAnimatorController> animations;
    [HideInInspector]
    public bool spinning;
    private float cycleTime;

    // Start is called before the first frame update
    void Start()
    {
        spinning = false;

        sprites = new List<Sprite>();
        animations = new List<RuntimeAnimatorController>();
        foreach (ThemeApplier applier in themeAppliers)
        {
            // One sprite and animation per ThemeApplier, themed by the first SubareaZone found.
            sprites.Add(applier.GetThemeSprite(FindObjectOfType<SubareaZone>()));
            animations.Add(applier.GetThemeAnimation(FindObjectOfType<SubareaZone>()));
        }

        if (flag != null && GameManager.gamestyle == "SMAS")
        {
            // In the SMAS style the flag starts at the top and the player flag at the bottom.
            flag.transform.localPosition = new Vector3(0.5f, 4f, 0f);
            if (playerFlag != null)
            {
                playerFlag.transform.localPosition = new Vector3(0.5f, -4f, 0f);
            }
        }
        if (castleFront != null)
        {
            castleFront.GetComponent<SpriteRenderer>().enabled = false;
        }
        if (castleFlag != null)
        {
            castleFlag.SetActive(false);
        }
        if (type == GoalType.Wand)
        {
            // Detaching keeps the wand where it is in the world. It then launches upward and
            // spins until it lands.
            gameObject.transform.SetParent(null, true);
            GetComponent<Rigidbody2D>().velocity = new Vector2(0, 20f);
            spinning = true;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (castleFlag != null && castleFlag.activeSelf)
        {
            if (castleFlag.transform.localPosition.y < 3f)
            {
                // Rises 4 units per second in world space until local y reaches 3, then snaps to
                // exactly 3.
                castleFlag.transform.position += Vector3.up * Time.deltaTime * 4f;
            }
            else
            {
                castleFlag.transform.localPosition = Vector3.up * 3f;
            }
        }
        else if (type == GoalType.Card && flag != null && !spinning)
        {
            cycleTime += Time.deltaTime;
            // cycleTime stays in [0, 0.8), so the index runs 0 to 3 with each face shown for 0.2 s.
            // At least 4 sprites are needed.
            cycleTime %= 0.8f;
            flag.GetComponent<SpriteRenderer>().sprite = sprites[(int)(cycleTime * 5f)];
        }
        else if (type == GoalType.Wand)
        {
            // The wand only moves vertically.
            GetComponent<Rigidbody2D>().velocity = new Vector2(0, GetComponent<Rigidbody2D>().velocity.y);
            if (spinning)
            {
                transform.Rotate(0f, 0f, 2000f * Time.deltaTime);
            }
            else
            {
                transform.rotation = Quaternion.Euler(0f, 0f, -90);
            }
        }
    }

    private void OnCollisionEnter2D(Collision2D other)
    {
        // Only while falling, so contact on the way up keeps it spinning. The relative velocity is
        // taken before the contact is resolved; the body's own velocity is already stopped here.
        if (other.gameObject.layer == 6 && other.relativeVelocity.y > 0)
        {
            spinning = false;
        }
    }

    public void Hit()
    {
        if (type == GoalType.Card)
        {
            spinning = true;

            // Uses the same index as the face on show, so the card animates the face it was hit
            // on.
            flag.GetComponent<Animator>().runtimeAnimatorController = animations[(int)(cycleTime * 5f)];
            flag.GetComponent<Rigidbody2D>().velocity = Vector2.up * 10f;
        }
    }
}
