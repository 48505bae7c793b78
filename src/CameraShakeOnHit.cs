/*
 * Raises a camera shake event when an attack hits anything, aimed along the character's facing and
 * slightly stronger when a hit kills.
 */
using System.Collections.Generic;
using System.Linq;
using MibeNo.Utility;
using UnityEngine;
using Utility;
using Utility.Events;

public class CameraShakeOnHit : MonoBehaviour, IAttackHitResult
{
    [SerializeField]
    private CharacterDirection characterDirection;

    [SerializeField]
    private Vector2Event cameraShakeEvent;

    [SerializeField, Range(0,1)]
    private float shakePower;

    public bool Active { get; set; } = true;

    public void OnHitResult(IReadOnlyList<TargetHit> hitTargets, bool useHitFX)
    {
        if (!Active)
        {
            return;
        }

        if (hitTargets.Count == 0)
        {
            return;
        }

        float power = shakePower;
        if (hitTargets.Any(x => x.Killed))
        {
            // A kill adds 0.1 to shakePower, so 0.3 becomes 0.4.
            power += 0.1f;
        }

        // The facing is flattened to 2D, rotated 45 degrees around Z and scaled by the power
        // before the event is raised.
        Vector2 shake = (Vector2)(Quaternion.AngleAxis(45, new Vector3(0,0,1)) * (Vector3)characterDirection.Direction.TopDown3DTo2D() * power);
        cameraShakeEvent.RaiseEvent(shake);
    }
}
