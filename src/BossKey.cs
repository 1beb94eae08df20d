/*
 * When a player touches the key, a coroutine plays a sound, triggers the "Collect" animation and
 * freezes entity movement. It then waits until each player in the scene is grounded, idling and
 * stopping them one by one, and finally hands control to the touching player's BossKey coroutine.
 * The active flag makes later touches do nothing once the sequence has begun.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BossKey : MonoBehaviour
{
    private bool active;

    private void Start()
    {
        active = false;
    }

    void Update() { }

    void OnTriggerEnter2D(Collider2D collision)
    {
        PlayerBehavior player = collision.gameObject.GetComponent<PlayerBehavior>();
        if (player != null)
        {
            StartCoroutine(Activate(player));
        }
    }

    IEnumerator Activate(PlayerBehavior player)
    {
        // The zero-length wait makes the coroutine yield once before the active check runs.
        yield return new WaitForSeconds(0.0f);
        if (!active)
        {
            active = true;
            FindObjectOfType<AudioManager>().PlaySound(null);
            GetComponent<Animator>().SetTrigger("Collect");
            GameManager.allowEntityMovement = false;
            List<PlayerBehavior> players = new(FindObjectsOfType<PlayerBehavior>());
            // Each pass settles at most one grounded player and then waits 0.05 s, so three
            // players who are all grounded take three passes, about 0.15 s; the loop ends only
            // after every player has landed.
            while (players.Count > 0)
            {
                for (int i = 0; i < players.Count; i++)
                {
                    if (players[i].GetComponent<PlayerController>().m_Grounded)
                    {
                        players[i].Costume("idle");
                        players[i].Stop();
                        // Breaking right after RemoveAt keeps the loop from skipping the element
                        // that shifts into index i.
                        players.RemoveAt(i);
                        break;
                    }
                }
                yield return new WaitForSeconds(0.05f);
            }
            StartCoroutine(player.BossKey(this.gameObject));
        }
    }
}
