/*
 * Song asset holding a clip, tempo and beat offset; Init sets all three at once, including the
 * privately set BPM and offset.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Music/Song")]
public class Song : ScriptableObject
{
    [field: SerializeField] public AudioClip AudioClip { get; set; }

    [field: SerializeField] public float BPM { get; private set; }
    [field: SerializeField] public float Offset { get; private set; }

    public void Init(AudioClip audioClip, float bpm, float beatOffset)
    {
        AudioClip = audioClip;
        BPM = bpm;
        Offset = beatOffset;
    }
}
