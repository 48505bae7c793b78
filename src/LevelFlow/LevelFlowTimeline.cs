/*
 * Holds an ordered, serialized list of segment containers and validates each segment when it is
 * added, or all of them on request.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LevelFlow
{
    [System.Serializable]
    public class LevelFlowTimeline
    {
        [SerializeField]
        List<LevelFlowSegmentContainer> segments;

        public IReadOnlyList<LevelFlowSegmentContainer> Segments => segments;

        public void Clear() => segments.Clear();

        /// <summary>
        /// The index follows List.Insert rules (0 through Count), and the segment is validated only
        /// after it is in the list.
        /// </summary>
        public void InsertSegment(LevelFlowSegmentContainer segment, int index)
        {
            segments.Insert(index, segment);
            segment.Validate();
        }

        public void AddSegment(LevelFlowSegmentContainer segment)
        {
            segments.Add(segment);
            segment.Validate();
        }

        public void Validate()
        {
            foreach (var segment in segments)
            {
                // Null entries in the serialized list are skipped.
                segment?.Validate();
            }
        }
    }
}
