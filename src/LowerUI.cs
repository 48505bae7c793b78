/*
 * Bottom HUD strip whose background pulses toward each upcoming visual rhythm event and whose
 * display depends on two flags. The show flag records what Show and Hide last asked for, while
 * Visibility is an outside override, and the entry animation is shown only when both are true.
 * Init must run before the beat flashes and the bar visualiser have a rhythm context.
 */
using UnityEngine;
using MibeNo.UI.Animations;

public class LowerUI : MonoBehaviour
{
    [SerializeField] private EntryAnimation entryAnimation;
    [SerializeField] private RectTransform background;

    [SerializeField] private RythmContext rhythmContext;
    [SerializeField] private UIFlashToBeat[] uIFlashToBeats;
    [SerializeField] private BarBeatVisualiser barBeatVisualiser;
    [SerializeField] private float pulseScale = 1.15f;
    [SerializeField] private FlowUI flowUI;

    public bool Visibility { get; private set; } = true;
    private bool show = true;

    private TimedEventsQueueConsumer timedEventsConsumer;

    private TimedEventsQueue TimedEventsQueue => rhythmContext.TimedEventsQueue;

    private TimeContext TimeContext => rhythmContext.TimeContext;


    private void Start()
    {
        // The consumer is initialized from the GameManager's rhythm context, not from the
        // serialized rhythmContext field that Update reads.
        timedEventsConsumer = gameObject.AddComponent<TimedEventsQueueConsumer>();

        var rythmContext = GameManager.Instance.RhythmContext;
        timedEventsConsumer.Init(rythmContext.TimedEventsQueue, rythmContext.TimeContext, rythmContext.LatencySettings);
    }

    private void Update()
    {
        var timeToNextVisualEvent = timedEventsConsumer.GetTimeToNextVisualEvent();
        // Scale is pulseScale when a full beat remains and 1 at the event; with 0.5 seconds per
        // beat and 0.25 seconds left, the weight is 0.5 and a 1.15 pulse gives 1.075.
        background.localScale = Vector3.Lerp(Vector3.one * pulseScale, Vector3.one, 1f - timeToNextVisualEvent / rhythmContext.BeatSystem.SecondsPerBeat);
    }

    public void Show(bool showPowers = true)
    {
        show = true;

        if (showPowers)
        {
            flowUI.UnrequireFlowHidden();
        }
        else
        {
            flowUI.RequireFlowHidden();
        }

        if (Visibility)
        {
            entryAnimation.Show();
        }
    }

    public void Hide()
    {
        show = false;
        entryAnimation.Hide();
    }

    public void HideInstant()
    {
        show = false;
        entryAnimation.HideInstant();
    }

    public void ShowInstant()
    {
        show = true;
        if (Visibility)
            entryAnimation.ShowInstant();
    }

    public void SetVisibility(bool visibility)
    {
        Visibility = visibility;

        // Turning visibility off hides the strip at once but keeps show unchanged, so turning it
        // back on restores the state that was requested.
        if (!visibility)
        {
            entryAnimation.HideInstant();
            return;
        }

        if (show)
        {
            entryAnimation.ShowInstant();
        }
    }

    public void Init(RythmContext rhythmContext)
    {
        gameObject.SetActive(true);

        this.rhythmContext = rhythmContext;
        foreach (var flash in uIFlashToBeats)
        {
            flash.SetRhythmContext(rhythmContext);
        }
        barBeatVisualiser.SetBeatActionsManager(rhythmContext.BeatActionsManager);
        barBeatVisualiser.SetRhythmContext(rhythmContext);
    }
}
