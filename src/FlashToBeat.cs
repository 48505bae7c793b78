/*
 * Drives two beat indicator circles for the player. Each event added to the timed events queue
 * appends its target time to a list. Every frame, the timing circle is scaled and faded according
 * to the time left until the oldest target, and that target is dropped once it is reached. Each
 * action the beat actions manager tries to schedule shows the flash circle, scaled from the
 * action's latency, and fades its alpha to zero over 0.25 seconds. Both handlers are attached in
 * Start and detached in OnDestroy.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using MibeNo;
using UnityEngine;
using MibeNo.MovementSystems;

public class FlashToBeat : MonoBehaviour
{
	[SerializeField]
	private PlayerExternalDependencies playerExternalDependencies;

	[SerializeField]
	private GameObject flashCircle;

	[SerializeField]
	private GameObject timingCircle;

	/// <summary>
	/// Target times are kept in the order their events were added. Update only looks at the first
	/// entry, so later entries wait until the earlier ones pass.
	/// </summary>
	private LinkedList<double> targetTimes = new LinkedList<double>();
	private Vector3 originalScale;

	private ProPixelizerMaterial timingCircleMat;

	private Tween alphaTween;

	/// <summary>
	/// The lambda is stored so OnDestroy can remove this exact delegate instance.
	/// </summary>
	private Action<BeatActionsManager.ScheduledAction> onTryScheduleAction;

	private BeatActionsManager BeatActionsManager => ((IValueProvider<RythmContext>)playerExternalDependencies).GetValue().BeatActionsManager;

	private TimedEventsQueue TimedEventsQueue => ((IValueProvider<RythmContext>)playerExternalDependencies).GetValue().TimedEventsQueue;

	private TimeContext TimeContext => ((IValueProvider<RythmContext>)playerExternalDependencies).GetValue().TimeContext;

	private void Awake()
	{
		originalScale = flashCircle.transform.localScale;
		flashCircle.gameObject.SetActive(false);
		timingCircleMat = new ProPixelizerMaterial(((Renderer)timingCircle.GetComponent<SpriteRenderer>()).material);
	}

	private void Start()
	{
		BeatActionsManager beatActionsManager = BeatActionsManager;
		beatActionsManager.OnTryScheduleAction = (Action<BeatActionsManager.ScheduledAction>)Delegate.Combine(beatActionsManager.OnTryScheduleAction, onTryScheduleAction = (Action<BeatActionsManager.ScheduledAction>)delegate(BeatActionsManager.ScheduledAction scheduledAction)
		{
			flashCircle.gameObject.SetActive(true);
			// The latency is negated. For example, a latency of 0.1 gives a factor of 1 - 0.4 =
			// 0.6 of the original scale.
			flashCircle.transform.localScale = GetScaleFromTimeToEvent(0f - scheduledAction.Latency);
			ProPixelizerMaterial proPixelizerMaterial = new ProPixelizerMaterial(((Renderer)flashCircle.GetComponent<SpriteRenderer>()).material);
			Color color = proPixelizerMaterial.GetColor();
			color.a = 1f;
			proPixelizerMaterial.SetColor(color);
			// A running fade is killed first so two tweens never write the alpha at the same time.
			if (alphaTween.IsActive())
			{
				alphaTween.Kill();
			}
			alphaTween = DOTween.To(proPixelizerMaterial.GetColor, proPixelizerMaterial.SetColor, color * new Color(1f, 1f, 1f, 0f), 0.25f);
		});
		TimedEventsQueue timedEventsQueue = TimedEventsQueue;
		timedEventsQueue.OnEventAdded = (Action<TimedEvent>)Delegate.Combine(timedEventsQueue.OnEventAdded, new Action<TimedEvent>(OnNewEvent));
	}

	private void OnDestroy()
	{
		TimedEventsQueue timedEventsQueue = TimedEventsQueue;
		// OnNewEvent is a method group, so a new delegate over the same method matches the one
		// added in Start.
		timedEventsQueue.OnEventAdded = (Action<TimedEvent>)Delegate.Remove(timedEventsQueue.OnEventAdded, new Action<TimedEvent>(OnNewEvent));
		BeatActionsManager beatActionsManager = BeatActionsManager;
		beatActionsManager.OnTryScheduleAction = (Action<BeatActionsManager.ScheduledAction>)Delegate.Remove(beatActionsManager.OnTryScheduleAction, onTryScheduleAction);
	}

	private void OnNewEvent(TimedEvent timedEvent)
	{
		targetTimes.AddLast(timedEvent.TimeRange.TargetTime);
	}

	private void Update()
	{
		if (targetTimes.Count != 0)
		{
			// Example: with 0.5 left, the circle is 1 + 2 = 3 times its original scale. With
			// SecondsPerBeat at 0.5 the alpha is 1 - 0.5 / 0.5 = 0, and it rises toward 1 as the
			// time runs out.
			double timeToEvent = targetTimes.First.Value - TimeContext.PreciseTime;
			timingCircle.transform.localScale = GetScaleFromTimeToEvent((float)timeToEvent);
			Color color = timingCircleMat.GetColor();
			color.a = 1f - (float)timeToEvent / ((IValueProvider<RythmContext>)playerExternalDependencies).GetValue().BeatSystem.SecondsPerBeat;
			timingCircleMat.SetColor(color);
			// The entry is removed in the frame that reaches or passes it, so that last frame
			// draws the circle at or below its original scale.
			if (timeToEvent <= 0.0)
			{
				targetTimes.RemoveFirst();
			}
		}
	}

	private Vector3 GetScaleFromTimeToEvent(float timeToEvent)
	{
		// Scale grows linearly, by four times the original per second of time remaining. For
		// example, 0 gives the original scale and 0.25 gives double.
		return originalScale * (1f + timeToEvent * 4f);
	}
}
