/*
 * Flashes screen-corner images on each visual beat event. Even beats light the ltrbCorners set and
 * odd beats the lbrtCorners set, and each image fades back to black over one beat. Start adds and
 * wires its own TimedEventsQueueConsumer from the GameManager's rhythm context, while Show and
 * Hide drive an entry animation independently of the flashing.
 */
using DG.Tweening;
using DG.Tweening.Plugins.Options;
using MibeNo.UI.Animations;
using MibeNo.Utility;
using UI.Sabotage.Gameplay;
using UnityEngine;
using UnityEngine.UI;

public class EdgePulse : MonoBehaviour
{
    [SerializeField]
	private Color pulseColor;
    [SerializeField]
    private Image[] ltrbCorners;
    [SerializeField]
    private Image[] lbrtCorners;
    [SerializeField]
    private EntryAnimation entryAnimation;

    private TweenTracker tweenTracker = new TweenTracker();
    private RythmContext rhythmContext;

    /// <summary>
    /// Null means neither Show nor Hide has run yet. In that case Start hides the animation
    /// instantly, but a Show or Hide made before Start is kept.
    /// </summary>
    private bool? shown;

    private void Start()
    {
        // Indexes 0 and 1 directly, so each corner array needs at least two images.
        ltrbCorners[0].color = ltrbCorners[1].color = lbrtCorners[0].color = lbrtCorners[1].color = Color.black;

        TimedEventsQueueConsumer eventsConsumer = gameObject.AddComponent<TimedEventsQueueConsumer>();
        rhythmContext = GameManager.Instance.RhythmContext;
        eventsConsumer.Init(rhythmContext.TimedEventsQueue, rhythmContext.TimeContext, rhythmContext.LatencySettings);
        eventsConsumer.RegisterVisualEventAction(OnVisualEventExecute);

        if(shown is null)
        {
            entryAnimation.HideInstant();
            shown = false;
        }
    }

    private void OnDestroy()
    {
        tweenTracker.KillTrackedTweens();
    }

    private void OnVisualEventExecute(TimedEvent timedEvent)
    {
        // The flash colour is scaled by the flashing setting: 0 gives black (no visible flash), 1
        // gives the full pulseColor, and 0.5 gives a colour halfway between.
        Color pulseColor = Color.Lerp(Color.black, this.pulseColor, GlobalSettings.FlashingIntensity);

        if(timedEvent.Beat % 2 == 0)
        {
            foreach (Image cornerImage in ltrbCorners)
            {
                cornerImage.color = pulseColor;
                Tween tween = cornerImage.DOColor(Color.black, rhythmContext.BeatSystem.SecondsPerBeat);
                // Tracked so that OnDestroy can kill fades that are still running.
                tweenTracker.Register(tween);
            }
        }
        else
        {
            foreach (Image cornerImage in lbrtCorners)
            {
                cornerImage.color = pulseColor;
                Tween tween = cornerImage.DOColor(Color.black, rhythmContext.BeatSystem.SecondsPerBeat);
                tweenTracker.Register(tween);
            }
        }
    }

    public void Show()
    {
        shown = true;
        entryAnimation.Show();
    }

    public void Hide()
    {
        shown = false;
        entryAnimation.Hide();
    }
}
