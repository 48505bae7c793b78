/*
 * Bar split into pooled segments. The normalized value is spread across the segments, and each
 * segment is filled by its own share and drawn fully opaque only once it is full.
 */
using System.Collections.Generic;
using MibeNo.Utility;
using UnityEngine;
using UnityEngine.UI;

public class SegmentedBar : BarBase
{
    [SerializeField]
    private FieldPool<Bar> segmentsPool;

    public int SegmentsCount => segmentsPool.Instances.Count;

    public IReadOnlyList<Bar> Segments => segmentsPool.Instances;

    private void Awake()
    {
        segmentsPool.Init();
    }

    public void SetSegmentsCount(int count)
    {
        segmentsPool.PrepareInstances(count);
    }

    public override void SetNormalizedValue(float normalizedValue)
    {
        for(int i = 0; i < segmentsPool.Instances.Count; i++)
        {
            // Each of the n segments covers 1/n of the range, and its value is (v - i/n) * n.
            // Example: n=4, v=0.6 gives 2.4, 1.4, 0.4 and -0.6.
            float segmentNormalizedValue = (normalizedValue - (i / (float)segmentsPool.Instances.Count)) * segmentsPool.Instances.Count;

            segmentsPool.Instances[i].SetValue(segmentNormalizedValue);

            // Full segments are opaque; partly filled and empty ones use 0.30 alpha.
            segmentsPool.Instances[i].FillImage.color = segmentsPool.Instances[i].FillImage.color.WithA(segmentNormalizedValue >= 1 ? 1 : 0.30f);
        }
    }
}
