/*
 * Runs a boss quick-time sequence: the memo UI first shows a pattern of half-beats, and then the
 * player must repeat it with attack presses. Initiate freezes the enemies, locks the player,
 * knocks the target back and muffles the music. After an optional tutorial, StartMainPart hooks
 * OnTimedEventReached onto every half-beat event. That handler counts reached events to drive the
 * demonstration, the get-ready cue and the player phase, and it fills mapEventToInputIndex.
 * UpdateState, polled by the owner each frame, reads that map to judge presses as hits or misses
 * and calls End once the pattern is over. End undoes the setup and, guarded by InProgress, does
 * nothing on a repeat call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using MibeNo.Audio;
using MibeNo.MovementSystems;
using MibeNo.Utility;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Rendering;
using UnityEngine.Video;
using Utility;

public class BossQTE : MonoBehaviour
{
    [SerializeField]
    private SoundEffect qteStartSound;
    [SerializeField]
    private SoundEffect beatSound;
    [SerializeField]
    private SoundEffect halfBeatSound;
    [SerializeField]
    private AudioMixerGroup musicGroup;
    [SerializeField]
    private SoundEffect qteMissSound;
    [SerializeField]
    private Volume qteVolume;
    [SerializeField]
    private TutorialPopupContentData tutorial;

    public bool InProgress { get; private set; }

    /// <summary>
    /// Exposed mixer parameter for the music low-pass filter: 22000 leaves the music open and 5000
    /// muffles it during the sequence.
    /// </summary>
    private string LowPassCutoffFreqParam = "LowPassCutoffFreq";

    /// <summary>
    /// Initiate and LockPlayer register this one instance, and End unregisters it, so the player's
    /// actions stay blocked for the whole sequence.
    /// </summary>
    private CharacterActionsController.InactivitySource playerInactivitySource = new CharacterActionsController.InactivitySource("Boss QTE");

    private RythmContext rhythmContext;
    private CombatManager combatManager;
    private BossStatusUI bossStatusUI;
    private CommonScenarioUtility commonScenarioUtility;

    private LayeredTimedEventsQueue HalfBeatBasedEventsQueue => rhythmContext.HalfBeatBasedEventsQueue;
    private TimedEventsQueue FullBeatBasedEventsQueue => rhythmContext.TimedEventsQueue;
    private InputActionsSystem.IButtonInputAction InputAction => InputManager.GetInstance().ActionsHandler.InGame_Attack;
    private InputsDispatcher InputsDispatcher => GameplayManager.GetInstance().InputsDispatcher;
    private BossQteRhythmMemoUI MemoUI => GameplayManager.GetInstance().GameplayUI.BossQteRhythmMemoUI;

    private Tween mixerTween;
    /// <summary>
    /// Half-beat events whose Beat is at or before this event's Beat are ignored by
    /// OnTimedEventReached, so counting starts after it.
    /// </summary>
    private TimedEvent initialEvent;
    private int successfulHits;
    private int startCountdown;
    private EnemyController targetEnemy;
    /// <summary>
    /// One entry per half-beat of the pattern; true marks a half-beat that expects a press, both in
    /// the demonstration and in the player phase.
    /// </summary>
    private IReadOnlyList<bool> halfbeatsRequiredInputs;
    /// <summary>
    /// Parallel to halfbeatsRequiredInputs; marks inputs already hit so that no input is matched
    /// twice.
    /// </summary>
    private bool[] completedInputs;
    private HashSet<TimedEvent> hitEvents = new HashSet<TimedEvent>();
    /// <summary>
    /// Filled two half-beats ahead of time by OnTimedEventReached, mapping a half-beat event to its
    /// pattern index so that UpdateState can match early presses.
    /// </summary>
    private Dictionary<TimedEvent, int> mapEventToInputIndex = new Dictionary<TimedEvent, int>();
    /// <summary>
    /// Number of half-beat events reached since initialEvent; every phase index in
    /// OnTimedEventReached is derived from it.
    /// </summary>
    private int reachedTimedEventsCount;
    private bool countingStarted;
    private bool inputPhaseStarted;
    private bool readyToEnd;
    /// <summary>
    /// Presses still allowed in the player phase; hits and misses both use one up.
    /// </summary>
    private int inputsLeft;
    private int reachedBeatsInPlayerPhase;

    /// <summary>
    /// Keeps the QTE post-processing volume off until the get-ready cue fades it in.
    /// </summary>
    private void Awake()
    {
        qteVolume.weight = 0f;
    }

    /// <summary>
    /// Restores the open filter immediately and detaches from the queue, because End may never have
    /// run.
    /// </summary>
    private void OnDestroy()
    {
        if (mixerTween.IsActive())
        {
            mixerTween.Kill();
        }

        musicGroup.audioMixer.SetFloat(LowPassCutoffFreqParam, 22000f);
        HalfBeatBasedEventsQueue.OnEventAdded -= OnNewEvent;
    }
    public void SetDependencies(RythmContext rhythmContext, CombatManager combatManager, BossStatusUI bossStatusUI, CommonScenarioUtility commonScenarioUtility)
    {
        this.rhythmContext = rhythmContext;
        this.combatManager = combatManager;
        this.bossStatusUI = bossStatusUI;
        this.commonScenarioUtility = commonScenarioUtility;
    }

    /// <summary>
    /// The added closure is never removed from the event, so OnTimedEventReached guards on
    /// InProgress.
    /// </summary>
    private void OnNewEvent(TimedEvent newEvent)
    {
        newEvent.OnTargetTimeReached += () => OnTimedEventReached(newEvent);
    }

    /// <summary>
    /// Resets all per-run state before anything else, because the handlers and UpdateState read it
    /// from the first reached event onward.
    /// </summary>
    public void Initiate(TimedEvent initialTimedEvent, IReadOnlyList<bool> halfbeatsRequiredInputs, EnemyController targetEnemy, bool showTutorial = false, Action onTutorialShown = null)
    {
        initialEvent = initialTimedEvent;
        this.targetEnemy = targetEnemy;
        this.halfbeatsRequiredInputs = halfbeatsRequiredInputs;
        completedInputs = new bool[halfbeatsRequiredInputs.Count];

        Debug.Log("Initiate qte");

        InProgress = true;
        countingStarted = false;
        reachedTimedEventsCount = 0;
        inputPhaseStarted = false;
        readyToEnd = false;
        reachedBeatsInPlayerPhase = 0;
        mapEventToInputIndex.Clear();

        combatManager.EnemiesDirector.Paused = true;

        combatManager.Player.GetComponent<Player>().ActionsController.RegisterInactivitySource(playerInactivitySource);
        combatManager.Player.GetComponent<Player>().CharacterDirection.Face(targetEnemy.transform);

        foreach (EnemyController enemy in combatManager.RegisteredEnemies)
        {
            enemy.AI.DisableMovement();
        }
        
        float distance = (combatManager.Player.transform.position - targetEnemy.transform.position).magnitude;
        // Example: a distance of 9.5 leaves 6 past the 3.5 margin, so with a run speed of 3 the
        // countdown is 1 + 2 = 3.
        float qteStartDistance = Mathf.Max(0, distance - 3.5f);

        float playerQteRunSpeed = 3f;
        successfulHits = 0;
        startCountdown = 1 + Mathf.CeilToInt(qteStartDistance / playerQteRunSpeed);
        hitEvents.Clear();

        targetEnemy.GetComponent<EnemyAttackResponder>().Active = false;
        Vector3 knockbackDirection = targetEnemy.transform.position - combatManager.Player.transform.position;
        // Pushes the target directly away from the player with a fixed strength of 10.
        targetEnemy.GetComponent<IKnockbackable>().Knockback(knockbackDirection.normalized * 10f);
        combatManager.GetComponentInChildren<DuelCamera>().Activate();

        qteStartSound.Play();

        combatManager.Player.GetComponent<Player>().FX.HideIndicators();
        targetEnemy.UI.Hide();
        targetEnemy.CharacterDirection.Face(combatManager.Player.transform);

        mixerTween = musicGroup.audioMixer.DOSetFloat(LowPassCutoffFreqParam, 5000f, 1.25f).SetEase(Ease.OutCubic);

        // With the tutorial, gameplay pauses after 0.5 s. On close, initialEvent is moved to the
        // first full-beat event more than 0.25 s ahead, so beats that passed during the popup are
        // not counted.
        if (showTutorial)
        {
            VideoPlayer tutorialVideoPlayer = GameplayManager.GetInstance().TutorialVideoPlayer;
            tutorial.PrepareVideoPlayer(tutorialVideoPlayer);
            DOVirtual.DelayedCall(0.5f, () =>
            {
                GameplayManager.GetInstance().PauseGameplay();
                commonScenarioUtility.ShowTutorialPopup(tutorial, () =>
                {
                    GameplayManager.GetInstance().UnpauseGameplay();
                    initialEvent = FullBeatBasedEventsQueue.TimedEvents.First(x => x.TimeRange.TargetTime - rhythmContext.TimeContext.TimeAtFrameStart > 0.25);
                    StartMainPart();
                }, tutorialVideoPlayer);
                onTutorialShown?.Invoke();
            });
        }
        else
        {
            StartMainPart();
        }
    }

    /// <summary>
    /// Hooks every half-beat event already queued and every one added later, so each reached event
    /// feeds OnTimedEventReached.
    /// </summary>
    private void StartMainPart()
    {
        MemoUI.Init(rhythmContext, combatManager.Player.transform, InputAction);
        MemoUI.Show(halfbeatsRequiredInputs.Count(x => x));

        foreach (TimedEvent timedEvent in HalfBeatBasedEventsQueue.TimedEvents)
        {
            OnNewEvent(timedEvent);
        }

        // Removing the handler before adding it keeps a single subscription if this runs more than
        // once.
        HalfBeatBasedEventsQueue.OnEventAdded -= OnNewEvent;
        HalfBeatBasedEventsQueue.OnEventAdded += OnNewEvent;
    }

    public void LockPlayer()
    {
        combatManager.Player.GetComponent<Player>().ActionsController.RegisterInactivitySource(playerInactivitySource);
    }

    private void PerformAttack(TimedEvent timedEvent, TimedEvent attackEndEvent)
    {
        // Uses the light attack tied to the matched event; the attack ends at the event two
        // half-beats later.
        combatManager.Player.GetComponent<Player>().PlayerActions.LightAttackAction.Perform(Vector2.zero, timedEvent, null, null, false, attackEndEvent);
        targetEnemy.StaggerAction.Perform();
        targetEnemy.FX.BloodDripSpawner.SpawnDrip();
        successfulHits++;
        // The bar shows current health minus hits, clamped at zero: health 5 after 2 hits shows 3.
        bossStatusUI.SetHealthBarValue(Mathf.Max(0, targetEnemy.Entity.CurrentHealth - successfulHits));
    }

    private void PerformMiss(TimedEvent attackEndEvent)
    {
        Player player = combatManager.Player.GetComponent<Player>();
        // forceMiss plays the swing without a target event.
        player.PlayerActions.LightAttackAction.Perform(Vector2.zero, null, null, endTimedEvent: attackEndEvent, forceMiss: true);
        player.FX.ShowMiss();
        qteMissSound.Play();
    }

    /// <summary>
    /// Must be called every frame while the sequence runs; it returns Ended true exactly once, on
    /// the frame End runs.
    /// </summary>
    public UpdateResult UpdateState()
    {
        if (!InProgress)
        {
            return new UpdateResult(false, successfulHits);
        }

        if (readyToEnd)
        {
            End();
            return new UpdateResult(true, successfulHits);
        }

        Vector2 directionToTarget = (targetEnemy.transform.position - combatManager.Player.transform.position).TopDown3DTo2D();

        // Beyond 3 units in top-down distance the player runs toward the boss; within that range
        // the player only turns to face it.
        if (directionToTarget.magnitude > 3f)
        {
            combatManager.Player.GetComponent<Player>().PlayerActions.MovementAction.Perform(directionToTarget.normalized, directionToTarget.normalized);
        }
        else
        {
            combatManager.Player.GetComponent<Player>().CharacterDirection.FaceDirection(directionToTarget.TopDown2DTo3D(), false);
        }

        if (inputPhaseStarted && inputsLeft > 0 && InputsDispatcher.PullInputWasPressedThisFrame(InputsDispatcher, InputManager.GetInstance().ActionsHandler.InGame_Attack))
        {
            bool foundMatch = false;

            // Checks the mapped, required and still-open inputs in turn, and the first one within
            // the timing window takes the press.
            foreach (var (timedEvent, i) in mapEventToInputIndex.Where(x => halfbeatsRequiredInputs[x.Value] && !completedInputs[x.Value]))
            {
                TimedEvent attackEndEvent = HalfBeatBasedEventsQueue.TimedEvents.GetNextItem(HalfBeatBasedEventsQueue.TimedEvents.GetNextItem(timedEvent));

                if (IsTimedEventInRange(timedEvent))
                {
                    completedInputs[i] = true;
                    PerformAttack(timedEvent, attackEndEvent);

                    inputsLeft--;
                    // Converts the pattern index into the ordinal among required inputs. With the
                    // pattern [T,F,T,T] and i=3, the first four values hold 3 required entries, so
                    // the hit shown is number 2.
                    MemoUI.ShowBeatHit(mapEventToInputIndex.Values.Take(i + 1).Count(x => halfbeatsRequiredInputs[x]) - 1);
                    MemoUI.SetInputsCount(inputsLeft);
                    MemoUI.HighlightInputsCountChanged();

                    foundMatch = true;
                    break;
                }
            }

            if (!foundMatch)
            {
                // A miss still swings, ending after the half-beat that follows the first event
                // more than 0.1 s ahead.
                TimedEvent attackEndEvent = HalfBeatBasedEventsQueue.TimedEvents.GetNextItem(HalfBeatBasedEventsQueue.TimedEvents.First(x => x.TimeRange.TargetTime > (rhythmContext.TimeContext.TimeAtFrameStart + 0.1f)));
                PerformMiss(attackEndEvent);
                inputsLeft--;
                MemoUI.SetInputsCount(inputsLeft);
                MemoUI.HighlightInputsCountFailed();
            }
        }

        if (inputsLeft <= 0)
        {
            // Ends only after the mapped count equals the required count and the current time has
            // reached the last mapped event's target.
            if (mapEventToInputIndex.Count == halfbeatsRequiredInputs.Count(x => x) && rhythmContext.TimeContext.TimeAtFrameStart >= mapEventToInputIndex.Keys.Last().TimeRange.TargetTime)
            {
                End();
                return new UpdateResult(true, successfulHits);
            }
        }

        return new UpdateResult(false, successfulHits);
    }

    /// <summary>
    /// The window is ±0.2 s around the target: with a target of 10.0, a time of 10.15 hits and
    /// 10.25 does not.
    /// </summary>
    private bool IsTimedEventInRange(TimedEvent timedEvent)
    {
        return Mathf.Abs((float)(timedEvent.TimeRange.TargetTime - rhythmContext.TimeContext.TimeAtFrameStart)) <= 0.2f;
    }

    private void OnTimedEventReached(TimedEvent timedEvent)
    {
        if (!InProgress)
        {
            return;
        }

        if (timedEvent.Beat <= initialEvent.Beat)
        {
            return;
        }

        TimedEvent nextEventA = HalfBeatBasedEventsQueue.TimedEvents.GetNextItem(timedEvent);

        TimedEvent nextEventB = HalfBeatBasedEventsQueue.TimedEvents.GetNextItem(nextEventA);

        int startIndex = 2;
        // The memo pattern begins at count 2. endIndex is always even: N+6 for an even length and
        // N+7 for an odd one. For a 4-entry pattern, the memo covers counts 2–5 and the player
        // covers counts 10–13.
        int endIndex = halfbeatsRequiredInputs.Count + (halfbeatsRequiredInputs.Count % 2 == 0 ? 6 : 7);

        int memoIndex = reachedTimedEventsCount - startIndex;
        int nextMemoIndex = memoIndex + 1;
        int playerIndex = reachedTimedEventsCount - endIndex;
        int nextPlayerIndex = playerIndex + 1;

        // The event two half-beats ahead is mapped now, so a press up to 0.2 s before its target
        // can already find it.
        if (playerIndex + 2 >= 0 && playerIndex + 2 < halfbeatsRequiredInputs.Count)
        {
            mapEventToInputIndex.Add(nextEventB, playerIndex + 2);
        }

        // One half-beat before each required memo icon, its sound is scheduled at the next event's
        // DSP time.
        if (nextMemoIndex >= 0 &&
            nextMemoIndex < halfbeatsRequiredInputs.Count &&
            halfbeatsRequiredInputs[nextMemoIndex])
        {
            MemoUI.ScheduleShowIconSound(HalfBeatBasedEventsQueue.TimedEvents.GetNextItem(timedEvent).DspTime);
        }

        if (memoIndex >= 0 &&
            memoIndex < halfbeatsRequiredInputs.Count &&
            halfbeatsRequiredInputs[memoIndex])
        {
            MemoUI.ShowNextIcon();
        }

        // Two half-beats before the player phase: the get-ready pose lasts until half a beat past
        // the next event, and the QTE volume fades in.
        if (playerIndex + 2 == 0)
        {
            Player player = combatManager.Player.GetComponent<Player>();
            player.PlayerActions.QteGetReady.Perform((float)(nextEventA.TimeRange.TargetTime + rhythmContext.BeatSystem.SecondsPerBeat / 2f - rhythmContext.TimeContext.TimeAtFrameStart));
            player.FX.SwordGlimmer.Play();
            DOTween.To(() => qteVolume.weight, newVal => qteVolume.weight = newVal, 1f, 0.5f).SetEase(Ease.OutQuad);
        }

        if (playerIndex + 4 == 0)
        {
            inputsLeft = halfbeatsRequiredInputs.Count(x => x);
            MemoUI.ShowInputsCount();
            MemoUI.SetInputsCount(inputsLeft);

            // Four half-beats before the player phase, the indicators start two beats (four
            // half-beats) after this event, shifted by the visual latency offset.
            double gameplayStartTime = timedEvent.TimeRange.TargetTime + rhythmContext.BeatSystem.SecondsPerBeat * 2 + rhythmContext.LatencySettings.VisualOffsetRelativeToTimedEvents;
            MemoUI.ShowRhythmIndicators(gameplayStartTime);
        }

        // Input opens one half-beat early so presses inside the 0.2 s window before the first
        // target are accepted.
        if (playerIndex + 1 == 0)
        {
            inputPhaseStarted = true;
        }

        if (nextPlayerIndex >= 0 &&
            nextPlayerIndex < halfbeatsRequiredInputs.Count &&
            halfbeatsRequiredInputs[nextPlayerIndex])
        {
            MemoUI.ScheduleShowIconSound(SmoothDSP.ValueOnFrameStart + (nextEventA.TimeRange.TargetTime - rhythmContext.TimeContext.TimeAtFrameStart));
        }

        if (playerIndex >= 0 &&
            playerIndex < halfbeatsRequiredInputs.Count &&
            halfbeatsRequiredInputs[playerIndex])
        {
            MemoUI.ShowBeatReached(reachedBeatsInPlayerPhase);
            reachedBeatsInPlayerPhase++;
        }

        // Past the last pattern entry, UpdateState ends the sequence on its next call; the next
        // event is excluded from the time window manager.
        if (playerIndex >= halfbeatsRequiredInputs.Count)
        {
            readyToEnd = true;
            rhythmContext.TimeWindowManager.IgnoreEvent(nextEventA);
        }

        reachedTimedEventsCount++;
    }

    public void Interrupt()
    {
        End();
    }

    /// <summary>
    /// Reverses what Initiate and OnTimedEventReached set up. Because InProgress is checked first,
    /// both Interrupt and UpdateState can call it without running the teardown twice.
    /// </summary>
    private void End()
    {
        if (!InProgress)
        {
            return;
        }

        Debug.Log("End qte");

        InProgress = false;
        combatManager.EnemiesDirector.Paused = false;
        combatManager.Player.GetComponent<Player>().ActionsController.UnregisterInactivitySource(playerInactivitySource);

        foreach (EnemyController enemy in combatManager.RegisteredEnemies)
        {
            enemy.AI.EnableMovement();
        }

        MemoUI.Hide();

        combatManager.Player.GetComponent<Player>().FX.ShowIndicators();
        targetEnemy.UI.Show();
        combatManager.Player.GetComponent<Player>().PlayerActions.QteGetReady.Interrupt();
        targetEnemy.GetComponent<EnemyAttackResponder>().Active = true;
        combatManager.GetComponentInChildren<DuelCamera>().Deactivate();
        musicGroup.audioMixer.DOSetFloat(LowPassCutoffFreqParam, 22000f, 1.5f).SetEase(Ease.InOutCubic);
        DOTween.To(() => qteVolume.weight, newVal => qteVolume.weight = newVal, 0f, 0.5f).SetEase(Ease.OutQuad);

        HalfBeatBasedEventsQueue.OnEventAdded -= OnNewEvent;
    }

    /// <summary>
    /// Returned on every UpdateState call; SuccessfulHits is the running count even when Ended is
    /// false.
    /// </summary>
    public class UpdateResult
    {
        public bool Ended { get; }
        public int SuccessfulHits { get; }

        public UpdateResult(bool ended, int successfulHits)
        {
            Ended = ended;
            SuccessfulHits = successfulHits;
        }
    }
}
