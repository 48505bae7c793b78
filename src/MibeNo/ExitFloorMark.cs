/*
 * Tints an exit floor marker so that it pulses with the music while it is not interactable and
 * turns solid white once it is. Awake gives the decal its own material and records the starting
 * colours. Start attaches a timed-events consumer wired to the game's rhythm context.
 * UpdateVisuals then runs every frame and on every SetInteractable call.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace MibeNo
{
    public class ExitFloorMark : MonoBehaviour
    {
        [SerializeField] private DecalProjector floorDecal;
        [SerializeField] private SpriteRenderer floorSprite;
        
        [SerializeField] private float noninteractableMaxIntensity = 0.9f;
        [SerializeField] private float noninteractableMinIntensity = 0.5f;
        
        /// <summary>
        /// Serialized so that a copy made with Instantiate from an already-set-up marker skips the
        /// set-up and keeps the recorded colours.
        /// </summary>
        [SerializeField, HideInInspector] private bool initialized;
        [SerializeField, HideInInspector] private Color originalDecalColor;
        [SerializeField, HideInInspector] private Color originalSpriteColor;
        [SerializeField, HideInInspector] private Material decalMaterial;

        private bool interactable;
        
        private TimedEventsQueueConsumer timedEventsQueueConsumer;

        private void Awake()
        {
            if (!initialized)
            {
                // The decal gets its own material copy, so changing its colour does not recolour
                // other decals that share the source material.
                decalMaterial = Instantiate(floorDecal.material);
                floorDecal.material = decalMaterial;
                originalDecalColor = floorDecal.material.color;

                originalSpriteColor = floorSprite.color;

                initialized = true;
            }
        }

        private void Start()
        {
            timedEventsQueueConsumer = gameObject.AddComponent<TimedEventsQueueConsumer>();
            RythmContext rythmContext = GameManager.Instance.RhythmContext;
            timedEventsQueueConsumer.Init(rythmContext.TimedEventsQueue, rythmContext.TimeContext, rythmContext.LatencySettings);
            UpdateVisuals();
        }

        private void Update()
        {
            UpdateVisuals();
        }

        public void SetInteractable(bool interactable)
        {
            this.interactable = interactable;
            UpdateVisuals();
        }

        private void UpdateVisuals()
        {
            // Before Start creates the consumer, this does nothing, so a SetInteractable call that
            // early only stores the flag.
            if (!initialized || timedEventsQueueConsumer == null)
            {
                return;
            }
            
            
            BeatSystem beatSystem = GameManager.Instance.RhythmContext.BeatSystem;
            float timeLeft = timedEventsQueueConsumer.GetTimeToNextVisualEvent();
            // t measures how far the current beat has run. For example, with 0.5 s per beat and
            // 0.125 s left, t is 0.75 and the alpha is Lerp(0.9, 0.5, 0.75) = 0.6.
            float t = 1.0f - (timeLeft / beatSystem.SecondsPerBeat);

            // Mathf.Lerp clamps t to 0..1, so more than a beat of time left gives the maximum
            // intensity.
            decalMaterial.color = interactable ? Color.white : originalDecalColor.WithA(Mathf.Lerp(noninteractableMaxIntensity, noninteractableMinIntensity, t));
            floorSprite.color = interactable ? Color.white : originalSpriteColor.WithA(Mathf.Lerp(noninteractableMaxIntensity, noninteractableMinIntensity, t));
        }
    }
}
