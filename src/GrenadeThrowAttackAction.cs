/*
 * Runs an enemy's one-beat grenade throw. Prepare runs inside a CharacterActionBehaviour that has
 * an always-true condition and an InterruptAllBehaviour over characterActions; it faces the
 * player, plays the wind-up animation and starts a progress timer. Perform spawns a
 * GrenadeThrowRoutine aimed near the player and then raises OnGrenadeThrown. No entity is hit
 * directly, so the attack components are notified with an empty target list. Interrupt cancels the
 * timer that IsInProgress reads.
 */
using UnityEngine;
using UnityEngine.AI;
using EnemySequencesSystem;
using MibeNo.CharacterActionsSystem;
using Utility;

public class GrenadeThrowAttackAction : MonoBehaviour, IHasUser, IOneBeatAction, ICharacterAction
{
    private RythmContext RhythmContext => this.rhythmContextProvider.Result.GetValue();
    private CombatManager CombatManager => this.combatManagerProvider.Result.GetValue();

    public event System.Action OnGrenadeThrown;

    public string Name => gameObject.name;
    public GameObject User => user;

    [SerializeField] private GameObject user;
    [SerializeField] private ActionTimeState actionTimeState;
    [SerializeField] private ValueProvider<RythmContext> rhythmContextProvider;
    [SerializeField] private ValueProvider<CombatManager> combatManagerProvider;
    [SerializeField] private AttackLifeCycleComponents attackLifeCycleComponents;
    [SerializeField] private EnemyAttackComponents enemyAttackComponents;
    [SerializeField] private CharacterActions characterActions;
    [SerializeField] private CharacterDirection characterDirection;
    [SerializeField] private GrenadeThrowRoutine grenadeThrowRoutinePrefab;
    [SerializeField] private CharacterAnimations characterAnimations;

    private MibeNo.CharacterActionsSystem.CharacterActionBehaviour characterActionBehaviour;

    private void Awake()
    {
        this.characterActionBehaviour = new MibeNo.CharacterActionsSystem.CharacterActionBehaviour(() => true, this);
        this.characterActionBehaviour.SetInterruptBehaviour(new MibeNo.CharacterActionsSystem.InterruptAllBehaviour(this.characterActions));
    }

    public void Perform(TimedEvent timedEvent)
    {
        var damageableEntitiesInRange = new Entity[] {};
        attackLifeCycleComponents.OnPerform(damageableEntitiesInRange);
        enemyAttackComponents.OnPerform(damageableEntitiesInRange);
        // Window close gets a new AttackResponse for the player, built with a lambda that returns
        // true for any input.
        enemyAttackComponents.OnNextWindowClose(timedEvent, new AttackResponse(this.CombatManager.Player, _ => true, false), this.RhythmContext.TimeContext.TimeAtFrameStart);
        this.characterAnimations.GrenadeAttack_Attack.Play();

        var playerPos = this.CombatManager.Player.transform.position;
        var hitPos = playerPos;
        // Up to 5 tries pick a random point within 1.5 units of the player on the XZ plane and
        // keep the first one with a navmesh point within 0.5 units in any area (mask -1). The
        // random point itself, not navMeshHit's position, becomes the target. If every try fails,
        // the grenade aims at the player's position.
        for (int i = 0; i < 5; i++)
        {
            var randomPointAroundPlayer = this.CombatManager.Player.transform.position +
            (MibeNo.Utility.SpaceUtils.OnlyXZ(UnityEngine.Random.insideUnitSphere) * 1.5f);

            if (NavMesh.SamplePosition(randomPointAroundPlayer, out var navMeshHit, 0.5f, -1))
            {
                hitPos = randomPointAroundPlayer;
                break;
            }
        }

        var grenade = Instantiate(this.grenadeThrowRoutinePrefab, this.user.transform.parent);
        // The grenade is thrown from 1.25 units above the user, with the explosion delay taken
        // from the game config.
        grenade.PerformThrow(
            this.CombatManager,
            this.RhythmContext,
            user.transform.position + Vector3.up * 1.25f,
            hitPos,
            this.RhythmContext.TimeContext.TimeAtFrameStart,
            timedEvent,
            GameManager.Instance.GameConfig.GrenadeExplosionDelay
        );

        this.OnGrenadeThrown?.Invoke();
    }

    public void Prepare(TimedEvent timedEvent)
    {
        this.characterActionBehaviour.Perform(() =>
        {
            var nextTimedEvent = RhythmContext.TimedEventsQueue.TimedEvents.GetNextItem(timedEvent);

            // The wind-up lasts until 0.1 seconds past the next queued event's target time: a
            // target of 10.5 with the frame starting at 10.0 gives 0.6 seconds.
            this.characterAnimations.GrenadeAttack_Prepare.PlayWithDuration((float)(nextTimedEvent.TimeRange.TargetTime + 0.1f - this.RhythmContext.TimeContext.TimeAtFrameStart));

            // Progress runs until the beat two after the closest one.
            var progressTime = RhythmContext.BeatSystem.GetTimeToBeat(RhythmContext.BeatSystem.GetClosestBeat() + 2);
            actionTimeState.StartProgress(progressTime);
            characterDirection.Face(this.CombatManager.Player.transform);
            // Window close is sent before prepare, in the same order as the area attack.
            enemyAttackComponents.OnWindowClose(timedEvent);
            enemyAttackComponents.OnPrepare(timedEvent);
        });
    }

    public void VisualPrepare(TimedEvent timedEvent)
    {
        enemyAttackComponents.OnBeat(timedEvent);
    }

    public void Interrupt(object interruptionSource)
    {
        attackLifeCycleComponents.OnInterrupt();
        enemyAttackComponents.OnInterrupt();
        actionTimeState.Cancel();
    }

    public bool IsInProgress()
    {
        return actionTimeState.InProgress;
    }
}
