/*
 * Puts a character into a stun counted in beats and advanced by outside calls. A perform is
 * allowed unless the death action is running, and it interrupts all other actions. It sets the
 * Stunned state, starts particles and the animation, resets the enemy sequence, marks the
 * character vulnerable and raises OnStunned. Each UpdateState call while stunned counts down one
 * beat and then moves to Recovering; the next call restores balance and clears the state. Update
 * keeps replaying the stunned animation whenever no stagger is running.
 */
using UnityEngine;
using DG.Tweening;
using MibeNo.CharacterActionsSystem;
using System;

public class Stun : CharacterActionBase, IInterruptableAction, ITimedAction
{
    [SerializeField]
    private ValueProvider<RythmContext> rhythmContextProvider;

    [SerializeField]
    private CharacterActions characterActions;
    [SerializeField]
    private CharacterActionsContext characterActionsContext;
    [SerializeField]
    private CharacterAnimations characterAnimations;
    [SerializeField]
    private Entity entity;
    [SerializeField]
    private Balance balance;
    [SerializeField]
    private ParticleSystem stunParticles;
    [SerializeField]
    private ParticleSystem stunStartParticles;
    [SerializeField]
    private EnemySequencesSystem.EnemySequenceController enemySequenceController;
    [SerializeField]
    private Stagger stagger;
    [SerializeField]
    private DeathAction deathAction;
    [SerializeField]
    private Vulnerability vulnerability;

    /// <summary>
    /// Clear means idle; Stunned and Recovering both count as in progress.
    /// </summary>
    private StunState state;

    private CharacterActionBehaviour characterActionBehaviour;
    /// <summary>
    /// Remaining UpdateState calls that only count down before recovery starts.
    /// </summary>
    private int stunCountdown;

    public event Action OnStunned;

    public bool Recovering { get { return state == StunState.Recovering; } }

    private RythmContext RhythmContext => rhythmContextProvider.Result.GetValue();

    enum StunState
    {
        Clear,
        Stunned,
        Recovering
    }

    private void Awake()
    {
        characterActionBehaviour = new CharacterActionBehaviour(
            () => !deathAction.IsInProgress(), this);
        characterActionBehaviour.SetInterruptBehaviour(new InterruptAllBehaviour(characterActions));
    }

    private void Update()
    {
        // Replayed each frame, so the stunned pose returns once a stagger ends.
        if(state == StunState.Stunned && !stagger.IsInProgress())
        {
            characterAnimations.Stunned.Play();
        }
    }

    public void Interrupt(object interruptionSource)
    {
        stunParticles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        // Interrupt skips Recovering entirely and does not restore balance.
        state = StunState.Clear;
    }

    public bool IsInProgress()
    {
        return state != StunState.Clear;
    }

    public void Perform(int stunDurationBeats)
    {
        // Both public overloads pass customDuration as true, so the vulnerability duration is
        // always set to the beat count.
        Perform(stunDurationBeats, true);
    }

    public void PerformWithCustomCrit(int stunDuration, float? customCritMultiplier)
    {
        Perform(stunDuration, true, customCritMultiplier);
    }

    private void Perform(int stunDurationBeats, bool customDuration, float? customCritMultiplier = null)
    {
        characterActionBehaviour.Perform(() =>
        {
            state = StunState.Stunned;
            stunParticles.Play();
            stunStartParticles.GetComponent<CustomUpdateParticles>().Play();
            characterAnimations.Stunned.Play();

            enemySequenceController.ResetToBeginning(true);

            // One less than the beat count, because the call that finds the countdown at zero
            // starts recovery itself. For example, 3 beats gives 2: the first two UpdateState
            // calls count down to 0, and the third starts recovery.
            stunCountdown = stunDurationBeats - 1;

            vulnerability.MarkVulnerable(new Vulnerability.VulnerabilityConfig()
            {
                Duration = customDuration ? stunDurationBeats : null,
                CritMultiplierOverride = customCritMultiplier
            });

            OnStunned?.Invoke();
        });
    }

    public void UpdateState(bool hitByPlayer)
    {
        if (state == StunState.Clear)
        {
            return;
        }
        else if (state == StunState.Stunned)
        {
            // A stun of one beat or fewer starts recovering on the first update.
            if (stunCountdown <= 0)
            {
                StartRecovery(hitByPlayer);
            }
            else
            {
                stunCountdown--;
            }

        }
        else if (state == StunState.Recovering)
        {
            balance.Restore();
            state = StunState.Clear;
        }
    }

    public void StartRecovery(bool hitByPlayer)
    {
        // Only a stunned character can start recovering, so a call while Recovering or Clear
        // changes nothing.
        if (state != StunState.Stunned)
        {
            return;
        }

        state = StunState.Recovering;
        stunParticles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

        // A player hit shows the get-hit animation instead of the normal recovery one.
        if (hitByPlayer)
        {
            characterAnimations.GetHit.Play();
        }
        else
        {
            characterAnimations.StunnedRecovery.Play();
        }
    }
}
