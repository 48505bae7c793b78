/*
 * Drives the player's visuals. Each frame it sets a beat flash on the body and hair overlays,
 * timed by the next visual rhythm event, and pulses the hair emission while enough flow is held in
 * combat. It also fades the character, shadow and indicators in and out on spawn and despawn, with
 * particle bursts. Awake gathers the materials, and Start creates the events consumer that
 * LateUpdate reads. Visibility of the direction and beat indicators comes from several flags and
 * two hide-request sets, and is applied only in UpdateGroundIndicators, which is called after each
 * change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using NaughtyAttributes;
using MibeNo.Utility;
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace MibeNo.MovementSystems
{
    public class PlayerFX : MonoBehaviour
    {
        [SerializeField] private Player player;
        [SerializeField] private ParticleSystem despawnProgressParticlesPrefab;
        [SerializeField] private ParticleSystem spawnFinishedParticlesPrefab;
        [SerializeField] private PulseDecalsSpawner beatIndicator;
        [SerializeField] private DecalProjector shadowProjector;
        [SerializeField] private DirectionIndicator directionIndicator;
        [SerializeField] private SwordGlimmer swordGlimmer;
        [SerializeField] private SlashFXManager slashFXManager;
        [SerializeField] private ParticleSystem beatMissParticles;
        [SerializeField] private ValueProvider<RythmContext> rhythmContextProvider;
        [SerializeField, ColorUsage(true, true)] private Color beatFlashColor;
        [SerializeField, ColorUsage(true, true)] private Color beatSecondaryFlashColor;
        [SerializeField, ColorUsage(true, true)] private Color beatHairFlashColor;
        [SerializeField] private AnimationCurve ease;
        [SerializeField] private GameObject hairModel;
        [SerializeField] private SkinnedMeshRenderer characterModel;
        [SerializeField, ColorUsage(true, true)] private Color hairEmissionColorOnFlowOwned;
        [SerializeField, ColorUsage(true, true)] private Color hairEmissionPulseColorOnFlowOwned;
        
        public SwordGlimmer SwordGlimmer => swordGlimmer;
        public SlashFXManager SlashFXManager => slashFXManager;

        private ProPixelizerFX proPixelizerFX;
        private CharacterShadowFX characterShadowFX;
        
        /// <summary>
        /// Gathered once in Awake, together with their starting emission, so the hair can ease back
        /// to that emission when the flow effect ends.
        /// </summary>
        private ProPixelizerMaterial[] hairModelMaterials;
        private Dictionary<ProPixelizerMaterial, Color> hairMaterialsOriginalEmission;
        
        private TimedEventsQueueConsumer eventsConsumer;

        /// <summary>
        /// Only DisableDirectionIndicator writes this field, and it sets it to false; nothing in
        /// this class turns it back on.
        /// </summary>
        private bool directionIndicatorEnabled = true;
        private bool beatIndicatorEnabled = true;
        /// <summary>
        /// Set by HideIndicators and cleared by ShowIndicators; while set, Spawn leaves the
        /// indicators alone.
        /// </summary>
        private bool indicatorsHidden;

        private ProPixelizerMaterial[] characterMaterials;
        
        /// <summary>
        /// Each requester is an object key. Registering the same object twice counts once, so a
        /// single unregister removes it, and the indicators show again only when the set is empty.
        /// </summary>
        private HashSet<object> groundIndicatorsHideRequests = new HashSet<object>();
        private HashSet<object> directionIndicatorHideRequests = new HashSet<object>();
        
        private bool spawned;
        
        public Action OnSpawn { get; set; }
        public Action OnDespawn { get; set; }

        private void Awake()
        {
            proPixelizerFX = new ProPixelizerFX(gameObject);

            // Takes the materials of every renderer under the hair model; a renderer that yields
            // null materials adds nothing.
            hairModelMaterials = hairModel.GetComponentsInChildren<Renderer>()
                .SelectMany(x =>
                {
                    proPixelizerFX.TryGetMaterials(x, out var materials);
                    return materials ?? new ProPixelizerMaterial[]{};
                }).ToArray();
            // Each material may appear only once, because ToDictionary throws on a duplicate key.
            hairMaterialsOriginalEmission = hairModelMaterials.ToDictionary(x => x, x => x.GetEmissionColor());
            
            characterMaterials = new ProPixelizerMaterial[]{};
            proPixelizerFX.TryGetMaterials(characterModel, out characterMaterials);
            
            characterShadowFX = new CharacterShadowFX(shadowProjector);
        }

        private void Start()
        {
            var rhythmContext = rhythmContextProvider.Result.GetValue();
            // The consumer is attached at runtime to this GameObject and fed the rhythm context's
            // queue, time and latency settings.
            eventsConsumer = gameObject.AddComponent<TimedEventsQueueConsumer>();
            eventsConsumer.Init(rhythmContext.TimedEventsQueue, rhythmContext.TimeContext, rhythmContext.LatencySettings);
        }

        // Avoid race condition with direction indicator update
        private void LateUpdate()
        {
            var rhythmContext = rhythmContextProvider.Result.GetValue();
            // Progress through the beat: 1 minus the time to the next visual event divided by
            // seconds per beat. At 0.5 s per beat with 0.1 s left, it is 1 - 0.2 = 0.8.
            var progress = 1 - eventsConsumer.GetTimeToNextVisualEvent() / rhythmContext.BeatSystem.SecondsPerBeat;
            
            var combatManager = Singleton<GameplayManager>.GetInstance()?.CombatManager;
            var inCombat = combatManager != null && combatManager.CombatInProgress;
            // True unless the current level is a CasualLevel; if the gameplay manager or level
            // player is missing, null is not a CasualLevel, so this is also true.
            var isInLevel = Singleton<GameplayManager>.GetInstance()?.LevelsPlayer?.CurrentLevel is not CasualLevel;
            
            // When flashing is turned off globally or in a casual level, the overlays are set to
            // Color.clear instead.
            bool beatEffectEnabled = GlobalSettings.EnablePlayerFlashing && isInLevel;
            
            // Moves from the full flash colour toward the same colour with zero alpha, as far as
            // the ease curve gives for the current progress.
            var beatFlashColorCurrent = Color.Lerp(beatFlashColor, beatFlashColor.WithA(0), ease.Evaluate(progress));
            var beatFlashColorResult =
                beatEffectEnabled ?
                    beatFlashColorCurrent :
                    Color.clear;
            
            proPixelizerFX.SetOverlayColor(beatFlashColorResult);

            var hairMaterialFlashColorCurrent = Color.Lerp(beatHairFlashColor, beatHairFlashColor.WithA(0), ease.Evaluate(progress));
            // Every hair material gets the same overlay, which is computed once per frame.
            foreach (var hairMaterial in hairModelMaterials)
            {
                var hairBeatFlashColorResult = 
                    beatEffectEnabled ? 
                        hairMaterialFlashColorCurrent :
                        Color.clear;
                hairMaterial.SetOverlayColor(hairBeatFlashColorResult);
            }

            // Needs an unlocked power, flow of at least one segment (equal counts, because the <
            // test is negated) and a combat in progress.
            var isFlowEffectActive = player.IsAnyPowerUnlocked()
                                     && !(player.Flow.CurrentValue < player.Flow.FlowPerSegment)
                                     && inCombat;
            
            foreach (var hairMaterial in hairModelMaterials)
            {
                if (isFlowEffectActive)
                {
                    // Fades from the pulse colour at progress 0 to the steady colour at progress
                    // 1, restarting each beat.
                    var colorPulse = Color.Lerp(hairEmissionPulseColorOnFlowOwned, hairEmissionColorOnFlowOwned, progress);
                    hairMaterial.SetEmissionColor(colorPulse);
                }
                else
                {
                    // Closes 10 × deltaTime of the remaining gap each frame, about a sixth at 60
                    // fps; Lerp clamps t, so frames longer than 0.1 s snap straight to the
                    // original.
                    var colorReturn = Color.Lerp(hairMaterial.GetEmissionColor(), hairMaterialsOriginalEmission[hairMaterial], 10 * Time.deltaTime);
                    hairMaterial.SetEmissionColor(colorReturn);
                }
            }
        }

        /// <summary>
        /// Ignored while already spawned; only Despawn or DespawnInstant allow the next Spawn.
        /// </summary>
        public void Spawn(float duration)
        {
            if (spawned)
            {
                return;
            }
            spawned = true;
            
            proPixelizerFX.FadeIn(duration);

            // This burst appears 2 units above the player, pointing down, and destroys itself when
            // it stops.
            var progress1 = Instantiate(despawnProgressParticlesPrefab,transform.position + Vector3.up * 2, Quaternion.LookRotation(Vector3.down));
            progress1.SetStopAction(ParticleSystemStopAction.Destroy);
            progress1.Play();
            
            // If HideIndicators was called earlier, the indicators stay hidden through the spawn.
            if (!indicatorsHidden)
            {
                beatIndicatorEnabled = true;
                directionIndicator.FadeIn(duration);
                UpdateGroundIndicators();
            }

            characterShadowFX.FadeIn(duration);
            OnSpawn?.Invoke();
        }

        public void Despawn(float duration)
        {
            if (!spawned)
            {
                return;
            }
            spawned = false;
            
            proPixelizerFX.FadeOut(duration);
            // The direction indicator fades at once, while the beat indicator stays on until the
            // delayed call below.
            directionIndicator.FadeOut(duration);
            
            var progress1 = Instantiate(despawnProgressParticlesPrefab, transform.position, Quaternion.LookRotation(Vector3.up));
            progress1.SetStopAction(ParticleSystemStopAction.Destroy);
            progress1.Play();

            // The trailing false lets time scale affect the delay. This tween is not tracked, so
            // it still runs if Spawn is called before it fires.
            DOVirtual.DelayedCall(duration, () => {
                    var progress2 = Instantiate(spawnFinishedParticlesPrefab, transform.position, Quaternion.LookRotation(Vector3.up));
                    progress2.SetStopAction(ParticleSystemStopAction.Destroy);
                    progress2.Play();
                    
                    beatIndicatorEnabled = false;
                    UpdateGroundIndicators();
                }, false
            );

            characterShadowFX.FadeOut(duration);
            OnDespawn?.Invoke();
        }

        public void ShowMiss()
        {
            // Clearing before Play restarts the burst even if the previous one is still running.
            beatMissParticles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            beatMissParticles.Play();
        }

        public void FlashSharp(float duration)
        {
            proPixelizerFX.FlashSharp(1, duration);
        }

        /// <summary>
        /// Skips the spawned check and uses zero-length fades, so it works from any state and takes
        /// effect in the same frame.
        /// </summary>
        public void DespawnInstant()
        {
            spawned = false;
            proPixelizerFX.FadeOut(0);
            beatIndicatorEnabled = false;
            directionIndicator.FadeOut(0);
            characterShadowFX.HideInstant();
            UpdateGroundIndicators();
            OnDespawn?.Invoke();
        }

        public void ShowIndicators()
        {
            indicatorsHidden = false;
            // Fades the direction indicator in over one beat.
            directionIndicator.FadeIn(rhythmContextProvider.Result.GetValue().BeatSystem.SecondsPerBeat);
            beatIndicatorEnabled = true;
            UpdateGroundIndicators();
        }

        public void HideIndicators()
        {
            indicatorsHidden = true;
            directionIndicator.FadeOut(0.2f);
            beatIndicatorEnabled = false;
            UpdateGroundIndicators();
        }

        public void DisableDirectionIndicator()
        {
            directionIndicatorEnabled = false;
            UpdateGroundIndicators();
        }

        public void RegisterGroundIndicatorsHideRequest(object request)
        {
            groundIndicatorsHideRequests.Add(request);
            UpdateGroundIndicators();
        }
        
        public void UnregisterGroundIndicatorsHideRequest(object request)
        {
            groundIndicatorsHideRequests.Remove(request);
            UpdateGroundIndicators();
        }
        
        public void RegisterDirectionIndicatorHideRequest(object request)
        {
            directionIndicatorHideRequests.Add(request);
            UpdateGroundIndicators();
        }
        
        public void UnregisterDirectionIndicatorHideRequest(object request)
        {
            directionIndicatorHideRequests.Remove(request);
            UpdateGroundIndicators();
        }

        /// <summary>
        /// The direction indicator needs its flag and both request sets empty, while the beat
        /// indicator ignores direction hide requests. One direction request therefore hides only
        /// the direction indicator, but one ground request hides both.
        /// </summary>
        private void UpdateGroundIndicators()
        {
            directionIndicator.gameObject.SetActive(directionIndicatorEnabled
                                                    && groundIndicatorsHideRequests.Count == 0
                                                    && directionIndicatorHideRequests.Count == 0);
            
            if (beatIndicatorEnabled && groundIndicatorsHideRequests.Count == 0)
            {
                beatIndicator.Enable();
            }
            else
            {
                beatIndicator.Disable();
            }
        }
    }
}
