/*
 * Acts as a hazard that kills an enemy pushed into it and breaks its model once. OnStart lets the
 * target pass through the hazard's collider and interrupts the enemy's current sequence.
 * OnTargetArrive then applies the kill and effects. A static registry of every live instance and a
 * static set of deactivators let any code turn off all outline pulses at once.
 */
namespace MibeNo
{
    using System.Collections.Generic;
    using MibeNo.Audio;
    using MibeNo.MovementSystems;
    using MibeNo.Utility;
    using UnityEngine;

    public class RailingHazard : MonoBehaviour, IEnvironmentHazard
    {
        [SerializeField]
        private SoundEffect destroySound;

        [SerializeField]
        private ParticleSystem destroyParticlesPrefab;

        [SerializeField]
        private PixelOutlinePulse[] pixelOutlinePulses;

        [SerializeField]
        private Transform model;

        /// <summary>
        /// These static sets outlive scenes. Instances add and remove themselves in Awake and
        /// OnDestroy, and 400 is only the starting capacity.
        /// </summary>
        private static HashSet<object> globalDeactivators = new();

        private static HashSet<RailingHazard> allRailingHazards = new(400);

        public GameObject GameObject => gameObject;


        private void Awake()
        {
            allRailingHazards.Add(this);
        }

        private void OnDestroy()
        {
            allRailingHazards.Remove(this);
        }

        public void OnTargetArrive(Entity target, Vector2 targetMovementDirection, int extraDamage)
        {
            // Kills only a target that is still alive, passing the push direction along.
            if (target.CurrentHealth > 0)
            {
                target.KillByRailingHazard(targetMovementDirection);
            }

            // The active check makes the break effects play once per hazard; later arrivals only
            // kill.
            if (model.gameObject.activeSelf)
            {
                destroySound.Play();
                // Particles spawn half a unit above the hazard, facing the movement direction
                // converted to 3D.
                Instantiate(destroyParticlesPrefab, transform.position + Vector3.up * 0.5f, Quaternion.LookRotation(targetMovementDirection.TopDown2DTo3D()));
                model.gameObject.SetActive(false);
            }
        }

        public IEnvironmentHazard.StartResult OnStart(Entity target, Vector2 targetMovementDirection, int extraDamage)
        {
            Collider hazardCollider = GetComponent<Collider>();
            // The collision is ignored both in the character movement and in physics for each of
            // the target's child colliders, so it can move into the hazard. GetComponent results
            // are used without null checks.
            target.GetComponent<CharacterMovementNew>().IgnoreColliders(new Collider[] { hazardCollider });
            foreach (Collider col in target.GetComponentsInChildren<Collider>())
            {
                Physics.IgnoreCollision(col, hazardCollider);
            }

            EnemyController enemyController = target.GetComponent<EnemyController>();
            enemyController.SequenceController.InterruptSequence(true);
            enemyController.AI.MarkedInterrupted = true;

            return new IEnvironmentHazard.StartResult(true);
        }

        public static void RegisterGlobalDeactivator(object deactivator)
        {
            globalDeactivators.Add(deactivator);
            foreach (RailingHazard railingHazard in allRailingHazards)
            {
                railingHazard.UpdateOutlineState();
            }
        }

        public static void UnregisterGlobalDeactivator(object deactivator)
        {
            globalDeactivators.Remove(deactivator);
            foreach (RailingHazard railingHazard in allRailingHazards)
            {
                railingHazard.UpdateOutlineState();
            }
        }

        private void UpdateOutlineState()
        {
            foreach (PixelOutlinePulse pixelOutlinePulse in pixelOutlinePulses)
            {
                // Outlines pulse only while no deactivator is registered; register and unregister
                // re-run this for every instance.
                pixelOutlinePulse.enabled = globalDeactivators.Count == 0;
            }
        }
    }
}
