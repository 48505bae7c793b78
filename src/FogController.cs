/*
 * Scrolls the assigned material's _Offset every frame and fades its _Opacity on request. Both
 * values are restored to what Awake read when this object is destroyed.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class FogController : MonoBehaviour
{
	[SerializeField]
	private Material material;

	[SerializeField]
	private float speed = 0.01f;

	private Tween fadeTween;

	private float originalOffset;
	private float originalOpacity;

	private void Awake()
	{
		originalOffset = material.GetFloat("_Offset");
		originalOpacity = material.GetFloat("_Opacity");
	}

	private void OnDestroy()
	{
		if (fadeTween.IsActive())
		{
			fadeTween.Kill();
		}
		// Restoring matters because the edits go to the assigned material itself, not to a
		// per-renderer copy.
		material.SetFloat("_Offset", originalOffset);
		material.SetFloat("_Opacity", originalOpacity);
	}

	private void Update()
	{
		// The offset keeps growing; at 0.01 per second it gains 0.6 per minute.
		material.SetFloat("_Offset", material.GetFloat("_Offset") + speed * Time.deltaTime);
	}

	public void Fade(float opacity, float duration, Ease ease, Action onComplete = null)
	{
		// Killing the previous tween means its onComplete callback never runs.
		if (fadeTween.IsActive())
		{
			fadeTween.Kill();
		}
		fadeTween = material.DOFloat(opacity, "_Opacity", duration).SetEase(ease).OnComplete(delegate
		{
			onComplete?.Invoke();
		});
	}

	public void FadeInstant(float opacity)
	{
		if (fadeTween.IsActive())
		{
			fadeTween.Kill();
		}
		material.SetFloat("_Opacity", opacity);
	}
}
