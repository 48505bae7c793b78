/*
 * Builds one player object with the action, animation, movement, parry and stagger components and
 * sets their private inspector fields through Set. It then activates the object, records every
 * OnInterrupt report and runs one frame before the test acts. Each test builds its own player. The
 * rhythm context passed to BuildPlayer supplies time to the parry, the stagger and the animations,
 * so pausing its time context reaches the running actions.
 */
using System;
using System.Collections.Generic;
using Assets.IUnified;
using MibeNo.Audio;
using MibeNo.CharacterActionsSystem;
using MibeNo.MovementSystems;
using UnityEngine;
using Xunit;

namespace MibeNo.Tests
{
    /// <summary>
    /// The character-action framework on the player's parry (ParryAction over Parry: blocked by
    /// high-priority actions, interrupts all others) and the stagger (Stagger: only when nothing but
    /// movement or a stun runs, interrupts nothing), both ending on their own after their duration.
    /// </summary>
    public class CharacterActionsTests : RhythmSceneTest
    {
        private CharacterActions actions;
        private ParryAction parryAction;
        private Stagger stagger;
        /// <summary>
        /// Each entry pairs the action that interrupted with the actions it cut off. The handler
        /// that fills this list is attached only after activation, so it holds only reports raised
        /// by a test's own calls.
        /// </summary>
        private readonly List<(ICharacterAction source, IReadOnlyList<ICharacterAction> interrupted)> interrupts = new();

        /// <summary>
        /// When staggerIsLowPriority is true, the stagger goes into the context's
        /// lowPriorityActions, and the interrupt test shows a parry then ends it. When it is false,
        /// the list is empty, and the first test shows a parry performed during a stagger leaves
        /// the stagger running.
        /// </summary>
        private void BuildPlayer(RythmContext rhythm, bool staggerIsLowPriority)
        {
            GameObject go = Inactive("Player");
            actions = go.AddComponent<CharacterActions>();
            var context = go.AddComponent<CharacterActionsContext>();
            var animator = go.AddComponent<Animator>();
            var statesConfiguration = go.AddComponent<AnimatorStatesConfiguration>();
            var customAnimator = go.AddComponent<CustomAnimator>();
            var animations = go.AddComponent<CharacterAnimations>();
            var physicsState = go.AddComponent<PhysicsState>();
            var characterMovementNew = go.AddComponent<CharacterMovementNew>();
            var movementController = go.AddComponent<MovementController>();
            var direction = go.AddComponent<CharacterDirection>();
            var characterMovement = go.AddComponent<CharacterMovement>();
            var parry = go.AddComponent<Parry>();
            parryAction = go.AddComponent<ParryAction>();
            stagger = go.AddComponent<Stagger>();

            // One provider is shared by the parry and the stagger, so both read the same rhythm
            // context, and a pause of its time context holds both.
            var timeContextProvider = new ValueProvider<TimeContext> { Result = rhythm };
            Set(statesConfiguration, "animator", animator);
            Set(statesConfiguration, "animatorControllerData", ScriptableObject.CreateInstance<AnimatorControllerData>());
            Set(customAnimator, "animator", animator);
            Set(customAnimator, "statesConfiguration", statesConfiguration);
            Set(direction, "rigidbody", go.AddComponent<Rigidbody>());
            Set(animations, "customAnimator", customAnimator);
            Set(animations, "rythmContextProvider", new ValueProvider<RythmContext> { Result = rhythm });
            Set(movementController, "characterMovement", characterMovementNew);
            Set(movementController, "physicsState", physicsState);
            Set(characterMovement, "movementController", movementController);
            Set(characterMovement, "characterDirection", direction);
            Set(characterMovement, "characterAnimations", animations);
            Set(parry, "user", go);
            Set(parry, "characterAnimations", animations);
            Set(parry, "characterMovement", characterMovement);
            Set(parry, "timeContextProvider", timeContextProvider);
            Set(parry, "soundEffect", ScriptableObject.CreateInstance<SoundEffect>());
            Set(parryAction, "characterActions", actions);
            Set(parryAction, "characterActionsContext", context);
            Set(parryAction, "parry", parry);
            Set(stagger, "timeContextProvider", timeContextProvider);
            Set(stagger, "characterActions", actions);
            Set(stagger, "characterAnimations", animations);
            Set(stagger, "movementController", movementController);
            Set(context, "characterActions", actions);
            Set(context, "lowPriorityActions", staggerIsLowPriority
                ? new[] { new CharacterActionsContext.IInterruptableActionCtr { Result = stagger } }
                : new CharacterActionsContext.IInterruptableActionCtr[0]);
            // Both actions must be listed here, wrapped in the class's private container type, for
            // CharacterActions to run and compare them.
            Set(actions, "interruptableActions", Containers(typeof(CharacterActions), "InterruptableActionCtr", parryAction, stagger));
            // The element type is private and cannot be named here, so an empty array of it is
            // built through reflection.
            Set(actions, "timedActions", Array.CreateInstance(typeof(CharacterActions).GetNestedType("TimedActionCtr", System.Reflection.BindingFlags.NonPublic), 0));

            // Activation comes only after every reference is set, so the components start fully
            // wired.
            go.SetActive(true);
            actions.OnInterrupt += (source, interrupted) => interrupts.Add((source, interrupted));
            // One frame lets the newly active components update once before any test calls
            // Perform.
            EngineLoop.RunFrame(Frame);
        }

        /// <summary>
        /// An inspector array of a container type the class keeps private.
        /// </summary>
        private static Array Containers(Type owner, string containerType, params IInterruptableAction[] results)
        {
            // GetNestedType returns null for a name that does not match, and Array.CreateInstance
            // then throws, so a renamed container type fails here.
            Type type = owner.GetNestedType(containerType, System.Reflection.BindingFlags.NonPublic);
            Array array = Array.CreateInstance(type, results.Length);
            for (int i = 0; i < results.Length; i++)
            {
                // Passing true lets Activator use a non-public parameterless constructor. The cast
                // exposes Result so each action can be placed in its container.
                var container = (IUnifiedContainer<IInterruptableAction>)Activator.CreateInstance(type, true);
                container.Result = results[i];
                array.SetValue(container, i);
            }
            return array;
        }

        [Fact]
        public void OneActionRunsAtATimeAndEndsOnItsOwn()
        {
            BuildPlayer(BuildRhythmContext(), staggerIsLowPriority: false);

            // The stagger is tried while the parry runs and is refused, so only the parry is
            // listed.
            parryAction.Perform(Vector2.right);
            stagger.Perform();
            Assert.Equal(new ITimedAction[] { parryAction }, actions.GetActionsInProgress());

            // The parry lasts 0.3 s.
            RunFor(0.35f);
            // 0.35 s leaves 0.05 s of margin past the parry's 0.3 s.
            Assert.True(actions.NoActionInProgress());

            // Here the order is reversed: the stagger runs first and the parry does not displace
            // it, because the stagger is not low priority in this build.
            stagger.Perform();
            parryAction.Perform(Vector2.right);
            Assert.Equal(new ITimedAction[] { stagger }, actions.GetActionsInProgress());

            // The stagger lasts 0.2 s.
            RunFor(0.25f);
            Assert.True(actions.NoActionInProgress());
            Assert.Empty(Errors);
        }

        [Fact]
        public void AnActionInterruptsTheActionsItsRulesLetItOverrideAndReportsThem()
        {
            BuildPlayer(BuildRhythmContext(), staggerIsLowPriority: true);

            // With the stagger listed as low priority, the parry ends it. Exactly one report
            // follows, naming the parry as source and the stagger as the only action interrupted.
            stagger.Perform();
            parryAction.Perform(Vector2.right);

            Assert.False(stagger.IsInProgress());
            Assert.True(parryAction.IsInProgress());
            var (source, interrupted) = Assert.Single(interrupts);
            Assert.Same(parryAction, source);
            Assert.Equal(new ICharacterAction[] { stagger }, interrupted);
        }

        /// <summary>
        /// A dash along its path (as Dash performs it, with DashLogic on the player's movement).
        /// </summary>
        [Fact]
        public void ADashAlongAPathEndsAtThePathsEndAndFinishesOnce()
        {
            BuildPlayer(BuildRhythmContext(), staggerIsLowPriority: false);
            GameObject go = actions.gameObject;
            var movement = go.GetComponent<CharacterMovementNew>();
            // DashLogic is built directly over the player's movement, rigidbody and physics state
            // rather than added as a component.
            var dash = new DashLogic(movement, go.GetComponent<Rigidbody>(), go.GetComponent<PhysicsState>());
            // The expected end is 3 units along +z, matching the path asked for below (forward,
            // length 3).
            Vector3 end = movement.Position + new Vector3(0, 0, 3);
            int finished = 0;

            // The path is covered in 0.2 s with a linear ease. Each completion callback adds one
            // to finished.
            dash.PerformAlongPath(movement.CalculateDashPath(Vector3.forward, 3f), 0.2f, DG.Tweening.Ease.Linear, () => finished++);
            // 0.5 s is well past the 0.2 s dash, so a second completion call would have time to
            // show up in the count.
            RunFor(0.5f);

            Assert.InRange(Vector3.Distance(end, movement.Position), 0f, 0.01f);
            Assert.Equal(1, finished);
        }

        [Fact]
        public void APauseOfTheTimeContextHoldsAnActionInProgress()
        {
            RythmContext rhythm = BuildRhythmContext();
            BuildPlayer(rhythm, staggerIsLowPriority: false);

            // The stagger lasts 0.2 s. It has run 0.1 s before the pause, and the 1 s paused adds
            // nothing to that.
            stagger.Perform();
            RunFor(0.1f);
            rhythm.TimeContext.Pause();
            RunFor(1f);
            Assert.True(stagger.IsInProgress());

            rhythm.TimeContext.Unpause();
            // After the unpause, 0.12 s more brings the elapsed time to about 0.22 s, past the 0.2
            // s duration, so the stagger has ended.
            RunFor(0.12f);
            Assert.False(stagger.IsInProgress());
        }
    }
}
