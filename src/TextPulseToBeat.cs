using DG.Tweening;
using TMPro;
using UnityEngine;

/// <summary>
/// Tints a text toward the pulse colour on every visual beat of the game's rhythm, then eases it
/// back to its own colour before the next beat. While not active the text's colour is left alone.
/// </summary>
public class TextPulseToBeat : MonoBehaviour
{
    [SerializeField] private TMP_Text text;
    [SerializeField] private Color pulseColor = Color.white;
    [SerializeField] private Ease ease = Ease.Linear;

    private Color originalColor;
    private RythmContext rhythmContext;
    private TimedEventsQueueConsumer timedEventsConsumer;

    public bool Active { get; set; } = true;

    private void Awake()
    {
        originalColor = text.color;
    }

    private void Start()
    {
        if (GameManager.Instance == null)
        {
            return;
        }

        rhythmContext = GameManager.Instance.RhythmContext;
        timedEventsConsumer = gameObject.AddComponent<TimedEventsQueueConsumer>();
        timedEventsConsumer.Init(rhythmContext.TimedEventsQueue, rhythmContext.TimeContext, rhythmContext.LatencySettings);
    }

    private void Update()
    {
        UpdateVisuals();
    }

    /// <summary>
    /// Applies the colour for this moment of the beat now, e.g. right after the text was recoloured
    /// by someone else; does nothing while not active. Before the rhythm is known the text shows
    /// its own colour.
    /// </summary>
    public void UpdateVisuals()
    {
        if (!Active)
        {
            return;
        }

        if (timedEventsConsumer == null)
        {
            text.color = originalColor;
            return;
        }

        float normalizedTimeToNextBeat = 1 - (timedEventsConsumer.GetTimeToNextVisualEvent() / rhythmContext.BeatSystem.SecondsPerBeat);
        float easedTime = DOVirtual.EasedValue(0, 1, Mathf.Clamp01(normalizedTimeToNextBeat), ease);
        // As with the other beat flashes, the flashing intensity setting scales how far the colour
        // departs from the text's own.
        Color intensityCorrectedPulseColor = Color.Lerp(originalColor, pulseColor, GlobalSettings.FlashingIntensity);
        text.color = Color.Lerp(intensityCorrectedPulseColor, originalColor, easedTime);
    }
}
