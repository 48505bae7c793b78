/*
 * Places and sizes one particle trail between two points, plays it once via the custom updater,
 * and relays that updater's destroy notification to its own event.
 */
using System;
using UnityEngine;
using MibeNo.Utility;

public class BulletTrailFX : MonoBehaviour
{
    [SerializeField] private ParticleSystem particleSystem;
    [SerializeField] private CustomUpdateParticles customUpdateParticles;

    public event Action OnDestroy;
    
    private void Awake()
    {
        customUpdateParticles.OnDestroy += () =>
        {
            OnDestroy?.Invoke();
        };
    }

    public void PlayOneShot(Vector3 startPos, Vector3 endPos, float density)
    {
        // The trail is centered on the midpoint of the shot and rotated to face along it.
        Vector3 trailPos = (endPos + startPos)/2;
        Vector3 direction = endPos - startPos;
        // Length is shortened by 1.5; e.g. points 10 apart give 8.5, so a shape radius of 4.25 and
        // a burst of round(8.5 × density) particles.
        float distance = direction.magnitude - 1.5f;
        
        transform.position = trailPos;
        transform.rotation = Quaternion.LookRotation(direction.normalized, Vector3.up);

        var shape = particleSystem.shape;
        shape.radius = distance / 2;
        particleSystem.emission.SetBurst(0, new ParticleSystem.Burst(0, Mathf.RoundToInt(distance * density)));
        particleSystem.SetStopAction(ParticleSystemStopAction.Destroy);
        particleSystem.GetComponent<CustomUpdateParticles>().Play();
    }
}
