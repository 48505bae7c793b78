/*
 * Immutable record of a dash: positions keyed by distance travelled, plus the total distance. The
 * constructor keeps the given list itself, without copying or sorting it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MibeNo.MovementSystems
{
    public class DashPath
    {
        public IReadOnlyList<(float distance, Vector3 position)> DistanceMapToPosition { get; private set; }
        public float MaxDistance { get; private set; }

        public DashPath(IReadOnlyList<(float distance, Vector3 position)> distanceMapToPosition, float maxDistance)
        {
            DistanceMapToPosition = distanceMapToPosition;
            MaxDistance = maxDistance;
        }
    }
}
