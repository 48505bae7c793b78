/*
 * Flies a grenade along an arc so it lands exactly when the target timed event's target time
 * arrives, and plays the explosion effects on request. Throw starts a coroutine that runs every
 * frame. Each frame it maps the time context's precise time to a 0..1 progress, moves the grenade
 * linearly across the ground with that progress, and sets its height from the normalized flight
 * curve.
 */
using System.Collections;
using MibeNo.Audio;
using UnityEngine;

public class EnemyGrenade : MonoBehaviour
{
    [SerializeField]
    private AnimationCurve flightCurve;

    [SerializeField]
    private SoundEffect explosionSound;
    
    [SerializeField]
    private ParticleSystem explosionParticlesPrefab;
    
    public void Throw(TimeContext timeContext, Vector3 startPoint, Vector3 endPoint, double startTime, TimedEvent targetTimedEvent)
    {
        this.StartCoroutine(this.FlightCoro(timeContext, startPoint, endPoint, startTime, targetTimedEvent));
    }
    
    public void Explode(Transform explosionParent, Vector3 targetPosition, bool useSound = true)
    {
        // Deactivating the object also stops a flight coroutine still running on it. The particles
        // are parented to explosionParent.
        this.gameObject.SetActive(false);

        Instantiate(this.explosionParticlesPrefab, targetPosition, Quaternion.LookRotation(Vector3.up), explosionParent);

        if (useSound)
        {
            this.explosionSound.Play();
        }
    }

    private IEnumerator FlightCoro(
        TimeContext timeContext,
        Vector3 startPoint,
        Vector3 endPoint,
        double startTime,
        TimedEvent targetTimedEvent)
    {
        float curveStartValue = flightCurve.Evaluate(0);
        float curveEndValue = flightCurve.Evaluate(1);
        // The grenade finishes 0.1 units above the end point's height.
        float grenadeFloorOffset = 0.1f;

        while (true)
        {
            // InverseLerp clamps to 0..1, so the grenade waits at the start before startTime. For
            // example, start 10, target 12 and current time 11 give 0.5.
            var curveTime = Mathf.InverseLerp((float)startTime, (float)targetTimedEvent.TimeRange.TargetTime, timeContext.PreciseTime);
            // The curve is rescaled so that its values at 0 and 1 map to the start height and the
            // landing height. Curve values outside that range lift the arc above both, which
            // LerpUnclamped allows.
            float yPosition = Mathf.LerpUnclamped(startPoint.y, endPoint.y + grenadeFloorOffset, (flightCurve.Evaluate(curveTime) - curveStartValue) / (curveEndValue - curveStartValue));

            var horizToTargetPos = Vector3.Lerp(startPoint, endPoint, curveTime);

            this.transform.position = new Vector3(horizToTargetPos.x, yPosition, horizToTargetPos.z);

            // On the final frame the grenade sits exactly at the landing point. The coroutine
            // itself never calls Explode.
            if (curveTime >= 1)
            {
                break;
            }

            yield return null;
        }
    }
}
