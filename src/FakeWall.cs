/*
 * Fades the first Tilemap found on this object or its children toward partial transparency while
 * the player stays in this object's trigger, and back to opaque after the player leaves. The fade
 * steps once per physics tick and pauses while entity movement is disallowed.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

public class FakeWall : MonoBehaviour
{
    private Tilemap fakeWall;

    private bool opaque = true;

    // Start is called before the first frame update
    void Start()
    {
        fakeWall = GetComponentsInChildren<Tilemap>()[0];
    }

    void FixedUpdate()
    {
        if (GameManager.allowEntityMovement){
            // Alpha changes by 0.05 per tick, and RGB is forced to white, so fading from 1 down to
            // the 0.4 floor takes about a dozen ticks.
            if (opaque && fakeWall.color.a < 1f){
                fakeWall.color = new Color(1f, 1f, 1f, fakeWall.color.a + 0.05f);
            }else{
                if (!opaque && fakeWall.color.a > 0.4f){
                    fakeWall.color = new Color(1f, 1f, 1f, fakeWall.color.a - 0.05f);
                }
            }
        }
    }

    private void OnTriggerStay2D(Collider2D collider){
        if (collider.gameObject.tag == "Player"){
            opaque = false;
        }
    }
    private void OnTriggerExit2D(Collider2D collider){
        if (collider.gameObject.tag == "Player"){
            opaque = true;
        }
    }
}
