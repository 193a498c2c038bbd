/*
 * Shows a toast with a title and message, tinted by type, and hides it after the given delay. Each
 * Activate cancels the pending hide and starts a new timer, so the newest toast decides when it
 * disappears.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class InfoToast : BaseMonoBehaviour
{
	public enum Type
	{
		DEFAULT = 0,
		HINT = 1,
		ERROR = 2
	}
	
	[Header("Settings")]
	public float fadeTime;
	public Color defaultCol;
	public Color errorCol;
	[Header("UI")]
	public Image backgroundImg;
	public Text mainLabel;
	public Text subLabel;

	float backgroundAlpha;

	Coroutine fadeOutCo;

	void Awake()
	{
		backgroundAlpha = backgroundImg.color.a;
		// Starts hidden, and stays hidden until the first Activate.
		gameObject.SetActive(false);
	}

	public void Activate(Type type, string title, string message, float timer)
	{
		gameObject.SetActive(true);

		// HINT has no case here, so a hint keeps whatever background colour the previous toast
		// left.
		switch (type)
		{
			case Type.DEFAULT:
				backgroundImg.color = defaultCol;
				break;
			case Type.ERROR:
				backgroundImg.color = errorCol;
				break;
		}

		mainLabel.text = title;
		subLabel.text = message;

		if (fadeOutCo != null)
			StopCoroutine(fadeOutCo);
		fadeOutCo = StartCoroutine(FadeOutCo(timer));
	}

	public void Deactivate()
	{
		if (fadeOutCo != null)
			StopCoroutine(fadeOutCo);
		gameObject.SetActive(false);
	}

	IEnumerator FadeOutCo(float delay)
	{
		yield return new WaitForSeconds(delay);
		Deactivate();
	}
}
