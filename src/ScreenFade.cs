/*
 * Fades the view to black by changing the alpha of a quad's material placed just beyond the main
 * camera's near clip distance. StartFade and FadeInOut run a per-frame coroutine timed by DOTween
 * sequences and toggle the renderer so the quad is hidden when clear. FadeAtProgress sets the
 * alpha directly unless a timed fade is running.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.XR;
using DG.Tweening;

public class ScreenFade : MonoBehaviour
{
	private Camera cam;
	private Renderer rend;
	private bool isFading;

	public float fadeTime = 2.0f;
	private YieldInstruction fadeInstruction = new WaitForEndOfFrame();

	//USED By everyone
	private Color fadeColor = Color.black;
	/// <summary>
	/// Static, so the material from the latest Awake is the one every instance fades.
	/// </summary>
	static private Material fadeMaterial = null;


	void Awake()
	{
		rend = GetComponent<Renderer>();
		fadeMaterial = rend.material;

		transform.localScale = Vector3.one;
	}

	void Start()
	{
		cam = Camera.main;
		// Sits 0.01 past the main camera's near clip distance along the local forward axis, so the
		// quad is not clipped.
		transform.localPosition = Vector3.forward * (cam.nearClipPlane + 0.01f);
	}

	void FadeEnabled(bool enable)
	{
		if (rend != null)
		{
			rend.enabled = enable;
		}
	}

	public void StartFade(float targetAlpha, float duration = 1)
	{
		// The quad stays shown while the fade runs and while dimmed, and is hidden once a fade back
		// to 0 has finished.
		DOTween.Sequence()
			.AppendCallback(() => StartCoroutine(FadeTo(targetAlpha, duration)))
			.AppendInterval(duration)
			.AppendCallback(() => FadeEnabled(targetAlpha > 0));
	}

	public void FadeInOut(float duration, float delay)
	{
		FadeEnabled(true);
		DOTween.Sequence()
			.AppendCallback(() => StartCoroutine(FadeTo(1.0f, duration)))
			.AppendInterval(duration)
			.AppendInterval(delay)
			.AppendCallback(() => StartCoroutine(FadeTo(0.0f, duration)))
			.AppendInterval(duration)
			.AppendCallback(() => FadeEnabled(false))
			.Play();
	}

	public void FadeAtProgress(float progress)
	{
		if (isFading) return;
		FadeEnabled(progress > 0);
		Color fade = fadeColor;
		fade.a = progress;
		fadeMaterial.color = fade;
	}
	
	private IEnumerator FadeTo(float finalAlpha, float fadeTime = 2.0f)
	{
		float elapsedTime = 0.0f;
		Color color = fadeMaterial.color;
		float initialAlpha = color.a;
		isFading = true;
		FadeEnabled(true);

		while (elapsedTime < fadeTime)
		{
			yield return fadeInstruction;
			elapsedTime += Time.deltaTime;
			// For a fade from 0 to 1 over 2 s, alpha is 0.25 after 0.5 s; the clamp keeps the last
			// step from overshooting the target.
			color.a = Mathf.Lerp(initialAlpha, finalAlpha, Mathf.Clamp01(elapsedTime / fadeTime));
			fadeMaterial.color = color;
		}

		isFading = false;
	}
}
