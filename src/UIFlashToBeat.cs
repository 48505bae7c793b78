/*
 * Flashes a UI image toward a pulse colour on each beat and eases it back to its original colour
 * before the next beat. Awake records the original colour. Start attaches a timed-events consumer
 * bound to the global rhythm context. The beat length is read from the context passed to
 * SetRhythmContext, which must be called before the first Update.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using DG.Tweening;

public class UIFlashToBeat : MonoBehaviour
{
    [SerializeField] private Image image;
    [SerializeField] private Color pulseColor;
    [SerializeField] private Ease ease = Ease.Linear;
    private Color originalColor;

    private RythmContext rhythmContext;
    private TimedEventsQueueConsumer timedEventsConsumer;
    
    private TimedEventsQueue TimedEventsQueue => rhythmContext.TimedEventsQueue;
    private TimeContext TimeContext => rhythmContext.TimeContext;

    private void Awake()
    {
        originalColor = image.color;
    }

    private void Start()
    {
        timedEventsConsumer = gameObject.AddComponent<TimedEventsQueueConsumer>();
        RythmContext globalRhythmContext = GameManager.Instance.RhythmContext;
        timedEventsConsumer.Init(globalRhythmContext.TimedEventsQueue, globalRhythmContext.TimeContext, globalRhythmContext.LatencySettings);
    }

    private void Update()
    {
        float timeToNextBeat = timedEventsConsumer.GetTimeToNextVisualEvent();
        // Turns time remaining into progress through the beat: near 0 right after a beat (full
        // pulse), near 1 just before the next (original colour); e.g. 0.1 s left at 0.5 s per beat
        // gives 0.8.
        float normalizedTimeToNextBeat = 1 - (timeToNextBeat / rhythmContext.BeatSystem.SecondsPerBeat);
        float easedNormalizedTime = DOVirtual.EasedValue(0, 1, normalizedTimeToNextBeat, ease);
        // FlashingIntensity sets how far the flash goes toward the pulse colour; 0 keeps the
        // original colour.
        Color pulseColorIntenseCorrected = Color.Lerp(originalColor, pulseColor, GlobalSettings.FlashingIntensity);
        image.color = Color.Lerp(pulseColorIntenseCorrected, originalColor, easedNormalizedTime);
    }

    public void SetRhythmContext(RythmContext rhythmContext)
    {
        this.rhythmContext = rhythmContext;
    }
}
