using UnityEngine;

/// <summary>
/// The player's ground and facing state. Grounded is probed below the player every physics step.
/// </summary>
public class PlayerController : MonoBehaviour
{
    // The probe reaches 0.1 below the feet, over nine tenths of the player's width.
    const float GROUND_PROBE = 0.1f;

    [HideInInspector]
    public bool m_Grounded;
    public bool m_FacingRight = true;

    void FixedUpdate()
    {
        Bounds b = GetComponent<BoxCollider2D>().bounds;
        Vector2 feet = new Vector2(b.center.x, b.min.y);
        Vector2 size = new Vector2(b.size.x * 0.9f, 0.01f);
        m_Grounded = Physics2D.BoxCast(feet, size, 0f, Vector2.down, GROUND_PROBE, 1 << LayerMask.NameToLayer("Ground")).collider != null;
    }

    public void Flip()
    {
        m_FacingRight = !m_FacingRight;
        Vector3 scale = transform.localScale;
        scale.x *= -1;
        transform.localScale = scale;
    }
}
