/*
 * Shows a full-screen black Image whose alpha follows fadeCurve as a timer runs between 0 and 1.
 * It fades in when a scene starts and fades out before a new scene is loaded. Transition runs the
 * same fades at double speed without loading anything. A fade-out caused by death in a level or
 * temple first drains up to 50 coins on a counter.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.SceneManagement;

public class SceneFader : MonoBehaviour
{
	/// <summary>
	/// The timer moves by deltaTime * speed each frame, so 0.5 makes a fade last about two seconds,
	/// and a Transition about one.
	/// </summary>
	public float speed = 0.5f;
	public Image image;
	public AnimationCurve fadeCurve;
	public SpriteFontDisplay coinCounter;
	public static SceneFader instance;


	void Start()
	{
		image.enabled = true;
		StartCoroutine(FadeIn());
	}

	void Update()
	{
		if (coinCounter != null)
		{
			// Rewritten every frame so the display follows GameManager.coins while the death fade
			// drains it.
			coinCounter.text = "{font=*/Symbolic}c{font=*/Default}" + GameManager.coins;
		}
	}


	public void FadeTo(string sceneName)
	{
		StartCoroutine(FadeOut(sceneName, ""));
	}

	public void FadeToFromDeath(string sceneName)
	{
		StartCoroutine(FadeOut(sceneName, "death"));
	}

	public void Transition(bool dir)
	{
		if (dir)
			StartCoroutine(TransitionIn());
		else
			StartCoroutine(TransitionOut());
	}


	IEnumerator TransitionIn()
	{
		float t = 1f;

		while (t > 0f)
		{
			t -= Time.deltaTime * speed * 2f;
			float a = fadeCurve.Evaluate(t);
			image.color = new Color(0f, 0f, 0f, a);
			yield return 0;
		}

		image.enabled = false;
	}

	IEnumerator TransitionOut()
	{
		image.enabled = true;
		float t = 0f;

		while (t < 1f)
		{
			t += Time.deltaTime * speed * 2f;
			float a = fadeCurve.Evaluate(t);
			image.color = new Color(0f, 0f, 0f, a);
			yield return 0;
		}
	}



	IEnumerator FadeIn()
	{
		// Restores the time scale and unpauses first, because a time scale of 0 would keep
		// deltaTime at zero and the fade would never finish.
		Time.timeScale = 1f;
		PauseMenu.paused = false;
		float t = 1f;

		while (t > 0f)
		{
			t -= Time.deltaTime * speed;
			float a = fadeCurve.Evaluate(t);
			image.color = new Color(0f, 0f, 0f, a);
			yield return 0;
		}

		image.enabled = false;
	}

	IEnumerator FadeOut(string sceneName, string cause)
	{
		image.enabled = true;
		float t = 0f;

		while (t < 1f)
		{
			t += Time.deltaTime * speed;
			float a = fadeCurve.Evaluate(t);
			image.color = new Color(0f, 0f, 0f, a);
			yield return 0;
		}

		if (cause == "death")
		{
			if (GameManager.gamemode == "level" || GameManager.gamemode == "temple")
			{
				coinCounter.gameObject.SetActive(true);
				yield return new WaitForSeconds(0.5f);
				int coinsTaken = 0;
				// Takes one coin every 0.02 seconds and stops at 50 coins or at zero, so the drain
				// lasts at most about one second.
				while (coinsTaken < 50 && GameManager.coins > 0)
				{
					GameManager.coins--;
					coinsTaken++;
					yield return new WaitForSeconds(0.02f);
				}
				yield return new WaitForSeconds(0.5f);
				coinCounter.gameObject.SetActive(false);
				yield return new WaitForSeconds(0.5f);
			}
		}

		SceneManager.LoadScene(sceneName);
		if (cause == "death")
			GameManager.allowEntityMovement = true;
	}
}
