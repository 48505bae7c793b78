/*
 * Aims the object at a point that glides toward random targets inside a rectangle lowered by
 * heightOffset. A new target is picked on every other beat. OnStartAction picks one target, turns
 * to face it, then picks the next. OnUpdateAction SmoothDamps currentPos toward target and looks
 * at it.
 */
using MibeNo.Utility;
using UnityEngine;

public class MovingDiscoRay : BeatBasedFX
{
    /// <summary>
    /// rect.position is used as the centre of the Bounds, not its corner, and both position and
    /// size go from 2D to the horizontal plane through SpaceUtils.TopDown2DTo3D.
    /// </summary>
    [SerializeField]
    private Rect rect;
    [SerializeField]
    private float heightOffset = -5;
    [SerializeField]
    private float smoothTime = 0.5f;

    private Vector3 target;
    private Vector3 currentPos;
    private Vector3 velocity;

    private int beat = 0;

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.green;
        var globalBounds = GetGlobalTargetAreaBounds();
        Gizmos.DrawWireCube(globalBounds.center, globalBounds.size);
        Gizmos.DrawSphere(target, 0.1f);
        Gizmos.color = Color.blue;
        Gizmos.DrawSphere(currentPos, 0.1f);
    }

    protected override void OnUpdateAction()
    {
        currentPos = Vector3.SmoothDamp(currentPos, target, ref velocity, smoothTime);
        transform.LookAt(currentPos);
    }

    private void FindNewTarget()
    {
        Vector3 nextTarget;
        var globalBounds = GetGlobalTargetAreaBounds();
        // Resamples until the new target is at least 2 units from the current target.
        do
        {
            nextTarget = new Vector3(
                    UnityEngine.Random.Range(globalBounds.min.x, globalBounds.max.x),
                    transform.position.y + heightOffset,
                    UnityEngine.Random.Range(globalBounds.min.z, globalBounds.max.z)
                );
        } while ((nextTarget - target).magnitude < 2.0f);
        target = nextTarget;
    }

    private Bounds GetGlobalTargetAreaBounds()
    {
        return new Bounds(
            transform.position + Vector3.up * heightOffset + SpaceUtils.TopDown2DTo3D(rect.position),
            SpaceUtils.TopDown2DTo3D(rect.size)
        );
    }

    protected override void OnStartAction()
    {
        FindNewTarget();
        transform.LookAt(target);
        FindNewTarget();
    }

    protected override void OnDestroyAction()
    {

    }

    protected override void OnBeatAction()
    {
        // beat starts at 0, so targets change on beats 0, 2, 4 and so on, giving the ray two beats
        // to travel to each target.
        if(beat % 2 == 0)
        {
            FindNewTarget();
        }
        ++beat;
    }
}
