/*
 * Runs a machine-activation sequence when a player enters its trigger. It freezes entities, waits
 * for every player to land, shows a crystal star cutscene, turns players toward the machine,
 * destroys two lists of objects with explosions, then restarts the level timer at 30 seconds. The
 * static playedCutscene survives scene loads, so later runs skip the dialogue and use fewer
 * explosions, while the active flag lets each instance run the sequence once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GeneratorMachine : MonoBehaviour
{

    public static bool playedCutscene;

    public GameObject crystalStar;
    public GameObject cage;
    public GameObject beam;
    public GameObject explosion;

    public List<GameObject> destroyables = new List<GameObject>();
    public List<GameObject> destroyables2 = new List<GameObject>();

    private bool active;

    private UIManager ui;

    // Start is called before the first frame update
    void Start()
    {
        active = false;
        ui = GameObject.FindObjectOfType<UIManager>();
    }

    // Update is called once per frame
    void Update()
    {
        if (GameManager.allowEntityMovement)
        {
            Vector3 angles = crystalStar.transform.rotation.eulerAngles;
            // Spins the star clockwise at 240 degrees per second and stops while entity movement
            // is paused.
            crystalStar.transform.rotation = Quaternion.Euler(angles + Vector3.forward * -240f * Time.deltaTime);
        }
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        PlayerBehavior player = collision.gameObject.GetComponent<PlayerBehavior>();
        if (player != null)
        {
            // A coroutine starts on every entry, but only the first one to pass the active check
            // does anything.
            StartCoroutine(Activate(player));
        }
    }

    IEnumerator Activate(PlayerBehavior player)
    {
        yield return (new WaitForSeconds(0f));
        if (!active)
        {
            active = true;

            FindObjectOfType<AudioManager>().PlaySound("");

            cage.SetActive(false);
            crystalStar.SetActive(false);

            GameManager.allowEntityMovement = false;

            List<PlayerBehavior> players = new List<PlayerBehavior>(FindObjectsOfType<PlayerBehavior>());
            // Each pass stops at most one grounded player and then breaks, since RemoveAt shifts
            // later indexes; passes repeat every 0.05 s until every player has landed.
            while (players.Count > 0)
            {
                for (int i = 0; i < players.Count; i++)
                {
                    if (players[i].GetComponent<PlayerController>().m_Grounded)
                    {
                        players[i].Costume("idle");
                        players[i].Stop();
                        players.RemoveAt(i);
                        break;
                    }
                }
                yield return new WaitForSeconds(0.05f);
            }

            if (!playedCutscene)
            {
                yield return new WaitForSeconds(1f);

                player.Costume("victory");
                crystalStar.transform.rotation = Quaternion.Euler(Vector3.zero);
                // Places the star 1.5 units above a small player and 2.5 above a larger one.
                crystalStar.transform.position = player.transform.position + Vector3.up * (player.powerup == (int)Utils.Powerup.Small ? 1.5f : 2.5f);
                crystalStar.SetActive(true);
                ui.dialouge.text = "     YOU GOT A{n}   CRYSTAL STAR!";

                yield return new WaitForSeconds(2f);

                ui.PromptNextDialouge();
                bool advancedText = false;
                // Polls once per frame until one of the listed buttons is pressed.
                while (!advancedText)
                {
                    advancedText = Input.GetButtonDown("Start Game") || InputController.GetButtonDown("Jump") || InputController.GetButtonDown("Fire1") || Input.GetButtonDown("Cancel");
                    yield return new WaitForSeconds(0);
                }

                ui.dialouge.text = "";
                ui.advanceDialouge.text = "";
                crystalStar.SetActive(false);
                player.Costume("idle");
            }

            yield return new WaitForSeconds(0.5f);

            foreach (PlayerController controller in FindObjectsOfType<PlayerController>())
            {
                // Flips any controller that faces away from the machine, e.g. one facing left
                // while standing to its right, so every player ends up facing it.
                if (controller.m_FacingRight ^ controller.transform.position.x < transform.position.x)
                {
                    controller.Flip();
                }
            }

            beam.SetActive(false);

            foreach (GameObject destroyable in destroyables)
            {
                FindObjectOfType<AudioManager>().PlaySound("Blaster");
                // Destroy takes effect at the end of the frame, so the object's position is still
                // readable for the explosion.
                Destroy(destroyable);
                Instantiate(explosion, destroyable.transform.position, transform.rotation);
                yield return new WaitForSeconds(0.3f);
            }
            yield return new WaitForSeconds(0.2f);

            foreach (GameObject destroyable in destroyables2)
            {
                Destroy(destroyable);
                Instantiate(explosion, destroyable.transform.position, transform.rotation);
                // Each object gets three sound-and-explosion bursts at random points within 4 by 3
                // units of the machine on the first run, and one on later runs.
                for (int i = 0; i < (playedCutscene ? 1 : 3); i++)
                {
                    FindObjectOfType<AudioManager>().PlaySound("Blaster");
                    Instantiate(explosion, transform.position + new Vector3(Random.Range(-4f, 4f), Random.Range(-3f, 3f), 0f), transform.rotation);
                    yield return new WaitForSeconds(0.15f);
                }
            }

            AudioManager.playedHurryUp = false;
            GetComponent<ThemeApplier>().thisZone.file = "GottaGo";
            GameManager.timer = 30f;

            yield return new WaitForSeconds(1f);

            // Movement resumes only after the timer and zone changes have been in place for a
            // second.
            GameManager.allowEntityMovement = true;
            playedCutscene = true;
        }
    }
}
