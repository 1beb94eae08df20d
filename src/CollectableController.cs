/*
 * One component handles several pickup kinds, chosen by the collectableName string, and data[0]
 * holds a number whose meaning depends on the kind: coin value, seconds added, or moon index.
 * Start hides power moons that are already collected. Update keeps animator parameters and P-coin
 * visibility in step with global state. CheckCollected, called from collisions or from outside,
 * awards a pickup once, guarded by the collected flag. Red coins linked to a
 * CollectionTimerManager through reference show a numbered particle; every other case goes to a
 * per-kind branch that destroys the object at once or through the timed DestroyAfterTime
 * coroutine.
 */
using System.Collections;
using UnityEngine;

public class CollectableController : MonoBehaviour
{
    public string collectableName;
    public float[] data;
    public GameObject reference;

    private LevelData levelData;
    private SpriteRenderer spriteRenderer;
    private Collider2D collider2D_;
    private Animator animator;
    private bool collected;

    private void Start()
    {
        animator = GetComponent<Animator>();
        levelData = FindObjectOfType<LevelData>();
        spriteRenderer = GetComponent<SpriteRenderer>();
        collider2D_ = GetComponent<Collider2D>();
        collected = false;

        // A moon whose slot in LevelManager.moons is already 1 is replaced by a copy of reference
        // under the same parent, and its animator, collider and renderer are removed so it cannot
        // be collected again; the bounds test keeps data[0] inside the array.
        if (collectableName == "PowerMoon" && LevelManager.currentLevel != null && data[0] < LevelManager.moons.Length && LevelManager.moons[(int) data[0]] == 1)
        {
            Instantiate(reference, transform.position, transform.rotation).transform.SetParent(transform.parent);
            Destroy(animator);
            Destroy(collider2D_);
            Destroy(spriteRenderer);
        }
    }
    void Update()
    {
        if (collectableName == "PCoin")
        {
            // P coins can be seen and touched only while the P-switch flag is set, and this is
            // checked again every frame.
            spriteRenderer.enabled = GameManager.pSwitchActive;
            collider2D_.enabled = GameManager.pSwitchActive;
        }
        else if (collectableName == "BigCoin" || collectableName == "Timer")
        {
            if (animator != null && animator.runtimeAnimatorController != null)
            {
                // The value goes to the animator as an integer, so a data[0] of 10.0 sets "Value"
                // to 10.
                animator.SetInteger("Value", (int)data[0]);
            }
        }
        else if (collectableName == "PowerMoon")
        {
            if (animator != null)
            {
                animator.SetInteger("Color", levelData.moonColorInt);
            }
        }
    }

    void OnCollisionEnter2D(Collision2D collider)
    {
        CheckCollected(collider.gameObject);
    }

    public void CheckCollected(GameObject o)
    {
        // collected is set before any reward is given, so further collisions with this object
        // award nothing more.
        if (!collected)
        {
            // This red-coin path needs reference to carry a manager whose particle has a
            // SpriteFontDisplay; without one, a red coin falls through to the plain coin branch
            // below.
            if (reference != null)
            {
                CollectionTimerManager manager = reference.GetComponent<CollectionTimerManager>();
                if (manager != null)
                {
                    if (manager.particle.GetComponent<SpriteFontDisplay>() != null)
                    {
                        if (collectableName == "RedCoin")
                        {
                            if (o.tag == "Player" || o.tag == "KO")
                            {
                                collected = true;
                                SpriteFontDisplay display = Instantiate(manager.particle, transform.position, transform.rotation).GetComponent<SpriteFontDisplay>();
                                // The number shown is the manager's count of destroyed facets plus
                                // one, so with two facets already destroyed it shows 3.
                                display.text = "{align=center}{color=*/Red}" + (manager.GetCollectedFacetCount() + 1).ToString();
                                GameManager.coins++;
                                // With five facets, a shown count of 4 plays "Collect4" and a
                                // count of 5 reaches facets.Length and plays "CollectAll5".
                                if (manager.GetCollectedFacetCount() + 1 < manager.facets.Length)
                                {
                                    AudioManager.instance.PlaySound("Collect" + (manager.GetCollectedFacetCount() + 1).ToString());
                                }
                                else
                                {
                                    AudioManager.instance.PlaySound("CollectAll" + (manager.GetCollectedFacetCount() + 1).ToString());
                                }
                                // Returning here skips the plain coin branch, so the red coin is
                                // counted only once.
                                Destroy(gameObject);
                                return;
                            }
                        }
                    }
                }
            }

            if (collectableName == "Coin" || collectableName == "PCoin" || collectableName == "RedCoin")
            {
                // Coins also react to objects tagged "KO"; the kinds further down react only to
                // "Player".
                if (o.tag == "Player" || o.tag == "KO")
                {
                    collected = true;
                    GameManager.coins++;
                    AudioManager.instance.PlaySound("Coin");
                    Destroy(gameObject);
                    return;
                }
            }
            else if (collectableName == "BigCoin")
            {
                if (o.tag == "Player" || o.tag == "KO")
                {
                    collected = true;
                    // Awards data[0] coins spread over time instead of all at once. The game manager
                    // runs it, so it goes on after this object is destroyed.
                    GameManager.instance.StartCoroutine(GiveCoins((int)data[0]));
                    AudioManager.instance.PlaySound("BigCoin");
                    animator.SetTrigger("Collect");
                    // Detaching from the parent lets the upward pop play in world space instead of
                    // following the parent.
                    transform.SetParent(null);
                    Rigidbody2D rb = GetComponent<Rigidbody2D>();
                    rb.gravityScale = 7.5f;
                    rb.AddForce(Vector2.up * 20.0f, ForceMode2D.Impulse);
                    // The collider goes at once, the renderer and animator after 0.5 s, and the
                    // object after 1 s in total.
                    StartCoroutine(DestroyAfterTime(0.5f));
                    return;
                }
            }
            else if (collectableName == "Timer")
            {
                if (o.tag == "Player")
                {
                    collected = true;
                    AudioManager.instance.PlaySound("Timer");
                    // data[0] seconds are added to the global timer and shown in the particle as
                    // "t" followed by the value.
                    GameManager.timer += data[0];
                    SpawnBonusParticle spawner = GetComponent<SpawnBonusParticle>();
                    spawner.bonusText = "{color=*/Blue}{align=center}{font=*/Particle}t" + data[0].ToString();
                    spawner.Particle();
                    // Without a usable animator controller, the timer is removed at once, with
                    // both delays set to zero.
                    if (animator != null && animator.runtimeAnimatorController != null)
                    {
                        animator.SetTrigger("Collect");
                        transform.SetParent(null);
                        StartCoroutine(DestroyAfterTime(0.65f));
                    }
                    else
                    {
                        StartCoroutine(DestroyAfterTime(0.0f));
                    }
                    return;
                }
            }
            else if (collectableName == "Note")
            {
                if (o.tag == "Player")
                {
                    collected = true;

                    // Pitches come from the last manager found that has a non-empty pitch list;
                    // the shared static count chooses the note, so the first note after a
                    // challenge starts plays pitches[0], the next pitches[1], and so on.
                    CollectionTimerManager[] managers = FindObjectsOfType<CollectionTimerManager>();
                    string[] pitches = null;
                    foreach (CollectionTimerManager manager in managers)
                    {
                        if (manager.pitches.Length > 0)
                        {
                            pitches = manager.pitches;
                        }
                    }
                    if (pitches != null)
                    {
                        AudioManager.instance.PlaySound("Note", Music.stringToPitchShift(pitches[CollectionTimerManager.count]));
                    }
                    CollectionTimerManager.count++;
                    
                    Destroy(gameObject);
                    return;
                }
            }
            else if (collectableName == "PowerMoon")
            {
                if (o.tag == "Player")
                {
                    collected = true;
                    StartCoroutine(MoonCollect(o));
                    return;
                }
            }
        }
    }
    
    /// <summary>
    /// The collider and any MovingObjects are removed first, so the moon cannot be touched again
    /// and stays still while it rises.
    /// </summary>
    IEnumerator MoonCollect(GameObject o)
    {
        Destroy(GetComponent<Collider2D>());
        if (GetComponent<MovingObjects>() != null)
        {
            Destroy(GetComponent<MovingObjects>());
        }

        // In "infinity" mode a moon is also worth 50 coins and shows its bonus particle.
        if (GameManager.gamemode == "infinity")
        {
            GameManager.coins += 50;
            GetComponent<SpawnBonusParticle>().Particle();
        }

        bool clear = false;
        // The moon's slot is marked as collected. In "temple" mode the player's moon and powerup
        // state is refreshed, and if every entry of the current level's moons is true, the level
        // is marked Clear and the clear sequence runs instead.
        if (LevelManager.currentLevel != null && data[0] < LevelManager.moons.Length)
        {
            LevelManager.moons[(int)data[0]] = 1;
            if (GameManager.gamemode == "temple")
            {
                FindObjectOfType<PlayerBehavior>().UpdateMoons();
                FindObjectOfType<PlayerBehavior>().StoreCurrentPowerup();
                bool moonsCleared = true;
                foreach (bool marked in LevelManager.currentLevel.moons)
                {
                    moonsCleared &= marked;
                }
                if (moonsCleared)
                {
                    clear = true;
                    LevelManager.currentLevel.status = Level.Status.Clear;
                }
            }
        }

        if (!clear)
        {
            animator.SetTrigger("Collect");

            AudioManager.instance.Fade(-9999);
            AudioManager.instance.PlaySound("MoonCollect");
            // data[0] becomes the per-step rise: it starts at 0.2 and drops by 0.011 every 0.02 s
            // until it is no longer above -0.05, which takes 23 steps, so the moon climbs about
            // 1.9 units and then dips about 0.1.
            data[0] = 0.2f;
            while (data[0] > -0.05f)
            {
                transform.position += data[0] * Vector3.up;
                yield return new WaitForSeconds(0.02f);
                data[0] -= 0.011f;
            }

            // With t = 2.5 the renderer goes after 2.5 s and the object after 5 s, while the
            // coroutine here waits only 0.5 s before its last fade call.
            StartCoroutine(DestroyAfterTime(2.5f));
            yield return new WaitForSeconds(0.5f);
            AudioManager.instance.Fade(1);
        }
        else
        {
            // For a temple clear, the moon stays hidden for 1.5 s while the player's TempleClear
            // runs, then reappears 0.75 units above a big player or 0.5 above a small one and
            // repeats the rise with the animation slowed to 0.74.
            PlayerBehavior player = o.GetComponent<PlayerBehavior>();
            if (player != null)
            {
                StartCoroutine(player.TempleClear());
            }

            spriteRenderer.enabled = false;
            yield return new WaitForSeconds(1.5f);

            transform.position = o.transform.position + Vector3.up * (Utils.isBig(player.powerup) ? 0.75f : 0.5f);
            spriteRenderer.enabled = true;
            animator.SetTrigger("Collect");
            animator.speed = 0.74f;
            data[0] = 0.2f;
            while (data[0] > -0.05f)
            {
                transform.position += data[0] * Vector3.up;
                yield return new WaitForSeconds(0.02f);
                data[0] -= 0.011f;
            }
        }
    }

    /// <summary>
    /// Adds one coin per 0.01 s wait, so c = 30 adds 30 coins over at least 0.3 s; c of zero or
    /// less adds none.
    /// </summary>
    private IEnumerator GiveCoins(int c)
    {
        for (int i = 0; i < c; i++)
        {
            GameManager.coins++;
            yield return new WaitForSeconds(0.01f);
        }
        yield return new WaitForSeconds(0.01f);
    }

    /// <summary>
    /// The collider goes at once, the animator and sprite renderer after t, and the object after a
    /// second t, so it is gone after 2t.
    /// </summary>
    IEnumerator DestroyAfterTime(float t)
    {
        Destroy(GetComponent<Collider2D>());
        yield return new WaitForSeconds(t);
        if (animator != null)
        {
            Destroy(animator);
        }
        Destroy(GetComponent<SpriteRenderer>());
        yield return new WaitForSeconds(t);
        Destroy(gameObject);
    }
}
