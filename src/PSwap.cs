using UnityEngine;

/// <summary>
/// While a P-switch runs, its object shows as its counterpart (coin to brick, brick to coin). A
/// counterpart used up during the P-switch takes the object with it.
/// </summary>
public class PSwap : MonoBehaviour
{
    public GameObject counterpart;
    GameObject swapped;
    bool swapping;

    void Update()
    {
        if (GameManager.pSwitchActive && !swapping)
        {
            swapping = true;
            swapped = Instantiate(counterpart, transform.position, transform.rotation);
            Show(false);
        }
        else if (!GameManager.pSwitchActive && swapping)
        {
            swapping = false;
            if (swapped == null)
            {
                Destroy(gameObject);
                return;
            }
            Destroy(swapped);
            Show(true);
        }
    }

    void Show(bool shown)
    {
        foreach (SpriteRenderer s in GetComponentsInChildren<SpriteRenderer>())
            s.enabled = shown;
        foreach (Collider2D c in GetComponentsInChildren<Collider2D>())
            c.enabled = shown;
    }
}
