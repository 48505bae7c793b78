/*
 * Keeps the player's flow meter and combo streak, scored once per closed rhythm window while
 * combat is in progress. OnWindowClosed pays pending and bonus gains, then ranks the window:
 * getting hurt breaks the streak, while hits, defences and clashes extend it with a combo-scaled
 * gain. A non-repeated dodge or heavy-attack channel only keeps the streak, and other windows
 * count as inactive and eventually cost flow. Window subscriptions follow the rhythm context as
 * its TimeWindowManager changes.
 */
using System.Linq;
using MibeNo.Audio;
using UnityEngine;

public class Flow : MonoBehaviour
{
    [SerializeField]
    private int maxValue = 100;
    [Tooltip("Decrease amount per beat if flow broken")]
    [SerializeField]
    private int decreaseSpeed = 10;
    /// <summary>
    /// Indexed by the streak length before the current window and clamped to the last entry:
    /// streaks 0 and 1 earn 3, 2 earns 6, and 3 or more earn 9.
    /// </summary>
    [SerializeField]
    private int[] consecutiveActionsRewards = new int[] { 3, 3, 6, 9 };
    [SerializeField]
    private int executionFlowReward = 9;
    /// <summary>
    /// Windows that neither extend nor keep the streak count up. The penalty applies once the count
    /// exceeds this value, so with 4 the fifth such window in a row costs flow.
    /// </summary>
    [SerializeField]
    private int allowedInactiveBeats = 4;
    [SerializeField]
    private SoundEffect flowShortageSound;

    [SerializeField]
    private Entity entity;
    [SerializeField]
    private PlayerInteractions playerInteractions;
    [SerializeField]
    private ValueProvider<RythmContext> rythmContextProvider;
    [SerializeField]
    private ValueProvider<CombatManager> combatManagerProvider;

    public System.Action OnChanged { get; set; }
    public int MaxValue => maxValue;

    /// <summary>
    /// While Infinite this reports MaxValue. The stored value is untouched until Add or Remove
    /// clamp it through this property.
    /// </summary>
    public int CurrentValue => Infinite ? MaxValue : currentValue;
    /// <summary>
    /// Fixed segment size used for the bar-gained and flow-out checks; with the default maximum of
    /// 100 that gives four segments.
    /// </summary>
    public int FlowPerSegment => 25;
    public bool Infinite { get; private set; }
    public int ActionsInARow => actionInARow;

    public event System.Action<int> OnBarGained;
    public event System.Action OnFlowOut;
    public event System.Action<StateUpdateResult> OnStateUpdate;

    private int currentValue;
    private int actionInARow;
    /// <summary>
    /// Whether the previous window was a dodge or a heavy channel, so neither can keep the streak
    /// two windows in a row.
    /// </summary>
    private bool dashedLastWindow;
    private bool channeledHeavyAttackLastWindow;
    private int emptyBeatsCounter;
    /// <summary>
    /// Gains queued by ScheduleFlowGain are paid at the next window closed during combat; windows
    /// outside combat leave them pending.
    /// </summary>
    private int scheduledFlowGain;
    private TimeWindowManager TimeWindowManager => rythmContextProvider.Result.GetValue().TimeWindowManager;
    private float extraFlowMultiplier;
    private int flowOnCombatStart;
    private int flowGainOnDamage;
    private int? flowComboBonusComboThreshold;
    private int? flowComboBonusValue;

    public System.Action OnFlowShortage { get; set; }

    private void Start()
    {
        this.TimeWindowManager.OnWindowClosedWArgs += OnWindowClosed;
        var rythmContext = rythmContextProvider.Result.GetValue();
        rythmContext.OnChanged += UpdateRythmContext;
        playerInteractions.OnOffBeatInteraction += PlayerInteractions_OnOffBeatInteraction;
    }

    /// <summary>
    /// An action off the beat during a streak costs decreaseSpeed and resets the streak; with no
    /// streak it is ignored.
    /// </summary>
    private void PlayerInteractions_OnOffBeatInteraction(TimedEventTriggerResult obj)
    {
        if (actionInARow > 0)
        {
            Remove(decreaseSpeed);
            actionInARow = 0;
            OnStateUpdate?.Invoke(new StateUpdateResult(true));
        }
    }

    private void OnDestroy()
    {
        if (this.TimeWindowManager != null)
            this.TimeWindowManager.OnWindowClosedWArgs -= OnWindowClosed;

        if (rythmContextProvider != null)
        {
            var rythmContext = rythmContextProvider.Result.GetValue();
            rythmContext.OnChanged -= UpdateRythmContext;
        }
    }

    /// <summary>
    /// Moves the window handler from the previous TimeWindowManager to the context's current one,
    /// skipping either side when it is null.
    /// </summary>
    private void UpdateRythmContext(TimeWindowManager oldTimeWindowManager)
    {
        if (oldTimeWindowManager != null)
            oldTimeWindowManager.OnWindowClosedWArgs -= OnWindowClosed;
        if (rythmContextProvider.Result.GetValue().TimeWindowManager != null)
            rythmContextProvider.Result.GetValue().TimeWindowManager.OnWindowClosedWArgs += OnWindowClosed;
    }

    public void SetMaxValue(int newMaxValue)
    {
        maxValue = newMaxValue;
        OnChanged?.Invoke();
    }
    public void SetDecreaseRate(int newDecreaseRate)
    {
        decreaseSpeed = newDecreaseRate;
        OnChanged?.Invoke();
    }
    /// <summary>
    /// This setter and the next two only store values read at window close or combat start, and
    /// they raise no OnChanged.
    /// </summary>
    public void SetExtraFlowMultiplier(float extraFlowMultiplier)
    {
        this.extraFlowMultiplier = extraFlowMultiplier;
    }
    public void SetFlowOnCombatStart(int flowOnCombatStart)
    {
        this.flowOnCombatStart = flowOnCombatStart;
    }
    public void SetFlowGainOnDamage(int flowGainOnDamage)
    {
        this.flowGainOnDamage = flowGainOnDamage;
    }
    public void SetConsecutiveActionsRewards(int[] newConsecutiveActionsRewards)
    {
        consecutiveActionsRewards = newConsecutiveActionsRewards;
        OnChanged?.Invoke();
    }
    public void SetExecutionFlowReward(int newExecutionFlowReward)
    {
        executionFlowReward = newExecutionFlowReward;
        OnChanged?.Invoke();
    }
    public void SetAllowedInactiveBeats(int newAllowedInactiveBeats)
    {
        allowedInactiveBeats = newAllowedInactiveBeats;
        OnChanged?.Invoke();
    }

    private void OnWindowClosed(TimeWindowManager.WindowResult windowResult)
    {
        var previousCurrentValue = currentValue;

        if (!combatManagerProvider.Result.GetValue().CombatInProgress)
            return;

        var attackResponse = windowResult.AttackResponse;

        // Uses the streak before this window's increment. Example: with rewards {3,3,6,9}, streak
        // 5 gives index 3 and 9; a bonus of 2 at threshold 4 makes 11, and multiplier 0.2 gives
        // 13.2, rounded to 13.
        int GetFlowGain() =>
            Mathf.RoundToInt((consecutiveActionsRewards[Mathf.Min(actionInARow, consecutiveActionsRewards.Length - 1)] +
                    (flowComboBonusComboThreshold.HasValue && actionInARow >= flowComboBonusComboThreshold.Value ? flowComboBonusValue.Value : 0)) *
                    (1f + extraFlowMultiplier));
        void AddComboGain()
        {
            Add(GetFlowGain());
        }
        bool ReleasedClashOrGrab() =>
            (windowResult.PlayerResponse?.ReleasedClash ?? false) || (windowResult.PlayerResponse?.ReleasedGrab ?? false);
        bool ClashEngaged() =>
            windowResult.SwordClashEngaged || windowResult.GrabClashEngaged;
        bool ClashSuccessfulResponse() =>
            windowResult.SwordClashSuccessfulResponse || windowResult.GrabClashSuccessfulResponse;
        bool CorrectlyAttackedHurt() =>
            windowResult.PlayerAttackResult != null && windowResult.PlayerAttackResult.TargetHits.Count > 0;
        bool CorrectlyAttackedExecute() =>
            windowResult.PlayerAttackResult != null && windowResult.PlayerAttackResult.ExecutedTargets.Count > 0;
        // True when any enemy hit this window was met with the correct response, whoever it
        // targeted.
        bool CorrectlyDefendedSword() =>
            attackResponse != null && windowResult.EnemyAttackResults.Any(x => x.TargetHits.Any(y => y.CorrectResponse));
        bool CorrectlyDodged() =>
            attackResponse != null && attackResponse.Dodge;
        bool ChanneledHeavyAttack() =>
            windowResult.ChannelingHeavyAttack;
        // Only incorrect-response hits landing on this flow's own entity count.
        bool HurtByEnemy() =>
            windowResult.EnemyAttackResults.Any(attackResult => attackResult.TargetHits.Any(hit => !hit.CorrectResponse && hit.Entity == entity));

        // These gains are paid before the outcome is ranked, so the damage gain and execution
        // reward apply even in a window that breaks the streak.
        Add(scheduledFlowGain);
        scheduledFlowGain = 0;
        if (HurtByEnemy())
            Add(flowGainOnDamage);
        if (CorrectlyAttackedExecute())
            Add(executionFlowReward);

        var streakBroken = false;
        bool extendedStreak = false;
        bool keptStreak = false;
        // The first matching branch wins, so being hurt overrides any successful action in the
        // same window.
        if (HurtByEnemy())
        {
            streakBroken = true;
        }
        else if (CorrectlyAttackedHurt())
        {
            AddComboGain();
            extendedStreak = true;
        }
        else if (CorrectlyDefendedSword() || ReleasedClashOrGrab())
        {
            AddComboGain();
            extendedStreak = true;
        }
        else if (ClashEngaged() || ClashSuccessfulResponse())
        {
            AddComboGain();
            extendedStreak = true;
        }
        else if (CorrectlyDodged() && DashCanExtendFlow())
        {
            keptStreak = true;
        }
        else if (ChanneledHeavyAttack() && HeavyAttackChannelCanExtendFlow())
        {
            keptStreak = true;
        }

        // Only an extending window resets the inactive counter; keeping the streak leaves it as it
        // is.
        if (extendedStreak)
        {
            actionInARow++;
            emptyBeatsCounter = 0;
        }

        var flowOut = false;
        if (streakBroken)
        {
            Remove(decreaseSpeed);
            // flowOut reports that a running streak was lost, not that the meter emptied.
            flowOut = actionInARow > 0;
            actionInARow = 0;
        }
        // A hurt window also counts as inactive, so past the allowance it pays decreaseSpeed
        // twice.
        if (!extendedStreak && !keptStreak)
        {
            emptyBeatsCounter++;
            if (emptyBeatsCounter > allowedInactiveBeats)
            {
                Remove(decreaseSpeed);
                flowOut = actionInARow > 0;
                actionInARow = 0;
            }
        }
        // Recorded whether or not the dodge or channel kept the streak this time.
        dashedLastWindow = CorrectlyDodged();
        channeledHeavyAttackLastWindow = ChanneledHeavyAttack();

        OnChanged?.Invoke();
        // Segment indices are integers: going from 20 to 30 moves from segment 0 to 1 and reports
        // index 0, while 20 to 60 fires once with index 1, the highest newly filled segment.
        if ((currentValue / FlowPerSegment) > (previousCurrentValue / FlowPerSegment))
            OnBarGained?.Invoke((currentValue / FlowPerSegment) - 1);

        OnStateUpdate?.Invoke(new StateUpdateResult(flowOut));
    }

    private bool DashCanExtendFlow() => !dashedLastWindow;
    private bool HeavyAttackChannelCanExtendFlow() => !channeledHeavyAttackLastWindow;

    /// <summary>
    /// Clamps through CurrentValue, so while Infinite the stored value becomes MaxValue; negative
    /// amounts stop at 0.
    /// </summary>
    public void Add(int amount)
    {
        currentValue += amount;
        currentValue = Mathf.Clamp(CurrentValue, 0, MaxValue);
        OnChanged?.Invoke();
    }
    public void Remove(int amount)
    {
        var oldCurrentValue = currentValue;
        currentValue -= amount;
        currentValue = Mathf.Clamp(CurrentValue, 0, MaxValue);
        OnChanged?.Invoke();
        // Fires only when crossing below one full segment: 30 minus 10 fires it, 60 minus 10 does
        // not.
        if (oldCurrentValue >= FlowPerSegment && currentValue < FlowPerSegment)
            OnFlowOut?.Invoke();
    }

    public void Restore()
    {
        currentValue = maxValue;
        OnChanged?.Invoke();
    }

    public void EmptyOut()
    {
        currentValue = 0;
        actionInARow = 0;
        emptyBeatsCounter = 0;
        scheduledFlowGain = 0;
        OnChanged?.Invoke();
        OnStateUpdate?.Invoke(new StateUpdateResult(true));
    }
    public void ResetForCombatStart()
    {
        EmptyOut();
        Add(flowOnCombatStart);
    }
    public void ClearStreak()
    {
        actionInARow = 0;
        emptyBeatsCounter = 0;
        OnChanged?.Invoke();
        OnStateUpdate?.Invoke(new StateUpdateResult(true));
    }
    public void ToggleInfinite(bool on)
    {
        Infinite = on;
        OnChanged?.Invoke();
    }

    public void NotifyFlowShortage()
    {
        if (flowShortageSound != null)
            flowShortageSound.Play();
        OnFlowShortage?.Invoke();
    }

    public void ScheduleFlowGain(int flowGain)
    {
        scheduledFlowGain += flowGain;
    }

    public void SetComboBonus(int comboThrehsold, int bonusValue)
    {
        flowComboBonusComboThreshold = comboThrehsold;
        flowComboBonusValue = bonusValue;
    }
    public void ClearComboBonus()
    {
        flowComboBonusComboThreshold = null;
        flowComboBonusValue = null;
    }

    public class StateUpdateResult
    {
        public bool StreakBroken { get; }

        public StateUpdateResult(bool streakBroken)
        {
            StreakBroken = streakBroken;
        }
    }
}
