/*
 * Holds serialized settings for a boss fight and its phases, and keeps each phase's per-clip
 * action lists matched to its song. Validate passes every phase's song to its mapping. The mapping
 * resizes its list of clip mappings to the song's segments, assigns each segment's clip and
 * resizes every clip's action array to the number of beats that clip lasts. Existing entries stay
 * in their slots during resizing, so edits survive as long as their slot does.
 */
using NaughtyAttributes;
using ValvaZa.DiscoSamurai.BossFights;
using UnityEngine;
using MibeNo.Dialogues;
using Object = UnityEngine.Object;

[System.Serializable]
public class BossFightConfig
{
    /// <summary>
    /// With field: SerializeField the auto-property's backing field is serialized, so values come
    /// from the inspector while other code can only read them.
    /// </summary>
    [field: SerializeField] public BossEnemyDefinition Boss { get; private set; }
    [field: SerializeField] public Transform BossSpawnpoint { get; private set; }

    [field: SerializeField] public bool ShowTutorial { get; private set; }

    [field: SerializeField] public BossPhaseConfig[] Phases { get; private set; }

    [field: SerializeField] public bool DespawnInsteadOfDeath { get; private set; }
    [field: SerializeField] public bool RestartCustomSong { get; private set; }

    [field: SerializeField] public bool ShowEnding { get; private set; }
    [field: SerializeField] public LastBossFightEnding.SequenceConfig EndingConfig { get; private set; }

    public void Validate()
    {
        foreach (var phase in Phases)
            phase.Validate();
    }
}

[System.Serializable]
public class BossPhaseConfig
{
    [field: SerializeField] public int MaxHealth { get; private set; }
    [field: SerializeField] public int MaxBalance { get; private set; }
    [field: SerializeField] public DialogueDefinition DialogueOnFinish { get; private set; }

    [field: SerializeField] public BossQteSequence Qte { get; private set; }
    [field: SerializeField] public BossFightEventContainer PhaseEvent { get; private set; }
    [field: SerializeField] public SegmentedSong Song { get; private set; }
    [field: SerializeField] public SongActionsMapping SongActionsMapping { get; private set; }

    /// <summary>
    /// Points the mapping at a song other than the stored Song without changing that property; a
    /// later Validate resets the mapping to Song.
    /// </summary>
    public void SetSong(SegmentedSong song)
    {
        SongActionsMapping.SetSong(song);
    }

    public void Validate()
    {
        SongActionsMapping.SetSong(Song);
    }
}

[System.Serializable]
public class SongActionsMapping
{
    [HideInInspector] [SerializeField] private SegmentedSong song;
    [SerializeField] private System.Collections.Generic.List<ClipActionsMapping> clipsMappings;
    
    public System.Collections.Generic.IReadOnlyList<ClipActionsMapping> ClipsMappings => clipsMappings;

    public void SetSong(SegmentedSong song)
    {
        this.song = song;
    
        // With a null song only the reference is stored, and existing mappings are left as they
        // are.
        if (song != null)
        {
            var clipsCount = song.Segments.Length;
            // Trims from the end or appends empty mappings until the counts match; 5 mappings and
            // 3 segments lose the last two.
            while (clipsMappings.Count != clipsCount)
            {
                if (clipsMappings.Count > clipsCount)
                {
                    clipsMappings.RemoveAt(clipsMappings.Count-1);
                }
                else
                {
                    clipsMappings.Add(new ClipActionsMapping());
                }
            }
            
            for (int i = 0; i < song.Segments.Length; i++)
            {
                clipsMappings[i].SetClip(song.Segments[i].AudioClip);
            }

            // Every mapping gets the song's tempo, so each action array is resized to its own
            // clip's beat count.
            foreach (var mapping in clipsMappings)
            {
                mapping.MatchActionsCountToBpm(song.BPM);
            }
        }
    }
}

[System.Serializable]
public class ClipActionsMapping
{
    [SerializeField] private AudioClip clip;
    [SerializeField] private EnemySequencesSystem.EnemyActionDefinition[] actions = new EnemySequencesSystem.EnemyActionDefinition[]{};

    public AudioClip Clip => clip;
    public EnemySequencesSystem.EnemyActionDefinition[] Actions => actions;

    public void SetClip(AudioClip clip)
    {
        this.clip = clip;
    }

    public void MatchActionsCountToBpm(float bpm)
    {
        // The beat count is clip length divided by seconds per beat, rounded: a 30 second clip at
        // 120 bpm gives 30 / 0.5 = 60 slots, and a bpm of 0 gives 0.
        var newActions = new EnemySequencesSystem.EnemyActionDefinition[Mathf.RoundToInt(clip.length/(60f/bpm))];
        // Keeps existing actions in their slots; actions beyond the new length are dropped when
        // the clip is shorter.
        System.Array.Copy(actions, newActions, Mathf.Min(actions.Length, newActions.Length));
        actions = newActions;
    }
}

[System.Serializable]
public class BossQteSequence
{
    [field: SerializeField] public bool[] HalfBeatBasedRhythm { get; private set; }
}
