/*
 * Tests dialogue playback end to end: each test calls StartGameplay first, which builds a player
 * and a gameplay object with a DialogueManager and stores the player's actions controller and the
 * trigger event in fields the tests read. Dialogues made by MakeDialogue go to the manager, which
 * talks only to the recording UI. The UI stores the lines it is shown and raises skip events for
 * the manager to handle. Each skip then runs the engine for 0.1 s so the manager's response lands
 * before the next assertion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MibeNo.Dialogues;
using MibeNo.MovementSystems;
using UnityEngine;
using UnityEngine.Localization;
using Xunit;

namespace MibeNo.Tests
{
    /// <summary>
    /// Dialogues made from a DialogueDefinition and played by the gameplay's DialogueManager, which
    /// holds the player's actions while one runs.
    /// </summary>
    public class DialogueTests : EngineTest
    {
        /// <summary>
        /// The dialogue UI as DialogueManager sees it: the lines it was told to show, and skip
        /// requests raised as the player's presses would raise them.
        /// </summary>
        private class ShownLines : IDialogueUI
        {
            /// <summary>
            /// Every text passed to Show, in call order; tests compare the whole list, so a line
            /// shown twice would appear twice.
            /// </summary>
            public readonly List<string> Lines = new List<string>();
            /// <summary>
            /// Tests set this to stand for a line still typing out: IsPlaying reports it and
            /// FastForwardCurrentLine clears it.
            /// </summary>
            public bool Typing;
            public bool Hidden;

            public event Action OnSkipLineRequested;
            public event Action OnSkipDialogueRequested;

            public void Show(DialogueLine dialogueLine)
            {
                Lines.Add(dialogueLine.LocalizedText.GetLocalizedString());
                // Show clears Hidden, so a dialogue shown after another's Hide reads as visible
                // again.
                Hidden = false;
            }

            public void Hide() => Hidden = true;

            public bool IsPlaying() => Typing;

            public void FastForwardCurrentLine() => Typing = false;

            /// <summary>
            /// The event is raised at once, but the manager's response may take frames; running 0.1
            /// s lets the next line or the hide land before the caller asserts.
            /// </summary>
            public void SkipLine()
            {
                OnSkipLineRequested?.Invoke();
                RunFor(0.1f);
            }

            public void SkipDialogue()
            {
                OnSkipDialogueRequested?.Invoke();
                RunFor(0.1f);
            }
        }

        /// <summary>
        /// xUnit creates a new class instance for each test, so this UI and its Lines start empty
        /// in every test.
        /// </summary>
        private readonly ShownLines ui = new ShownLines();
        private CharacterActionsController playerActions;
        private DialogueTriggerEvent triggerEvent;

        /// <summary>
        /// The gameplay's DialogueManager with its UI set as GameManager sets it, and the player
        /// GameplayManager holds. Only the Awake of GameplayManager and the player's actions
        /// controller matter here, so their per-frame work stays off.
        /// </summary>
        private DialogueManager StartGameplay()
        {
            // Built inactive so the ActionsController field is assigned before activation runs the
            // components' Awake.
            var playerObject = new GameObject("Player");
            playerObject.SetActive(false);
            var player = playerObject.AddComponent<Player>();
            playerActions = playerObject.AddComponent<CharacterActionsController>();
            // Disabled so the controller does no per-frame work; its Active flag still shows
            // whether the manager holds the player's actions.
            playerActions.enabled = false;
            Set(player, "ActionsController", playerActions);
            playerObject.SetActive(true);

            var gameplay = new GameObject("Gameplay");
            gameplay.SetActive(false);
            var gameplayManager = gameplay.AddComponent<GameplayManager>();
            gameplayManager.enabled = false;
            Set(gameplayManager, "player", player);
            triggerEvent = ScriptableObject.CreateInstance<DialogueTriggerEvent>();
            // Set returns the component it is given, so the manager is created and wired to the
            // trigger event in one expression.
            var manager = Set(gameplay.AddComponent<DialogueManager>(), "dialogueTriggerEvent", triggerEvent);
            gameplay.SetActive(true);

            manager.SetDialogueUI(ui);
            return manager;
        }

        private static Dialogue MakeDialogue(params string[] texts)
        {
            var speaker = ScriptableObject.CreateInstance<CharacterDefinition>();
            // All lines share one blank speaker; only the texts differ, and those are what the
            // recording UI lists.
            return DialogueDefinition.CreateInstance(texts
                    .Select(t => new DialogueDefinition.DialogueLine(speaker, new LocalizedString("Dialogues", t)))
                    .ToList())
                .CreateDialogue();
        }

        [Fact]
        public void LinesShowInOrderAsTheyAreSkippedAndTheEndGivesThePlayerBack()
        {
            DialogueManager manager = StartGameplay();
            int finished = 0;

            manager.ShowDialogue(MakeDialogue("hello", "bye"), () => finished++);
            // Half a second gives the manager time to show the first line.
            RunFor(0.5f);
            Assert.Equal(new[] { "hello" }, ui.Lines);
            Assert.False(playerActions.Active);

            ui.SkipLine();
            Assert.Equal(new[] { "hello", "bye" }, ui.Lines);
            Assert.Equal(0, finished);

            // A skip on the last line ends the dialogue: the UI hides, the finish callback runs
            // once and the player gets its actions back.
            ui.SkipLine();
            Assert.True(ui.Hidden);
            Assert.Equal(1, finished);
            Assert.True(playerActions.Active);
        }

        [Fact]
        public void ADialogueStartedOverAnotherFinishesTheOtherAndTakesItsSkips()
        {
            DialogueManager manager = StartGameplay();
            int firstFinished = 0;
            int secondFinished = 0;
            manager.ShowDialogue(MakeDialogue("hello", "bye"), () => firstFinished++);
            RunFor(0.1f);

            // Starting "again" while "hello" shows finishes the first dialogue without showing
            // "bye", and the player stays held because the second dialogue now runs.
            manager.ShowDialogue(MakeDialogue("again", "end"), () => secondFinished++);
            RunFor(0.1f);
            Assert.Equal(1, firstFinished);
            Assert.False(playerActions.Active);

            // Both skips go to the second dialogue: the first shows "end", the second ends it.
            ui.SkipLine();
            ui.SkipLine();
            Assert.Equal(new[] { "hello", "again", "end" }, ui.Lines);
            Assert.Equal((1, 1), (firstFinished, secondFinished));
            Assert.True(playerActions.Active);
        }

        [Fact]
        public void ADialogueThatTheFinishOfAStoppedOneStartsIsStoppedInTurn()
        {
            DialogueManager manager = StartGameplay();
            int firstFinished = 0;
            int nextFinished = 0;
            // As a level flow does, the first dialogue's end starts the next one; only once, so a
            // second finish shows as a count and not as endless recursion.
            manager.ShowDialogue(MakeDialogue("hello"), () =>
            {
                // The post-increment sees 0 only on the first finish, which starts "next"; any
                // later finish only raises the count.
                if (firstFinished++ == 0)
                {
                    manager.ShowDialogue(MakeDialogue("next"), () => nextFinished++);
                }
            });
            RunFor(0.1f);

            // This finishes "hello", whose callback starts "next"; "next" is then finished too,
            // and "again" plays, so each callback has run once.
            manager.ShowDialogue(MakeDialogue("again"));
            RunFor(0.1f);
            Assert.Equal((1, 1), (firstFinished, nextFinished));

            ui.SkipLine();
            Assert.Equal(new[] { "hello", "next", "again" }, ui.Lines);
            Assert.True(ui.Hidden);
            Assert.True(playerActions.Active);
        }

        [Fact]
        public void RaisedTriggerEventPlaysTheDialogue()
        {
            StartGameplay();

            // The dialogue reaches the manager only through the event asset set in StartGameplay,
            // with no ShowDialogue call.
            triggerEvent.RaiseEvent(MakeDialogue("hello"));
            RunFor(0.1f);

            Assert.Equal(new[] { "hello" }, ui.Lines);
            Assert.False(playerActions.Active);
        }

        [Fact]
        public void SkipWhileTypingOnlyCompletesTheLine()
        {
            DialogueManager manager = StartGameplay();
            manager.ShowDialogue(MakeDialogue("hello", "bye"));
            RunFor(0.1f);

            // While typing, a skip must only fast-forward the line, not show the next one.
            ui.Typing = true;
            ui.SkipLine();
            Assert.False(ui.Typing);
            Assert.Equal(new[] { "hello" }, ui.Lines);

            ui.SkipLine();
            Assert.Equal(new[] { "hello", "bye" }, ui.Lines);
        }

        [Fact]
        public void SkippingTheDialogueEndsItAtOnce()
        {
            DialogueManager manager = StartGameplay();
            int finished = 0;
            manager.ShowDialogue(MakeDialogue("one", "two", "three"), () => finished++);
            RunFor(0.1f);

            // Ends the three-line dialogue after only "one" has been shown.
            ui.SkipDialogue();

            Assert.Equal(new[] { "one" }, ui.Lines);
            Assert.True(ui.Hidden);
            Assert.Equal(1, finished);
            Assert.True(playerActions.Active);
        }
    }
}
