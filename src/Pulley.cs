/*
 * Links two platforms on a pulley. Each physics step it resizes the tethers to reach their
 * platforms. When a platform's FallingPlatform starts to fall, the pulley cancels that fall and
 * adds to a shared damped vel instead, which lowers that side and raises the other. Once either
 * platform rises above local y -1, the pulley stops for good and releases both to fall freely.
 */
using UnityEngine;

public class Pulley : MonoBehaviour
{
    public GameObject leftTether;
    public GameObject rightTether;
    public GameObject leftPlatform;
    public GameObject rightPlatform;

    private FallingPlatform leftFallingPlatform;
    private FallingPlatform rightFallingPlatform;

    private Vector3 vel;
    private bool active;

    void Start()
    {
        active = true;
        vel = Vector3.zero;
        // Either lookup may come back null; the platform is then moved by the pulley without any
        // release or weight handling.
        leftFallingPlatform = leftPlatform.GetComponent<FallingPlatform>();
        rightFallingPlatform = rightPlatform.GetComponent<FallingPlatform>();
    }

    void Update()
    {
        
    }

    void FixedUpdate()
    {
        if(!active)
        {
            return;
        }
        // Each tether sits halfway to its platform and is |y| - 1 tall. A platform at local y -5
        // gives a tether at -2.5 with scale 4.
        Retether(leftTether, leftPlatform.transform);
        Retether(rightTether, rightPlatform.transform);
        
        // Once active is false, FixedUpdate returns early, so the release happens only once.
        if (leftPlatform.transform.localPosition.y > -1 || rightPlatform.transform.localPosition.y > -1) {
            active = false;
            if (leftFallingPlatform != null) {
                leftFallingPlatform.attached = false;
                leftFallingPlatform.falling = true;
            }
            
            if (rightFallingPlatform != null) {
                rightFallingPlatform.attached = false;
                rightFallingPlatform.falling = true;
            }
            return;
        }

        if (leftFallingPlatform != null) {
            // Setting attached each step stops FallingPlatform.Update from moving the platform
            // itself.
            leftFallingPlatform.attached = true;
            if (leftFallingPlatform.falling) {
                leftFallingPlatform.falling = false;
                leftFallingPlatform.vel = Vector2.zero;
                // With default gravity and a 0.02 s step, this adds about 0.017 downward per step
                // while the platform is being weighed down.
                vel += leftFallingPlatform.gravity * Time.deltaTime / 14;
            }
        }
        
        if (rightFallingPlatform != null) {
            rightFallingPlatform.attached = true;
            if (rightFallingPlatform.falling) {
                rightFallingPlatform.falling = false;
                rightFallingPlatform.vel = Vector2.zero;
                vel -= rightFallingPlatform.gravity * Time.deltaTime / 14;
            }
        }

        leftPlatform.transform.position += vel;
        rightPlatform.transform.position -= vel;
        // Dividing by 1.18 each step damps the motion, leaving about 44% of the speed after five
        // steps with no new input.
        vel /= 1.18f;
    }

    void Retether(GameObject tether, Transform platform) {
        tether.transform.localPosition = new Vector3(tether.transform.localPosition.x, platform.localPosition.y / 2, 0);
        tether.transform.localScale = new Vector3(1, Mathf.Abs(platform.localPosition.y) - 1, 1);
    }
}
