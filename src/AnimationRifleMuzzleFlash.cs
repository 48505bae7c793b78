/*
 * Each time the rifle-fired animation event is raised, this spawns and plays a self-destroying
 * copy of the muzzle-flash particles at the template's position.
 */
using System;
using UnityEngine;

public class AnimationRifleMuzzleFlash : MonoBehaviour
{
	[SerializeField]
	private CharacterAnimationEvents characterAnimationEvents;

	[SerializeField]
	private ParticleSystem muzzleFlashParticles;

	private void Start()
	{
		characterAnimationEvents.onRifleFired += delegate
		{
			// No parent is passed here, unlike the pistol flash, so the copy sits at the scene
			// root and stays at its spawn pose.
			ParticleSystem particleSystem = UnityEngine.Object.Instantiate(muzzleFlashParticles, muzzleFlashParticles.transform.position, muzzleFlashParticles.transform.rotation);
			ParticleSystem.MainModule main = particleSystem.main;
			main.stopAction = ParticleSystemStopAction.Destroy;
			particleSystem.Play();
		};
	}
}
