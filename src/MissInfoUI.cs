/*
 * Draws a timing bar for an input against the next queued rhythm event. A highlighted window shows
 * the allowed early and late range, an indicator marks where the input landed, and the panel then
 * fades out. Init must supply the rhythm context before ShowTiming is called.
 */
using UnityEngine;
using DG.Tweening;
using MibeNo.Utility;
using ValvaZa;

public class MissInfoUI : MonoBehaviour
{
	[SerializeField] private UITrackGameObject uiGameobjectTracker = default;
	[SerializeField] private CanvasGroup canvasGroup = default;
	[SerializeField] private RectTransform correctTimingRect = default;
	[SerializeField] private RectTransform inputTimingIndicator = default;
	[SerializeField] private float showDuration = 0.4f;
	[SerializeField] private Ease showEase = Ease.Linear;

	private TweenTracker tweenTracker = new TweenTracker();
	private RythmContext rhythmContext;

	/// <summary>
	/// The panel stays invisible until the first ShowTiming.
	/// </summary>
	private void Awake()
	{
		canvasGroup.alpha = 0;
	}

	private void OnDestroy()
	{
		tweenTracker.KillTrackedTweens();
	}

	public void Init(RythmContext rhythmContext)
	{
		this.rhythmContext = rhythmContext;
	}

	public void SetTarget(Transform target)
	{
		uiGameobjectTracker.SetTarget(target);
	}

	public void ShowTiming(TimedEventTriggerResult triggerResult)
	{
		var nextEvent = rhythmContext.TimedEventsQueue.NextEvent;
		if (nextEvent == null) return;
		// secondsPerBeat holds half a beat, so the bar spans plus or minus half a beat around its
		// centre. At 0.5 s per beat the scale is 0.25 s, so an allowed-before value of 0.05 s
		// gives a left anchor of 0.5 - 0.05/0.25*0.5 = 0.4, and a latency of 0.1 s puts the
		// indicator at 0.7.
		var secondsPerBeat = rhythmContext.BeatSystem.SecondsPerBeat / 2f;

		var timeRange = nextEvent.TimeRange;
		var leftAnc = 0.5f - timeRange.AllowedTimeBefore / secondsPerBeat * 0.5f;
		var rightAnc = 0.5f + timeRange.AllowedTimeAfter / secondsPerBeat * 0.5f;

		correctTimingRect.anchorMin = new Vector2(leftAnc, 0);
		correctTimingRect.anchorMax = new Vector2(rightAnc, 1);

		inputTimingIndicator.SetAnchorsX(0.5f + triggerResult.Latency / secondsPerBeat * 0.5f);
		inputTimingIndicator.SetAnchoredPositionX(0);

		canvasGroup.alpha = 1;
		// Kills the running fade first, so a new result restarts from full opacity.
		canvasGroup.DOKill();
		var tween = canvasGroup.DOFade(0, showDuration).SetEase(showEase);
		tweenTracker.Register(tween);
	}
}
