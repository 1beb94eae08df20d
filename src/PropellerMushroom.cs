/*
 * Power-up that rises while metadata's power timer is non-negative, at a speed equal to that timer
 * as it drops by 17.5 per second. It then follows a scripted path relative to where it started:
 * cosine arcs while drifting right, then a falling flight to the right. It destroys itself at 12
 * s.
 */
using UnityEngine;

public class PropellerMushroom : EntityController {
    private Vector3 origin;

    protected override void Start() {
        base.Start();
        origin = transform.position;
    }

    protected override void Update() {
        base.Update();
        if (metadata.Length > 1 && (GameManager.allowEntityMovement)) {
            // The timer is held at 0 while rising, so the path starts from its beginning once the
            // rise ends.
            if (metadata[(int)PROPELLERMUSH_METADATA.POWERTIMER] >= 0f) {
                timer = 0f;
                rb.velocity = Vector3.up * metadata[(int)PROPELLERMUSH_METADATA.POWERTIMER];
                metadata[(int)PROPELLERMUSH_METADATA.POWERTIMER] -= 17.5f * Time.deltaTime;
                return;
            }
            // Phases are measured in units of 0.4 s, and x moves one unit per unit, that is 2.5
            // units per second.
            float HALF_TIME = 0.4f;
            // Each arc ends where the next begins. It drops from 3.8 to 0 above origin by 1.4 s,
            // rises to 2 by 2.6 s, falls to -2 by 4.2 s, rises to 2 by 5.4 s, and falls to -1 by 7
            // s. For example, at timer 0 the first arc gives 1.9 + 1.9 = 3.8.
            if (timer < 0f)
                transform.position = origin + (Vector3.up * 38f/10f);
            else if (timer < 3.5f * HALF_TIME) {
                rb.velocity = Vector2.zero;
                transform.position = origin + new Vector3(timer / HALF_TIME, 19f/10f + (19f/10f * Mathf.Cos(Mathf.PI * timer / (3.5f * HALF_TIME))));
            } else if (timer < 6.5f * HALF_TIME)
                transform.position = origin + new Vector3(timer / HALF_TIME, 1f - (1f * Mathf.Cos(Mathf.PI * (timer - 3.5f * HALF_TIME) / (3f * HALF_TIME))));
            else if (timer < 10.5f * HALF_TIME)
                transform.position = origin + new Vector3(timer / HALF_TIME, 0f + (2f * Mathf.Cos(Mathf.PI * (timer - 6.5f * HALF_TIME) / (4f * HALF_TIME))));
            else if (timer < 13.5f * HALF_TIME)
                transform.position = origin + new Vector3(timer / HALF_TIME, 0f - (2f * Mathf.Cos(Mathf.PI * (timer - 10.5f * HALF_TIME) / (3f * HALF_TIME))));
            else if (timer < 17.5f * HALF_TIME)
                transform.position = origin + new Vector3(timer / HALF_TIME, 0.5f + (1.5f * Mathf.Cos(Mathf.PI * (timer - 13.5f * HALF_TIME) / (4f * HALF_TIME))));
            else if (timer < 30f * HALF_TIME)
                rb.velocity = new Vector2(1f / HALF_TIME, rb.velocity.y - 18f * Time.deltaTime);
            else Destroy(gameObject);
        }
    }
}
