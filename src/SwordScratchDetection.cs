using UnityEngine;

/// <summary>
/// Looks for the point where a sword swing meets a surface: rays fan out across the swing from
/// the blade's height, and the nearest hit on the scratch layers is the contact point.
/// </summary>
public class SwordScratchDetection
{
    /// <summary>
    /// Half of the horizontal arc covered by the fan; the middle ray follows the swing direction.
    /// </summary>
    private const float HalfArcAngle = 45f;
    private const int RaysCount = 7;

    private readonly LayerMask scratchLayer;
    private readonly float distance;

    public SwordScratchDetection(LayerMask scratchLayer, float distance)
    {
        this.scratchLayer = scratchLayer;
        this.distance = distance;
    }

    /// <summary>
    /// Triggers are ignored, so only solid surfaces scratch. HitPoint is null when nothing is
    /// within reach.
    /// </summary>
    public DetectionResult DetectContactPoint(Vector3 origin, Vector3 direction)
    {
        Vector3? nearestPoint = null;
        float nearestDistance = float.PositiveInfinity;

        for (int i = 0; i < RaysCount; i++)
        {
            // Rays spread evenly from -HalfArcAngle to +HalfArcAngle around the world up axis.
            float angle = Mathf.Lerp(-HalfArcAngle, HalfArcAngle, i / (float)(RaysCount - 1));
            Vector3 rayDirection = Quaternion.AngleAxis(angle, Vector3.up) * direction.normalized;

            if (Physics.Raycast(origin, rayDirection, out RaycastHit hit, distance, scratchLayer, QueryTriggerInteraction.Ignore)
                && hit.distance < nearestDistance)
            {
                nearestDistance = hit.distance;
                nearestPoint = hit.point;
            }
        }

        return new DetectionResult(nearestPoint);
    }

    public class DetectionResult
    {
        public Vector3? HitPoint { get; }

        public DetectionResult(Vector3? hitPoint)
        {
            HitPoint = hitPoint;
        }
    }
}
