/*
 * Lays out beat markers across a song segment and fills both image pools with the same marker
 * positions.
 */
using System.Collections.Generic;
using MibeNo.Utility;
using UnityEngine;
using UnityEngine.UI;

public class WaveformBeatMarkers : MonoBehaviour
{
    [SerializeField]
    private RectTransform waveformArea;
    [SerializeField]
    private FieldPool<Image> markersPool;
    [SerializeField]
    private FieldPool<Image> underWaveformMarkersPool;

    public void SetMarkers(float bpm, float normalizedBeatOffset, float segmentStartSongTime, float segmentEndSongTime)
    {
        SetMarkersForPool(markersPool, bpm, normalizedBeatOffset, segmentStartSongTime, segmentEndSongTime);
        SetMarkersForPool(underWaveformMarkersPool, bpm, normalizedBeatOffset, segmentStartSongTime, segmentEndSongTime);
    }

    private void SetMarkersForPool(FieldPool<Image> markersPool, float bpm, float normalizedBeatOffset, float segmentStartSongTime, float segmentEndSongTime)
    {
        float beatsPerSecond = bpm / 60;
        float beatPeriod = 1 / beatsPerSecond;
        // The first marker starts at the beat nearest the segment start, moves back by (1 −
        // offset) periods, then steps forward until it is not before the start. At 120 bpm (period
        // 0.5 s), start 1.3 s and offset 0.25: 3 × 0.5 = 1.5, minus 0.375 gives 1.125, and one
        // step gives 1.625.
        float firstMarker = Mathf.RoundToInt(segmentStartSongTime * beatsPerSecond) * beatPeriod;
        float offsetToAdd = (normalizedBeatOffset - 1) * beatPeriod;
        firstMarker += offsetToAdd;
        while (firstMarker < segmentStartSongTime && !Mathf.Approximately(firstMarker, segmentStartSongTime))
        {
            firstMarker += beatPeriod;
        }
        List<float> markers = new();
        float currentMarker = firstMarker;
        // A marker landing exactly on the end is kept; with end 2.6 the example yields 1.625 and
        // 2.125.
        while (currentMarker <= segmentEndSongTime)
        {
            markers.Add(currentMarker);
            currentMarker += beatPeriod;
        }
        markersPool.PrepareInstances(markers.Count);
        for (int i = 0; i < markers.Count; i++)
        {
            Image image = markersPool.Instances[i];
            float time = markers[i];
            // Each marker's anchor x is its fraction of the segment, e.g. (1.625 − 1.3) / 1.3 =
            // 0.25.
            image.rectTransform.SetAnchorsX(Mathf.InverseLerp(segmentStartSongTime, segmentEndSongTime, time));
            image.rectTransform.SetAnchoredPositionX(0);
        }
    }
}
