using UnityEngine;

/// <summary>
/// Gives its object the sprite and animation of the current game style and area theme. An empty
/// theme matches any area; the "Ground" set is the fallback.
/// </summary>
public class ThemeApplier : MonoBehaviour
{
    public Spriteset[] spritesets;
    [HideInInspector]
    public SubareaZone thisZone;
    protected bool triggered;

    protected virtual void Start()
    {
        SubareaZone zone = FindObjectOfType<SubareaZone>();
        if (zone != null)
            ApplyTheme(zone);
    }

    public virtual void ApplyTheme(SubareaZone zone)
    {
        thisZone = zone;
        // With no set for this style and theme the object keeps the art it has.
        Spriteset s = GetSpriteset(Theme(zone));
        if (s == null)
            return;
        SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
        if (spriteRenderer != null)
            spriteRenderer.sprite = s.sprite;
        Animator animator = GetComponent<Animator>();
        if (animator != null)
            animator.runtimeAnimatorController = s.animation;
    }

    Spriteset GetSpriteset(string theme)
    {
        foreach (Spriteset s in spritesets)
        {
            if (s.gameStyle == GameManager.gamestyle && (s.theme == theme || s.theme == ""))
                return s;
        }
        foreach (Spriteset s in spritesets)
        {
            if (s.gameStyle == GameManager.gamestyle && s.theme == "Ground")
                return s;
        }
        return null;
    }

    // With no zone the "Ground" theme applies.
    static string Theme(SubareaZone zone)
    {
        return zone != null ? zone.theme : "Ground";
    }

    SubareaZone CurrentZone()
    {
        return thisZone != null ? thisZone : FindObjectOfType<SubareaZone>();
    }

    public Sprite GetThemeSprite()
    {
        return GetThemeSprite(CurrentZone());
    }

    public Sprite GetThemeSprite(SubareaZone zone)
    {
        return GetThemeSprite(Theme(zone));
    }

    public Sprite GetThemeSprite(string theme)
    {
        Spriteset s = GetSpriteset(theme);
        return s != null ? s.sprite : null;
    }

    public RuntimeAnimatorController GetThemeAnimation()
    {
        return GetThemeAnimation(CurrentZone());
    }

    public RuntimeAnimatorController GetThemeAnimation(SubareaZone zone)
    {
        return GetThemeAnimation(Theme(zone));
    }

    public RuntimeAnimatorController GetThemeAnimation(string theme)
    {
        Spriteset s = GetSpriteset(theme);
        return s != null ? s.animation : null;
    }
}
