/*
 * Holds one serialized instance of every segment kind plus a segmentType selector that picks which
 * one is live, so each level-flow entry has the same shape. Configure and StartSegment dispatch
 * through GetSelectedTypeSegment. Cancel compares the selected segment with each field and calls
 * that segment's own Cancel; dialogue and tutorial popup segments have no branch, so cancelling
 * them does nothing. LevelFlowContext bundles the level, managers, callbacks and spawner configs
 * that each segment receives in Configure. It also relays exit requests through its event.
 */
using System;
using System.Collections.Generic;
using MibeNo.Dialogues;
using UnityEngine;
using Random = UnityEngine.Random;

namespace LevelFlow
{
    [Serializable]
    public class LevelFlowSegmentContainer
    {
        /// <summary>
        /// Selects which field below is used; the other segment fields stay serialized but are
        /// ignored.
        /// </summary>
        [SerializeField] private LevelFlowSegmentType segmentType = default;

        /// <summary>
        /// Each field is created up front, so whichever segmentType is chosen already has an
        /// instance to dispatch to.
        /// </summary>
        [SerializeField] private DialogueSegment dialogueSegment = new DialogueSegment();
        [SerializeField] private CombatSegment combatSegment = new CombatSegment();
        [SerializeField] private LevelEventSegment levelEventSegment = new LevelEventSegment();
        [SerializeField] private WaitForSignalSegment waitForSignalSegment = new WaitForSignalSegment();
        [SerializeField] private TutorialPopupSegment tutorialPopupSegment = new TutorialPopupSegment();
        [SerializeField] private BossFightSegment bossFightSegment = new BossFightSegment();
        [SerializeField] private CustomSegment customSegment = new CustomSegment();
        [SerializeField] private TransitionSegment transitionSegment = new TransitionSegment();
        [SerializeField] private WaitSegment waitSegment = new WaitSegment();

        public LevelFlowSegmentType SegmentType => segmentType;
        public CombatSegment CombatSegment => combatSegment;
        public BossFightSegment BossFightSegment => bossFightSegment;
        public TutorialPopupSegment TutorialPopupSegment => tutorialPopupSegment;

        /// <summary>
        /// Only the selected segment is configured; the others never receive the context.
        /// </summary>
        public void Configure(LevelFlowContext levelFlowContext, ITimelinePlaythroughObserver timelinePlaythroughObserver)
        {
            GetSelectedTypeSegment().Configure(levelFlowContext, timelinePlaythroughObserver);
        }

        /// <summary>
        /// The argument order here is the reverse of the segments' StartSegment, which takes the
        /// play context first.
        /// </summary>
        public void StartSegment(Action onFinished, SegmentPlayContext segmentPlayContext)
        {
            ILevelFlowSegment levelFlowSegment = GetSelectedTypeSegment();
            levelFlowSegment.StartSegment(segmentPlayContext, onFinished);
        }

        public void Cancel()
        {
            ILevelFlowSegment levelFlowSegment = GetSelectedTypeSegment();
            // Reference comparison works because GetSelectedTypeSegment returns these same field
            // instances.
            if (levelFlowSegment == combatSegment)
            {
                combatSegment.Cancel();
            }
            else if (levelFlowSegment == customSegment)
            {
                customSegment.Cancel();
            }
            else if (levelFlowSegment == bossFightSegment)
            {
                bossFightSegment.Cancel();
            }
            else if (levelFlowSegment == transitionSegment)
            {
                transitionSegment.Cancel();
            }
            else if (levelFlowSegment == waitSegment)
            {
                waitSegment.Cancel();
            }
            else if (levelFlowSegment == levelEventSegment)
            {
                levelEventSegment.Cancel();
            }
            else if (levelFlowSegment == waitForSignalSegment)
            {
                waitForSignalSegment.Cancel();
            }
        }

        /// <summary>
        /// Only the boss fight settings are validated, whatever segmentType is selected.
        /// </summary>
        public void Validate()
        {
            bossFightSegment.Validate();
        }

        private ILevelFlowSegment GetSelectedTypeSegment()
        {
            // Example: segmentType CombatSegment returns the combatSegment field. An enum value
            // with no arm throws NotImplementedException from Configure, StartSegment and Cancel
            // alike.
            ILevelFlowSegment selectedTypeSegment = segmentType switch
            {
                LevelFlowSegmentType.CombatSegment => combatSegment,
                LevelFlowSegmentType.DialogueSegment => dialogueSegment,
                LevelFlowSegmentType.LevelEvent => levelEventSegment,
                LevelFlowSegmentType.WaitForSignalSegment => waitForSignalSegment,
                LevelFlowSegmentType.TutorialPopupSegment => tutorialPopupSegment,
                LevelFlowSegmentType.BossFight => bossFightSegment,
                LevelFlowSegmentType.TransitionSegment => transitionSegment,
                LevelFlowSegmentType.CustomSegment => customSegment,
                LevelFlowSegmentType.WaitSegment => waitSegment,
                _ => throw new NotImplementedException($"Segment type {segmentType} not implemented")
            };
            return selectedTypeSegment;
        }

        /// <summary>
        /// Unlike the other setters, this only switches the type; the combat group index keeps its
        /// serialized value.
        /// </summary>
        public void SetAsCombatSegment()
        {
            segmentType = LevelFlowSegmentType.CombatSegment;
        }

        public void SetAsDialogueSegment(DialogueDefinition dialogueDefinition)
        {
            segmentType = LevelFlowSegmentType.DialogueSegment;
            dialogueSegment.SetDialogue(dialogueDefinition);
        }

        public void SetAsTutorialSegment(TutorialPopupContentData tutorialPopupContentData)
        {
            segmentType = LevelFlowSegmentType.TutorialPopupSegment;
            tutorialPopupSegment.SetTutorial(tutorialPopupContentData);
        }

        public void SetAsEndLevelEvent()
        {
            // Switches to the level event type and adds a level-end action to that segment's
            // existing event.
            segmentType = LevelFlowSegmentType.LevelEvent;
            levelEventSegment.AddLevelEndAction();
        }
    }

    /// <summary>
    /// Bundle of level objects, managers, callbacks and spawner configs passed to each segment's
    /// Configure; all members except onSignalSent are get-only.
    /// </summary>
    public class LevelFlowContext
    {
        public event Action OnLevelExitRequested;

        public Level Level { get; }
        public DefaultLevelInstance LevelInstance { get; }
        public LevelConfig LevelConfig { get; }
        public CommonScenarioUtility CommonScenarioUtility { get; }
        public DialogueManager DialogueManager { get; }
        public CombatManager CombatManager { get; }
        /// <summary>
        /// Public field rather than a property; WaitForSignalSegment subscribes to it to hear
        /// signals by name.
        /// </summary>
        public ActionReference<string> onSignalSent;
        public GameplayManager GameplayManager { get; }
        public Action OnCombatStart { get; }
        public Action OnCombatEnd { get; }
        /// <summary>
        /// CombatSegment indexes this list with its combat group index.
        /// </summary>
        public IReadOnlyList<EnemiesGroupsSpawner.Config> EnemyGroupsSpawnerConfigs { get; }

        public LevelFlowContext(Level level, DefaultLevelInstance levelInstance, LevelConfig levelConfig, CommonScenarioUtility commonScenarioUtility, DialogueManager dialogueManager, CombatManager combatManager, Action onLevelExitRequested, ActionReference<string> onSignalSent, GameplayManager gameplayManager, Action onCombatStart, Action onCombatEnd, IReadOnlyList<EnemiesGroupsSpawner.Config> enemyGroupsSpawnerConfigs)
        {
            Level = level;
            LevelInstance = levelInstance;
            LevelConfig = levelConfig;
            CommonScenarioUtility = commonScenarioUtility;
            DialogueManager = dialogueManager;
            CombatManager = combatManager;
            // The exit callback is subscribed to the event rather than stored, so
            // NotifyExitRequested reaches it along with any handlers added later.
            OnLevelExitRequested += onLevelExitRequested;
            this.onSignalSent = onSignalSent;
            GameplayManager = gameplayManager;
            // Either callback may be null; CombatSegment invokes them with a null-conditional
            // call.
            OnCombatStart = onCombatStart;
            OnCombatEnd = onCombatEnd;
            EnemyGroupsSpawnerConfigs = enemyGroupsSpawnerConfigs;
        }

        /// <summary>
        /// LevelEventSegment passes this to LevelCustomEvent.Perform as the exit action, so events
        /// can request an exit without holding the callback.
        /// </summary>
        public void NotifyExitRequested()
        {
            OnLevelExitRequested?.Invoke();
        }
    }
}
