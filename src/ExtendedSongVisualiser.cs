/*
 * Holds a clip and a waveform image, and NaughtyAttributes shows SetArray as an inspector button.
 */
using NaughtyAttributes;
using UnityEngine;

public class ExtendedSongVisualiser : MonoBehaviour
{
    [SerializeField]
    private AudioClip audioClip;
    [SerializeField]
    private WaveformImage waveformImage;

    [Button]
    public void SetArray()
    {
    }
}
