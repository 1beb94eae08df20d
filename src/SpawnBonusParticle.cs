using UnityEngine;

public class SpawnBonusParticle : MonoBehaviour
{
    public GameObject bonusParticle;
    public string bonusText;

    public GameObject Particle()
    {
        // The popup appears one unit above this object.
        var gameObj = Instantiate(bonusParticle, transform.position + Vector3.up, new Quaternion(0, 0, 0, 0));
        EntityController item = GetComponent<EntityController>();
        SpriteFontDisplay font = gameObj.GetComponent<SpriteFontDisplay>();
        if (item != null && font != null)
        {
            // With an EntityController, the text gets a blue colour tag, a literal "t" and the
            // timeDrop value appended.
            bonusText = "{color=*/Blue}t" + bonusText + item.timeDrop.ToString();
        }
        if (font != null)
        {
            font.text = "{align=center}{font=*/Particle}" + bonusText;
        }
        // Letter spacing depends on game style: 3/8 = 0.375 units for SMB and 0.465 otherwise.
        if (font != null)
        {
            if (GameManager.gamestyle == "SMB")
            {
                font.spacing = 3f / 8;
            } else
            {
                font.spacing = 0.465f;
            }
        }
        return gameObj;
    }
}
