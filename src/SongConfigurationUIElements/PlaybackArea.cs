/*
 * Stores a normalized playback progress and places a time indicator at that fraction of the area's
 * width by setting its x anchors. Callers choose per call whether listeners hear about the move.
 */
using System;
using MibeNo.Utility;
using UnityEngine;

namespace SongConfigurationUIElements
{
    public class PlaybackArea : MonoBehaviour
    {
        [SerializeField]
        private RectTransform timeIndicator;

        private float currentProgress;
        public float Progress => currentProgress;

        public event Action<ProgressChange> OnChanged;
        /// <summary>
        /// Snapshot of a single move. Change is NewValue minus OldValue, so moving from 0.3 to 0.45
        /// gives 0.15.
        /// </summary>
        public class ProgressChange
        {
            public float NewValue { get; }
            public float OldValue { get; }
            public float Change => NewValue - OldValue;

            public ProgressChange(float newValue, float oldValue)
            {
                NewValue = newValue;
                OldValue = oldValue;
            }
        }

        /// <returns>Progress change</returns>
        public ProgressChange SetTimeIndicator(float progress, bool notifyChanged, bool clamp = true)
        {
            if (clamp)
            {
                // With clamp false, values outside 0..1 are stored as given and place the
                // indicator outside the area.
                progress = Mathf.Clamp01(progress);
            }
            float oldValue = currentProgress;
            currentProgress = progress;
            timeIndicator.SetAnchorsX(progress);
            // Zeroing the anchored x makes the indicator sit exactly on its anchor.
            timeIndicator.SetAnchoredPositionX(0f);
            var change = new ProgressChange(currentProgress, oldValue);
            // Passing notifyChanged false lets callers update the indicator silently; the change
            // is returned either way.
            if (notifyChanged)
            {
                OnChanged?.Invoke(change);
            }
            return change;
        }
    }
}
