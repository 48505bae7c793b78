/*
 * Each time the pistol-fired animation event is raised, this spawns a fresh copy of the
 * muzzle-flash particles, parents it under this object and plays it. The copy destroys itself once
 * it stops.
 */
using System;
using UnityEngine;

public class AnimationPistolMuzzleFlash : MonoBehaviour
{
	[SerializeField]
	private CharacterAnimationEvents characterAnimationEvents;

	[SerializeField]
	private ParticleSystem muzzleFlashParticles;

	private void Start()
	{
		characterAnimationEvents.onPistolFired += delegate
		{
			// The copy is parented to this transform, so the flash moves with the character while
			// it plays.
			ParticleSystem particleSystem = UnityEngine.Object.Instantiate(muzzleFlashParticles, muzzleFlashParticles.transform.position, muzzleFlashParticles.transform.rotation, base.transform);
			ParticleSystem.MainModule main = particleSystem.main;
			main.stopAction = ParticleSystemStopAction.Destroy;
			particleSystem.Play();
		};
	}
}
