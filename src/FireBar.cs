/*
 * Spawns copies of a fireball template along a rotator at start, sizes the rotator's capsule
 * collider to span them, and destroys the template. The rotator then spins at speed degrees per
 * second while entity movement is allowed.
 */
using UnityEngine;

public class FireBar : MonoBehaviour
{
    public float speed;
    public Vector2 bounds;
    public float angle;

    public Transform rotator;
    public GameObject fireball;

    // Start is called before the first frame update
    void Start()
    {
        rotator.eulerAngles = new Vector3(0, 0, angle);
        for (float i = bounds.x; i < bounds.y; i++){
            var newFire = Instantiate(fireball);
            newFire.transform.SetParent(rotator);
            // Each copy sits i/2 units along the rotator's local x, so bounds (-2, 3) gives copies
            // at -1, -0.5, 0, 0.5 and 1, and the copy at the pivot loses its collider.
            newFire.transform.localPosition = Vector3.right * i/2f;
            if (i == 0){
                Destroy(newFire.GetComponent<Collider2D>());
            }
        }
        var col = rotator.GetComponent<CapsuleCollider2D>();
        col.offset = Vector2.right * (bounds.x + bounds.y)/4 - Vector2.right*0.25f;
        col.size = new Vector2(Mathf.Abs(bounds.y - bounds.x)/2f - 0.1f, 0.45f);
        Destroy(fireball);
    }

    // Update is called once per frame
    void Update()
    {
        if (rotator != null && GameManager.allowEntityMovement){
            var rot = rotator.eulerAngles;
            rotator.rotation = Quaternion.Euler(rot + Vector3.forward*speed*Time.deltaTime);
        }
    }
}
