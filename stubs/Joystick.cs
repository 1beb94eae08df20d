// Replacement for the on-screen joystick asset that MobileControls and InputController use: the
// stick follows the pointer's drag from where it was pressed, within 100 pixels.
using UnityEngine;
using UnityEngine.EventSystems;

public class Joystick : MonoBehaviour
{
    Vector2 input = Vector2.zero;
    Vector2 pressedAt;
    Vector2 lastFrameInput;
    Vector2 passed;

    public float Horizontal => input.x;
    public float Vertical => input.y;
    // -1, 0 or 1 on the frame the stick first passes half way, else 0.
    public float HorizontalF => passed.x;
    public float VerticalF => passed.y;

    public virtual void OnPointerDown(PointerEventData eventData)
    {
        pressedAt = eventData.position;
        OnDrag(eventData);
    }

    public void OnDrag(PointerEventData eventData)
    {
        Vector2 d = (eventData.position - pressedAt) / 100f;
        input = d.magnitude > 1f ? d.normalized : d;
    }

    public virtual void OnPointerUp(PointerEventData eventData)
    {
        input = Vector2.zero;
    }

    void Update()
    {
        passed = new Vector2(Passed(lastFrameInput.x, input.x), Passed(lastFrameInput.y, input.y));
        lastFrameInput = input;
    }

    static float Passed(float before, float now) =>
        Mathf.Abs(now) >= 0.5f && Mathf.Abs(before) < 0.5f ? Mathf.Sign(now) : 0f;
}
