/*
 * Drives a geyser that waits below baseHeight, bobs, rises to its starting height, bobs there for
 * 6 seconds, then hides its column sprite by sprite and starts over. Start builds the column;
 * FixedUpdate advances the state flag, timer and tick, which together select the phase.
 */
using System.Collections.Generic;
using UnityEngine;

public class Geyser : MonoBehaviour
{
    public List<GameObject> colliders = new List<GameObject>();
    public List<GameObject> sprites = new List<GameObject>();

    public float baseHeight;

    private float height;

    private float timer;
    private int tick;
    private int cascade;
    private bool state;

    // Start is called before the first frame update
    void Start()
    {
        height = this.transform.position.y;

        // Adds copies of sprites[1] one unit apart, starting two units below the top; with height
        // 5 and baseHeight 0 the loop runs i from 2 to 6, filling y 3 down to -1.
        for (int i = 2; i < Mathf.CeilToInt(height) + 2 - baseHeight; i++)
        {
            GameObject colSprite = Instantiate(sprites[1], this.transform.position + i * Vector3.down, Quaternion.identity);
            sprites.Add(colSprite);
            colSprite.transform.SetParent(this.transform);
        }
        ResetState();
    }

    void FixedUpdate()
    {
        tick++;
        if (GameManager.allowEntityMovement)
        {
            timer += Time.deltaTime;

            if (state)
            {
                Vector3 temp = this.transform.position;
                // Bobs between height and height + 0.5 with a period of 4/3 s.
                this.transform.position = new Vector3(temp.x, height + 0.25f - 0.25f * Mathf.Cos((1.5f * Mathf.PI) * timer), temp.z);
                if (timer < 6.0f)
                {
                    cascade = sprites.Count - 1;
                }
                else if (timer > 6f)
                {
                    // After 6 s, one sprite is hidden every third fixed step, from the last index
                    // down to 0; at -1 the cycle resets.
                    if (tick >= 3)
                    {
                        sprites[cascade--].SetActive(false);
                        tick = 0;
                    }
                    if(cascade == -1)
                    {
                        ResetState();
                    }
                }
            }
            else
            {
                Vector3 temp = this.transform.position;
                if (timer < 5.5f)
                {
                    this.transform.position = new Vector3(temp.x, baseHeight - 1, temp.z);
                }
                else if (timer < 6.5f)
                {
                    // Runs once per down phase: tick is set to -100 so this cannot repeat for the
                    // next 100 fixed steps.
                    if (tick > 0)
                    {
                        foreach (GameObject sprite in sprites)
                        {
                            sprite.SetActive(true);
                        }
                        foreach (GameObject collider in colliders)
                        {
                            collider.SetActive(true);
                        }
                        tick = -100;
                    }

                    this.transform.position = new Vector3(temp.x, baseHeight - Mathf.Cos((1.5f * Mathf.PI) * timer), temp.z);
                }
                else
                {
                    // Rises 5 units per second until it reaches the recorded height, then switches
                    // to the up phase with timer and tick cleared.
                    this.transform.position += 5f * Vector3.up * Time.deltaTime;
                    if (this.transform.position.y >= height)
                    {
                        tick = 0;
                        timer = 0f;
                        state = true;
                    }
                }
            }
        }
    }

    void ResetState()
    {
        foreach(GameObject collider in colliders)
        {
            // GetComponentsInChildren includes the collider's own transform, so it is detached too
            // and then reparented below, while anything parented to the colliders is left in the
            // world.
            Transform[] children = collider.GetComponentsInChildren<Transform>();
            foreach (Transform child in children)
            {
                child.SetParent(null);
            }

            collider.transform.SetParent(this.transform);
            collider.SetActive(false);
        }

        state = false;
        timer = 0f;
        tick = 0;
    }
}
