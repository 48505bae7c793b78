/*
 * Runs an enemy's shoot attack. Prepare interrupts the character's other actions, plays a prepare
 * animation timed to reach the next queued timed event, and starts a progress timer that lasts
 * until two beats past the closest beat. While that timer runs, Update keeps the enemy turned
 * toward the player. Perform plays the shot animation and passes the hit to shootAttackLogic,
 * using the frame-start time. Interrupt only cancels the timer, while InterruptAtEvent also
 * signals the attack indicator and makes the enemy stagger. Attack type, response checking and the
 * parry balance setting all come from shootAttackLogic.
 */
using MibeNo.CharacterActionsSystem;
using UnityEngine;
using EnemySequencesSystem;
using MibeNo.Utility;
using Utility;

public class EnemyShootAttackAction : MonoBehaviour,
    IHasUser, IOneBeatAction, IInterruptableAction, IHasAttackType, IAttackBlockable, IInterruptableAttack
{ 
    [SerializeField] private GameObject user;
    [SerializeField] private ValueProvider<RythmContext> rhythmContextProvider;
    [SerializeField] private ValueProvider<CombatManager> combatManagerProvider;
    [SerializeField] private ActionTimeState actionTimeState;
    [SerializeField] private CharacterActions characterActions;
    [SerializeField] private CharacterActionsContext characterActionsContext;
    [SerializeField] private EnemyShootAttackLogic shootAttackLogic;
    [SerializeField] private CharacterAnimations characterAnimations;
    [SerializeField] private CharacterMovement characterMovement;
    [SerializeField] private AttackIndicatorComponent attackIndicatorComponent;
    [SerializeField] private EnemyAttackComponents enemyAttackComponents;

    public string Name => name;
    public GameObject User => user;
   
    public AttackType AttackType => shootAttackLogic.AttackType;
    
    private RythmContext RhythmContext => rhythmContextProvider.Result.GetValue();
    private CombatManager CombatManager => combatManagerProvider.Result.GetValue();

    private void Update()
    {
        if (actionTimeState.InProgress)
        {
            // The offset is flattened to top-down 2D and normalized, so the rotation follows only
            // the player's heading from the enemy and not the distance.
            characterMovement.RotateTowards((CombatManager.Player.transform.position - user.transform.position)
                .TopDown3DTo2D().normalized);
        }
    }

    public EnemyShootAttack.AttackResult Perform(Vector2 direction, TimedEvent timedEvent, AttackResponse attackResponse)
    {
        characterAnimations.ShootAttack_Attack.Play();
        return shootAttackLogic.Perform(timedEvent, direction, attackResponse, RhythmContext.TimeContext.TimeAtFrameStart);
    }

    public void Prepare(TimedEvent timedEvent)
    {
        characterActions.InterruptAllActions(this);

        // Analog of target for the cases when on the prepare event of this attack there is another attack triggered
        var prepareEvent = RhythmContext.TimedEventsQueue.TimedEvents.GetNextItem(timedEvent);
        // If a previous shot's attack animation is still playing, no prepare animation is started
        // over it.
        if (!characterAnimations.IsAnimationActive(characterAnimations.ShootAttack_Attack))
        {
            // The animation length is the time left until the following queued event, not until
            // this prepare event.
            characterAnimations.ShootAttack_Prepare.PlayWithDuration(GetAnimationDurationToEvent(prepareEvent));
        }

        // Example: a closest beat of 10 keeps the action in progress until beat 12.
        var durationTicks = RhythmContext.BeatSystem.GetClosestBeat() + 2;
        actionTimeState.StartProgress(RhythmContext.BeatSystem.GetTimeToBeat(durationTicks), 0);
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
        actionTimeState.Cancel();
        
        attackIndicatorComponent.InterruptAtEvent(timedEvent);
        // The user object must carry an EnemyController; otherwise GetComponent returns null and
        // reaching StaggerAction throws.
        user.GetComponent<EnemyController>().StaggerAction.Perform();
    }

    /// <summary>
    /// This explicit implementation replaces the interface's default, which does nothing.
    /// </summary>
    void IInterruptableAttack.InterruptSequenceAction()
    {
        enemyAttackComponents.OnSequenceActionInterrupt();
    }


    public bool IsInProgress() => actionTimeState.InProgress;

    public bool IsResponseCorrect(AttackResponse attackResponse) => shootAttackLogic.IsResponseCorrect(attackResponse);
    
    private float GetAnimationDurationToEvent(TimedEvent timedEvent)
    {
        // Example: target time 5.0 and precise time 4.6 give 0.5 seconds, so the animation runs
        // 0.1 past the target event. If the event has already passed, the value can be zero or
        // negative.
        return (float)(timedEvent.TimeRange.TargetTime + 0.1f -
                       RhythmContext.TimeContext.PreciseTime);
    }
    
    public void SetLoseBalanceOnParried(bool loseBalance)
    {
        shootAttackLogic.SetLoseBalanceOnParried(loseBalance);
    }
}
