using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.Universal;

/// <summary>
/// The beat ring on the ground under a character: on each visual beat a decal spawns under the
/// character, widens and fades out over its lifetime, then is destroyed. Disable stops the spawning
/// and removes the rings on show; deactivating the object does the same.
/// </summary>
public class PulseDecalsSpawner : BeatBasedFX
{
    [SerializeField]
    private DecalProjector decalPrefab;
    [SerializeField]
    private float startSize = 0.5f;
    [SerializeField]
    private float endSize = 3f;
    [SerializeField]
    private float lifetimeInBeats = 1f;

    private readonly List<SpawnedDecal> spawnedDecals = new List<SpawnedDecal>();
    private bool spawningEnabled = true;

    private TimeContext TimeContext => GameManager.Instance.RhythmContext.TimeContext;

    public void Enable()
    {
        spawningEnabled = true;
    }

    public void Disable()
    {
        spawningEnabled = false;
        ClearDecals();
    }

    protected override void OnStartAction()
    {
    }

    protected override void OnBeatAction()
    {
        if (!spawningEnabled)
        {
            return;
        }

        DecalProjector decal = Instantiate(decalPrefab, transform);
        decal.transform.localPosition = Vector3.zero;
        decal.gameObject.SetActive(true);

        var spawnedDecal = new SpawnedDecal
        {
            Decal = decal,
            SpawnTime = TimeContext.TimeAtFrameStart,
            Lifetime = BeatSystem.SecondsPerBeat * lifetimeInBeats,
            Depth = decal.size.z
        };
        spawnedDecals.Add(spawnedDecal);
        Animate(spawnedDecal, 0f);
    }

    protected override void OnUpdateAction()
    {
        // Backwards so finished decals can be removed while iterating.
        for (int i = spawnedDecals.Count - 1; i >= 0; i--)
        {
            SpawnedDecal spawnedDecal = spawnedDecals[i];
            float progress = spawnedDecal.Lifetime > 0f
                ? Mathf.Clamp01((float)(TimeContext.TimeAtFrameStart - spawnedDecal.SpawnTime) / spawnedDecal.Lifetime)
                : 1f;

            if (progress >= 1f)
            {
                Destroy(spawnedDecal.Decal.gameObject);
                spawnedDecals.RemoveAt(i);
            }
            else
            {
                Animate(spawnedDecal, progress);
            }
        }
    }

    protected override void OnDestroyAction()
    {
        ClearDecals();
    }

    private void OnDisable()
    {
        ClearDecals();
    }

    private void Animate(SpawnedDecal spawnedDecal, float progress)
    {
        // The ring widens fast and slows down (ease-out quadratic) while it fades linearly.
        float easedProgress = 1f - (1f - progress) * (1f - progress);
        float size = Mathf.Lerp(startSize, endSize, easedProgress);
        spawnedDecal.Decal.size = new Vector3(size, size, spawnedDecal.Depth);
        spawnedDecal.Decal.fadeFactor = 1f - progress;
    }

    private void ClearDecals()
    {
        foreach (SpawnedDecal spawnedDecal in spawnedDecals)
        {
            if (spawnedDecal.Decal != null)
            {
                Destroy(spawnedDecal.Decal.gameObject);
            }
        }

        spawnedDecals.Clear();
    }

    private class SpawnedDecal
    {
        public DecalProjector Decal;
        public double SpawnTime;
        public float Lifetime;
        public float Depth;
    }
}
