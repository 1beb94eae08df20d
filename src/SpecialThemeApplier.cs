/*
 * Re-themes every SpriteRenderer under this object, inactive ones included. Each renderer's
 * current sprite is looked up in catalouge, and the Spriteset for the active game style and
 * subarea theme is swapped in. triggered serves as a per-renderer "swapped" flag set by
 * SwapSprites, and it is cleared again after each pass.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpecialThemeApplier : ThemeApplier
{
    public SpriteReplace[] catalouge;
    private List<SpriteRenderer> spriteRenderers;

    protected override void Start()
    {
        spriteRenderers = new List<SpriteRenderer>();
        foreach (SpriteRenderer sr in GetComponentsInChildren<SpriteRenderer>(true))
        {
            spriteRenderers.Add(sr);
        }
        SubareaZone activeTheme = FindObjectOfType<SubareaZone>();
        if (activeTheme != null)
        {
            ApplyTheme(activeTheme);
            // Clearing triggered after the first pass keeps a later ApplyTheme from being stopped
            // by its early return.
            triggered = false;
        }
    }

    public override void ApplyTheme(SubareaZone subarea)
    {
        if (triggered || subarea == thisZone) return;
        thisZone = subarea;
        foreach (SpriteRenderer spriteRenderer in spriteRenderers)
        {
            foreach (SpriteReplace replace in catalouge)
            {
                // Matching uses the renderer's current sprite, so a renderer already swapped to a
                // sprite that is no initial is not matched again.
                if (replace.initial == spriteRenderer.sprite)
                {
                    triggered = false;
                    foreach (Spriteset set in replace.spritesets)
                    {
                        if (set.gameStyle == GameManager.gamestyle)
                        {
                            if (set.theme == subarea.theme || set.theme == "")
                            {
                                SwapSprites(spriteRenderer, set); break;
                            }
                        }
                    }
                    // With no set for this theme, a "Ground" or theme-less set of the same style
                    // is the fallback.
                    if (!triggered)
                    {
                        foreach (Spriteset set in replace.spritesets)
                        {
                            if (set.gameStyle == GameManager.gamestyle)
                            {
                                if (set.theme == "Ground" || set.theme == "")
                                {
                                    SwapSprites(spriteRenderer, set); break;
                                }
                            }
                        }
                    }
                    // Only the first catalogue entry matching a renderer is used.
                    break;
                }
            }
        }
        triggered = false;
    }

    protected void SwapSprites(SpriteRenderer spriteRenderer, Spriteset s)
    {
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
