/*
 * Static map decoration tied to level progress. On Start it shifts its depth by its height and
 * destroys itself when any listed level is in the status its list names, or when a moon blocker
 * level is neither Locked nor ReqMoons. It then strips gameplay components from itself and its
 * children so nothing moves or reacts. Themes are applied by a coroutine that waits for the root
 * ThemeApplier's zone.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LevelDiorama : MonoBehaviour
{
    [Tooltip("Levels which will deactivate this object when locked.")]
    public string[] lockedDeactivators;
    [Tooltip("Levels which will deactivate this object when locked OR incomplete.")]
    public string[] incompleteDeactivators;
    public string[] moonDeactivators;
    [Tooltip("Levels which will deactivate this object when unlocked OR cleared.")]
    public string[] unlockedDeactivators;
    [Tooltip("Levels which will deactivate this object when clear.")]
    public string[] clearedDeactivators;
    [Tooltip("Levels which will deactivate this object when used. For toad houses.")]
    public string[] usedDeactivators;

    public string[] moonBlockers;

    /// <summary>
    /// Destroy is deferred to the end of the frame, so every check and DisableChildren still run
    /// after a match. The depth shift adds one hundredth of y to z: at y = 5 the object moves 0.05
    /// further along z.
    /// </summary>
    void Start() {
        // have things closer to foreground be visually higher, while not changing actual collision layers
        transform.position = new Vector3(transform.position.x, transform.position.y, transform.position.z + (transform.position.y * 0.01f));

        CheckDeactivator(lockedDeactivators, Level.Status.Locked);
        // Passing the incomplete list twice makes it match Locked or Incomplete; the unlocked list
        // is passed twice below for Incomplete or Clear.
        CheckDeactivator(incompleteDeactivators, Level.Status.Locked);
        CheckDeactivator(incompleteDeactivators, Level.Status.Incomplete);
        CheckDeactivator(moonDeactivators, Level.Status.ReqMoons);
        CheckDeactivator(unlockedDeactivators, Level.Status.Incomplete);
        CheckDeactivator(unlockedDeactivators, Level.Status.Clear);
        CheckDeactivator(clearedDeactivators, Level.Status.Clear);
        CheckDeactivator(usedDeactivators, Level.Status.Used);

        MoonBlockers(moonBlockers);

        DisableChildren();
    }

    /// <summary>
    /// Each id is looked up by linear search over LevelManager.levels, taking the first level with
    /// that id; ids with no matching level are skipped.
    /// </summary>
    void CheckDeactivator(string[] levelIds, Level.Status status) {
        foreach (string id in levelIds) {
            Level queriedLevel = null;
            foreach (Level level in LevelManager.levels) {
                if (level.id == id) {
                    queriedLevel = level;
                    break;
                }
            }

            if (queriedLevel != null && queriedLevel.status == status) {
                Destroy(gameObject);
            }
        }
    }

    void MoonBlockers(string[] levelIds) {
        foreach (string id in levelIds) {
            Level queriedLevel = null;
            foreach (Level level in LevelManager.levels) {
                if (level.id == id) {
                    queriedLevel = level;
                    break;
                }
            }

            // Any status other than Locked or ReqMoons removes the object, so a blocker disappears
            // once its level is reachable.
            if (queriedLevel != null && queriedLevel.status != Level.Status.Locked && queriedLevel.status != Level.Status.ReqMoons) {
                Destroy(gameObject);
            }
        }

        // The theme coroutine is started here, after the loop, whatever the list holds.
        StartCoroutine(ApplyThemes());
    }

    /// <summary>
    /// GetComponentsInChildren includes this object itself, so its own controllers and bodies are
    /// removed too, leaving only visuals.
    /// </summary>
    void DisableChildren() {
        foreach (EntityController entity in GetComponentsInChildren<EntityController>()) {
            Destroy(entity);
        }
        foreach (CollectableController collectable in GetComponentsInChildren<CollectableController>()) {
            Destroy(collectable);
        }
        foreach (BlockController block in GetComponentsInChildren<BlockController>()) {
            Destroy(block);
        }
        foreach (Rigidbody2D body in GetComponentsInChildren<Rigidbody2D>()) {
            Destroy(body);
        }
    }

    IEnumerator ApplyThemes() {
        ThemeApplier themeApplier = GetComponent<ThemeApplier>();
        if (themeApplier == null) {
            yield break;
        }

        // Only the root's zone is awaited; once it is set, it is pushed to every ThemeApplier in
        // the hierarchy, the root included.
        yield return new WaitUntil(() => themeApplier.thisZone != null);

        foreach (ThemeApplier applier in GetComponentsInChildren<ThemeApplier>()) {
            applier.ApplyTheme(themeApplier.thisZone);
        }
    }
}
