using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Gives each child renderer a sprite and animation from the catalogue entry whose initial sprite
/// it shows, chosen by game style and area theme.
/// </summary>
public class SpecialThemeApplier : ThemeApplier
{
    public SpriteReplace[] catalouge;
    private List<SpriteRenderer> spriteRenderers;

    protected override void Start()
    {
        spriteRenderers = new List<SpriteRenderer>();
        // Inactive children are included. The list is built once, so renderers added later are not
        // themed.
        SpriteRenderer[] spriteRendererz = GetComponentsInChildren<SpriteRenderer>(true);
        foreach (SpriteRenderer sr in spriteRendererz)
        {
            spriteRenderers.Add(sr);
        }
        SubareaZone activeTheme = FindObjectOfType<SubareaZone>();
        if (activeTheme != null)
        {
            ApplyTheme(activeTheme);
            triggered = false;
        }
    }

    public override void ApplyTheme(SubareaZone subarea)
    {
        // A second call for the zone already applied is ignored. thisZone is set before the swaps
        // run.
        if (triggered || subarea == thisZone) return;
        thisZone = subarea;
        foreach (SpriteRenderer e in spriteRenderers)
        {
            foreach (SpriteReplace c in catalouge)
            {
                // Only the first catalogue entry whose initial matches the renderer's current
                // sprite is used.
                if (c.initial == e.sprite)
                {
                    triggered = false;
                    foreach (Spriteset s in c.spritesets)
                    {
                        if (s.gameStyle == GameManager.gamestyle)
                        {
                            // An empty theme matches any area, and the first match in array order
                            // wins.
                            if (s.theme == subarea.theme || s.theme == "")
                            {
                                SwapSprites(e, s); break;
                            }
                        }
                    }
                    // If no set fits this theme, the Ground set or an any-theme set for this game
                    // style is tried next.
                    if (!triggered)
                    {
                        foreach (Spriteset s in c.spritesets)
                        {
                            if (s.gameStyle == GameManager.gamestyle)
                            {
                                if (s.theme == "Ground" || s.theme == "")
                                {
                                    SwapSprites(e, s); break;
                                }
                            }
                        }
                    }
                    break;
                }
            }
        }
        triggered = false;
    }

    protected void SwapSprites(SpriteRenderer spriteRenderer, Spriteset s)
    {
        // triggered marks that this renderer was swapped. ApplyTheme clears it per renderer and at
        // the end.
        triggered = true;
        if (spriteRenderer != null)
        {
            spriteRenderer.sprite = s.sprite;
        }
        Animator animator = spriteRenderer.GetComponent<Animator>();
        if (animator != null)
        {
            animator.runtimeAnimatorController = s.animation;
        }
    }
}
