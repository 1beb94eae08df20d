/*
 * Extends the UI button with a state that other code can poll. Pointer down sets Pressed, a
 * coroutine turns it into Held at the end of that frame, and pointer up sets Released.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class MobileButton : Button
{
	public enum ButtonState
	{
		HeldL = -2,
		PressedL = -1, 
		Released = 0,
		Pressed = 1,
		Held = 2
	}
	[HideInInspector] public ButtonState state = ButtonState.Released;

	protected override void Start()
	{
		state = ButtonState.Released;
	}

	public override void OnPointerDown(PointerEventData eventData)
    {
		base.OnPointerDown(eventData);
        state = ButtonState.Pressed;
		// Stopping earlier coroutines first keeps a hold timer left from a previous press from
		// firing.
		StopAllCoroutines();
		StartCoroutine(HoldState());
    }

	IEnumerator HoldState()
	{
		yield return new WaitForEndOfFrame();
		state = ButtonState.Held;
	}

	public override void OnPointerUp(PointerEventData eventData)
	{
		base.OnPointerUp(eventData);
		state = ButtonState.Released;
		StopAllCoroutines();
	}
}
