/*
 * Cuts a clip into consecutive new clips, each a whole number of beats long and no longer than
 * maxSegmentDuration. Each segment copies its slice of the interleaved sample data; the last one
 * is shorter when the clip does not divide evenly.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ClipSplitter {
	public List<AudioClip> Split(AudioClip clip, float[] clipAudioData, float bpm, float maxSegmentDuration) {
		// From seconds/beat to beats/second
		var bps = bpm / 60;
		// Segment duration in beats
		var beats = Mathf.FloorToInt(bps * maxSegmentDuration);
		// Segment length in seconds
		var segmentLength = beats / bps;
		// Amount of segments
		var numSegments = Mathf.CeilToInt(clip.length / segmentLength);


		var data = clipAudioData;
		// When no pre-read buffer is passed, the whole clip is read once into a buffer of samples
		// × channels interleaved floats.
		if (data == null) {
			data = new float[clip.samples * clip.channels];
			clip.GetData(data, 0);
		}


		var results = new List<AudioClip>();

		for (int i = 0; i < numSegments; i++) {
			// Indices count per-channel frames, mapped from time as a fraction of the clip length.
			// Example: for a 12 s clip of 529200 frames with i = 2, first is 441000 and last is
			// 661500, which is clamped to 529200, leaving 88200 frames (2 s).
			var firstSample = Mathf.RoundToInt(i * segmentLength / clip.length * clip.samples);
			var lastSample = Mathf.RoundToInt((i + 1) * segmentLength / clip.length * clip.samples);

			firstSample = Mathf.Min(firstSample, clip.samples - 1);
			lastSample = Mathf.Min(lastSample, clip.samples);
			
			var segmentSamplesCount = lastSample - firstSample;
			

			// Stops early if clamping and rounding leave no frames for this segment.
			if (segmentSamplesCount <= 0) {
				break;
			}
			
			

			var segment = AudioClip.Create($"{clip.name} part {i + 1}", segmentSamplesCount,
				clip.channels, clip.frequency, clip.loadType == AudioClipLoadType.Streaming);
			
			// The offset and length are scaled by the channel count because the buffer stores
			// every channel's value for a frame side by side.
			var samplesOffset = firstSample * segment.channels;
			var segmentLengthWithChannels = segmentSamplesCount * segment.channels;
			var segmentData = new float[segmentLengthWithChannels];
			
			
			Array.Copy(data, samplesOffset, segmentData, 0, segmentLengthWithChannels);

			segment.SetData(segmentData, 0);

			results.Add(segment);
		}

		Debug.Log($"Split {clip.name} into {results.Count} segments");
		return results;
	}
}
