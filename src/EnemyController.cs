/*
 * Gathers an enemy's serialized components behind read-only properties and ties its combat
 * membership to the CombatManager that the provider returns. Start hooks entity death to
 * unregister the enemy and hooks balance changes to reset the attack sequence. EnterCombat
 * registers the enemy and shows its UI, ExitCombat reverses both, and movement is switched through
 * the AI. Death, OnDeath, Despawn and OnDestroy can each unregister the same enemy, so one enemy
 * may reach UnregisterEnemy more than once.
 */
using System;
using EnemyAISystems;
using EnemySequencesSystem;
using MibeNo.CharacterActionsSystem;
using UnityEngine;

public class EnemyController : MonoBehaviour
{
    [SerializeField]
    Entity entity;

    [SerializeField]
    EnemyEntityBehaviour enemyEntityBehaviour;

    [SerializeField]
    Balance balance;

    [SerializeField]
    ValueProvider<CombatManager> combatManagerProvider;

    [SerializeField]
    EnemySequenceController sequenceController;

    [SerializeField]
    EnemyConfigLoader configLoader;

    [SerializeField]
    EnemyAI enemyAI;

    [SerializeField]
    EnemyUI enemyUI;

    [SerializeField]
    EnemyFX fx;

    [SerializeField]
    Stun stun;

    [SerializeField]
    CharacterActions characterActions;

    [SerializeField]
    CombatToolkit combatToolkit;

    [SerializeField]
    Vulnerability vulnerability;

    [SerializeField]
    Stagger staggerAction;

    [SerializeField]
    UniversalSimpleAction universalSimpleAction;

    [SerializeField]
    CharacterAnimations characterAnimations;

    [SerializeField]
    CharacterMovement characterMovement;

    [SerializeField]
    CharacterDirection characterDirection;

    [SerializeField]
    DespawnDeath despawnDeathAction;

    [SerializeField]
    InstantDash instantDash;

    /// <summary>
    /// Read-only accessors for other systems; for example, the group spawner sums
    /// Entity.CurrentHealth for music and uses CharacterMovement to face newly spawned enemies.
    /// </summary>
    public Entity Entity => entity;
    public EnemyEntityBehaviour EnemyEntityBehaviour => enemyEntityBehaviour;
    public Balance Balance => balance;
    public EnemyFX FX => fx;
    public EnemyAI AI => enemyAI;
    public EnemyUI UI => enemyUI;
    public EnemySequenceController SequenceController => sequenceController;
    public Stun Stun => stun;
    public CharacterActions CharacterActions => characterActions;
    public CombatToolkit CombatToolkit => combatToolkit;
    public Vulnerability Vulnerability => vulnerability;
    public Stagger StaggerAction => staggerAction;
    public UniversalSimpleAction UniversalSimpleAction => universalSimpleAction;
    public CharacterAnimations CharacterAnimations => characterAnimations;
    public CharacterMovement CharacterMovement => characterMovement;
    public CharacterDirection CharacterDirection => characterDirection;
    public DespawnDeath DespawnDeathAction => despawnDeathAction;
    public InstantDash InstantDash => instantDash;

    public event Action KilledByKickHazard;

    /// <summary>
    /// Resolved on every access through the provider, not cached.
    /// </summary>
    private CombatManager CombatManager => combatManagerProvider.Result.GetValue();

    private void Start()
    {
        // The lambda captures this controller, so death unregisters it without OnDeath being
        // called.
        entity.OnDied += () => CombatManager.UnregisterEnemy(this);
        // Runs on every balance change, so while OffBalance stays true each further change resets
        // the sequence again.
        balance.OnChanged += () =>
        {
            // Losing balance restarts the attack sequence from its first action and drops this
            // enemy's registered actions.
            if (balance.OffBalance)
            {
                sequenceController.ResetToBeginning();
                CombatManager.UnregisterActionsOfUser(gameObject);
            }
        };
    }

    void OnDestroy()
    {
        // Checked because the combat manager may already be gone during scene teardown.
        if (CombatManager != null)
        {
            CombatManager.UnregisterEnemy(this);
        }
    }

    /// <summary>
    /// Makes the same call as the death hook set up in Start.
    /// </summary>
    public void OnDeath()
    {
        CombatManager.UnregisterEnemy(this);
    }

    public void Despawn()
    {
        // Unregisters and interrupts the sequence before deactivation so no pending actions run on
        // a destroyed enemy.
        CombatManager.UnregisterEnemy(this);
        sequenceController.Interrupt();
        // Disabled immediately because Destroy only takes effect at the end of the frame.
        gameObject.SetActive(false);
        Destroy(gameObject);
    }

    public void ExitCombat()
    {
        // Unlike Despawn, the enemy stays active, so a later EnterCombat can register it again.
        CombatManager.UnregisterEnemy(this);
        enemyUI.Hide();
    }

    public void EnterCombat()
    {
        // The group spawner pairs this with EnableMovement, either right at spawn or, for a
        // prespawned group, once combat starts.
        CombatManager.RegisterEnemy(this);
        enemyUI.Show();
    }

    public void EnableMovement()
    {
        enemyAI.EnableMovement();
    }

    public void DisableMovement()
    {
        enemyAI.DisableMovement();
    }
}
