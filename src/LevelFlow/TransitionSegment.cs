/*
 * Plays a fade transition through the gameplay UI's FadeCutUI and can freeze the player while it
 * runs. A level event fires in the first callback passed to ShowTransition. The segment finishes
 * in the second callback, which also releases the player. Everything is reached through the
 * GameplayManager singleton rather than the flow context, so Configure is empty.
 */
using System;
using UnityEngine;
using UnityEngine.Localization;
using MibeNo;
using MibeNo.MovementSystems;

namespace LevelFlow
{
    [Serializable]
    public class TransitionSegment : ILevelFlowSegment
    {
        [SerializeField] private bool disablePlayerMovement = true;
        [SerializeField] private float transitionHalfTime = 1;

        [SerializeField] private LocalizedString message;
        [SerializeField] private float messageDuration = 2;

        [Space]
        [SerializeField] private LevelCustomEvent onTransition;

        /// <summary>
        /// One source per segment instance, so registering and unregistering always refer to the
        /// same object.
        /// </summary>
        private CharacterActionsController.InactivitySource playerInactivitySource = new CharacterActionsController.InactivitySource("transition segment");

        public void Configure(LevelFlowContext levelFlowContext, ITimelinePlaythroughObserver timelinePlaythroughObserver)
        {
        }

        public void StartSegment(SegmentPlayContext segmentPlayContext, Action onFinished)
        {
            FadeCutUI fadeCutUI = Singleton<GameplayManager>.GetInstance().GameplayUI.FadeCutUI;
            Player player = Singleton<GameplayManager>.GetInstance().Player;
            if (disablePlayerMovement)
            {
                player.ActionsController.RegisterInactivitySource(playerInactivitySource);
            }

            // A null message gets zero display time; any assigned message gets messageDuration.
            fadeCutUI.ShowTransition(transitionHalfTime, message != null ? messageDuration : 0, DG.Tweening.Ease.OutSine, DG.Tweening.Ease.InSine, message, () =>
            {
                onTransition.Perform(OnLevelExitRequested, OnSignalSendRequested);
            }, () =>
            {
                // Unregistered on completion whether or not disablePlayerMovement caused a
                // registration.
                player.ActionsController.UnregisterInactivitySource(playerInactivitySource);
                onFinished?.Invoke();
            }, false);
        }

        public void Cancel()
        {
            // Returns without doing anything when the gameplay manager or its player is gone.
            // Otherwise it releases the inactivity source, but does not stop the transition or
            // call onFinished.
            GameplayManager gameplayManager = Singleton<GameplayManager>.GetInstance();
            if (gameplayManager == null)
            {
                return;
            }
            Player player = gameplayManager.Player;
            if (player == null)
            {
                return;
            }
            player.ActionsController.UnregisterInactivitySource(playerInactivitySource);
        }

        private void OnLevelExitRequested()
        {
            // The exit direction is always Vector3.down; a level instance without IExitableLevel
            // ignores the request.
            IExitableLevel exitableLevel = Singleton<GameplayManager>.GetInstance().LevelInstance.GetComponent<IExitableLevel>();
            if (exitableLevel != null)
            {
                exitableLevel.RequestExit(Vector3.down);
            }
        }

        void OnSignalSendRequested(string signal)
        {
            Singleton<GameplayManager>.GetInstance().SendSignal(signal);
        }
    }
}
