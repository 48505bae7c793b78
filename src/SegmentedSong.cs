/*
 * Holds a song's tempo, beat offset, optional intro and outro clips, its segments and a list of
 * forbidden clip-to-clip transitions. Intro and Outro wrap their clips in a new low-intensity
 * Segment on each read and are null when no clip is set. GetForbiddenTransitionsFrom turns the
 * forbidden pairs that start at a segment's clip back into segments from the list, and Segment
 * equality compares clip and intensity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(menuName = "Music/Segmented song")]
public class SegmentedSong : ScriptableObject
{
    [field: SerializeField]
    public float BPM { get; private set; }
    [field: SerializeField]
    public float BeatOffset { get; private set; }

    [Space]
    [SerializeField]
    private AudioClip intro;
    public Segment Intro => intro == null ? null : new Segment(intro, MusicIntensity.Low);
    
    [SerializeField]
    private AudioClip outro;
    public Segment Outro => outro == null ? null : new Segment(outro, MusicIntensity.Low);
    [field: SerializeField]
    public Segment[] Segments { get; private set; }
    
    public SegmentedSongPlayMode PlayMode { get; set; }

    /// <summary>
    /// Sets tempo, offset, intro and segments, leaving outro and forbidden transitions as they
    /// were.
    /// </summary>
    public void Init(float bpm, float beatOffset, AudioClip intro, Segment[] segments)
    {
        BPM = bpm;
        BeatOffset = beatOffset;
        this.intro = intro;
        Segments = segments;
    }

    public IReadOnlyList<Segment> GetForbiddenTransitionsFrom(Segment segment)
    {
        // The map is rebuilt on every call; duplicate clips among the segments make ToDictionary
        // throw, and a forbidden To clip missing from the segments throws on lookup.
        var clipsMapToSegments = Segments.ToDictionary(x => x.AudioClip, x => x);

        // Matching compares only the clip, so the given segment's intensity plays no part.
        var list = ForbiddenTransitions
                  .Where(x => x.From == segment.AudioClip)
                  .Select(x => clipsMapToSegments[x.To])
                  .ToList();
        return list;
    }
    
    [field: Space]
    [field: SerializeField]
    public ClipTransition[] ForbiddenTransitions { get; private set; } = Array.Empty<ClipTransition>();
    
    [Serializable]
    public class CombatSegment
    {
        [field: SerializeField]
        public AudioClip AudioClip { get; private set; }
        
        public CombatSegment(AudioClip audioClip)
        {
            AudioClip = audioClip;
        }
    }
    
    [Serializable]
    public class Segment
    {
        [field: SerializeField]
        public AudioClip AudioClip { get; private set; }
        [field: SerializeField]
        public MusicIntensity Intensity { get; private set; }

        public Segment(AudioClip audioClip, MusicIntensity intensity)
        {
            AudioClip = audioClip;
            Intensity = intensity;
        }
        
        /// <summary>
        /// Because Intro and Outro build new instances on each read, value equality lets results
        /// from separate reads compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is Segment other)
            {
                return Equals(AudioClip, other.AudioClip) && Intensity == other.Intensity;
            }
            return false;
        }
        public override int GetHashCode()
        {
            return HashCode.Combine(AudioClip, Intensity);
        }
    }
    

    [Serializable]
    public class ClipTransition
    {
        [field: SerializeField]
        public AudioClip From { get; private set; }
        [field: SerializeField]
        public AudioClip To { get; private set; }
    }
}
