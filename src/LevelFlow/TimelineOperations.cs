/*
 * Finds the part of a timeline that begins at its first combat segment.
 */
using System.Collections.Generic;
using System.Linq;

namespace LevelFlow
{
    public static class TimelineOperations
    {
        public static IEnumerable<LevelFlowSegmentContainer> SkipToCombat(IReadOnlyList<LevelFlowSegmentContainer> segments)
        {
            IEnumerable<LevelFlowSegmentContainer> res = null;
            var combatSegments = segments.SkipWhile(x => x.SegmentType != LevelFlowSegmentType.CombatSegment);
            // Returns the lazy sequence from the first CombatSegment onward, or null rather than
            // an empty sequence when there is none.
            if (combatSegments.Count() > 0) return combatSegments;
            return res;
        }
    }
}
