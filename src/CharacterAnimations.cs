/*
 * Builds the named animation wrappers for one character over a single CustomAnimator and registers
 * the crossfade transitions between their animator states. Start calls SetupAnimations, which adds
 * a TimedEventsQueueConsumer if there is none, creates every wrapper from an animator state name,
 * gathers their states by reflection and defines transitions in bulk. Start then initialises the
 * consumer from the rhythm context. Beat-synced movement wrappers read that consumer to choose the
 * normalized time they start at. SetStance has to run before SetupAnimations for the rifle idle to
 * be chosen. Several blocks define the same source and target pair, so the order of the blocks
 * decides which call for a pair comes last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MibeNo.Animations;
using UnityEngine;
using Utility;

public class CharacterAnimations : MonoBehaviour {
    /// <summary>
    /// Shared by every wrapper built here: all states are played on it and all transitions are
    /// registered on it.
    /// </summary>
    [SerializeField] private CustomAnimator customAnimator;

    /// <summary>
    /// RhythmContext resolves this provider each time it is read, so the provider must already hold
    /// a value when Start runs SetupAnimations.
    /// </summary>
    [SerializeField] private ValueProvider<RythmContext> rythmContextProvider;

    [SerializeField] private CharacterAnimationEvents characterAnimationEvents;

    /// <summary>
    /// Passed to both attack collections when SetupAnimations builds them.
    /// </summary>
    [SerializeField] private SlashFXManager slashFXManager;

    /// <summary>
    /// Only used when the stance is not Rifle: true makes IdleCombat2 play "idle_combat_guard"
    /// instead of "idle_combat_2".
    /// </summary>
    [SerializeField] private bool idleGuard;

    /// <summary>
    /// Phase shifts, in fractions of a loop, that GetAnimationBeatProgress adds to the beat
    /// progress before wrapping it modulo 1; 0.25 starts the loop a quarter further on. The lambdas
    /// in SetupAnimations read these fields on every Play, so a change takes effect the next time
    /// the animation plays.
    /// </summary>
    [SerializeField] private float idleAnimationTimeOffset;
    [SerializeField] private float runAnimationTimeOffset;
    [SerializeField] private float walkAnimationTimeOffset;
    [SerializeField] private float retreatAnimationTimeOffset;


    /// <summary>
    /// Calls Result.GetValue() again on every access instead of caching the context.
    /// </summary>
    private RythmContext RhythmContext => rythmContextProvider.Result.GetValue();
    private BeatSystem BeatSystem => rythmContextProvider.Result.GetValue().BeatSystem;
    
    /// <summary>
    /// Added lazily by SetupAnimations and shared by every BeatMovementAnimation. Start initialises
    /// it with the rhythm context's queue only after the wrappers exist.
    /// </summary>
    private TimedEventsQueueConsumer timedEventsQueueConsumer;

    /// <summary>
    /// Holds the enum's default until SetStance is called; only SetupAnimations reads it.
    /// </summary>
    private CharacterModelStance stance;

    public BeatMovementAnimation IdleCombat1 { get; private set; }
    public BeatMovementAnimation IdleCombat2 { get; private set; }
    public BeatMovementAnimation IdleTired { get; private set; }
    
    public BeatMovementAnimation Run { get; private set; }
    
    public BeatMovementAnimation WalkCombatForward { get; private set; }
    public BeatMovementAnimation WalkCombatBackward { get; private set; }
    public BeatMovementAnimation WalkCombatLeft { get; private set; }
    public BeatMovementAnimation WalkCombatRight { get; private set; }

    public BeatMovementAnimation WalkCombatForwardLeft { get; private set; }
    public BeatMovementAnimation WalkCombatForwardRight { get; private set; }
    public BeatMovementAnimation WalkCombatBackwardLeft { get; private set; }
    public BeatMovementAnimation WalkCombatBackwardRight { get; private set; }

    public CustomStateAnimation Dash { get; private set; }

    public CustomStateAnimation Parry { get; private set; }
    /// <summary>
    /// Rotates through its own list of states on each play instead of always showing the same
    /// parry.
    /// </summary>
    public AlternatingAnimation ParrySuccess { get; private set; }

    public CustomStateAnimation GetHit { get; private set; }
    public AlternatingAnimation StaggerPose { get; private set; }
    
    public CustomStateAnimation KnockdownDeath { get; private set; }
    public CustomStateAnimation KnockedIntoWall { get; private set; }
    public CustomStateAnimation KnockedIntoWallLate { get; private set; }
    public CustomStateAnimation RanOver { get; private set; }
    public IAnimation DeathFallForward { get; private set; }

    public CustomStateAnimation Kick { get; private set; }

    public CustomStateAnimation LightAttackPrepareLeft { get; private set; }
    public CustomStateAnimation LightAttackPrepareRight { get; private set; }
    public CustomStateAnimation LightDoubleAttackPrepareRight { get; private set; }
    public IAnimation Flay { get; private set; }

    public CustomStateAnimation Shoot { get; private set; }
    public CustomStateAnimation Throw { get; private set; }

    public CustomStateAnimation ThrustPrepare { get; private set; }
    public CustomStateAnimation ThrustDoubleAttack_Prepare { get; private set; }
    public CustomStateAnimation ThrustDoubleAttack_Thrust1 { get; private set; }
    public CustomStateAnimation ThrustDoubleAttack_Thrust2 { get; private set; }
    /// <summary>
    /// Assigned the same instance as IdleCombat2, not a separate state.
    /// </summary>
    public BeatMovementAnimation HeavyAttackCancelPrepare { get; private set; }
    public CustomStateAnimation Thrust { get; private set; }

    public BeatMovementAnimation Stunned { get; private set; }
    public CustomStateAnimation StunnedRecovery { get; private set; }

    public AttackAnimation LightAttack { get; private set; }
    public AttackAnimation CalibrationAttack { get; private set; }
    public IAnimation RifleDownToAim { get; private set; }
    public IAnimation RifleShoot { get; private set; }

    public TimeControlledCustomStateAnimation ShootAttack_Prepare { get; private set; }
    public TimeControlledCustomStateAnimation ShootAttack_Attack { get; private set; }
    public TimeControlledCustomStateAnimation ShootDoubleAttack_Prepare { get; private set; }
    public TimeControlledCustomStateAnimation ShootDoubleAttack_Attack1 { get; private set; }
    public TimeControlledCustomStateAnimation ShootDoubleAttack_Attack2 { get; private set; }
    public TimeControlledCustomStateAnimation ShootPenetratingAttack_Prepare { get; private set; }
    public TimeControlledCustomStateAnimation ShootPenetratingAttack_Attack { get; private set; }
    public TimeControlledCustomStateAnimation GrenadeAttack_Prepare { get; private set; }
    public TimeControlledCustomStateAnimation GrenadeAttack_Attack { get; private set; }

    public CustomStateAnimation OverheadAttackWindUp { get; private set; }
    public CustomStateAnimation OverheadAttackRelease { get; private set; }
    
    public IAnimation Clash { get; private set; }
    public IAnimation ClashBreak { get; private set; }

    public CustomStateAnimation ClashOffence { get; private set; }
    public CustomStateAnimation ClashOffenceFollowUp { get; private set; }
    
    public CustomStateAnimation ClashCounterOffence { get; private set; }
    public TimeControlledCustomStateAnimation ClashCounterOffenceFollowUp { get; private set; }
    public CustomStateAnimation ClashCounterOffenceBroken { get; private set; }
    public CustomStateAnimation ClashLostStagger { get; private set; }
    public CustomStateAnimation ClashDodge { get; private set; }

    public CustomStateAnimation GrabAttackWindUp { get; private set; }
    public CustomStateAnimation GrabAttackRelease { get; private set; }

    public IAnimation GrabClash { get; private set; }
    public IAnimation GrabClashBreak { get; private set; }

    public CustomStateAnimation GrabClashOffence { get; private set; }
    public CustomStateAnimation GrabClashOffenceFollowUp { get; private set; }
    
    public CustomStateAnimation GrabClashCounterOffence { get; private set; }
    public TimeControlledCustomStateAnimation GrabClashCounterOffenceFollowUp { get; private set; }
    public CustomStateAnimation GrabClashCounterOffenceBroken { get; private set; }
    public CustomStateAnimation GrabClashLostStagger { get; private set; }

    public TimeControlledCustomStateAnimation QteGetReady { get; private set; }

    public CustomStateAnimation Motor_Idle { get; private set; }
    public CustomStateAnimation Motor_ShootLeft { get; private set; }
    public CustomStateAnimation Motor_ShootRight { get; private set; }
    

    /// <summary>
    /// Builds a new array on each access with 11 states: the two combat idles, the eight walk
    /// directions and Run. IdleTired and Stunned are not in it, so they get their transitions from
    /// separate blocks.
    /// </summary>
    private IEnumerable<CustomAnimator.State> MovementAnimationsStates => new[] {
        IdleCombat1.CustomAnimatorState, IdleCombat2.CustomAnimatorState, WalkCombatForward.CustomAnimatorState, WalkCombatBackward.CustomAnimatorState,
        WalkCombatLeft.CustomAnimatorState, WalkCombatRight.CustomAnimatorState, WalkCombatForwardLeft.CustomAnimatorState, WalkCombatForwardRight.CustomAnimatorState,
        WalkCombatBackwardLeft.CustomAnimatorState, WalkCombatBackwardRight.CustomAnimatorState, Run.CustomAnimatorState
    };

    /// <summary>
    /// Rebuilds every wrapper, with new animator states, each time it runs. The consumer is reused
    /// if it already exists, so repeated calls do not add a second component.
    /// </summary>
    public void SetupAnimations() {
        if (timedEventsQueueConsumer == null) {
            timedEventsQueueConsumer = gameObject.AddComponent<TimedEventsQueueConsumer>();
        }

        IdleCombat1 = new BeatMovementAnimation(
            customAnimator, RhythmContext, timedEventsQueueConsumer, "idle_combat_1", () => idleAnimationTimeOffset);

        // With the Rifle stance the four-argument overload is used, so the rifle idle gets a zero
        // offset and ignores idleAnimationTimeOffset.
        IdleCombat2 = stance == CharacterModelStance.Rifle
            ? new BeatMovementAnimation(customAnimator, RhythmContext, timedEventsQueueConsumer, "idle_rifle")
            : new BeatMovementAnimation(customAnimator, RhythmContext, timedEventsQueueConsumer, idleGuard ? "idle_combat_guard" : "idle_combat_2", () => idleAnimationTimeOffset);
        IdleTired = new BeatMovementAnimation(
            customAnimator, RhythmContext, timedEventsQueueConsumer, "idle_tired", () => idleAnimationTimeOffset);
        // Run gets its own offset so its loop can be phased apart from the idles.
        Run = new BeatMovementAnimation(customAnimator, RhythmContext, timedEventsQueueConsumer, "run", () => runAnimationTimeOffset);
        // The walk states use the overload without an offset, so their loop phase comes only from
        // the beat position.
        WalkCombatForward = new BeatMovementAnimation(customAnimator, RhythmContext, timedEventsQueueConsumer, "walk_combat_forward");
        WalkCombatBackward = new BeatMovementAnimation(customAnimator, RhythmContext, timedEventsQueueConsumer, "walk_combat_backward");
        WalkCombatLeft = new BeatMovementAnimation(customAnimator, RhythmContext, timedEventsQueueConsumer, "walk_combat_left");
        WalkCombatRight = new BeatMovementAnimation(customAnimator, RhythmContext, timedEventsQueueConsumer, "walk_combat_right");
        WalkCombatForwardLeft = new BeatMovementAnimation(customAnimator, RhythmContext, timedEventsQueueConsumer, "walk_combat_forward_left");
        WalkCombatForwardRight = new BeatMovementAnimation(customAnimator, RhythmContext, timedEventsQueueConsumer, "walk_combat_forward_right");
        WalkCombatBackwardLeft = new BeatMovementAnimation(customAnimator, RhythmContext, timedEventsQueueConsumer, "walk_combat_backward_left");
        WalkCombatBackwardRight = new BeatMovementAnimation(customAnimator, RhythmContext, timedEventsQueueConsumer, "walk_combat_backward_right");

        // A plain state wrapper: Play sets the state's speed back to 1 and jumps to it.
        Dash = new CustomStateAnimation(customAnimator, "dash");

        Parry = new CustomStateAnimation(customAnimator, "parry");

        // Both parry results are time-controlled, so callers can fit them to a duration through
        // AlternatingAnimation.PlayWithDuration.
        ParrySuccess = new AlternatingAnimation(new[] {
            new TimeControlledCustomStateAnimation(customAnimator, "parry_to_left"),
            new TimeControlledCustomStateAnimation(customAnimator, "parry_to_right")
        });
        Clash = new CustomStateAnimation(customAnimator, "clash");
        ClashBreak = new CustomStateAnimation(customAnimator, "clash_break");

        GetHit = new CustomStateAnimation(customAnimator, "get_hit_1");
        // Four poses in rotation: repeated staggers cycle 1, 2, 3, 4 and then 1 again.
        StaggerPose = new AlternatingAnimation(new[] {
            new TimeControlledCustomStateAnimation(customAnimator, "stagger_pose_1"),
            new TimeControlledCustomStateAnimation(customAnimator, "stagger_pose_2"),
            new TimeControlledCustomStateAnimation(customAnimator, "stagger_pose_3"),
            new TimeControlledCustomStateAnimation(customAnimator, "stagger_pose_4")
        });

        KnockdownDeath = new CustomStateAnimation(customAnimator, "knockdown_death");
        KnockedIntoWall = new CustomStateAnimation(customAnimator, "knocked_into_wall");
        KnockedIntoWallLate = new CustomStateAnimation(customAnimator, "knocked_into_wall_late");
        RanOver = new CustomStateAnimation(customAnimator, "ran_over");
        DeathFallForward = new CustomStateAnimation(customAnimator, "death_fall_forward");

        Kick = new CustomStateAnimation(customAnimator, "kick");

        LightAttackPrepareLeft = new CustomStateAnimation(customAnimator, "light_attack_prepare_left");
        LightAttackPrepareRight = new CustomStateAnimation(customAnimator, "light_attack_prepare_right");
        LightDoubleAttackPrepareRight = new CustomStateAnimation(customAnimator, "light_attack_double_prepare_right");

        Flay = new CustomStateAnimation(customAnimator, "flay_attack");

        Shoot = new CustomStateAnimation(customAnimator, "shoot");

        ShootAttack_Prepare = new TimeControlledCustomStateAnimation(customAnimator, "ShootAttack_Prepare");
        ShootAttack_Attack = new TimeControlledCustomStateAnimation(customAnimator, "ShootAttack_Attack");
        ShootDoubleAttack_Prepare = new TimeControlledCustomStateAnimation(customAnimator, "ShootDoubleAttack_Prepare");
        ShootDoubleAttack_Attack1 = new TimeControlledCustomStateAnimation(customAnimator, "ShootDoubleAttack_Attack1");
        ShootDoubleAttack_Attack2 = new TimeControlledCustomStateAnimation(customAnimator, "ShootDoubleAttack_Attack2");
        ShootPenetratingAttack_Prepare = new TimeControlledCustomStateAnimation(customAnimator, "ShootPenetratingAttack_Prepare");
        ShootPenetratingAttack_Attack = new TimeControlledCustomStateAnimation(customAnimator, "ShootPenetratingAttack_Attack");
        GrenadeAttack_Prepare = new TimeControlledCustomStateAnimation(customAnimator, "GrenadeThrow_Prepare");
        GrenadeAttack_Attack = new TimeControlledCustomStateAnimation(customAnimator, "GrenadeThrow_Attack");

        Throw = new CustomStateAnimation(customAnimator, "throw");

        ThrustPrepare = new CustomStateAnimation(customAnimator, "thrust_prepare");

        ThrustDoubleAttack_Prepare = new CustomStateAnimation(customAnimator, "thrust_double_attack_prepare");
        ThrustDoubleAttack_Thrust1 = new CustomStateAnimation(customAnimator, "thrust_double_attack_thrust1");
        ThrustDoubleAttack_Thrust2 = new CustomStateAnimation(customAnimator, "thrust_double_attack_thrust2");

        // Because this is the same object as IdleCombat2, playing it plays that idle, and the
        // Distinct call below collapses the two to one state.
        HeavyAttackCancelPrepare = IdleCombat2;
        Thrust = new CustomStateAnimation(customAnimator, "thrust");

        // Offset fixed at 0 and a span of four beats instead of the default two, so the stunned
        // loop covers four beats from start to end.
        Stunned = new BeatMovementAnimation(customAnimator, RhythmContext, timedEventsQueueConsumer, "stunned", () => 0f, 4);
        StunnedRecovery = new CustomStateAnimation(customAnimator, "stunned_recovery");

        // Four combo steps. AttackAnimation.Play picks one by index 0 to 3 and stretches it to a
        // requested duration.
        LightAttack = new AttackAnimation(customAnimator, slashFXManager, new [] {
            new AttackAnimation.Attack("attack_combo_1", "light_attack_1"), 
            new AttackAnimation.Attack("attack_combo_2", "light_attack_2"),
            new AttackAnimation.Attack("attack_combo_3", "light_attack_3"),
            new AttackAnimation.Attack("attack_combo_4", "light_attack_4"),
        });
        
        // Uses the same second names as LightAttack but different animator states.
        CalibrationAttack = new AttackAnimation(customAnimator, slashFXManager, new [] {
            new AttackAnimation.Attack("calibration_attack_1", "light_attack_1"), 
            new AttackAnimation.Attack("calibration_attack_2", "light_attack_2"),
            new AttackAnimation.Attack("calibration_attack_3", "light_attack_3"),
            new AttackAnimation.Attack("calibration_attack_4", "light_attack_4"),
        });

        RifleDownToAim = new CustomStateAnimation(customAnimator, "rifle_down_to_aim");
        RifleShoot = new CustomStateAnimation(customAnimator, "rifle_shoot");

        OverheadAttackWindUp = new CustomStateAnimation(customAnimator, "overhead_attack_wind_up");
        OverheadAttackRelease = new CustomStateAnimation(customAnimator, "overhead_attack_release");

        ClashOffence = new CustomStateAnimation(customAnimator, "clash_offence");
        ClashOffenceFollowUp = new CustomStateAnimation(customAnimator, "clash_offence_follow_up");
        ClashCounterOffence = new CustomStateAnimation(customAnimator, "clash_counter_offence");
        ClashCounterOffenceFollowUp = new TimeControlledCustomStateAnimation(customAnimator, "clash_counter_offence_follow_up");
        ClashCounterOffenceBroken = new CustomStateAnimation(customAnimator, "clash_counter_offence_broken");
        ClashLostStagger = new CustomStateAnimation(customAnimator, "clash_lost_stagger");
        ClashDodge = new CustomStateAnimation(customAnimator, "clash_dodge");

        GrabAttackWindUp = new CustomStateAnimation(customAnimator, "GrabAttack_Prepare");
        GrabAttackRelease = new CustomStateAnimation(customAnimator, "GrabAttack_Attack");

        GrabClashOffence = new CustomStateAnimation(customAnimator, "GrabClash_Offence");
        // Uses the same state name as GrabAttackRelease, "GrabAttack_Attack", although it is a
        // separate wrapper object.
        GrabClashOffenceFollowUp = new CustomStateAnimation(customAnimator, "GrabAttack_Attack");
        GrabClashCounterOffence = new CustomStateAnimation(customAnimator, "GrabClash_CounterOffence");
        GrabClashCounterOffenceFollowUp = new TimeControlledCustomStateAnimation(customAnimator, "GrabAttack_Attack");
        // The grab clash reuses the state names of the ordinary clash broken and stagger
        // animations.
        GrabClashCounterOffenceBroken = new CustomStateAnimation(customAnimator, "clash_counter_offence_broken");
        GrabClashLostStagger = new CustomStateAnimation(customAnimator, "clash_lost_stagger");

        QteGetReady = new TimeControlledCustomStateAnimation(customAnimator, "qte_get_ready");

        Motor_Idle = new CustomStateAnimation(customAnimator, "Motor_Idle");
        Motor_ShootLeft = new CustomStateAnimation(customAnimator, "Motor_ShootLeft");
        Motor_ShootRight = new CustomStateAnimation(customAnimator, "Motor_ShootRight");

        // Gathers the single state of every property that implements CustomAnimatorAnimation, plus
        // the states inside every collection property (the parry, stagger and attack groups).
        // Distinct keeps one entry per state, for example one for the IdleCombat2 object that
        // HeavyAttackCancelPrepare shares.
        var allAnimationStates = ReflectionUtility.GetPropertiesImplementingInterface<CustomAnimatorAnimation>(this)
            .Select(x => x.CustomAnimatorState)
            .Concat(ReflectionUtility.GetPropertiesImplementingInterface<CustomAnimatorAnimationsCollection>(this).SelectMany(x => x.CustomAnimatorStates))
            .Distinct()
            .ToList();
        // Every ordered pair of distinct movement states gets a 0.25 crossfade: 11 states give 11
        // × 10 = 110 definitions. Self pairs are skipped.
        foreach (var sourceState in MovementAnimationsStates) {
            foreach (var targetState in MovementAnimationsStates) {
                if (sourceState == targetState) continue;
                customAnimator.DefineTransition(sourceState, targetState, new CustomAnimator.Transition(0.25f, true));
            }
        }

        // Stagger to Stunned at 0.3. The loop at 282 then covers the same pairs with 0.1, and the
        // block at 488 covers them again with 0.3, which is the last call for them.
        foreach (var staggerAnimSourceState in StaggerPose.Animations.Select(x => x.CustomAnimatorState)) {
            customAnimator.DefineTransition(staggerAnimSourceState, Stunned.CustomAnimatorState, new CustomAnimator.Transition(0.3f, true));
        }
        
        // Includes Stunned itself, because allAnimationStates contains it. The later block at 488
        // covers the same pairs at 0.3 but skips Stunned to Stunned.
        foreach (var state in allAnimationStates) {
            customAnimator.DefineTransition(state, Stunned.CustomAnimatorState, new CustomAnimator.Transition(0.1f, true));
        }

        // Every state except Kick can enter Kick at 0.1 with the flag false. Only this block, the
        // ClashCounterOffence entries, the Throw entries and the KnockdownDeath pair pass false.
        foreach (var sourceState in allAnimationStates.Except(Kick.CustomAnimatorState)) {
            customAnimator.DefineTransition(sourceState, Kick.CustomAnimatorState, new CustomAnimator.Transition(0.1f, false));
        }

        foreach (var sourceState in allAnimationStates.Except(Shoot.CustomAnimatorState)) {
            customAnimator.DefineTransition(sourceState, Shoot.CustomAnimatorState, new CustomAnimator.Transition(0.1f, true));
        }
        // The light attack states are already in allAnimationStates, so this repeats the 0.1 entry
        // into Shoot for them.
        foreach (var sourceState in LightAttack.Animations) {
            customAnimator.DefineTransition(sourceState.CustomAnimatorState, Shoot.CustomAnimatorState, new CustomAnimator.Transition(0.1f, true));
        }

        {
            // Leaving Shoot for any movement state uses a long 0.75 blend.
            var sourceState = Shoot.CustomAnimatorState;
            var normalizedDuration = 0.75f;
            foreach (var targetState in MovementAnimationsStates) {
                customAnimator.DefineTransition(sourceState, targetState, new CustomAnimator.Transition(normalizedDuration, true));
            }
        }

        // This pair is covered again by the Stunned block at 488 with the same 0.3.
        customAnimator.DefineTransition(Stunned.CustomAnimatorState, StunnedRecovery.CustomAnimatorState, new CustomAnimator.Transition(0.3f, true));

        {
            var normalizedDuration = 0.5f;
            // Each of the four stagger poses blends to each movement state at 0.5: 4 × 11 = 44
            // definitions.
            foreach (var sourceState in StaggerPose.Animations.Select(x => x.CustomAnimatorState)) {
                foreach (var targetState in MovementAnimationsStates) {
                    customAnimator.DefineTransition(sourceState, targetState, new CustomAnimator.Transition(normalizedDuration, true));
                }
            }
        }

        {
            // Unlike the loop at 271, this does not skip self pairs, so Run to Run is defined too.
            // Because it comes later, Run's outgoing 0.25 movement entries are replaced by 0.15
            // calls.
            foreach (var targetState in MovementAnimationsStates) {
                customAnimator.DefineTransition(Run.CustomAnimatorState, targetState, new CustomAnimator.Transition(0.15f, true));
            }
        }

        // For each light attack state: movement states at 0.35, the two attack prepares at 0.25,
        // the movement states at 0.35 again, then Run at 0.25. Run is also in the movement set, so
        // the last call for attack to Run uses 0.25.
        foreach (var sourceState in LightAttack.Animations) {
            foreach (var targetState in MovementAnimationsStates) {
                customAnimator.DefineTransition(sourceState.CustomAnimatorState, targetState, new CustomAnimator.Transition(0.35f, true));
            }
            customAnimator.DefineTransition(sourceState.CustomAnimatorState, LightAttackPrepareLeft.CustomAnimatorState, new CustomAnimator.Transition(0.25f, true));
            customAnimator.DefineTransition(sourceState.CustomAnimatorState, LightAttackPrepareRight.CustomAnimatorState, new CustomAnimator.Transition(0.25f, true));
            {
                var normalizedDuration = 0.35f;
                foreach (var targetState in MovementAnimationsStates) {
                    customAnimator.DefineTransition(sourceState.CustomAnimatorState, targetState, new CustomAnimator.Transition(normalizedDuration, true));
                }
            }
            customAnimator.DefineTransition(sourceState.CustomAnimatorState, Run.CustomAnimatorState, new CustomAnimator.Transition(0.25f, true));
        }

        // The two release states may blend to any state but themselves at 0.25. Each one is
        // excluded for both sources, so neither release gets a transition to the other.
        foreach (var targetState in allAnimationStates.Except(new[] { OverheadAttackRelease.CustomAnimatorState, GrabAttackRelease.CustomAnimatorState })) {
            customAnimator.DefineTransition(OverheadAttackRelease.CustomAnimatorState, targetState, new CustomAnimator.Transition(0.25f, true));
            customAnimator.DefineTransition(GrabAttackRelease.CustomAnimatorState, targetState, new CustomAnimator.Transition(0.25f, true));
        }

        // Every state, each prepare state included, can enter both thrust prepares at 0.2.
        foreach (var state in allAnimationStates) {
            customAnimator.DefineTransition(state, ThrustPrepare.CustomAnimatorState, new CustomAnimator.Transition(0.2f, true));
            customAnimator.DefineTransition(state, ThrustDoubleAttack_Prepare.CustomAnimatorState, new CustomAnimator.Transition(0.2f, true));
        }
        // Only exits into movement states are defined for the three thrust states.
        foreach (var targetState in MovementAnimationsStates) {
            customAnimator.DefineTransition(Thrust.CustomAnimatorState, targetState, new CustomAnimator.Transition(0.25f, true));
            customAnimator.DefineTransition(ThrustDoubleAttack_Thrust1.CustomAnimatorState, targetState, new CustomAnimator.Transition(0.25f, true));
            customAnimator.DefineTransition(ThrustDoubleAttack_Thrust2.CustomAnimatorState, targetState, new CustomAnimator.Transition(0.25f, true));
        }
        
        {
            var normalizedDuration = 0.25f;
            foreach (var targetState in MovementAnimationsStates) {
                customAnimator.DefineTransition(Parry.CustomAnimatorState, targetState, new CustomAnimator.Transition(normalizedDuration, true));
            }
            // Run is already in the movement set, so this repeats the same 0.25 Run entry.
            customAnimator.DefineTransition(Parry.CustomAnimatorState, Run.CustomAnimatorState, new CustomAnimator.Transition(normalizedDuration, true));
        }

        {
            var normalizedDuration = 0.25f;
            // Both parry result states leave for movement at 0.25; the Run call after the loop
            // repeats a pair the loop already covered.
            foreach (var successAnim in ParrySuccess.Animations) {
                foreach (var targetState in MovementAnimationsStates) {
                    customAnimator.DefineTransition(successAnim.CustomAnimatorState, targetState, new CustomAnimator.Transition(normalizedDuration, true));
                }
                customAnimator.DefineTransition(successAnim.CustomAnimatorState, Run.CustomAnimatorState, new CustomAnimator.Transition(normalizedDuration, true));
            }
        }
        
        // Per movement state: enter the overhead and grab wind-ups quickly (0.1); leave the
        // overhead wind-up and ClashOffenceFollowUp slowly (0.5); leave the grab release and grab
        // counter follow-up at 0.25. The grab release pair repeats the value from 337.
        foreach (var sourceState in MovementAnimationsStates) {
            {
                var normalizedDuration = 0.1f;
                customAnimator.DefineTransition(sourceState, OverheadAttackWindUp.CustomAnimatorState, new CustomAnimator.Transition(normalizedDuration, true));
            }
            {
                var normalizedDuration = 0.5f;
                customAnimator.DefineTransition(OverheadAttackWindUp.CustomAnimatorState, sourceState, new CustomAnimator.Transition(normalizedDuration, true));
                customAnimator.DefineTransition(ClashOffenceFollowUp.CustomAnimatorState, sourceState, new CustomAnimator.Transition(normalizedDuration, true));
            }

            customAnimator.DefineTransition(sourceState, GrabAttackWindUp.CustomAnimatorState, new CustomAnimator.Transition(0.1f, true));
            customAnimator.DefineTransition(GrabAttackRelease.CustomAnimatorState, sourceState, new CustomAnimator.Transition(0.25f, true));
            customAnimator.DefineTransition(GrabClashCounterOffenceFollowUp.CustomAnimatorState, sourceState, new CustomAnimator.Transition(0.25f, true));
        }

        // Any state except ClashCounterOffence itself can cut into it at 0.1 with the flag false.
        foreach (var state in allAnimationStates.Except(ClashCounterOffence.CustomAnimatorState)) {
            customAnimator.DefineTransition(state, ClashCounterOffence.CustomAnimatorState, new CustomAnimator.Transition(0.1f, false));
        }
        
        // Only movement states can enter ClashOffence.
        foreach (var state in MovementAnimationsStates) {
            customAnimator.DefineTransition(state, ClashOffence.CustomAnimatorState, new CustomAnimator.Transition(0.2f, true));
        }

        {
            var normalizedDuration = 0.25f;
            foreach (var targetState in MovementAnimationsStates) {
                customAnimator.DefineTransition(ClashCounterOffenceFollowUp.CustomAnimatorState, targetState, new CustomAnimator.Transition(normalizedDuration, true));
            }
        }
        
        {
            var normalizedDuration = 0.25f;
            foreach (var targetState in MovementAnimationsStates) {
                customAnimator.DefineTransition(ClashLostStagger.CustomAnimatorState, targetState, new CustomAnimator.Transition(normalizedDuration, true));
            }
        }

        // For each ranged attack group, any state outside the group enters the prepare at 0.1, and
        // the attack leaves for any state outside the group at 0.25. Group members are excluded in
        // both directions, so no transition between prepare and attack comes from these loops.
        foreach (var state in allAnimationStates.Except(new[] { ShootAttack_Prepare.CustomAnimatorState, ShootAttack_Attack.CustomAnimatorState })) {
            customAnimator.DefineTransition(state, ShootAttack_Prepare.CustomAnimatorState, new CustomAnimator.Transition(0.1f, true));
            customAnimator.DefineTransition(ShootAttack_Attack.CustomAnimatorState, state, new CustomAnimator.Transition(0.25f, true));
        }
        // Both attack states of the double shot get the same 0.25 exits. The three group states
        // are excluded, so neither attack1 to attack2 nor the reverse is defined here.
        foreach (var state in allAnimationStates.Except(new[] { ShootDoubleAttack_Prepare.CustomAnimatorState, ShootDoubleAttack_Attack1.CustomAnimatorState, ShootDoubleAttack_Attack2.CustomAnimatorState })) {
            customAnimator.DefineTransition(state, ShootDoubleAttack_Prepare.CustomAnimatorState, new CustomAnimator.Transition(0.1f, true));
            customAnimator.DefineTransition(ShootDoubleAttack_Attack1.CustomAnimatorState, state, new CustomAnimator.Transition(0.25f, true));
            customAnimator.DefineTransition(ShootDoubleAttack_Attack2.CustomAnimatorState, state, new CustomAnimator.Transition(0.25f, true));
        }
        foreach (var state in allAnimationStates.Except(new[] { ShootPenetratingAttack_Prepare.CustomAnimatorState, ShootPenetratingAttack_Attack.CustomAnimatorState })) {
            customAnimator.DefineTransition(state, ShootPenetratingAttack_Prepare.CustomAnimatorState, new CustomAnimator.Transition(0.1f, true));
            customAnimator.DefineTransition(ShootPenetratingAttack_Attack.CustomAnimatorState, state, new CustomAnimator.Transition(0.25f, true));
        }
        foreach (var state in allAnimationStates.Except(new[] { GrenadeAttack_Prepare.CustomAnimatorState, GrenadeAttack_Attack.CustomAnimatorState })) {
            customAnimator.DefineTransition(state, GrenadeAttack_Prepare.CustomAnimatorState, new CustomAnimator.Transition(0.1f, true));
            customAnimator.DefineTransition(GrenadeAttack_Attack.CustomAnimatorState, state, new CustomAnimator.Transition(0.25f, true));
        }

        {
            // GetHit only gets exits into movement states, at 0.15.
            var sourceState = GetHit.CustomAnimatorState;
            var normalizedDuration = 0.15f;
            foreach (var targetState in MovementAnimationsStates) {
                customAnimator.DefineTransition(sourceState, targetState, new CustomAnimator.Transition(normalizedDuration, true));
            }
        }

        {
            // Dash and ClashDodge below share the same 0.5 exit into movement states.
            var sourceState = Dash.CustomAnimatorState;
            var normalizedDuration = 0.5f;
            foreach (var targetState in MovementAnimationsStates) {
                customAnimator.DefineTransition(sourceState, targetState, new CustomAnimator.Transition(normalizedDuration, true));
            }
        }

        {
            var sourceState = ClashDodge.CustomAnimatorState;
            var normalizedDuration = 0.5f;
            foreach (var targetState in MovementAnimationsStates) {
                customAnimator.DefineTransition(sourceState, targetState, new CustomAnimator.Transition(normalizedDuration, true));
            }
        }

        // QteGetReady is entered from every state at 0.5 and left for every state at 0.25, itself
        // included. The block after this redefines its exits into movement states at 0.5, which
        // makes those the last calls.
        foreach (var state in allAnimationStates) {
            customAnimator.DefineTransition(state, QteGetReady.CustomAnimatorState, new CustomAnimator.Transition(0.5f, true));
            customAnimator.DefineTransition(QteGetReady.CustomAnimatorState, state, new CustomAnimator.Transition(0.25f, true));
        }
        {
            var normalizedDuration = 0.5f;
            foreach (var targetState in MovementAnimationsStates) {
                customAnimator.DefineTransition(QteGetReady.CustomAnimatorState, targetState, new CustomAnimator.Transition(normalizedDuration, true));
            }
        }

        // Entering Throw from movement uses the shortest blend in this method, 0.04 with the flag
        // false.
        foreach (var targetState in MovementAnimationsStates) {
            customAnimator.DefineTransition(targetState, Throw.CustomAnimatorState, new CustomAnimator.Transition(0.04f, false));
        }
        foreach (var sourceState in MovementAnimationsStates) {
            customAnimator.DefineTransition(Throw.CustomAnimatorState, sourceState, new CustomAnimator.Transition(0.25f, true));
        }

        // The only transition defined out of KnockdownDeath.
        customAnimator.DefineTransition(KnockdownDeath.CustomAnimatorState, KnockedIntoWallLate.CustomAnimatorState, new CustomAnimator.Transition(0.15f, false));
        

        // Always goes to the first parry result state ("parry_to_left"), whatever index the
        // alternation is at.
        customAnimator.DefineTransition(ClashCounterOffenceBroken.CustomAnimatorState, ParrySuccess.Animations[0].CustomAnimatorState, new CustomAnimator.Transition(0.5f, true));

        {
            // IdleTired is not a movement state, so it gets 0.35 transitions in both directions
            // with every other state here. These come after the earlier loops, so they are the
            // last calls for pairs involving IdleTired.
            var normalizedDuration = 0.35f;
            foreach (var targetState in allAnimationStates) {
                if (targetState == IdleTired.CustomAnimatorState) continue;
                customAnimator.DefineTransition(targetState, IdleTired.CustomAnimatorState, new CustomAnimator.Transition(normalizedDuration, true));
                customAnimator.DefineTransition(IdleTired.CustomAnimatorState, targetState, new CustomAnimator.Transition(normalizedDuration, true));
            }
        }

        {
            // The recovery returns to IdleCombat2, which is the rifle idle when the stance is
            // Rifle.
            var normalizedDuration = 0.7f;
            customAnimator.DefineTransition(StunnedRecovery.CustomAnimatorState, IdleCombat2.CustomAnimatorState, new CustomAnimator.Transition(normalizedDuration, true));
        }

        {
            // Runs last, so for every pair that involves Stunned (except Stunned to itself) this
            // 0.3 call comes after the earlier 0.1 and 0.3 ones, including Stunned to
            // StunnedRecovery.
            var normalizedDuration = 0.3f;
            foreach (var targetState in allAnimationStates) {
                if (targetState == Stunned.CustomAnimatorState) continue;
                customAnimator.DefineTransition(targetState, Stunned.CustomAnimatorState, new CustomAnimator.Transition(normalizedDuration, true));
                customAnimator.DefineTransition(Stunned.CustomAnimatorState, targetState, new CustomAnimator.Transition(normalizedDuration, true));
            }
        }
    }

    /// <summary>
    /// SetupAnimations has to come first because it creates the consumer that Init is then called
    /// on.
    /// </summary>
    private void Start() {
        SetupAnimations();
        timedEventsQueueConsumer.Init(RhythmContext.TimedEventsQueue, RhythmContext.TimeContext, RhythmContext.LatencySettings);
    }

    public void SetAnimationEvents(CharacterAnimationEvents animationEvents) {
        this.characterAnimationEvents = animationEvents;
    }

    /// <summary>
    /// Only read by SetupAnimations, so it has to be called before Start, or before a later manual
    /// SetupAnimations call, to change IdleCombat2.
    /// </summary>
    public void SetStance(CharacterModelStance stance) {
        this.stance = stance;
    }

    /// <summary>
    /// Compares the animator's active state with the wrapper's own state object.
    /// </summary>
    public bool IsAnimationActive(CustomStateAnimation customStateAnimation) {
        return customAnimator.ActiveState == customStateAnimation.CustomAnimatorState;
    }

    /// <summary>
    /// The interface that reflection in SetupAnimations looks for when collecting single states for
    /// the bulk transitions.
    /// </summary>
    public interface CustomAnimatorAnimation : IAnimation {
        CustomAnimator.State CustomAnimatorState { get; }
    }
    
    /// <summary>
    /// Lets SetupAnimations collect every state of a grouped animation, such as the attacks or
    /// stagger poses, with SelectMany.
    /// </summary>
    public interface CustomAnimatorAnimationsCollection {
        IReadOnlyList<CustomAnimator.State> CustomAnimatorStates { get; }
    }

    /// <summary>
    /// A looping movement animation whose start point is chosen from the beat position, so it lines
    /// up with the rhythm however late it is triggered.
    /// </summary>
    public class BeatMovementAnimation : CustomAnimatorAnimation {
        private readonly CustomAnimator customAnimator;
        private readonly RythmContext rhythmContext;

        private readonly string stateName;
        private readonly CustomAnimator.State state;

        /// <summary>
        /// Called on every Play instead of stored as a number, so the offset follows the current
        /// value of the field the lambda reads.
        /// </summary>
        private readonly Func<float> getAnimOffset;
        /// <summary>
        /// How many beats one full loop of the clip covers: 2 by default, 4 for Stunned.
        /// </summary>
        private readonly int beatsDuration;

        private readonly TimedEventsQueueConsumer timedEventsQueueConsumer;

        public CustomAnimator.State CustomAnimatorState => state;
        private BeatSystem BeatSystem => rhythmContext.BeatSystem;
        private LatencySettings LatencySettings => rhythmContext.LatencySettings;

        public BeatMovementAnimation(CustomAnimator customAnimator, RythmContext rhythmContext, TimedEventsQueueConsumer timedEventsQueueConsumer, string state) : this(customAnimator, rhythmContext, timedEventsQueueConsumer, state, () => 0f) { }
        
        public BeatMovementAnimation(CustomAnimator customAnimator, RythmContext rhythmContext, TimedEventsQueueConsumer timedEventsQueueConsumer, string state, Func<float> getAnimOffset, int beatsDuration = 2) {
            this.customAnimator = customAnimator;
            this.rhythmContext = rhythmContext;
            this.timedEventsQueueConsumer = timedEventsQueueConsumer;
            this.stateName = state;
            this.state = new CustomAnimator.State(state);

            this.getAnimOffset = getAnimOffset;
            this.beatsDuration = beatsDuration;
        }
        
        /// <summary>
        /// Looks up the transition from the current active state to this one. If it exists and its
        /// TimeNormalized is set, this crossfades for its time and starts at the beat progress.
        /// Otherwise it jumps straight to the state at that progress, but only when no transition
        /// is running. If neither case applies, Play does nothing.
        /// </summary>
        public void Play() {
            var transition = customAnimator.GetTransition(customAnimator.ActiveState, state);
            if (transition != null && transition.TimeNormalized) {
                customAnimator.CrossFadeToStateNormalized(state, transition.Time, GetAnimationBeatProgress(getAnimOffset()));
            } else if (!customAnimator.IsInTransition()) {
                customAnimator.PlayStateNormalized(state, GetAnimationBeatProgress(getAnimOffset()));
            }
        }

        /// <summary>
        /// Maps the beat position to a normalized clip time in [0, 1) when the sum is non-negative.
        /// The beat index modulo beatsDuration picks which beat of the loop this is, and the
        /// elapsed fraction fills in the position inside that beat.
        /// </summary>
        private float GetAnimationBeatProgress(float animOffset = 0f, bool reverse = false) {
            var visualEventBeat = timedEventsQueueConsumer.GetNextVisualEventBeat();
            var timeToNextVisualEventBeat = timedEventsQueueConsumer.GetTimeToNextVisualEvent();
            // This holds the fraction of the current beat that has already passed, 1 minus the
            // remaining share. At 0 s remaining it is 1, and at a full beat remaining it is 0.
            var elapsedBeatFraction = 1 - timeToNextVisualEventBeat / rhythmContext.BeatSystem.SecondsPerBeat;
            // Example with beatsDuration 2, next beat 5, 0.25 s to go and 0.5 s per beat: the
            // elapsed fraction is 0.5, and progress = (5 % 2) / 2 + 0.5 / 2 = 0.5 + 0.25 = 0.75.
            var progress = (visualEventBeat % beatsDuration) / (float) beatsDuration + elapsedBeatFraction / beatsDuration;
            // Continuing the example, an offset of 0.5 gives 1.25 % 1 = 0.25, so the loop wraps
            // back to its first quarter.
            progress = (progress + animOffset) % 1f;
            // Mirrors the position, so 0.25 becomes 0.75.
            if (reverse) {
                progress = 1 - progress;
            }

            return progress;
        }
    }

    /// <summary>
    /// A one-shot state wrapper with no beat sync: it jumps to its state and lets the animator's
    /// transitions handle the blend.
    /// </summary>
    public class CustomStateAnimation : CustomAnimatorAnimation {
        protected readonly CustomAnimator customAnimator;
        protected readonly CustomAnimator.State state;

        public CustomAnimator.State CustomAnimatorState => state;

        public CustomStateAnimation(CustomAnimator customAnimator, string state) {
            this.customAnimator = customAnimator;
            this.state = new CustomAnimator.State(state);
        }

        /// <summary>
        /// Registers a transition from the given source into this wrapper's state on the shared
        /// animator.
        /// </summary>
        public void DefineSourceTransition(CustomAnimator.State sourceState, CustomAnimator.Transition transition) {
            customAnimator.DefineTransition(sourceState, state, transition);
        }

        /// <summary>
        /// Speed is reset to 1 first because the time-controlled subclass changes the speed of the
        /// same state, and that speed would otherwise carry over into this call.
        /// </summary>
        public void Play() {
            customAnimator.SetStateSpeed(state, 1);
            customAnimator.GoToState(state);
        }
    }
    
    public class TimeControlledCustomStateAnimation : CustomStateAnimation {
        public TimeControlledCustomStateAnimation(CustomAnimator customAnimator, string state) : base(customAnimator, state) { }
        
        /// <summary>
        /// The speed is applied before GoToState, so the state starts at the new rate.
        /// </summary>
        public void PlayWithSpeed(float speed) {
            customAnimator.SetStateSpeed(state, speed);
            customAnimator.GoToState(state);
        }

        /// <summary>
        /// Picks a speed so the motion lasts the requested number of seconds. The base speed is
        /// divided out because it presumably multiplies the speed set here. Example: an average
        /// duration of 1.2 s, base speed 1 and a duration of 0.6 give a speed of 2. With a base
        /// speed of 2 the speed is 1. The duration must be positive for a finite speed.
        /// </summary>
        public void PlayWithDuration(float duration) {
            var averageAnimationDuration = customAnimator.GetStateMotion(state).averageDuration;
            var stateBaseSpeed = customAnimator.GetStateBaseSpeed(state);
            var animationSpeed = averageAnimationDuration / stateBaseSpeed / duration;
            customAnimator.SetStateSpeed(state, animationSpeed);
            customAnimator.GoToState(state);
        }
    }

    /// <summary>
    /// Groups the combo steps. Each step is a time-controlled state played by index.
    /// </summary>
    public class AttackAnimation : CustomAnimatorAnimationsCollection {
        public TimeControlledCustomStateAnimation[] Animations => animations;
        private TimeControlledCustomStateAnimation[] animations;
        
        /// <summary>
        /// Builds a new list on each access. SetupAnimations reads it through reflection.
        /// </summary>
        public IReadOnlyList<CustomAnimator.State> CustomAnimatorStates => animations.Select(x => x.CustomAnimatorState).ToList();
        private SlashFXManager slashFXManager;

        public AttackAnimation(CustomAnimator customAnimator, SlashFXManager slashFXManager, Attack[] attacks) {
            // One wrapper per Attack, built from its state name, in the same order as the array
            // passed in.
            this.animations = attacks.Select(x => new TimeControlledCustomStateAnimation(customAnimator, x.State)).ToArray();
            this.slashFXManager = slashFXManager;
        }
        
        /// <summary>
        /// The index must be from 0 to Length - 1 (0 to 3 for the arrays built in SetupAnimations).
        /// Any other value makes the array access throw.
        /// </summary>
        public void Play(int index, float duration) {
            animations[index].PlayWithDuration(duration);
        }
        
        /// <summary>
        /// Pairs an animator state name with a second name that AttackAnimation stores as
        /// SlashTrigger.
        /// </summary>
        public class Attack {
            public string State { get; }
            public string SlashTrigger { get; }
            
            public Attack(string state, string slashTrigger) {
                State = state;
                SlashTrigger = slashTrigger;
            }
        }
    }

    /// <summary>
    /// Plays the next animation in a fixed rotation on each call, so repeated triggers do not show
    /// the same clip twice in a row when there are two or more.
    /// </summary>
    public class AlternatingAnimation : IAnimation, CustomAnimatorAnimationsCollection {
        public TimeControlledCustomStateAnimation[] Animations => animations;
        
        private readonly TimeControlledCustomStateAnimation[] animations;

        /// <summary>
        /// Starts at 0 and is advanced and wrapped after every play by either method.
        /// </summary>
        private int currentAnimIndex;
        public IReadOnlyList<CustomAnimator.State> CustomAnimatorStates => animations.Select(x => x.CustomAnimatorState).ToList();
        
        public AlternatingAnimation(TimeControlledCustomStateAnimation[] animations) {
            this.animations = animations;
        }

        /// <summary>
        /// With four animations, successive calls play indices 0, 1, 2, 3, 0 and so on. The array
        /// must hold at least one animation, because indexing an empty array throws.
        /// </summary>
        public void Play() {
            animations[currentAnimIndex].Play();
            currentAnimIndex++;
            currentAnimIndex %= animations.Length;
        }

        /// <summary>
        /// Shares the rotation index with Play, so a mix of Play and PlayWithDuration calls keeps
        /// stepping through one sequence.
        /// </summary>
        public void PlayWithDuration(float duration) {
            animations[currentAnimIndex].PlayWithDuration(duration);
            currentAnimIndex++;
            currentAnimIndex %= animations.Length;
        }
    }
}
