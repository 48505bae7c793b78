/*
 * Shows one dialogue through the context's DialogueManager; the segment finishes when that manager
 * invokes the completion callback.
 */
using System;
using MibeNo.Dialogues;
using UnityEngine;
using UnityEngine.Serialization;

namespace LevelFlow
{
    [Serializable]
    public class DialogueSegment : ILevelFlowSegment
    {
        [SerializeField] private DialogueDefinition dialogueDefinition = default;

        DialogueManager dialogueManager;

        public void Configure(LevelFlowContext levelFlowContext, ITimelinePlaythroughObserver timelinePlaythroughObserver)
        {
            dialogueManager = levelFlowContext.DialogueManager;
        }

        public void StartSegment(SegmentPlayContext segmentPlayContext, Action onFinished)
        {
            // CreateDialogue runs on every start. Configure must have run first, so that
            // dialogueManager is set.
            dialogueManager.ShowDialogue(dialogueDefinition.CreateDialogue(), onFinished);
        }

        /// <summary>
        /// Used by LevelFlowSegmentContainer.SetAsDialogueSegment to fill the segment from code
        /// instead of the inspector.
        /// </summary>
        public void SetDialogue(DialogueDefinition dialogueDefinition)
        {
            this.dialogueDefinition = dialogueDefinition;
        }
    }
}
