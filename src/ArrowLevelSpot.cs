/*
 * Sets this map spot's look from the world's bonus level. A missing or locked bonus uses the first
 * theme entry and an arrow glyph. An unlocked one uses the second entry and a glyph for its type,
 * and spawns the matching toad house above the spot.
 */
using UnityEngine;

public class ArrowLevelSpot : MonoBehaviour
{
    [HideInInspector] public LevelManager.BonusLevel bonusLevel;
    [HideInInspector] public string formattedName;

    public ThemeApplier[] sprites;
    public GameObject[] toadHousePrefabs;
    protected void Start()
    {
        bonusLevel = LevelManager.GetWorldBonusLevel();

        SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
        Animator animator = GetComponent<Animator>();

        if (bonusLevel == null || !bonusLevel.unlocked)
        {
            spriteRenderer.sprite = sprites[0].GetThemeSprite();
            animator.runtimeAnimatorController = sprites[0].GetThemeAnimation();
            formattedName = "{font=*/Symbolic}>";
        }
        else
        {
            spriteRenderer.sprite = sprites[1].GetThemeSprite();
            animator.runtimeAnimatorController = sprites[1].GetThemeAnimation();

            // The prefab index follows the order Mini, Mushroom, OneUp, Blade. Any other type
            // keeps index 0, the Mini prefab, and leaves formattedName unchanged.
            int i = 0;
            switch (bonusLevel.type)
            {
                case ToadHouseController.Type.Mini:
                    i = 0;
                    formattedName = "{font=*/Symbolic}m";
                    break;
                case ToadHouseController.Type.Mushroom:
                    i = 1;
                    formattedName = "{font=*/Symbolic}M";
                    break;
                case ToadHouseController.Type.OneUp:
                    i = 2;
                    formattedName = "{font=*/Symbolic}1";
                    break;
                case ToadHouseController.Type.Blade:
                    i = 3;
                    formattedName = "{font=*/Symbolic}B";
                    break;
            }

            // Spawned two world units above the spot, with the spot's rotation.
            Instantiate(toadHousePrefabs[i], transform.position + Vector3.up * 2f, transform.rotation);
        }

    }
}
