using System;
using System.Collections.Generic;
using System.Linq;
using EnemySequencesSystem;
using LevelFlow;
using MibeNo.Dialogues;
using MibeNo.MovementSystems;
using UnityEngine;
using UnityEngine.Localization;
using Xunit;

namespace MibeNo.Tests
{
    /// <summary>
    /// A level's flow as DefaultLevel plays it: the host's first level is given the segments of a
    /// level designer's timeline before its closing level-exit event, a new game starts, and the
    /// level's LevelFlowTimelinePlayer runs them.
    /// </summary>
    public class LevelFlowTests : FightTest
    {
        /// <summary>
        /// A scene-made segment, as a level designer writes one: it keeps what it was started with
        /// and finishes when told.
        /// </summary>
        private class HeldSegment : CustomSegmentImplementation
        {
            public SegmentPlayContext Context;
            public Action Finish;

            public override void Configure(LevelFlowContext levelFlowContext, ITimelinePlaythroughObserver timelinePlaythroughObserver)
            {
            }

            public override void StartSegment(SegmentPlayContext segmentPlayContext, Action onFinished) => (Context, Finish) = (segmentPlayContext, onFinished);

            public override void Cancel()
            {
            }
        }

        private LevelFlowTimelinePlayer flow;
        private static double Now => Time.timeAsDouble;

        public override void Dispose()
        {
            GlobalSettings.TutorialsEnabled = true;
            base.Dispose();
        }

        // ---- segments as the level's inspector sets them ----

        private static LevelFlowSegmentContainer Segment(LevelFlowSegmentType type, string field, params (string name, object value)[] values)
        {
            var container = new LevelFlowSegmentContainer();
            Set(container, "segmentType", type);
            object segment = Get<object>(container, field);
            foreach ((string name, object value) in values)
            {
                Set(segment, name, value);
            }
            return container;
        }

        private static LevelFlowSegmentContainer Wait(float seconds) => Segment(LevelFlowSegmentType.WaitSegment, "waitSegment", ("duration", seconds));

        private static LevelFlowSegmentContainer WaitForSignal(string signal) => Segment(LevelFlowSegmentType.WaitForSignalSegment, "waitForSignalSegment", ("signal", signal));

        private static LevelFlowSegmentContainer Dialogue(string line)
        {
            var container = new LevelFlowSegmentContainer();
            container.SetAsDialogueSegment(DialogueDefinition.CreateInstance(new List<DialogueDefinition.DialogueLine>
            {
                new DialogueDefinition.DialogueLine(ScriptableObject.CreateInstance<CharacterDefinition>(), new LocalizedString("Dialogues", line))
            }));
            return container;
        }

        private static LevelFlowSegmentContainer Tutorial()
        {
            var container = new LevelFlowSegmentContainer();
            container.SetAsTutorialSegment(Resources.Load<TutorialPopupContentData>("KeychainsTutorialPopupData"));
            return container;
        }

        private static LevelFlowSegmentContainer Transition(float halfTime, float messageDuration) =>
            Segment(LevelFlowSegmentType.TransitionSegment, "transitionSegment", ("transitionHalfTime", halfTime),
                ("message", new LocalizedString("Levels", "Meanwhile")), ("messageDuration", messageDuration), ("onTransition", new LevelCustomEvent()));

        private LevelFlowSegmentContainer Held()
        {
            var implementation = Child(Level.transform, "Held segment").AddComponent<HeldSegment>();
            return Segment(LevelFlowSegmentType.CustomSegment, "customSegment", ("implementation", implementation));
        }

        /// <summary>
        /// Puts the segments before the level's closing level-exit event, starts a new game and
        /// plays until the level's flow has started.
        /// </summary>
        private void PlayFlow(params LevelFlowSegmentContainer[] segments)
        {
            var timeline = Get<LevelFlowTimeline>(Level, "timeline");
            for (int i = 0; i < segments.Length; i++)
            {
                timeline.InsertSegment(segments[i], i);
            }
            PlayLevel();
            RunUntil(() => (flow = UnityEngine.Object.FindObjectOfType<LevelFlowTimelinePlayer>())?.CurrentSegmentIndex >= 0);
        }

        private double RunUntilSegment(int index)
        {
            double start = Now;
            RunUntil(() => flow.CurrentSegmentIndex == index);
            return Now - start;
        }

        private static GameplayManager Gameplay => GameplayManager.GetInstance();
        private static HeldSegment StartedHeld() => UnityEngine.Object.FindObjectsOfType<HeldSegment>(true).Single(x => x.Context != null);

        [Fact]
        public void TheLevelsSegmentsPlayInOrderEachEndingItsOwnWayAndTheLevelExitsAfterTheLast()
        {
            PlayFlow(Wait(1f), WaitForSignal("door opened"), Dialogue("hello"), Tutorial(), Transition(0.5f, 1f), Held());
            Player player = Gameplay.Player;
            var levelsPlayer = Get<LevelsPlayer>(Game, "levelsPlayer");

            // The wait holds for its duration.
            Assert.Equal(1.0, RunUntilSegment(1), 1);

            // Only its own signal ends the wait for a signal.
            RunFor(1f);
            Gameplay.SendSignal("door closed");
            RunFor(0.1f);
            Assert.Equal(1, flow.CurrentSegmentIndex);
            Gameplay.SendSignal("door opened");
            RunUntilSegment(2);

            // The dialogue shows its line and ends when the player moves past it.
            RunFor(2f);
            Assert.Equal("hello", Get<TMPro.TextMeshProUGUI>(Get<SpeechBubbleUI>(Gameplay.GameplayUI.DialogueUI, "speechBubble"), "text").text);
            Press("<Keyboard>/space", 1f / 60f);
            RunUntilSegment(3);

            // The tutorial popup holds the player until its OK is pressed.
            RunFor(1f);
            Assert.False(player.ActionsController.Active);
            Press("<Keyboard>/enter", 1f / 60f);
            RunUntilSegment(4);

            // The transition covers, holds its message and uncovers, with the player held still.
            Assert.False(player.ActionsController.Active);
            Assert.Equal(2.0, RunUntilSegment(5), 1);
            Assert.True(player.ActionsController.Active);

            // The next segment is told which ones were played before it; when it finishes, the
            // level's closing event exits the level and the chapter goes on to the next one.
            HeldSegment held = StartedHeld();
            Assert.Equal(flow.TimelineSegments.Take(5), held.Context.PreviousSegments);
            Assert.Same(Level, levelsPlayer.CurrentLevel);
            held.Finish();
            RunUntil(() => levelsPlayer.CurrentLevel != Level);
            Assert.Equal("Level 2", levelsPlayer.CurrentLevel.name);
            Assert.Empty(Errors);
        }

        /// <summary>
        /// Completion is marked once a segment finishes with no combat or boss fight after it, even
        /// while later segments still play.
        /// </summary>
        [Fact]
        public void TheLevelCountsAsCompletedOnceNoFightIsLeftAheadOfTheFlow()
        {
            var combatGroup = new LevelConfig.CombatGroup();
            combatGroup.SetEnemiesGroups(new List<LevelConfig.EnemiesGroup> { Group(Enemy(Action<WaitSequenceActionDefinition>())) });
            Set(Get<LevelConfig>(Level, "levelConfig"), "combatGroups", new List<LevelConfig.CombatGroup> { combatGroup });
            var combat = new LevelFlowSegmentContainer();
            combat.SetAsCombatSegment();
            PlayFlow(WaitForSignal("ready"), combat, Held());

            Gameplay.SendSignal("ready");
            EnemyController enemy = RunUntilEnemies(1).Single();
            Assert.False(Level.Completed);

            Hit(enemy, 3);
            RunUntilSegment(2);
            Assert.True(Level.Completed);
            Assert.NotNull(flow);
            Assert.Empty(Errors);
        }

        /// <summary>
        /// The first chapter's levels played through: the chapter slide covers the change of
        /// chapter, and the second chapter's first level starts to its chapter's song.
        /// </summary>
        [Fact]
        public void FinishingAChapterSlidesIntoTheNextChapterWhichStartsToItsSong()
        {
            PlayLevel();
            CloseTheKeychainsTutorial();
            ChapterSlideUI slide = Gameplay.GameplayUI.ChapterSlideUI;
            RunUntil(() => Get<bool?>(slide, "shown") == true);
            Chapter second = Game.Chapters[1];
            Assert.Same(Game.Chapters[0], Get<Chapter>(slide, "endChapter"));
            Assert.Same(second, Get<Chapter>(slide, "startChapter"));

            RunUntil(() => Game.LevelsPlayer.CurrentLevel?.Chapter == second);
            Assert.False(Get<bool?>(slide, "shown"));
            Assert.Equal("chapter_2", Get<TMPro.TextMeshProUGUI>(Get<ChapterSlideContent>(slide, "chapterStartContent"), "chapterNameText")
                .GetComponent<UnityEngine.Localization.Components.LocalizeStringEvent>().StringReference.GetLocalizedString());
            Assert.Equal(second.Song.name, Game.RhythmContext.MusicController.SegmentedSongPlayer.CurrentSong.name);
            Assert.Empty(Errors);
        }

        [Fact]
        public void WithTutorialsOffATutorialSegmentEndsAtOnce()
        {
            GlobalSettings.TutorialsEnabled = false;
            PlayFlow(Tutorial(), Held());

            EngineLoop.RunFrame(1f / 60f);
            EngineLoop.RunFrame(1f / 60f);

            Assert.Equal(1, flow.CurrentSegmentIndex);
            Assert.True(Gameplay.Player.ActionsController.Active);
            Assert.Empty(Errors);
        }
    }
}
