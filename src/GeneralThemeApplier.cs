/*
 * On Start, swaps the sprite of every SpriteRenderer in the scene that lacks a ThemeApplier, using
 * a catalogue that maps an initial sprite to per-gamestyle replacements.
 */
using UnityEngine;

public class GeneralThemeApplier : MonoBehaviour
{
    public SpriteReplace[] catalouge;

    // Start is called before the first frame update
    void Start()
    {
        ApplyTiles(FindObjectsOfType<SpriteRenderer>());
    }

    public void ApplyTiles(SpriteRenderer[] tiles)
    {
        foreach (SpriteRenderer tile in tiles)
        {
            if (tile.GetComponent<ThemeApplier>() == null)
            {
                foreach (SpriteReplace replace in catalouge)
                {
                    if (replace.initial == tile.sprite)
                    {
                        foreach (Spriteset set in replace.spritesets)
                        {
                            // Matched against GameManager.gamestyle; if several sets match, the
                            // last one wins, and sprites with no match stay as they are.
                            if (set.gameStyle == GameManager.gamestyle)
                            {
                                tile.sprite = set.sprite;
                            }
                        }
                    }
                }
            }
        }
    }
}
