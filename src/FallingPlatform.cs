/*
 * Makes a platform fall once a grounded player stands on it, with its speed capped at terminalVel.
 * While attached is set it holds still, so another component can move it instead.
 */
using UnityEngine;

public class FallingPlatform : MonoBehaviour
{
    public Vector3 vel = Vector3.zero;
    public Vector3 gravity = 12*Vector3.down;
    public Vector3 terminalVel = 36*Vector3.down;
    public bool falling;

    [HideInInspector]
    public bool attached;
    // Start is called before the first frame update
    void Start()
    {
        attached = false;
    }

    // Update is called once per frame
    void Update()
    {
        if(falling && !attached && GameManager.allowEntityMovement) {
            transform.position += vel * Time.deltaTime;
            vel += gravity * Time.deltaTime;
            // terminalVel.y is negative, so this caps the downward speed, by default at 36.
            if (terminalVel.y > vel.y) {
                vel.y = terminalVel.y;
            }
        }
    }

    void OnCollisionStay2D(Collision2D o) {
        if (o.gameObject.tag == "Player") {
            // Without a PlayerController any player contact counts. A player still moving upward
            // never starts the fall.
            if (o.gameObject.GetComponent<PlayerController>() == null || o.gameObject.GetComponent<PlayerController>().m_Grounded) {
                if (o.gameObject.GetComponent<Rigidbody2D>().velocity.y <= 0) {
                    falling = true;
                }
            }
        }
    }
}
