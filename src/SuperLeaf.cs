/*
 * Power-up that rises while metadata's power timer is non-negative, at a speed equal to that timer
 * as it drops by 20 per second. After that it drifts down, swinging side to side and facing its
 * direction of motion.
 */
using UnityEngine;

public class SuperLeaf : EntityController {
    protected override void Update() {
        base.Update();
        if (metadata.Length > 1 && GameManager.allowEntityMovement)
            if (metadata[(int)FEATHER_METADATA.POWERTIMER] >= 0f) {
                timer = 0f;
                rb.velocity = Vector3.up * metadata[(int)FEATHER_METADATA.POWERTIMER];
                metadata[(int)FEATHER_METADATA.POWERTIMER] -= 20f * Time.deltaTime;
            } else {
                // x speed swings with amplitude 5.2 and a period of 15/14 s. y speed is -4 plus
                // 2.5 × ln of a sawtooth that climbs from 2 to 4 every 15/28 s, giving about -2.27
                // to -0.53.
                rb.velocity = new Vector2(
                    5.2f * Mathf.Sin(timer * 28f / 15f * Mathf.PI),
                    -4f + 2.5f * Mathf.Log(timer * 28f % 15f / 7.5f + 2f));
                if (rb.velocity.x > 0f)
                    transform.localScale = new Vector3(-1f, 1f, 1f);
                else
                    transform.localScale = new Vector3(1f, 1f, 1f);
            }
    }
}
