/*
 * Drives one enemy riding a car in the racing scene: a caller moves it each step with Move, which
 * reports what the body and the gun-sight line touched, then calls GetShot when the enemy is hit
 * or Shot when it fires. Despawning and the out-of-view check are handed to a
 * GameObjectAutoDespawnBehaviour built in Awake. The tween GetShot starts is tracked so that
 * OnDestroy can kill it, and wasShot is set only by GetShot.
 */
namespace ValvaZa.DiscoSamurai.Racing
{
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using UnityEngine;
    using DG.Tweening;
    using MibeNo.Audio;
    using MibeNo.Utility;

    public class EnemyObstacle : MonoBehaviour, IAutoDespawnwable
    {
        [SerializeField]
        private new Rigidbody rigidbody = default;
        [SerializeField]
        private Collider mainCollider = default;
        [SerializeField]
        private Collider gunSightCollider = default;
        [SerializeField]
        private CharacterAnimations characterAnimations = default;
        [SerializeField]
        private GameObject gunSightLaser = default;
        [SerializeField]
        private ParticleSystem muzzleFlashParticles = default;
        [SerializeField]
        private SoundEffect shotSound = default;
        [SerializeField]
        private CustomUpdateParticles bloodSplashParticles = default;
        [SerializeField]
        private Transform model = default;
        [SerializeField]
        private Transform carModel = default;
        [SerializeField]
        private SoundEffect getShotSound = default;

        /// <summary>
        /// Created in Awake with a view distance of 40, so IsOutOfView turns true once this
        /// object's local z drops below -40; Despawn, IsOutOfView and AddOnDespawnAction all need
        /// Awake to have run.
        /// </summary>
        private GameObjectAutoDespawnBehaviour autoDespawnBehaviour = null;
        /// <summary>
        /// Holds the knockback tween from GetShot so that OnDestroy can kill it if the object is
        /// destroyed mid-tween.
        /// </summary>
        private TweenTracker tweenTracker = new TweenTracker();
        private bool wasShot = false;
        private ProPixelizerFX characterProPixelizerFX;
        private ProPixelizerFX carProPixelizerFX;

        public Vector3 CharacterPosition => characterAnimations.transform.position;
        public bool WasShot => wasShot;
        public GameObject CarModel => carModel.gameObject;

        private void Awake()
        {
            autoDespawnBehaviour = new GameObjectAutoDespawnBehaviour(gameObject, 40);
            characterProPixelizerFX = new ProPixelizerFX(characterAnimations.gameObject);
            characterProPixelizerFX.SetOutlineID(11);
            carProPixelizerFX = new ProPixelizerFX(carModel.gameObject);
        }

        private void Start()
        {
            // Animations are set up before the first clip plays; the enemy stays in the prepare
            // pose until Shot or GetShot switches it.
            characterAnimations.SetupAnimations();
            characterAnimations.ShootDoubleAttack_Prepare.Play();
        }

        private void OnDestroy()
        {
            tweenTracker.KillTrackedTweens(false);
        }

        public void Despawn()
        {
            autoDespawnBehaviour.Despawn();
        }

        public bool IsOutOfView()
        {
            return autoDespawnBehaviour.IsOutOfView();
        }

        public MoveResult Move(Vector3 movement)
        {
            // Both casts run from the current position before the body is moved, so the result
            // describes this step's path; sweep hits and colliders already overlapped are joined,
            // and one collider can appear in both.
            RaycastHit[] castedMainHits = mainCollider.CastAll(movement.normalized, movement.magnitude, -1, QueryTriggerInteraction.Ignore);
            Collider[] overlappedMainColliders = mainCollider.Overlap(-1, QueryTriggerInteraction.Ignore);
            List<Collider> hitColliders = castedMainHits
                .Select(x => x.collider)
                .Concat(overlappedMainColliders)
                .ToList();

            // Once GetShot has disabled the gun sight, no sight cast is made and ShotColliders
            // comes back empty.
            RaycastHit[] castedGunSightHits = gunSightCollider.enabled
                ? gunSightCollider.CastAll(movement.normalized, movement.magnitude, -1, QueryTriggerInteraction.Ignore)
                : new RaycastHit[0];

            rigidbody.position += movement;
            // The transform is written too, so it matches the rigidbody at once rather than after
            // the next physics sync.
            rigidbody.transform.position = rigidbody.position;
            return new MoveResult(hitColliders, castedGunSightHits.Select(x => x.collider).ToList());
        }

        public void SetLocalPosition(Vector3 localPosition)
        {
            transform.localPosition = localPosition;
            // Uses the transform's resulting world position, so the parent's translation is
            // included.
            rigidbody.position = transform.position;
        }

        public void AddOnDespawnAction(Action action)
        {
            autoDespawnBehaviour.AddOnDespawnAction(action);
        }

        public void GetShot()
        {
            gunSightCollider.enabled = false;
            gunSightLaser.gameObject.SetActive(false);
            characterAnimations.KnockdownDeath.Play();
            // Pushes the character along world forward, converted by its world-to-local matrix and
            // scaled by 1.5 times the model's x scale, over 1 second; with a scale of 1 the offset
            // is +1.5, and after SetModelForRightLane sets -1 it is -1.5, the other way.
            var moveTween = characterAnimations.transform.DOLocalMove(characterAnimations.transform.localPosition +
                characterAnimations.transform.worldToLocalMatrix.MultiplyVector(Vector3.forward * model.transform.localScale.x) * 1.5f, 1)
                .SetEase(Ease.OutCubic);
            tweenTracker.Register(moveTween);
            bloodSplashParticles.Play();
            getShotSound.Play();
            wasShot = true;
        }

        public void Shot()
        {
            gunSightLaser.gameObject.SetActive(false);
            characterAnimations.ShootPenetratingAttack_Attack.Play();
            muzzleFlashParticles.Play();
            shotSound.Play();
        }

        public void SetModelForRightLane()
        {
            model.transform.localScale = new Vector3(-1, 1, 1);
        }

        public void SetHighlightColor(Color color)
        {
            characterProPixelizerFX.SetOutlineColor(color);
            carProPixelizerFX.SetOutlineColor(color);
        }

        public class MoveResult
        {
            public List<Collider> HitColliders { get; }
            public List<Collider> ShotColliders { get; }

            public MoveResult(List<Collider> hitColliders, List<Collider> shotColliders)
            {
                HitColliders = hitColliders;
                ShotColliders = shotColliders;
            }
        }
    }
}
