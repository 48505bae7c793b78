/*
 * Spawns a particle effect in one of two ways: attached to a given transform and facing a
 * direction, or on a temporary holder that flies it in a straight line between two points. In the
 * line case, a nested component on the holder runs a coroutine that moves the holder each frame.
 * When the holder is within 0.1 of the target, the coroutine detaches the particles and destroys
 * the holder.
 */
using System.Collections;
using UnityEngine;

public class DefaultThrowableFlightParticlesController : MonoBehaviour
{
    [SerializeField]
    private ParticleSystem particlesPrefab;

    public ThrowableFlightParticles SpawnAndAttach(Transform parent, Vector3 lookDirection)
    {
        ParticleSystem spawnedParticles = Instantiate(particlesPrefab, parent);
        spawnedParticles.transform.localPosition = Vector3.zero;
        // World rotation, not local, so the particles face lookDirection whatever the parent's own
        // rotation is.
        spawnedParticles.transform.rotation = Quaternion.LookRotation(lookDirection);

        return new ThrowableFlightParticles(spawnedParticles);
    }

    public void SpawnLine(Vector3 startPosition, Vector3 endPosition)
    {
        var particlesHolder = new GameObject("Flight particles holder");
        ThrowableFlightParticles spawnedParticles =
            SpawnAndAttach(particlesHolder.transform, (endPosition - startPosition).normalized);

        var line = particlesHolder.AddComponent<FlightParticlesLine>();
        // Flight speed is fixed at 100 units per second; for example, a 50-unit line takes about
        // half a second.
        line.PerformFlight(startPosition, endPosition, 100, spawnedParticles);
    }

    class FlightParticlesLine : MonoBehaviour
    {
        private ThrowableFlightParticles flightParticles;

        public void PerformFlight(Vector3 startPosition, Vector3 targetPosition, float flightSpeed,
            ThrowableFlightParticles flightParticles)
        {
            this.flightParticles = flightParticles;
            StartCoroutine(FlightCoro(startPosition, targetPosition, flightSpeed));
        }

        private IEnumerator FlightCoro(Vector3 startPosition, Vector3 targetPosition, float flightSpeed)
        {
            Vector3 lookDirection = (targetPosition - startPosition).normalized;

            transform.position = startPosition;
            // The particles get the same direction and speed that the holder will move at.
            flightParticles.SimulateCorrection(lookDirection, flightSpeed);
            flightParticles.ParticleSystem.Play();

            while (true)
            {
                float movementDistance = Time.deltaTime * flightSpeed;
                transform.position =
                    Vector3.MoveTowards(transform.position, targetPosition, movementDistance);

                // MoveTowards lands exactly on the target once a step covers the remaining
                // distance, so this check passes at the latest on that frame; yield limits the
                // loop to one step per frame.
                if ((targetPosition - transform.position).magnitude < 0.1f)
                {
                    break;
                }

                yield return null;
            }

            flightParticles.Detach();
            Destroy(gameObject);
        }
    }
}
