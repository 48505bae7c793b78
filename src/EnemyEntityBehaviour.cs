/*
 * Reacts to damage and death events for an enemy entity. Damage triggers an optional stagger, a
 * hurt sound and a flash. Each death path first shuts down the enemy's UI, controller, sequences,
 * movement, AI, warnings and push-away, then drops throwables and runs a death action. That action
 * is the custom one when set, else the default, except for a railing fall, which always uses
 * fallDeathAction. Setters let other code swap the death action, the throwable pool, the drop
 * count and the grenade flag, and NotifyDiedOnRhythm throws a grenade when that flag is set.
 */
using DG.Tweening;
using NaughtyAttributes;
using System.Collections.Generic;
using MibeNo.Audio;
using UnityEngine;
using Utility;

[RequireComponent(typeof(EnemyController))]
public class EnemyEntityBehaviour : EntityBehaviour
{
    public int InitialThrowablesCountDroppedOnDeath => initialThrowablesCountDroppedOnDeath;
    public IReadOnlyList<Throwable> ThrowablesPool => throwablesDroppedOnDeathPool;

    [SerializeField] private Entity entity;
    [SerializeField] private EnemyController enemyController;
    [SerializeField] private EnemyAISystems.EnemyAI enemyAI;
    [SerializeField] private EnemyUI enemyUI;
    [SerializeField] private CharacterAnimations characterAnimations;
    [SerializeField] private EnemySequencesSystem.EnemySequenceController sequenceController;
    [SerializeField] private MovementController movementController;
    [SerializeField] private Stagger staggerAction;
    [SerializeField] private CharacterMovement characterMovement;

    [SerializeField] private float deathKnockbackForce = 1f;
    [SerializeField] private DeathAction deathAction;
    [SerializeField] private FallDeathAction fallDeathAction;
    [SerializeField] private DeathActionBase customDeathAction;

    [SerializeField] private SoundEffect hurtSound;
    [SerializeField] private SoundEffect electricHurtSound;
    [SerializeField] private SoundEffect deathSound;
    [SerializeField] private SoundEffect runOverImpactSound;
    [SerializeField] private EnemyFX fx;

    /// <summary>
    /// Not serialized; starts at 1 and is changed only through SetThrowablesCountDroppedOnDeath.
    /// </summary>
    private int throwablesCountDroppedOnDeath = 1;
    [SerializeField] private Throwable[] throwablesDroppedOnDeathPool;
    [SerializeField] private bool dropGrenadeOnDeath;
    [SerializeField] private GrenadeThrowRoutine grenadeThrowRoutinePrefab;
    [SerializeField] private ValueProvider<CombatManager> combatManagerProvider;
    [SerializeField] private ValueProvider<RythmContext> rhythmContextProvider;
    [SerializeField] private PushAway pushAway;
    [SerializeField] private PushAwayCharacters pushAwayCharacters;
    private int initialThrowablesCountDroppedOnDeath = 0;

    /// <summary>
    /// A custom death action, once assigned, replaces the serialized deathAction for the normal and
    /// run-over deaths.
    /// </summary>
    private DeathActionBase ResolvedDeathAction => customDeathAction != null ? customDeathAction : deathAction;

    private void Awake()
    {
        // Takes a snapshot of the count as it stands in Awake, so later
        // SetThrowablesCountDroppedOnDeath calls change the drops but not
        // InitialThrowablesCountDroppedOnDeath.
        initialThrowablesCountDroppedOnDeath = throwablesCountDroppedOnDeath;
    }

    public override void OnDealDamage(int damage, Vector2 attackForce, bool stagger)
    {
        if(stagger)
        {
            staggerAction.Perform();
        }

        if(hurtSound != null)
        {
            hurtSound.Play();
        }

        fx.Flash();
    }

    public override void OnDealElectricDamage(int damage)
    {
        // Electric damage always staggers, passing 0.05 to Perform, and always plays
        // electricHurtSound.
        staggerAction.Perform(0.05f);
        electricHurtSound.Play();
        fx.Flash();
    }

    public override void OnDeath(Vector2 deathBlowForce)
    {
        OnDeathCommon();
        // The death blow is tripled, so a force of (1, 0) reaches the action as (3, 0).
        ResolvedDeathAction.Perform(deathBlowForce * 3f, deathSound);
    }

    private void OnDeathCommon()
    {
        enemyUI.Hide();
        enemyController.OnDeath();
        sequenceController.Interrupt();
        movementController.enabled = false;
        enemyAI.enabled = false;
        fx.HideSequenceWarning();
        fx.HidePulseSpawner();
        pushAway.enabled = false;
        pushAwayCharacters.enabled = false;

        // An empty pool ends here, so RandomElement is never called on it; a count of zero or less
        // also drops nothing.
        if (this.throwablesDroppedOnDeathPool.Length == 0)
            return;

        for (int i = 0; i < this.throwablesCountDroppedOnDeath; i++)
        {
            // Each iteration draws from the pool separately, so the same throwable can be dropped
            // more than once.
            DropRandomThrowable();
        }
    }

    public override void OnDeathByRunOver(Vector2 hitVelocity)
    {
        OnDeathCommon();
        ResolvedDeathAction.PerformByRunOver(hitVelocity);
        this.runOverImpactSound.Play();
    }

    public override void OnDeathByRailing(Vector2 deathBlowForce, float fadeOutDelay, float gravity)
    {
        OnDeathCommon();
        // This path ignores any custom death action, and it plays deathSound here as well as
        // handing it to fallDeathAction.
        fallDeathAction.Perform(deathBlowForce, fadeOutDelay, deathSound, gravity);
        deathSound.Play();
    }

    public void SetCustomDeathAction(DeathActionBase customDeathAction)
    {
        this.customDeathAction = customDeathAction;
    }

    public void SetThrowablesDroppedOnDeathPool(Throwable[] throwables)
    {
        throwablesDroppedOnDeathPool = throwables;
    }

    public void SetDropGrenadeOnDeath()
    {
        this.dropGrenadeOnDeath = true;
    }

    public void SetThrowablesCountDroppedOnDeath(int count)
    {
        this.throwablesCountDroppedOnDeath = count;
    }

    public override void NotifyDiedOnRhythm(TimedEvent timedEvent)
    {
        if (this.dropGrenadeOnDeath == false)
            return;

        var currentRhythmContext = this.rhythmContextProvider.Result.GetValue();

        // The routine is created under the entity's parent transform, beside the entity.
        var grenade = Instantiate(this.grenadeThrowRoutinePrefab, entity.transform.parent);

        // The grenade starts 1 unit above the enemy and lands 1 unit away in a random horizontal
        // direction: Vector3.right turned by a random 0 to 360 degree angle around the up axis.
        grenade.PerformThrow(
            this.combatManagerProvider.Result.GetValue(),
            currentRhythmContext.GetValue(),
            this.transform.position + Vector3.up * 1f, 
            this.transform.position + Quaternion.AngleAxis(UnityEngine.Random.value * 360f, Vector3.up) * Vector3.right,
            currentRhythmContext.TimeContext.TimeAtFrameStart,
            timedEvent,
            GameManager.Instance.GameConfig.GrenadeExplosionDelay
        );
    }

    public void SetCustomDeath(DeathActionBase deathAction)
    {
        // Has the same effect as SetCustomDeathAction.
        this.customDeathAction = deathAction;
    }

    private void DropRandomThrowable()
    {
        // Drops are parented under the current level instance when there is one; otherwise they
        // are given a null parent.
        var levelInstance = Singleton<GameplayManager>.GetInstance().LevelInstance != null ? Singleton<GameplayManager>.GetInstance().LevelInstance.transform : null;
        var dropController = new DropThrowablesBehaviour();
        dropController.Drop(new Throwable[] { RandomUtility.RandomElement(this.throwablesDroppedOnDeathPool) }, this.transform.position + Vector3.up * 1f, levelInstance);
    }
}
