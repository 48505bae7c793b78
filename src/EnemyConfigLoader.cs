/*
 * Applies per-enemy settings to the components of an enemy prefab. Each setter forwards one value
 * to a single serialized component: health, balance, action sequence, AI, attack responder, combat
 * toolkit or entity behaviour. SetModel instantiates a character model under modelParent and hooks
 * it into the animation, animator and FX components.
 */
using System.Collections.Generic;
using EnemyAISystems;
using EnemySequencesSystem;
using UnityEngine;
using Utility;

public class EnemyConfigLoader : MonoBehaviour
{
    [SerializeField]
    EnemyController enemyController;

    [SerializeField]
    Entity entity;

    [SerializeField]
    Balance balance;

    [SerializeField]
    EnemySequenceController sequenceController;

    [SerializeField]
    EnemyAI enemyAI;

    [SerializeField]
    Transform modelParent;

    [SerializeField]
    CharacterAnimations characterAnimations;

    [SerializeField]
    EnemyFX enemyFX;

    [RenderingLayersMaskProperty]
    [SerializeField]
    int modelRenderingLayer;

    [SerializeField]
    CustomAnimator customAnimator;

    [SerializeField]
    EnemyAttackResponder attackResponder;

    [SerializeField]
    HologramDeath hologramDeath;

    [SerializeField]
    EnemyEntityBehaviour entityBehaviour;

    [SerializeField]
    CombatToolkit combatToolkit;

    public void SetMaxHealth(int value)
    {
        entity.SetMaxHealth(value);
    }

    public void SetMaxBalance(int value)
    {
        balance.SetMaxBalance(value);
    }

    public void SetCombatSequence(IReadOnlyList<EnemyActionDefinition> sequenceActions)
    {
        sequenceController.SetSequence(sequenceActions);
    }

    public void SetAggressionLevel(AggressionLevel aggressionLevel)
    {
        enemyAI.SetAggressionLevel(aggressionLevel);
    }

    public void MarkAsBoss()
    {
        enemyAI.IsBoss = true;
    }

    public void SetBlockableAttacks(IReadOnlyList<AttackType> blockableAttacks)
    {
        // The blockable attack list is copied into a new List before the responder receives it.
        attackResponder.SetBlockableAttacks(new List<AttackType>(blockableAttacks));
    }

    public void SetLoseBalanceOnShotBlocked(bool loseBalance)
    {
        // The single and double shoot attacks both get the same flag.
        combatToolkit.ShootAttack.SetLoseBalanceOnParried(loseBalance);
        combatToolkit.ShootAttackDoubleAction.SetLoseBalanceOnParried(loseBalance);
    }

    /// <summary>
    /// Allowing attacks while others fight is stored as UseSecondaryAIGroup on the AI.
    /// </summary>
    public void SetAllowAttacksWhenOthersFight(bool allow)
    {
        enemyAI.UseSecondaryAIGroup = allow;
    }

    /// <summary>
    /// Places the new model at modelParent's origin with no rotation, then wires its animation
    /// events, stance, animator, FX object and fade-out particles.
    /// </summary>
    public void SetModel(CharacterModel modelPrefab, bool useBlueFadeOutParticles = false)
    {
        CharacterModel model = Instantiate(modelPrefab);
        model.transform.parent = modelParent.transform;
        model.transform.localPosition = Vector3.zero;
        model.transform.localRotation = Quaternion.identity;

        // Moves the model onto this object's layer so it matches the enemy.
        model.gameObject.ChangeLayerRecursively(gameObject.layer);

        foreach (SkinnedMeshRenderer skinnedMeshRenderer in model.MeshRenderers)
        {
            // renderingLayerMask is a uint, so the serialized int mask is cast.
            skinnedMeshRenderer.renderingLayerMask = (uint) modelRenderingLayer;
        }

        characterAnimations.SetAnimationEvents(model.AnimationEvents);
        characterAnimations.SetStance(model.Stance);
        characterAnimations.SetupAnimations();
        customAnimator.SetAnimator(model.Animator);

        enemyFX.SetModel(model.gameObject);
        enemyFX.InitializeFadeOutParticles(model, useBlueFadeOutParticles);

        // The shadow projector is optional; the FX keep their current one when the model has none.
        if (model.ShadowProjector != null)
        {
            enemyFX.SetShadowProjector(model.ShadowProjector);
        }
    }

    /// <summary>
    /// Regular clears any custom death action and Hologram uses the hologramDeath component; any
    /// other value throws NotImplementedException.
    /// </summary>
    public void SetDeathType(EnemyDeathType deathType)
    {
        switch (deathType)
        {
            case EnemyDeathType.Regular:
                entityBehaviour.SetCustomDeathAction(null);
                break;
            case EnemyDeathType.Hologram:
                entityBehaviour.SetCustomDeathAction(hologramDeath);
                break;
            default:
                throw new System.NotImplementedException($"Death type {deathType} not implemented");
        }
    }

    public void SetThrowablesDroppedOnDeathPool(Throwable[] throwables)
    {
        entityBehaviour.SetThrowablesDroppedOnDeathPool(throwables);
    }

    public void SetDropGrenadeOnDeath()
    {
        entityBehaviour.SetDropGrenadeOnDeath();
    }

    /// <summary>
    /// Passing false does nothing, so an already active barrier is not turned off here.
    /// </summary>
    public void SetBarrier(bool useBarrier)
    {
        if (useBarrier)
        {
            combatToolkit.Barrier.Activate(visualActivationDuration: 0.4f);
        }
    }
}
