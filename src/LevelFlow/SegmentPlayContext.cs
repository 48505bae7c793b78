/*
 * Gives a starting segment a snapshot of the segments already finished in the current run. The
 * constructor copies the list, so later additions by the player do not change it.
 */
using System.Collections.Generic;

namespace LevelFlow
{
    public class SegmentPlayContext
    {
        public IReadOnlyList<LevelFlowSegmentContainer> PreviousSegments { get; }

        public SegmentPlayContext(IReadOnlyList<LevelFlowSegmentContainer> previousSegments)
        {
            PreviousSegments = new List<LevelFlowSegmentContainer>(previousSegments);
        }
    }
}
