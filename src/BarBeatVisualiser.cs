/*
 * Draws a pair of approaching beat markers, one anchored to each side, for each of the next few
 * queued timed events, and flashes a mirrored pair of latency markers whenever an action is tried.
 * SetRhythmContext subscribes to the queue and the actions manager and fills the first pairs. Each
 * queue addition tops the list back up to three, and a queue clear destroys every pair. Every
 * frame Update moves and fades each pair by its event's remaining time and retires the front pair
 * once its event time, shifted by the visual offset, has passed.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Utility;

public class BarBeatVisualiser : MonoBehaviour
{
    [SerializeField]
    private RythmContext rhythmContext;
    [SerializeField]
    private BeatActionsManager beatActionsManager;
    [SerializeField]
    private RectTransform beatSymbolPrefab;
    [SerializeField]
    private RectTransform latencySymbolPrefab;

    [SerializeField]
    private float distancePerSecond = 150f;
    [SerializeField]
    private float fullFadeDistance = 300f;

    private TimedEventsQueue TimedEventsQueue => rhythmContext.TimedEventsQueue;
    private TimeContext TimeContext => rhythmContext.TimeContext;
    
    /// <summary>
    /// Pairs kept in event order, earliest first; only the front one is ever retired, and new ones
    /// are appended after the last.
    /// </summary>
    private LinkedList<BeatSymbolPair> beatSymbolsPairs = new();

    private void Awake()
    {
        beatSymbolPrefab.gameObject.SetActive(false);
        latencySymbolPrefab.gameObject.SetActive(false);
    }

    [SuppressMessage("ReSharper", "DelegateSubtraction")]
    private void OnDestroy()
    {
        // Skips the queue unsubscribe when no context was ever assigned.
        if (rhythmContext != null && TimedEventsQueue != null)
        {
            TimedEventsQueue.OnEventAdded -= OnEventAdded;
            TimedEventsQueue.OnClear -= ClearCurrentSymbols;
        }

        beatActionsManager.OnTryScheduleAction -= OnTryScheduleAction;
    }

    private void Update()
    {
        UpdateBeatPairs();
    }

    private void UpdateBeatPairs()
    {
        // Returns early because the removal check below reads First, which is null on an empty
        // list.
        if (beatSymbolsPairs.Count == 0)
        {
            return;
        }
        foreach (var beatSymbolPair in beatSymbolsPairs)
        {
            // Remaining time to the event, shifted by the visual offset and scaled to pixels: at
            // 150 px per second an event 1 s away gives 150, and a passed event gives a negative
            // value.
            float distance = (float) (beatSymbolPair.timedEvent.TimeRange.TargetTime + rhythmContext.LatencySettings.VisualOffsetRelativeToTimedEvents - TimeContext.PreciseTime) * distancePerSecond;
            Color color = beatSymbolPair.leftSymbolImage.color;
            // Fades in as the pair nears: at distance 150 with fullFadeDistance 300 alpha is 1 -
            // 0.25 = 0.75, and at 300 or beyond it clamps to 0.
            color.a = Mathf.Clamp01(1 - Mathf.Pow(distance / fullFadeDistance, 2));

            // Anchors are reset every frame so the left symbol sits on the left edge, offset left
            // of it by the distance and closing on the edge as the event approaches.
            beatSymbolPair.leftSymbol.anchorMin = beatSymbolPair.leftSymbol.anchorMax = new Vector2(0f, 0.5f);
            beatSymbolPair.leftSymbol.anchoredPosition = new Vector2(-distance, beatSymbolPair.leftSymbol.anchoredPosition.y);
            beatSymbolPair.leftSymbolImage.color = color;

            beatSymbolPair.rightSymbol.anchorMin = beatSymbolPair.rightSymbol.anchorMax = new Vector2(1f, 0.5f);
            beatSymbolPair.rightSymbol.anchoredPosition = new Vector2(distance, beatSymbolPair.rightSymbol.anchoredPosition.y);
            beatSymbolPair.rightSymbolImage.color = color;
        }

        // Only the front pair is checked, so at most one pair is retired per frame.
        if (beatSymbolsPairs.First.Value.timedEvent.TimeRange.TargetTime + rhythmContext.LatencySettings.VisualOffsetRelativeToTimedEvents <= TimeContext.PreciseTime)
        {
            Destroy(beatSymbolsPairs.First.Value.leftSymbol.gameObject);
            Destroy(beatSymbolsPairs.First.Value.rightSymbol.gameObject);
            beatSymbolsPairs.RemoveFirst();
            // Refills after the last pair still shown; with none left no later event is queued,
            // and a refill from the queue's head would bring back the event that just passed.
            if (beatSymbolsPairs.Count > 0)
            {
                EnsureEnoughIndicators();
            }
        }
    }

    public void OnTryScheduleAction(BeatActionsManager.ScheduledAction scheduledAction)
    {
        CreateLatencySymbol(false);
        CreateLatencySymbol(true);

        void CreateLatencySymbol(bool rightSide)
        {
            var latencySymbol = Instantiate(latencySymbolPrefab, latencySymbolPrefab.transform.parent);
            latencySymbol.gameObject.SetActive(true);
            latencySymbol.anchorMin = latencySymbol.anchorMax = new Vector2(rightSide ? 1f : 0f, 0.5f);
            // The sign is the opposite of the beat symbol's offset on the same side, so a positive
            // latency lands across the edge from approaching beats; the fade, the 1.25x scale and
            // the delayed destroy all last 0.2 s.
            latencySymbol.anchoredPosition = new Vector2(scheduledAction.Latency * distancePerSecond * (rightSide ? -1 : 1), 0f);
            latencySymbol.GetComponent<Image>().CrossFadeAlpha(0f, .2f, false);
            latencySymbol.transform.localScale = Vector3.Scale(latencySymbol.transform.localScale, new Vector3(rightSide ? -1f : 1f, 1f, 1f));
            latencySymbol.transform.DOScale(latencySymbol.transform.localScale * 1.25f, .2f);
            DOVirtual.DelayedCall(.2f, () =>
                                  {
                                      // Kills the scale tween first so it does not keep running on
                                      // the destroyed transform.
                                      latencySymbol.DOKill();
                                      Destroy(latencySymbol.gameObject);
                                  });
        }
    }

    [SuppressMessage("ReSharper", "DelegateSubtraction")]
    [SuppressMessage("ReSharper", "DelegateAssignment")]
    public void SetRhythmContext(RythmContext rhythmContext)
    {
        // Unsubscribes from the old context's queue before reassigning, since TimedEventsQueue
        // reads the field; the actions manager unsubscribed here is whichever one the field holds
        // now.
        if (this.rhythmContext != null)
        {
            TimedEventsQueue.OnEventAdded -= OnEventAdded;
            TimedEventsQueue.OnClear -= ClearCurrentSymbols;
            beatActionsManager.OnTryScheduleAction -= OnTryScheduleAction;
        }
        this.rhythmContext = rhythmContext;
        // An inactive object keeps the new context but neither subscribes nor spawns anything.
        if (!gameObject.activeSelf)
        {
            return;
        }
        TimedEventsQueue.OnEventAdded += OnEventAdded;
        TimedEventsQueue.OnClear += ClearCurrentSymbols;
        // Subscribes to the beatActionsManager field as it stands now, so SetBeatActionsManager
        // must run first for a new manager to be used.
        beatActionsManager.OnTryScheduleAction += OnTryScheduleAction;
        
        EnsureEnoughIndicators();
        UpdateBeatPairs();
    }

    public void SetBeatActionsManager(BeatActionsManager beatActionsManager)
    {
        this.beatActionsManager = beatActionsManager;
    }

    private void OnEventAdded(TimedEvent timedEvent)
    {
        EnsureEnoughIndicators();
        UpdateBeatPairs();
    }

    private void EnsureEnoughIndicators()
    {
        // Keeps at least three upcoming events on screen, and fewer only when the queue has no
        // further event.
        const int minTimedEventSymbols = 3;

        while (beatSymbolsPairs.Count < minTimedEventSymbols)
        {
            var lastBeat = beatSymbolsPairs.LastOrDefault()?.timedEvent;
            var nextTimeEvent = CollectionsUtility.GetNextItem(TimedEventsQueue.TimedEvents, lastBeat);
            if (nextTimeEvent == null)
            {
                return;
            }
            SpawnBeatSymbols(nextTimeEvent);
        }
    }

    private void SpawnBeatSymbols(TimedEvent timedEvent)
    {
        var beatSymbolLeft = Instantiate(beatSymbolPrefab, beatSymbolPrefab.transform.parent);
        beatSymbolLeft.gameObject.SetActive(true);
        var beatSymbolRight = Instantiate(beatSymbolPrefab, beatSymbolPrefab.transform.parent);
        beatSymbolRight.gameObject.SetActive(true);
        // Flips the right clone horizontally so the two symbols mirror each other.
        beatSymbolRight.transform.localScale = Vector3.Scale(beatSymbolRight.transform.localScale, new Vector3(-1f, 1f, 1f));

        beatSymbolsPairs.AddLast(new BeatSymbolPair
        {
            leftSymbol = beatSymbolLeft,
            leftSymbolImage = beatSymbolLeft.GetComponent<Image>(),
            rightSymbol = beatSymbolRight,
            rightSymbolImage = beatSymbolRight.GetComponent<Image>(),
            timedEvent = timedEvent
        });
    }

    /// <summary>
    /// Runs on the queue's clear event; after the list is emptied, the next queue addition refills
    /// it from scratch.
    /// </summary>
    private void ClearCurrentSymbols()
    {
        foreach (var beatSymbolPair in beatSymbolsPairs)
        {
            Destroy(beatSymbolPair.leftSymbol.gameObject);
            Destroy(beatSymbolPair.rightSymbol.gameObject);
        }

        beatSymbolsPairs.Clear();
    }

    /// <summary>
    /// Caches the Image components so the per-frame update needs no GetComponent calls.
    /// </summary>
    private class BeatSymbolPair
    {
        public RectTransform leftSymbol;
        public Image leftSymbolImage;
        public RectTransform rightSymbol;
        public Image rightSymbolImage;
        public TimedEvent timedEvent;
    }

}
