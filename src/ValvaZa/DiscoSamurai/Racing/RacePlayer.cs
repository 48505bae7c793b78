/*
 * Moves and animates the player's vehicle across three lanes, indexed 0 to 2 with 1 in the middle,
 * where a lane maps to a local x of (lane - 1) * laneWidth. MoveToLane and Jump set targets and
 * start effects; Update then eases the lateral position along a curve in rhythm time, tilts the
 * model and lets the motor sound settle. The jump coroutines animate height in Unity time. Prepare
 * must run before the first Update because Update reads the rhythm context. Shots and explosions
 * spawn effects that are registered with the race world until they destroy themselves, and events
 * report health, lane, jump and shot changes.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MibeNo.Audio;
using MibeNo.Utility;
using UnityEngine;
using Utility.Events;

namespace ValvaZa.DiscoSamurai.Racing
{
    public class RacePlayer : MonoBehaviour, IValueProvider<RythmContext>
    {
        /// <summary>
        /// CurrentHealth is reset to this value by Prepare.
        /// </summary>
        [field: SerializeField] public int MaxHealth { get; private set; } = 3;

        [SerializeField] private GameObject model;
        [SerializeField] private GameObject wreckModel;
        [SerializeField] private CustomizedMotorModel customizedMotorModel;
        [SerializeField] private Collider roadCollider;
        [SerializeField] private CharacterAnimations characterAnimations;
        /// <summary>
        /// Evaluated on the fraction of the current lane move that is done, from 0 to 1; the result
        /// is scaled by the number of lanes being crossed.
        /// </summary>
        [SerializeField] private AnimationCurve laneChangeCurve;
        /// <summary>
        /// Rate, in lanes per second of rhythm time, at which currentLane moves toward TargetLane.
        /// </summary>
        [SerializeField] public float laneChangeSpeed = 2f;
        [SerializeField] private float jumpHeight = 1.5f;
        [SerializeField] private AnimationCurve jumpCurve;
        [SerializeField] private AnimationCurve jumpPitchCurve;
        [SerializeField] private AnimationCurve jumpLandingCurve;
        [SerializeField] private ParticleSystem jetParticles;
        [SerializeField] private ParticleSystem jumpParticlesPrefab;
        [SerializeField] private ParticleSystem groundSparksParticles;
        [SerializeField] private ParticleSystem explosionParticlesPrefab;
        [SerializeField] private ParticleSystem wreckSparksParticles;
        [SerializeField] private BulletTrailFX bulletTrailPrefab;
        [SerializeField] private ParticleSystem muzzleFlashLeftParticles;
        [SerializeField] private ParticleSystem muzzleFlashRightParticles;
        /// <summary>
        /// Roll and yaw in degrees at a full direction value of 1, reached at the very start of a
        /// lane move.
        /// </summary>
        [SerializeField] private float maxRoll = 75f;
        [SerializeField] private float maxYaw = 30f;
        [SerializeField] private Vector2Event shootShakeEvent;
        [SerializeField] private float shootShakePower = 0.1f;
        [SerializeField] private Vector2Event movementShakeEvent;
        [SerializeField] private float movementShakePower = 0.1f;
        [SerializeField] private Vector2Event explosionShakeEvent;

        [Header("Audio")]
        [SerializeField] private SoundEffect laneChangeSound;
        [SerializeField] private SoundEffect ambientMotorSound;
        /// <summary>
        /// After a rev, pitch and volume move back from the rev values to the base values at their
        /// recovery speed per second. For example, pitch goes from 1.1 to 1 at 0.2 per second,
        /// which takes 0.5 s.
        /// </summary>
        [SerializeField] private float ambientMotorSoundBasePitch = 1f;
        [SerializeField] private float ambientMotorSoundRevPitch = 1.1f;
        [SerializeField] private float ambientMotorSoundPitchRecoverySpeed = 0.2f;
        [SerializeField] private float ambientMotorSoundBaseVolume = 1f;
        [SerializeField] private float ambientMotorSoundRevVolume = 1.3f;
        [SerializeField] private float ambientMotorSoundVolumeRecoverySpeed = 0.2f;
        [Space]
        [SerializeField] private SoundEffect shootSound;
        [SerializeField] private SoundEffect jumpSound;
        [SerializeField] private SoundEffect groundHitSound;
        [SerializeField] private SoundEffect explosionSound;

        public bool InAir { get; private set; }

        public int CurrentHealth { get; private set; }
        /// <summary>
        /// Starts in the middle lane; Prepare resets it to 1.
        /// </summary>
        public int TargetLane { get; private set; } = 1;

        private RythmContext rhythmContext;
        private RaceWorld raceWorld;
        /// <summary>
        /// Placeholder until Prepare copies the world's lane width.
        /// </summary>
        private float laneWidth = 2f;
        /// <summary>
        /// Fractional lane index that tracks toward TargetLane at laneChangeSpeed.
        /// </summary>
        private float currentLane;
        /// <summary>
        /// Fractional lane where the current move began; with TargetLane it defines the span the
        /// curve is scaled over.
        /// </summary>
        private float laneChangeStart;
        /// <summary>
        /// Extra pitch in degrees, written by the jump animation and reset to 0 when it lands.
        /// </summary>
        private float jumpPitch;
        private float originalHeight;
        private Vector3 originalJetParticlesScale;
        private Coroutine jumpCoroutine;
        private bool landing;
        /// <summary>
        /// True only during the first 0.05 s of a landing; it gates the ground spark emission in
        /// Update.
        /// </summary>
        private bool landingGrazingGround;
        /// <summary>
        /// Once set by Explode, Update stops writing the lateral position, so the wreck stays where
        /// it was.
        /// </summary>
        private bool exploded;
        private ParticleSystem[] allGroundSparksParticleSystems;

        private SoundEffectsScheduler soundEffectsScheduler;
        private SoundEffect.PlayData ambientMotorSoundData;
        private float ambientMotorSoundTargetPitch;
        private float ambientMotorSoundTargetVolume;

        public event System.Action OnHealthChanged;
        public event System.Action OnLaneChanged;
        public event System.Action OnJumped;
        public event System.Action OnShotLeft;
        public event System.Action OnShotRight;

        private void Awake()
        {
            originalHeight = transform.localPosition.y;
            originalJetParticlesScale = jetParticles.transform.localScale;
            allGroundSparksParticleSystems = groundSparksParticles.GetComponentsInChildren<ParticleSystem>();
            wreckModel.gameObject.SetActive(false);
        }

        private void Start()
        {
            groundSparksParticles.GetComponent<CustomUpdateParticles>().Play();
        }

        private void OnDestroy()
        {
            if (ambientMotorSoundData != null)
            {
                ambientMotorSoundData.Stop();
            }
        }

        private void Update()
        {
            //Lane changing
            currentLane = Mathf.MoveTowards(currentLane, TargetLane, (float)(laneChangeSpeed * rhythmContext.TimeContext.DeltaTime));
            float currentPositionRelativeToStart = currentLane - laneChangeStart;
            // Fraction of the move that is done. When the target equals the start, it is forced to
            // 1 to avoid dividing by zero. Example: start 1, target 2, currentLane 1.5 gives 0.5 /
            // 1 = 0.5.
            float currentPercentageOfChange = Mathf.Approximately(TargetLane, laneChangeStart) ? 1f : currentPositionRelativeToStart / Mathf.Abs(TargetLane - laneChangeStart);
            // The curve output is given the move's direction and scaled by its span. With a linear
            // curve, the example above gives 0.5, or -0.5 for a move from 1 to 0 at currentLane
            // 0.5.
            float valueOnCurve = (laneChangeCurve.Evaluate(Mathf.Abs(currentPercentageOfChange)) * (Mathf.Sign(currentPositionRelativeToStart)
                * Mathf.Abs(TargetLane - laneChangeStart)));
            float currentPosition = transform.localPosition.x;
            if (!exploded)
            {
                // Converts the eased lane to x. Start 1 plus 0.5 gives (1.5 - 1) * 2 = 1 with a
                // lane width of 2.
                currentPosition = (laneChangeStart + valueOnCurve - 1) * laneWidth;
            }

            // Goes from 1 at the start of a move (Mathf.Sign(0) is 1) down to 0 when a curve
            // ending at 1 reaches the target. Example: 1 - 0.5 = 0.5 halfway right, and -1 + 0.5 =
            // -0.5 halfway left. It is 0 when there is no span.
            float directionPercentage = Mathf.Approximately(TargetLane, laneChangeStart) ? 0f : Mathf.Sign(valueOnCurve) - (valueOnCurve / Mathf.Abs(TargetLane - laneChangeStart));

            //Rolling tilt
            Quaternion zRotation = Quaternion.Euler(0, 0, -1 * directionPercentage * maxRoll);

            //Yaw rotation
            Quaternion yRotation = Quaternion.Euler(0, 1 * directionPercentage * maxYaw, 0);

            //Pitch while jumping
            Quaternion xRotation = Quaternion.Euler(jumpPitch, 0, 0);
            // LookRotation(Vector3.forward) is the identity, so the model turns by roll, then yaw,
            // then jump pitch.
            Quaternion finalRotation = Quaternion.LookRotation(Vector3.forward) * zRotation * yRotation * xRotation;
            transform.localPosition = new Vector3(currentPosition, transform.localPosition.y, transform.localPosition.z);
            model.transform.localRotation = finalRotation;

            foreach (var item in allGroundSparksParticleSystems)
            {
                // Sparks emit only while the vehicle is grounded and inside the short grazing
                // window at the start of a landing.
                if (!InAir && landingGrazingGround)
                {
                    item.EnableEmission();
                }
                else
                {
                    item.DisableEmission();
                }
            }

            // Recovery uses Unity's Time.deltaTime rather than the rhythm clock, unlike the lane
            // motion above.
            ambientMotorSoundTargetPitch = Mathf.MoveTowards(ambientMotorSoundTargetPitch, ambientMotorSoundBasePitch, ambientMotorSoundPitchRecoverySpeed * Time.deltaTime);
            SetAmbientMotorSoundPitch(ambientMotorSoundTargetPitch);

            ambientMotorSoundTargetVolume = Mathf.MoveTowards(ambientMotorSoundTargetVolume, ambientMotorSoundBaseVolume, ambientMotorSoundVolumeRecoverySpeed * Time.deltaTime);
            SetAmbientMotorSoundVolume(ambientMotorSoundTargetVolume);
        }

        /// <summary>
        /// Applies the pitch to every audio source of the ambient motor sound. Nothing happens
        /// until Prepare has started that sound.
        /// </summary>
        private void SetAmbientMotorSoundPitch(float pitch)
        {
            if (ambientMotorSoundData != null)
            {
                foreach (var item in ambientMotorSoundData.AllAudioContexts)
                {
                    item.AudioSource.pitch = pitch;
                }
            }
        }

        private void SetAmbientMotorSoundVolume(float volume)
        {
            if (ambientMotorSoundData != null)
            {
                foreach (var item in ambientMotorSoundData.AllAudioContexts)
                {
                    item.AudioSource.volume = volume;
                }
            }
        }

        /// <summary>
        /// Must run before Update and before the shots and jumps that read the rhythm context or
        /// race world. It resets health and lane and creates a child scheduler that plays sounds on
        /// the rhythm clock. It then starts the idle animation and ambient motor loop at their base
        /// pitch and volume.
        /// </summary>
        public void Prepare(RythmContext rhythmContext, RaceWorld raceWorld)
        {
            this.rhythmContext = rhythmContext;
            this.raceWorld = raceWorld;
            this.laneWidth = raceWorld.LaneWidth;
            CurrentHealth = MaxHealth;
            TargetLane = 1;
            laneChangeStart = 1f;

            soundEffectsScheduler = new GameObject("Sound effects scheduler").AddComponent<SoundEffectsScheduler>();
            soundEffectsScheduler.transform.parent = transform;
            soundEffectsScheduler.Init(rhythmContext.TimeContext);

            characterAnimations.SetupAnimations();
            characterAnimations.Motor_Idle.Play();
            ambientMotorSoundData = soundEffectsScheduler.Play(ambientMotorSound);

            ambientMotorSoundTargetPitch = ambientMotorSoundBasePitch;
            SetAmbientMotorSoundPitch(ambientMotorSoundTargetPitch);
            ambientMotorSoundTargetVolume = ambientMotorSoundBaseVolume;
            SetAmbientMotorSoundVolume(ambientMotorSoundTargetVolume);
        }

        /// <summary>
        /// No lower bound: health can drop to zero and below. Listeners of OnHealthChanged act on
        /// the new value.
        /// </summary>
        public void ReceiveHit()
        {
            CurrentHealth--;
            OnHealthChanged?.Invoke();
        }

        /// <summary>
        /// The lane is clamped to 0..2, so asking for a lane past the edge acts like asking for the
        /// edge lane. If that is the current lane, it revs in place. The jet boost and shake happen
        /// in every case.
        /// </summary>
        public void MoveToLane(int lane)
        {

            //Position
            int newLane = Mathf.Clamp(lane, 0, 2);

            BoostJet();
            int laneChange = newLane - TargetLane;
            // The shake direction turns 90 degrees per lane of change. With no change the angle is
            // 45 degrees, giving about (-0.71, -0.71); moving one lane up gives -45 degrees, or
            // about (-0.71, 0.71).
            Vector2 shakeDirection = (Quaternion.Euler(0, 0, 45 - (laneChange * 90)) * Vector2.left);
            movementShakeEvent.RaiseEvent(shakeDirection * movementShakePower);
            if (laneChange == 0)
            {
                RevUp();
            }
            else
            {
                laneChangeSound.Play();
            }

            // For the same lane, only the effects above play: TargetLane, the eased position and
            // OnLaneChanged are left alone.
            if (newLane == TargetLane) return;

            // Inverse of (lane - 1) * laneWidth applied to the actual x, so a move that interrupts
            // another starts from where the vehicle really is. Example: x = 1 with width 2 gives
            // lane 1.5.
            currentLane = transform.localPosition.x / laneWidth + 1;
            laneChangeStart = currentLane;
            TargetLane = newLane;
            OnLaneChanged?.Invoke();
        }

        private void RevUp()
        {
            ambientMotorSoundTargetPitch = ambientMotorSoundRevPitch;
            ambientMotorSoundTargetVolume = ambientMotorSoundRevVolume;
        }

        /// <summary>
        /// Each call starts a coroutine, but JumpCoro ends at once while InAir, so presses in
        /// mid-air are ignored.
        /// </summary>
        public void Jump()
        {
            StartCoroutine(JumpCoro());
        }

        public void ApplyCustomization()
        {
            customizedMotorModel.ApplyCustomization();
        }

        private IEnumerator JumpCoro()
        {
            if (InAir) yield break;

            InAir = true;

            SpawnJumpParticles();

            BoostJet();
            RevUp();
            jumpSound.Play();

            movementShakeEvent.RaiseEvent(Vector2.down * movementShakePower);

            OnJumped?.Invoke();

            //Animate the jump
            float animationDuration = (rhythmContext.BeatSystem.SecondsPerBeat - 0.05f);
            // Stops an earlier animation that may still be in its landing phase, so only one
            // coroutine writes the height.
            if (jumpCoroutine != null)
            {
                StopCoroutine(jumpCoroutine);
            }
            jumpCoroutine = StartCoroutine(JumpAnimationCoro(animationDuration));
            yield return new WaitForSeconds(animationDuration);
            // InAir clears when the arc ends. The landing bounce continues in JumpAnimationCoro,
            // and another jump can start during it.
            InAir = false;
        }

        /// <summary>
        /// Runs in two phases: the arc over the given duration, then a fixed 0.2 s landing bounce.
        /// Height goes back to originalHeight between the phases, and landingGrazingGround is
        /// cleared after the first 0.05 s of the bounce.
        /// </summary>
        private IEnumerator JumpAnimationCoro(float duration)
        {
            float startTime = Time.time;
            while (Time.time < startTime + duration)
            {
                float normalized = Mathf.InverseLerp(startTime, startTime + duration, Time.time); //From 0 to 1 (even if Time.time >startTime+duration it will still produce 1)
                transform.localPosition = new Vector3(transform.localPosition.x, originalHeight + jumpCurve.Evaluate(normalized) * jumpHeight, transform.localPosition.z);
                jumpPitch = -jumpPitchCurve.Evaluate(normalized);
                yield return null;
            }
            transform.localPosition = new Vector3(transform.localPosition.x, originalHeight, transform.localPosition.z);
            jumpPitch = 0f;

            float landingStartTime = Time.time;
            float landingDuration = 0.2f;
            landing = true;
            landingGrazingGround = true;

            groundHitSound.Play();

            while (Time.time < landingStartTime + landingDuration)
            {
                float normalized = Mathf.InverseLerp(landingStartTime, landingStartTime + landingDuration, Time.time);
                transform.localPosition = new Vector3(transform.localPosition.x, originalHeight + jumpLandingCurve.Evaluate(normalized) * jumpHeight, transform.localPosition.z);
                if (Time.time > landingStartTime + 0.05f)
                {
                    landingGrazingGround = false;
                }

                yield return null;
            }
            landing = false;
            landingGrazingGround = false;
        }

        public bool IsRoadCollider(Collider collider)
        {
            // True only for this vehicle's own road collider, not for any other road collider.
            return collider == roadCollider;
        }

        private void BoostJet()
        {
            // The jet is set to 1.5 times its original scale and tweened back over 0.4 s. DOKill
            // cancels a tween in progress, so rapid calls restart from the enlarged size.
            jetParticles.transform.localScale = originalJetParticlesScale * 1.5f;
            jetParticles.transform.DOKill();
            jetParticles.transform.DOScale(originalJetParticlesScale, 0.4f).SetEase(Ease.OutCubic);
        }

        private void SpawnJumpParticles()
        {
            // Spawned under the parent rather than the vehicle, so the puff does not follow the
            // vehicle's lateral movement. It destroys itself once stopped.
            var particles = Instantiate(jumpParticlesPrefab, transform.position, transform.rotation, transform.parent);
            particles.SetStopAction(ParticleSystemStopAction.Destroy);
            particles.GetComponent<CustomUpdateParticles>().Play();
        }

        /// <summary>
        /// Uses the world passed in, not the field set by Prepare. The explosion is registered as a
        /// moving world object and removed when its particles are destroyed. The vehicle swaps to
        /// the wreck model, the motor loop stops, and exploded freezes the lateral position in
        /// Update.
        /// </summary>
        public void Explode(RaceWorld raceWorld)
        {
            var explosionParticles = Instantiate(explosionParticlesPrefab, transform.position, Quaternion.LookRotation(Vector3.up), transform.parent);
            MovingWorldGameObject explosionParticlesMovingWorldObj = new MovingWorldGameObject(explosionParticles.gameObject, 40f);

            explosionParticles.SetStopAction(ParticleSystemStopAction.Destroy);
            explosionParticles.GetComponent<CustomUpdateParticles>().OnDestroy += () =>
            {
                raceWorld.RemoveMovingWorldObject(explosionParticlesMovingWorldObj);
            };
            explosionParticles.GetComponent<CustomUpdateParticles>().Play();
            raceWorld.AddMovingWorldObject(explosionParticlesMovingWorldObj);

            model.gameObject.SetActive(false);
            wreckModel.gameObject.SetActive(true);
            wreckSparksParticles.GetComponent<CustomUpdateParticles>().Play();
            if (ambientMotorSoundData != null)
            {
                ambientMotorSoundData.Stop();
            }
            explosionSound.Play();
            explosionShakeEvent.RaiseEvent(new Vector2(-1, -1).normalized * 0.25f);
            exploded = true;
        }

        public void ShootLeft(Vector3 target)
        {
            characterAnimations.Motor_ShootLeft.Play();
            muzzleFlashLeftParticles.Play();
            // Each side has its own shake direction and animation; both then share Shoot and raise
            // their own event.
            shootShakeEvent.RaiseEvent((Quaternion.Euler(0, 0, -30) * Vector2.up) * shootShakePower);
            Shoot(target);
            OnShotLeft?.Invoke();
        }
        public void ShootRight(Vector3 target)
        {
            characterAnimations.Motor_ShootRight.Play();
            muzzleFlashRightParticles.Play();
            shootShakeEvent.RaiseEvent((Quaternion.Euler(0, 0, 30) * Vector2.right) * shootShakePower);

            Shoot(target);
            OnShotRight?.Invoke();
        }

        private void Shoot(Vector3 target)
        {
            // The trail starts 1.25 units above and 3 units ahead of the vehicle. It is registered
            // with the world from Prepare and removed again when the trail is destroyed.
            var bulletFX = Instantiate(bulletTrailPrefab, transform.parent);
            bulletFX.PlayOneShot(transform.position + Vector3.up * 1.25f + transform.forward * 3f, target, 2f);
            MovingWorldGameObject movingWorldObject = new MovingWorldGameObject(((Component)bulletFX).gameObject, 40f);
            bulletFX.OnDestroy += () =>
            {
                raceWorld.RemoveMovingWorldObject(movingWorldObject);
            };
            raceWorld.AddMovingWorldObject(movingWorldObject);

            shootSound.Play();
        }

        /// <summary>
        /// Exposes the rhythm context given to Prepare; it is null before Prepare runs.
        /// </summary>
        RythmContext IValueProvider<RythmContext>.GetValue()
        {
            return rhythmContext;
        }
    }
}
