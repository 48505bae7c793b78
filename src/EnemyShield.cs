/*
 * Shows an enemy shield as a particle effect whose material alpha and fresnel size are tweened.
 * Awake caches the material and its starting fresnel size, stops the particles and makes them
 * transparent. The Active flag makes repeated Activate or Deactivate calls do nothing. Hits pulse
 * the fresnel size and ease it back over one beat.
 */
using DG.Tweening;
using MibeNo.Audio;
using UnityEngine;

public class EnemyShield : MonoBehaviour
{
	[SerializeField] private ParticleSystem shieldParticles;
	[SerializeField] private ParticleSystem explosionParticles;
	[SerializeField] private SoundEffect hitSound;
	[SerializeField] private SoundEffect destroySound;
	[SerializeField] private SoundEffect activateSound;
	
	private Material shieldParticlesMat;
	private float originalFresnelSize;
	private Tween shieldFadeTween;
	private Tween shieldFresnelTween;
	
	public bool Active { get; private set; }

	private void Awake()
	{
		// Renderer.material returns this renderer's own material instance, so the alpha and
		// fresnel changes here stay on this shield.
		shieldParticlesMat = shieldParticles.GetComponent<ParticleSystemRenderer>().material;
		// Read once here so that ShowHitVisuals can always ease back to the starting size.
		originalFresnelSize = shieldParticlesMat.GetFloat("FresnelSize");
		var main = shieldParticles.main;
		main.playOnAwake = false;
		shieldParticles.Stop();
		shieldParticlesMat.SetFloat("_Alpha", 0f);
	}

	public void Activate(float visualActivationDuration = 0.4f)
	{
		if (Active)
			return;

		Active = true;
		shieldParticles.Clear();
		shieldParticles.GetComponent<CustomUpdateParticles>().Play();
		// Kills a still-running fade so two tweens never drive _Alpha at the same time.
		if (shieldFadeTween.IsActive())
			shieldFadeTween.Kill();
		shieldFadeTween = shieldParticlesMat.DOFloat(1f, "_Alpha", visualActivationDuration);
		activateSound.Play();
	}

	public void Deactivate()
	{
		if (!Active)
			return;

		Active = false;
		ShowHitVisuals();
		explosionParticles.GetComponent<CustomUpdateParticles>().Play();
		destroySound.Play();
		// Same kill as in Activate; the fade-out is a fixed 0.15 s.
		if (shieldFadeTween.IsActive())
			shieldFadeTween.Kill();
		shieldFadeTween = shieldParticlesMat.DOFloat(0f, "_Alpha", 0.15f);
	}

	public void ShowHit()
	{
		ShowHitVisuals();
		hitSound.Play();
	}

	private void ShowHitVisuals()
	{
		if (shieldFresnelTween.IsActive())
			shieldFresnelTween.Kill();
		
		// Jumps to 1.6, then eases back to the cached size over one beat with an in-out sine
		// curve.
		shieldParticlesMat.SetFloat("FresnelSize", 1.6f);
		shieldFresnelTween = shieldParticlesMat.DOFloat(originalFresnelSize, "FresnelSize",
			GameManager.Instance.RhythmContext.BeatSystem.SecondsPerBeat).SetEase(Ease.InOutSine);
	}
}
