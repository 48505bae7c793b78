/*
 * Spawns bullet trail particle systems from a prefab: SpawnTrail stretches one trail between two
 * points, and the no-target variant raycasts against the ground layers to find where the shot
 * stops, adding hit particles there, or draws a trail of fixed length 30 when nothing is hit.
 */
using UnityEngine;
using MibeNo.Utility;

public class BulletTrailSpawner
{
    public void SpawnTrail(ParticleSystem trailPrefab, Vector3 startPos, Vector3 endPos, float density, Transform parent)
    {
        Vector3 trailPos = (endPos + startPos)/2;
        Vector3 direction = endPos - startPos;
        // Same sizing as the trail component: 1.5 is trimmed from the length and half of the rest
        // becomes the shape radius.
        float distance = direction.magnitude - 1.5f;
        
        var trail = Object.Instantiate(trailPrefab, trailPos, Quaternion.LookRotation(direction.normalized), parent);
        var shape = trail.shape;
        shape.radius = distance / 2;
        trail.emission.SetBurst(0, new ParticleSystem.Burst(0, Mathf.RoundToInt(distance * density)));
        trail.SetStopAction(ParticleSystemStopAction.Destroy);
        trail.GetComponent<CustomUpdateParticles>().Play();
    }

    public void SpawnBulletTrailNoTarget(ParticleSystem trailPrefab, ParticleSystem hitParticlesPrefab, Vector3 startPos, Vector2 direction, float density, Transform parent, LayerMask groundLayer)
    {
        Physics.Raycast(startPos, direction.TopDown2DTo3D(), out var hit, 30f, (int)groundLayer);

        // A miss leaves the hit empty, so its transform is null.
        if (hit.transform != null)
        {
            SpawnTrail(trailPrefab, startPos, hit.point, density, parent);
            // Hit particles are oriented along the surface normal at the impact point.
            var hitParticles = Object.Instantiate(hitParticlesPrefab, hit.point, Quaternion.LookRotation(hit.normal), parent);
            hitParticles.SetStopAction(ParticleSystemStopAction.Destroy);
            hitParticles.GetComponent<CustomUpdateParticles>().Play();
        }
        else
        {
            SpawnTrail(trailPrefab, startPos, startPos + direction.TopDown2DTo3D()*30f, density, parent);
        }
    }
}
