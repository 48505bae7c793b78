/*
 * Draws an audio waveform through a copied shader material fed by a GPU buffer of envelope values.
 * SetClip builds the envelope, replaces the buffer and material and sets the visible range.
 * SetRange then only moves the normalized window, and it needs SetClip to have created the
 * material first. Clear disposes the buffer.
 */
using UnityEngine;
using UnityEngine.UI;

public class WaveformImage : MonoBehaviour
{
    [SerializeField]
    private Image image;

    private Material waveformMat;
    private GraphicsBuffer buffer;

    public void SetClip(AudioClip audioClip, float[] audioData, float normalizedStart = 0, float normalizedEnd = 1, int resolution = 2000, WaveformDataManager waveformDataManager = null)
    {
        normalizedStart = Mathf.Clamp01(normalizedStart);
        // Start is clamped to 0..1 and end to start..1, so an inverted range collapses to zero
        // width.
        normalizedEnd = Mathf.Clamp(normalizedEnd, normalizedStart, 1);
        if (waveformDataManager == null)
        {
            // Without a shared manager a new one is made, so nothing is cached between calls.
            waveformDataManager = new WaveformDataManager();
        }
        if (audioData == null)
        {
            // With no data given, all interleaved samples are read from the clip.
            audioData = new float[audioClip.samples * audioClip.channels];
            audioClip.GetData(audioData, 0);
        }
        float[] waveformData = waveformDataManager.GetWaveformData(audioClip, audioData, resolution);
        if (buffer != null)
        {
            // The old buffer is disposed before it is replaced, so each call keeps only one GPU
            // buffer alive.
            buffer.Dispose();
        }
        buffer = new GraphicsBuffer(GraphicsBuffer.Target.Structured, waveformData.Length, sizeof(float));
        buffer.SetData(waveformData);
        image.sprite = null;
        waveformMat = GameObject.Instantiate(Resources.Load<Material>("WaveformMat"));
        SetRange(normalizedStart, normalizedEnd);
        waveformMat.SetFloat("_WaveformResolution", resolution);
        waveformMat.SetFloat("_AudioDataLength", waveformData.Length);
        waveformMat.SetBuffer("_AudioData", buffer);
        image.material = waveformMat;
    }

    public void SetRange(float normalizedStart, float normalizedEnd)
    {
        waveformMat.SetFloat("_NormalizedStart", normalizedStart);
        waveformMat.SetFloat("_NormalizedEnd", normalizedEnd);
    }

    public void Clear()
    {
        if (buffer != null)
        {
            buffer.Dispose();
        }
    }
}
