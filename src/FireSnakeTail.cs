/*
 * Tail segment of a FireSnake that mirrors its head. It copies the head's loaded flag, passes Die
 * and Kill on to the head, and becomes not alive once the head is not. It destroys itself once the
 * segment it follows is gone. Follow moves it along a delayed trail of that segment's positions.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FireSnakeTail : FireSnake {
    public FireSnake parent;
    public GameObject parentSegment;
    public Vector3 posOffset;
    /// <summary>
    /// Only the animator is fetched here; the base Start is not run.
    /// </summary>
    protected override void Start() {
        animator = GetComponent<Animator>();
        StartCoroutine(Follow());
    }

    protected override void Update() {
        loaded = parent.loaded;
        if (parentSegment == null) {
            Destroy(gameObject);
            return;
        }
        if (!parent.alive) {
            alive = false;
        }
    }

    public override void Die() {
        parent.Die();
    }

    public override void Kill() {
        parent.Kill();
    }

    /// <summary>
    /// Uses an eight-slot ring. Each step writes the leader's position plus posOffset into slot i,
    /// advances i, and moves toward the slot now at i, which was written seven steps earlier. The
    /// ring starts filled with the tail's own position, so the tail holds still for its first seven
    /// steps.
    /// </summary>
    private IEnumerator Follow() {
        int i = 0;
        float t;
        List<Vector3> targets = new List<Vector3>();
        for (int a = 0; a < 8; a++) {
            targets.Add(transform.position);
        }
        Vector3 origin;
        while (parentSegment != null) {
            t = 0f;
            origin = transform.position;
            targets[i] = parentSegment.transform.position + posOffset;
            i = (i + 1) % 8;
            // Each step lasts 0.02 s of allowed movement; t * 50 reaches 1 at 0.02 s. The
            // assignment after the loop lands exactly on the target.
            while (t < 0.02f) {
                yield return new WaitForEndOfFrame();
                if (GameManager.allowEntityMovement) {
                    t += Time.deltaTime;
                    transform.position = Vector3.Lerp(origin, targets[i], t * 50f);
                }
            }
            transform.position = targets[i];
        }
    }
}
