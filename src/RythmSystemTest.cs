/*
 * Drives a manual test of the rhythm system. It applies frame-rate and vSync settings and starts a
 * segmented song one second after two frames have passed. Kick presses, ShootAttack starts, button
 * presses and an optional real-time auto-clicker each schedule a "Click" beat action. The
 * auto-clicker is armed by the first beat that fires more than three seconds after Start, then
 * clicks once per beat period on the real-time clock. Each Update also drops the queue's head
 * event once it is more than 0.2 seconds past its target.
 */
using MibeNo;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class RythmSystemTest : MonoBehaviour
{
    [SerializeField]
    private Transform rythmIndicator;

    [SerializeField]
    private PointerEvents scheduleActionButton;

    [SerializeField]
    private TextMeshProUGUI logText;

    [SerializeField]
    private RythmContext rhythmContext;

    [Header("Settings")]
    [SerializeField]
    private bool autoClickOnBeat;

    [SerializeField]
    private bool vSync;

    /// <summary>
    /// A value of -1 leaves the frame rate to the platform default.
    /// </summary>
    [SerializeField]
    private int applicationFramerate = -1;

    [SerializeField]
    private SegmentedSong song;

    private float startTime;

    private double previousEventTime;

    private double previousInputTime;

    /// <summary>
    /// Holds at most the last 10 gaps between consecutive ScheduleAction calls, oldest first.
    /// </summary>
    private LinkedList<double> inputDifferences = new LinkedList<double>();

    private InputMaster inputMaster;

    private void Awake()
    {
        inputMaster = new InputMaster();
        Application.targetFrameRate = applicationFramerate;
        QualitySettings.vSyncCount = vSync ? 1 : 0;
    }

    /// <summary>
    /// Reapplies the settings whenever values are edited in the Inspector, so they take effect
    /// without restarting.
    /// </summary>
    private void OnValidate()
    {
        Application.targetFrameRate = applicationFramerate;
        QualitySettings.vSyncCount = vSync ? 1 : 0;
    }

    private void OnEnable()
    {
        inputMaster.Enable();
    }

    private void OnDisable()
    {
        inputMaster.Disable();
    }

    IEnumerator Start()
    {
        startTime = Time.time;

        rhythmContext.BeatSystem.OnBeat += () =>
        {
            if (autoClickOnBeat && !realTimeAutoClickStarted && Time.time - startTime > 3f)
            {
                // Projects the next beat into the realtimeSinceStartup clock by adding the gap
                // between the next beat's DSP time and SmoothDSP.ValueOnFrameStart; e.g. real time
                // 10.0 with the beat 0.25 s ahead gives 10.25.
                realTimeAutoClickStartTime = Time.realtimeSinceStartup + (rhythmContext.BeatSystem.GetNextBeatDSPTime() - SmoothDSP.ValueOnFrameStart);
                realTimeAutoClickPassedTime = realTimeAutoClickStartTime;

                realTimeAutoClickStarted = true;
            }
        };

        inputMaster.Player.ShootAttack.started += _ =>
        {
            ScheduleAction("started");
        };

        scheduleActionButton.OnLeftDown += ScheduleAction;

        // The beat and input handlers are subscribed before these waits, so they are in place when
        // the song starts playing.
        yield return null;
        yield return null;

        yield return new WaitForSeconds(1f);
        rhythmContext.MusicController.PlaySegmentedSong(song);
    }

    private void Update()
    {
        if (inputMaster.Player.Kick.WasPressedThisFrame())
        {
            ScheduleAction("Update:");
        }

        if (autoClickOnBeat && realTimeAutoClickStarted)
        {
            // Advancing by exactly one period instead of resetting to now keeps clicks from
            // drifting; at most one click fires per frame, so a long frame is caught up over the
            // following frames.
            if (Time.realtimeSinceStartup - realTimeAutoClickPassedTime >= rhythmContext.BeatSystem.SecondsPerBeat)
            {
                realTimeAutoClickPassedTime += rhythmContext.BeatSystem.SecondsPerBeat;
                ScheduleAction();
            }
        }

        // Events still queued 0.2 s after their target are removed, which makes the queue record
        // them as LastRemovedEvent.
        if (rhythmContext.TimedEventsQueue.NextEvent != null && rhythmContext.TimeContext.TimeAtFrameStart - rhythmContext.TimedEventsQueue.NextEvent.TimeRange.TargetTime > 0.2f)
        {
            rhythmContext.TimedEventsQueue.RemoveEvent(rhythmContext.TimedEventsQueue.NextEvent);
        }

        Debug.Log($"Clocks diff: {System.DateTime.Now.TimeOfDay.TotalSeconds - Time.realtimeSinceStartupAsDouble}");
    }

    private void ScheduleAction()
    {
        ScheduleAction("");
    }

    private void ScheduleAction(string logPrefix)
    {
        rhythmContext.BeatActionsManager.ScheduleAction("Click", _ =>
        {
        });

        // The first call measures from zero, because previousInputTime starts at its default of 0.
        double difference = (Time.timeAsDouble - previousInputTime);
        inputDifferences.AddLast(difference);
        if (inputDifferences.Count() > 10)
        {
            inputDifferences.RemoveFirst();
        }

        previousInputTime = Time.timeAsDouble;
    }

    private void Log(string message)
    {
        // Prepends the newest message and keeps only the first 200 characters of the older text,
        // so the log stays bounded.
        logText.text = message + "\n" + logText.text.Substring(0, Mathf.Min(logText.text.Length, 200));
    }

    /// <summary>
    /// Auto-clicker state, set once by the beat handler in Start and then advanced by Update.
    /// </summary>
    private bool realTimeAutoClickStarted;
    private double realTimeAutoClickStartTime;
    private double realTimeAutoClickPassedTime;
}
