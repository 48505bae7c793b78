/*
 * Turns the entity's damage and death notifications into player feedback: sounds, stagger, blood
 * particles, a flash and a gamepad pulse. It passes deaths to PlayerDeathAction, and railing
 * deaths and ordinary deaths share one path.
 */
using System;
using MibeNo.Audio;
using MibeNo.Utility;
using UnityEngine;
using Object = UnityEngine.Object;

namespace MibeNo.MovementSystems
{
    public class PlayerEntityBehaviour : EntityBehaviour
    {
        [SerializeField] private Entity entity;
        [SerializeField] private GameObject bloodSplatterPrefab;
        [SerializeField] private SoundEffect damageSoundEffect;
        [SerializeField] private SoundEffect electricHurtSound;
        [SerializeField] private Stagger stagger;
        [SerializeField] private ParticleSystem bloodParticles;
        [SerializeField] private SoundEffect deathSound;
        [SerializeField] private PlayerDeathAction deathAction;
        [SerializeField] private PlayerFX playerFX;
        
        /// <summary>
        /// Dying on rhythm has no player-specific reaction.
        /// </summary>
        public override void NotifyDiedOnRhythm(TimedEvent timedEvent)
        {
        }
        
        /// <summary>
        /// The damage amount and useStagger are not read; every hit plays the sound, staggers the
        /// player and sprays blood.
        /// </summary>
        public override void OnDealDamage(int damage, Vector2 attackForce, bool useStagger)
        {
            damageSoundEffect.Play();
            stagger.Perform();
            // The 2D top-down force is lifted to 3D so the blood sprays in the direction of the
            // blow.
            bloodParticles.transform.rotation = Quaternion.LookRotation(attackForce.TopDown2DTo3D());
            bloodParticles.Play();
            
            Singleton<GamepadVibrationsController>.GetInstance().Pulse(0.5f, 0.25f, 0.15f);
        }

        public override void OnDealElectricDamage(int damage)
        {
            damageSoundEffect.Play();
            electricHurtSound.Play();
            playerFX.FlashSharp(0.05f);
            // Electric damage has no direction, so blood sprays straight up.
            bloodParticles.transform.rotation = Quaternion.LookRotation(Vector3.up);
            bloodParticles.Play();
        }

        public override void OnDeath(Vector2 deathBlowForce)
        {
            deathSound.Play();
            // The blow force is not used; the death always falls forward.
            deathAction.Perform();
        }
        
        /// <summary>
        /// The player has no fall over a railing; such a death plays as a regular one.
        /// </summary>
        public override void OnDeathByRailing(Vector2 deathBlowForce, float fadeOutDelay, float gravity) => OnDeath(deathBlowForce);

        public override void OnDeathByRunOver(Vector2 hitDirection)
        {
            // The hit direction becomes the run-over velocity, which also sets the shake
            // direction; the sound comes from the death action rather than deathSound.
            deathAction.PerformByRanOver(hitDirection);
        }
    }
}
