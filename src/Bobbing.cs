/*
 * Moves the object up and down in time with the beat, rewriting only its local Y and doing so at
 * most updatesPerSecond times a second. Timing comes from a queue consumer component the object
 * adds to itself at Start and links to the game's rhythm context.
 */
using UnityEngine;
using DG.Tweening;

public class Bobbing : MonoBehaviour
{
	[SerializeField] private Ease ease = Ease.Linear;
	[SerializeField] private float duration = 1f;
	[SerializeField] private float height = 0.1f;
	[SerializeField] private float updatesPerSecond = 12f;
	
	private float originalHeight;
	private float targetHeight;
	private Tween valueTween;
	private RythmContext rhythmContext;
	private TimedEventsQueueConsumer eventsConsumer;
	private float lastUpdateTime;
	
	private void Awake()
	{
		// Bobbing is measured from the local Y the object has before any movement.
		originalHeight = transform.localPosition.y;
	}

	private void Start()
	{
		eventsConsumer = gameObject.AddComponent<TimedEventsQueueConsumer>();
		rhythmContext = GameManager.Instance.RhythmContext;
		eventsConsumer.Init(rhythmContext.TimedEventsQueue, rhythmContext.TimeContext, rhythmContext.LatencySettings);
	}

	private void LateUpdate()
	{
		if (Time.time - lastUpdateTime < 1f / updatesPerSecond)
		{
			return;
		}
		
		// Beat progress is 0 just after a beat and rises toward 1 at the next one; with 0.5
		// seconds per beat and 0.125 seconds left, t is 0.75.
		var t = 1f - eventsConsumer.GetTimeToNextVisualEvent() / rhythmContext.BeatSystem.SecondsPerBeat;
		
		float height;
		// Toward an even beat the object descends from the top to its rest height, and toward an
		// odd beat it rises again, so one full bob spans two beats. The odd branch mirrors the
		// ease so both halves have the same shape.
		if (eventsConsumer.GetNextVisualEventBeat() % 2 == 0)
		{
			var value = DOVirtual.EasedValue(0f, 1f, t, ease);
			height = Mathf.Lerp(originalHeight + this.height, originalHeight, value);
		}
		else
		{
			var value = 1f - DOVirtual.EasedValue(0f, 1f, 1f - t, ease);
			height = Mathf.Lerp(originalHeight, originalHeight + this.height, value);
		}
		
		transform.localPosition = new Vector3(transform.localPosition.x, height, transform.localPosition.z);

		lastUpdateTime = Time.time;
	}
}
