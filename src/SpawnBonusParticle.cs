/*
 * Creates a bonus text particle one unit above this object and fills in its sprite-font text. When
 * an EntityController is present, the entity's time bonus is added.
 */
using UnityEngine;

public class SpawnBonusParticle : MonoBehaviour
{
    public GameObject bonusParticle;
    public string bonusText;

    public GameObject Particle()
    {
        var particle = Instantiate(bonusParticle, transform.position + Vector3.up, new Quaternion(0, 0, 0, 0));
        EntityController entity = GetComponent<EntityController>();
        SpriteFontDisplay display = particle.GetComponent<SpriteFontDisplay>();
        if (entity != null && display != null)
        {
            bonusText = "{color=*/Blue}t" + bonusText + entity.timeDrop.ToString();
        }
        if (display != null)
        {
            display.text = "{align=center}{font=*/Particle}" + bonusText;
        }
        if (display != null)
        {
            if (GameManager.gamestyle == "SMB")
            {
                display.spacing = 3f / 8;
            } else
            {
                display.spacing = 0.465f;
            }
        }
        return particle;
    }
}
