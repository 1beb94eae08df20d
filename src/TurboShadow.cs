/*
 * Leaves a fading, flickering copy of the player's current sprite behind the player, then destroys
 * itself.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TurboShadow : MonoBehaviour
{
	private SpriteRenderer spriteRenderer;

	public void Init(PlayerBehavior player, bool white)
	{
		spriteRenderer = GetComponent<SpriteRenderer>();
		SpriteRenderer playerSprite = player.GetComponent<SpriteRenderer>();
		spriteRenderer.sprite = playerSprite.sprite;
		spriteRenderer.sortingLayerID = playerSprite.sortingLayerID;
		// One below the player's sorting order, so the copy is drawn behind the player.
		spriteRenderer.sortingOrder = playerSprite.sortingOrder-1;
		spriteRenderer.material = playerSprite.material;
		if(white)
			spriteRenderer.color = new Color(spriteRenderer.color.r,spriteRenderer.color.g,spriteRenderer.color.b,spriteRenderer.color.a*3/5);
		spriteRenderer.enabled = true;
		StartCoroutine(Flash());
	}

	IEnumerator Flash()
	{
		spriteRenderer.enabled = true;
		// Eleven toggles 0.025 s apart, each cutting alpha to 19/20. The copy ends hidden after
		// about 0.275 s, at roughly 57% of its starting alpha.
		for(int i = 0; i < 11; i++)
		{
			yield return new WaitForSeconds(.025f);
			spriteRenderer.enabled = !spriteRenderer.enabled;
			spriteRenderer.color = new Color(spriteRenderer.color.r,spriteRenderer.color.g,spriteRenderer.color.b,spriteRenderer.color.a*19/20);
		}
		Destroy(gameObject);
	}
}
