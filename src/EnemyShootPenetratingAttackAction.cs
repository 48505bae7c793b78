/*
 * Runs an enemy's penetrating shot as an action on the rhythm timeline. Prepare interrupts other
 * actions, times the prepare animation to the next queued event and marks the action as in
 * progress for two beats. While it is in progress, Update keeps turning the enemy toward the
 * player. Perform plays the attack animation and hands resolution to EnemyShootAttackLogic, using
 * the frame-start time.
 */
using MibeNo.CharacterActionsSystem;
using MibeNo.Utility;
using Utility;
using UnityEngine;

public class EnemyShootPenetratingAttackAction : MonoBehaviour, IInterruptableAction, IHasUser, EnemySequencesSystem.IHasAttackType, EnemySequencesSystem.IAttackBlockable, IOneBeatAction, IInterruptableAttack
{
    [SerializeField] private GameObject user;


    [SerializeField] private ValueProvider<RythmContext> rhythmContextProvider;
    [SerializeField] private ValueProvider<CombatManager> combatManagerProvider;

    [SerializeField] private ActionTimeState actionTimeState;

    [SerializeField] private CharacterActions characterActions;
    [SerializeField] private CharacterActionsContext characterActionsContext;

    [SerializeField] private EnemyShootAttackLogic shootAttackLogic;
    [SerializeField] private CharacterMovement characterMovement;
    [SerializeField] private CharacterAnimations characterAnimations;

    [SerializeField] private AttackIndicatorComponent attackIndicatorComponent;


    public string Name => name;
    public GameObject User => user;

    public AttackType AttackType => shootAttackLogic.AttackType;

    private RythmContext RhythmContext => rhythmContextProvider.Result.GetValue();
    private CombatManager CombatManager => combatManagerProvider.Result.GetValue();

    private void Update()
    {
        if (actionTimeState.InProgress)
        {
            characterMovement.RotateTowards((CombatManager.Player.transform.position - user.transform.position).TopDown3DTo2D().normalized);
        }
    }

    public EnemyShootAttack.AttackResult Perform(Vector2 direction, TimedEvent timedEvent, AttackResponse attackResponse)
    {
        characterAnimations.ShootPenetratingAttack_Attack.Play();
        
        return shootAttackLogic.Perform(timedEvent, direction, attackResponse, RhythmContext.TimeContext.TimeAtFrameStart);
    }

    public void Prepare(TimedEvent timedEvent)
    {
        // Every other running action is stopped before this one takes over the character.
        characterActions.InterruptAllActions(this);

        // Calculate in how long the hit will happen
        var alignmentTimedEvent = CollectionsUtility.GetNextItem(RhythmContext.TimedEventsQueue.TimedEvents, timedEvent);
        

        // Animations
        if(!characterAnimations.IsAnimationActive(characterAnimations.ShootPenetratingAttack_Attack))
        {
            // Skipped while the attack animation still plays, so a repeated shot does not cut it
            // off. Its length reaches the event that follows timedEvent in the queue.
            characterAnimations.ShootPenetratingAttack_Prepare.PlayWithDuration(GetAnimationDurationToEvent(alignmentTimedEvent));
        }

        // Get time to next beat
        var currentBeat = RhythmContext.BeatSystem.GetClosestBeat();
        // Progress ends two beats after the closest beat; closest beat 8, for example, gives the
        // time until beat 10.
        var timeToNextBeat = RhythmContext.BeatSystem.GetTimeToBeat(currentBeat + 2);
        
        // Set states
        actionTimeState.StartProgress(timeToNextBeat);

        // Enemy attack logic
        shootAttackLogic.Prepare(timedEvent);
    }

    public void VisualPrepare(TimedEvent timedEvent)
    {
        shootAttackLogic.VisualPrepare(timedEvent);
    }

    public void Interrupt(object interruptionSource)
    {
        actionTimeState.Cancel();
    }

    public void InterruptAtEvent(TimedEvent timedEvent)
    {
        attackIndicatorComponent.InterruptAtEvent(timedEvent);
        actionTimeState.Cancel();
        // Unlike Interrupt, this also ends the attack indicator and staggers the enemy.
        user.GetComponent<EnemyController>().StaggerAction.Perform();
    }

    public bool IsInProgress()
    {
        return actionTimeState.InProgress;
    }

    public bool IsResponseCorrect(AttackResponse attackResponse)
    {
        return shootAttackLogic.IsResponseCorrect(attackResponse);
    }

    private float GetAnimationDurationToEvent(TimedEvent timedEvent)
    {
        // Ends 0.1 s after the event's target time: a target of 12.0 at a current time of 11.5
        // gives 0.6 s.
        return (float)(timedEvent.TimeRange.TargetTime + 0.1f - RhythmContext.TimeContext.PreciseTime);
    }
}
