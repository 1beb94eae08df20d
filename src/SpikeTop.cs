/*
 * Crawler that walks over the outside of ground, turning by 90 degrees to climb walls and round
 * edges. Each frame it checks for ground along its own rotated down direction. On ground, gravity
 * is off and it moves along the surface while being pressed into it. With no ground it snaps
 * upright and falls. Turn rotates it over 30 physics steps, and the turning flag holds off new
 * decisions until it finishes. The references objects are shown only while its rotation is a whole
 * turn.
 */
using System.Collections;
using UnityEngine;

public class SpikeTop : EntityController {
    private bool turning;

    protected override void Start() {
        base.Start();
        turning = false;
        float angle = transform.rotation.eulerAngles.z;
        foreach (GameObject reference in references)
            reference.SetActive(angle == 0f);
    }

    protected override void Update() {
        if (GameManager.allowEntityMovement && alive && loaded) {
            animator.speed = 1f;
            timer += Time.deltaTime;
            // (sin θ, -cos θ) is its local down: (0, -1) when upright, and (1, 0) at 90 degrees.
            float theta = Mathf.Deg2Rad * transform.rotation.eulerAngles.z;
            bool onGround = true;
            RaycastHit2D raycast = Physics2D.Raycast(
                wallCheck[1].position,
                new Vector2(Mathf.Sin(theta), -Mathf.Cos(theta)),
                0.8f,
                groundMask
            );
            // A second cast from the other check point catches ground the first point has already
            // left.
            if (raycast.collider == null) {
                raycast = Physics2D.Raycast(
                wallCheck[0].position,
                new Vector2(Mathf.Sin(theta), -Mathf.Cos(theta)),
                0.8f,
                groundMask
            );
                if (raycast.collider == null)
                    onGround = false;
            }
            // It drops upright with gravity 3.5, keeping vel as its x speed.
            if (!onGround && !turning) {
                StopCoroutine("Turn");
                turning = false;
                transform.rotation = Quaternion.identity;
                EnableMovement(true);
                rb.gravityScale = 3.5f;
                rb.velocity = new Vector2(vel, rb.velocity.y);
            } else if (!turning) {
                EnableMovement(true);
                if (wallCheck.Length != 0 && loaded) {
                    // promptFlip alternates, so the wall ray is only cast every second frame while
                    // on ground.
                    if (promptFlip) {
                        // With positive x scale the ray goes along the surface's negative
                        // direction, and with negative scale along the positive one. A wall within
                        // 0.12 units turns it -90 or +90 degrees to climb it.
                        if (transform.localScale.x > 0f) {
                            RaycastHit2D hit = Physics2D.Raycast(
                                wallCheck[0].position,
                                new Vector2(
                                    -Mathf.Cos(theta),
                                    -Mathf.Sin(theta)
                                ),
                                0.12f,
                                groundMask
                            );
                            if (hit.collider != null)
                                StartCoroutine(Turn(-90f));
                        } else {
                            RaycastHit2D hit = Physics2D.Raycast(
                                wallCheck[0].position,
                                new Vector2(
                                    Mathf.Cos(theta),
                                    Mathf.Sin(theta)
                                ),
                                0.12f,
                                groundMask
                            );
                            if (hit.collider != null)
                                StartCoroutine(Turn(90f));
                        }
                        promptFlip = false;
                    } else
                        promptFlip = true;
                } else
                    promptFlip = false;
                // Speed is only set when the angle is within 0.05 degrees of a multiple of 90. It
                // is vel along the surface plus 1.4 units per second into it, which keeps contact
                // on walls and ceilings with gravity off.
                if (transform.rotation.eulerAngles.z % 90f < 0.05f || transform.rotation.eulerAngles.z % 90f > 89.95f) {
                    rb.gravityScale = 0f;
                    rb.velocity = new Vector2(
                        vel * Mathf.Cos(theta) + 1.4f * Mathf.Sin(theta),
                        vel * Mathf.Sin(theta) - 1.4f * Mathf.Cos(theta)
                    );
                }
                // With a third check point it looks for an edge: point 1 sees ground within 1.1
                // units but point 2 does not.
                if (wallCheck.Length > 2) {
                    Debug.DrawRay(wallCheck[1].position, new Vector2(Mathf.Sin(theta), -Mathf.Cos(theta)) * 1.1f, Color.red);
                    RaycastHit2D hitEdge = Physics2D.Raycast(
                        wallCheck[1].position,
                        new Vector2(Mathf.Sin(theta), -Mathf.Cos(theta)),
                        1.1f,
                        groundMask
                    );

                    if (hitEdge.collider != null) {
                        Debug.DrawRay(wallCheck[2].position, new Vector2(Mathf.Sin(theta), -Mathf.Cos(theta)) * 1.1f, Color.magenta);
                        hitEdge = Physics2D.Raycast(
                            wallCheck[2].position,
                            new Vector2(Mathf.Sin(theta), -Mathf.Cos(theta)),
                            1.1f,
                            groundMask
                        );
                        Debug.DrawRay(wallCheck[1].position + 0.5f * new Vector3(Mathf.Sin(theta), -Mathf.Cos(theta)), rb.velocity.normalized, Color.blue);

                        if (hitEdge.collider == null) {
                            RaycastHit2D hitForward = Physics2D.Raycast(
                                wallCheck[1].position + new Vector3(Mathf.Sin(theta), -Mathf.Cos(theta)),
                                rb.velocity,
                                1f,
                                groundMask
                            );

                            // Ground one unit down and ahead along its velocity means an outer
                            // corner: it steps 0.25 units forward and turns around it. Otherwise,
                            // an edgeAction of Turn reverses it, and any other value kills it.
                            if (hitForward.collider != null) {
                                transform.position += 0.25f * (Vector3)rb.velocity.normalized;
                                StartCoroutine(Turn(90f * Mathf.Sign(transform.localScale.x)));
                            } else if (edgeAction == EdgeAction.Turn) {
                                Flip();
                                vel = -vel;
                            } else Kill();
                        }
                    }
                }
            }
        } if (physicsMode == "geyser") {
            float yv = rb.velocity.y;
            if (yv < 8f)
                yv = Mathf.Min(8f, yv + 120f * Time.deltaTime);
            rb.velocity = new Vector2(rb.velocity.x * 0.5f, yv);
        } if (alive)
            if (!loaded || !GameManager.allowEntityMovement) {
                EnableMovement(false);
            }
        if (rb != null && rb.gravityScale != 0f) {
            float terminal = terminalVelocity;
            // The fall speed is clamped at terminalVelocity, or 35% of it in water; -20 becomes
            // -7.
            if (physicsMode == "water")
                terminal *= .35f;
            if (rb.velocity.y < terminal)
                rb.velocity = new Vector2(rb.velocity.x, terminal);
        }
    }

    /// <summary>
    /// Zeroes velocity, then sets the rotation to start + delta × i / 30 on each of 30 physics
    /// steps. The references are switched at the start from the rounded final angle: 270 + 90 gives
    /// 360, which shows them.
    /// </summary>
    private IEnumerator Turn(float delta) {
        float saveY = transform.rotation.eulerAngles.z;
        rb.velocity = Vector2.zero;
        foreach (GameObject reference in references)
            reference.SetActive(Mathf.RoundToInt(saveY + delta) % 360 == 0);
        turning = true;
        for (int i = 1; i <= 30; i++) {
            transform.rotation = Quaternion.Euler(0f, 0f, saveY + delta * (i / 30f));
            yield return new WaitForFixedUpdate();
        }
        turning = false;
    }

    /// <summary>
    /// It is killed on leaving the subarea unless it is mid-turn.
    /// </summary>
    protected override void LeaveSubarea() {
        if (!turning && alive)
            Kill();
    }
}
