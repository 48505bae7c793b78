/*
 * Builds and caches a downsampled amplitude envelope of raw audio samples, keyed by clip and
 * resolution. A cached array is returned as is, so different sample data passed later for the same
 * clip and resolution is not used. Clear drops every cached entry.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

public class WaveformDataManager
{
    private Dictionary<(AudioClip, int), float[]> cachedDatas = new();

    public float[] GetWaveformData(AudioClip clip, float[] clipData, int resolution)
    {
        if (!cachedDatas.ContainsKey((clip, resolution)))
        {
            cachedDatas[(clip, resolution)] = GenerateWaveformData(clipData, resolution);
        }
        return cachedDatas[(clip, resolution)];
    }

    private float[] GenerateWaveformData(float[] clipData, int resolution)
    {
        float[] waveformData = new float[resolution];
        (int start, int end)[] slices = new (int start, int end)[resolution];
        for (int outSampleIndex = 0; outSampleIndex < resolution; outSampleIndex++)
        {
            // Slice bounds are floored, so 10 samples at resolution 4 give [0,2), [2,5), [5,7),
            // [7,10); with fewer samples than bins, some slices are empty and stay 0.
            int start = Mathf.FloorToInt((float)(outSampleIndex + 0) / resolution * clipData.Length);
            int end = Mathf.FloorToInt((float)(outSampleIndex + 1) / resolution * clipData.Length);
            slices[outSampleIndex] = (start, end);
        }
        // Each parallel iteration writes only its own index of waveformData.
        Parallel.For(0, resolution, IntegrateParalel);
        return waveformData;

        void IntegrateSamples((int start, int end) slice, int outSampleIndex)
        {
            double sum = 0;
            int start = slice.start;
            int end = slice.end;
            for (int clipSampleIndex = start; clipSampleIndex < end; clipSampleIndex++)
            {
                // Each bin keeps the largest |sample|^1.25 in its slice, e.g. a peak of 0.5 gives
                // about 0.42.
                sum = System.Math.Max(sum, System.Math.Pow(System.Math.Abs(clipData[clipSampleIndex]), 1.25f));
            }
            waveformData[outSampleIndex] = (float)sum;
        }

        void IntegrateParalel(int index)
        {
            IntegrateSamples(slices[index], index);
        }
    }

    public void Clear()
    {
        cachedDatas.Clear();
    }
}
