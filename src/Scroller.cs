/*
 * Scrolls a UI element vertically by moving its RectTransform pivot with the raw Vertical axis,
 * clamped between bounds.x and bounds.y.
 */
using UnityEngine;

public class Scroller : MonoBehaviour
{
    public Vector2 bounds;
    public float speed = 2.5f;
    void Start()
    {
        // Swaps the values so bounds.x is the lower limit and bounds.y the upper, which the clamps
        // in Update rely on.
        if (bounds.x > bounds.y)
        {
            float t = bounds.x;
            bounds = new Vector2(bounds.y, t);
        }
    }

    // Update is called once per frame
    void Update()
    {
        // At speed 2.5 and 60 frames per second, holding up moves the pivot about 0.042 per frame.
        gameObject.GetComponent<RectTransform>().pivot += Vector2.up * Input.GetAxisRaw("Vertical") * speed * Time.deltaTime;
        if(gameObject.GetComponent<RectTransform>().pivot.y < bounds.x){
            gameObject.GetComponent<RectTransform>().pivot = new Vector2(gameObject.GetComponent<RectTransform>().pivot.x, bounds.x);
        }
        if(gameObject.GetComponent<RectTransform>().pivot.y > bounds.y){
            gameObject.GetComponent<RectTransform>().pivot = new Vector2(gameObject.GetComponent<RectTransform>().pivot.x, bounds.y);
        }
    }
}
