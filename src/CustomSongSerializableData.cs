/*
 * Holds the serializable settings for one custom song: its file path, the chosen tempo and beat
 * offset next to the detected ones, the trim points and a volume scale, all set in a single
 * constructor call.
 */
using System;

[Serializable]
public class CustomSongSerializableData
{
	public string filePath;

	public float bpm;

	public float beatOffset;

	public float trimStart;

	public float trimEnd;

	public float volumeScale;

	public float detectedBpm;

	public float detectedNormalizedBeatOffset;

	public CustomSongSerializableData(string filePath, float bpm, float beatOffset, float trimStart, float trimEnd, float volumeScale, float detectedBpm, float detectedNormalizedBeatOffset)
	{
		this.filePath = filePath;
		this.bpm = bpm;
		this.beatOffset = beatOffset;
		this.trimStart = trimStart;
		this.trimEnd = trimEnd;
		this.volumeScale = volumeScale;
		this.detectedBpm = detectedBpm;
		this.detectedNormalizedBeatOffset = detectedNormalizedBeatOffset;
	}
}
