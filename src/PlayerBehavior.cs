using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The player: its powerup, mount and star power, and the hits it takes. The ground and facing
/// state is the PlayerController's; the prefabs it hands out are the PlayerPrefabs'.
/// </summary>
public class PlayerBehavior : MonoBehaviour
{
    // Star power lasts 10 s. After a hit the player is safe for 2 s. A stomp launches it at 12
    // units per second, the speed of a note block's launch range.
    const float STAR_TIME = 10f;
    const float SAFETY_TIME = 2f;
    const float BOUNCE_SPEED = 12f;
    static readonly string[] CHARACTERS = { "Mario", "Luigi", "Toad", "Toadette", "Wario", "Waluigi" };

    public int playerNumber = 1;
    [HideInInspector]
    public int powerup;
    [System.NonSerialized]
    public string mount;
    [System.NonSerialized]
    public float invincibility;
    [System.NonSerialized]
    public int jumpCombo;
    [System.NonSerialized]
    public bool jumpInit;
    [System.NonSerialized]
    public bool crouch;
    [System.NonSerialized]
    public float xVel;
    [System.NonSerialized]
    public int ammo;
    [System.NonSerialized]
    public GameObject vehicle;
    [System.NonSerialized]
    public GameObject eaten;

    //Kept across scenes; LevelData clears both on a "reset" level
    public static Vector3 checkpoint;
    public static float timerFromCheckpoint;

    float safetyTime;
    bool dead;
    Rigidbody2D rb;
    Animator animator;
    PlayerController controller;

    void Start()
    {
        rb = GetComponent<Rigidbody2D>();
        animator = GetComponent<Animator>();
        controller = GetComponent<PlayerController>();
        powerup = GameManager.startingPowerup[playerNumber - 1];
        if (checkpoint != Vector3.zero)
            transform.position = checkpoint;
        RefreshSprites();
    }

    void Update()
    {
        if (GameManager.allowEntityMovement && !dead)
        {
            // Star power and the safety time only run while the game runs.
            invincibility = Mathf.Max(0f, invincibility - Time.deltaTime);
            safetyTime -= Time.deltaTime;
            if (InputController.initiated)
                crouch = InputController.GetButton("Down");
            xVel = rb.velocity.x;
        }
        // The stomp combo ends once the player stands on ground again.
        if (controller.m_Grounded)
            jumpCombo = 0;
    }

    public void TakeDamage()
    {
        if (dead || invincibility > 0f || safetyTime > 0f)
            return;

        if (mount != null)
        {
            mount = null;
        }
        else if (Utils.isBig(powerup))
        {
            // Any power shrinks to Super, and Super to Small.
            powerup = powerup == (int)Utils.Powerup.Super ? (int)Utils.Powerup.Small : (int)Utils.Powerup.Super;
        }
        else
        {
            Die();
            return;
        }
        safetyTime = SAFETY_TIME;
        AudioManager.instance.PlaySound("Damage");
        RefreshSprites();
    }

    void Die()
    {
        dead = true;
        GameManager.allowEntityMovement = false;
        AudioManager.instance.PlaySound("Death");
        Stop();
        FindObjectOfType<SceneFader>().FadeToFromDeath(SceneManager.GetActiveScene().name);
    }

    public void Bounce(float multiplier = 1f)
    {
        rb.velocity = new Vector2(rb.velocity.x, BOUNCE_SPEED * multiplier);
    }

    public void Powerup(int p)
    {
        // A Super mushroom does not take a bigger power away.
        if (p != (int)Utils.Powerup.Super || !Utils.isBig(powerup))
            powerup = p;
        AudioManager.instance.PlaySound("Powerup");
        RefreshSprites();
    }

    public void GainInvincibility()
    {
        invincibility = STAR_TIME;
    }

    public void Mount(string m)
    {
        mount = m;
        RefreshSprites();
    }

    public bool IsHeavyAttacking()
    {
        // A ground pound: crouching in mid-air on the way down.
        return crouch && !controller.m_Grounded && rb.velocity.y < 0f;
    }

    public void Costume(string c)
    {
        animator.Play(c);
    }

    public void Stop()
    {
        rb.velocity = Vector2.zero;
        xVel = 0f;
    }

    public void RefreshSprites()
    {
        string character = Settings.characterSelection.Count >= playerNumber ? Settings.characterSelection[playerNumber - 1] : "Mario";
        animator.SetInteger("Character", System.Array.IndexOf(CHARACTERS, character));
        animator.SetInteger("Powerup", powerup);
        animator.SetBool("Yoshi", mount == "Yoshi");
        animator.SetBool("Eaten", eaten != null);
    }

    public void EatBerry(Berry berry)
    {
        Instantiate(berry.particle, transform.position, Quaternion.identity);
        // The egg hatches (EntityController's "YoshiEgg") into one of the berry's powerups.
        GameObject egg = Instantiate(berry.egg, transform.position, Quaternion.identity);
        egg.GetComponent<EntityController>().drop = GetComponent<PlayerPrefabs>().powerups[berry.powerups[Random.Range(0, berry.powerups.Length)]];
    }

    public void UpdateMoons()
    {
        for (int i = 0; i < LevelManager.moons.Length && i < LevelManager.currentLevel.moons.Length; i++)
        {
            LevelManager.currentLevel.moons[i] = LevelManager.moons[i] == 1;
        }
    }

    public void StoreCurrentPowerup()
    {
        GameManager.startingPowerup[playerNumber - 1] = powerup;
    }

    public IEnumerator TempleClear()
    {
        GameManager.allowEntityMovement = false;
        Stop();
        Costume("victory");
        GameManager.goalReached = true;
        yield return new WaitForSeconds(3f);
        FindObjectOfType<SceneFader>().FadeTo(LevelManager.currentWorldMap);
    }

    public IEnumerator BossKey(GameObject key)
    {
        Costume("victory");
        key.transform.position = transform.position + Vector3.up * (Utils.isBig(powerup) ? 1.5f : 1f);
        key.transform.SetParent(transform);
        // The level is cleared and the levels it unlocks leave Locked.
        if (LevelManager.currentLevel != null)
        {
            LevelManager.currentLevel.status = Level.Status.Clear;
            foreach (string id in LevelManager.currentLevel.unlockedLevels)
            {
                foreach (Level l in LevelManager.levels)
                {
                    if (l.id == id && l.status == Level.Status.Locked)
                        l.status = Level.Status.Incomplete;
                }
            }
        }
        StoreCurrentPowerup();
        GameManager.goalReached = true;
        yield return new WaitForSeconds(3f);
        FindObjectOfType<SceneFader>().FadeTo(LevelManager.currentWorldMap);
    }
}
