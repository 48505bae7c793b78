/*
 * Draws a mirrored spectrum bar display for menu music. Each frame it reads 512 FFT samples from
 * the current song's audio source, sums them into nine bands that each cover about an octave,
 * shapes those bands, and maps them onto pooled column rects so bass sits in the middle and highs
 * at both edges. Columns jump up at once and fall at a steady rate, and each beat reshuffles a
 * small random offset for every column. Nothing updates until Init supplies a rhythm context and
 * subscribes to its beats.
 */
using System;
using System.Linq;
using MibeNo.Utility;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class MenuAudioVisualiser : MonoBehaviour
{
    [SerializeField] private FieldPool<RectTransform> audioColumnsPool;
    [SerializeField] private float columnsScale = 100f;
    [Delayed]
    [SerializeField] private int audioColumns = 32;
    [SerializeField] private float bandsBufferDecrease = 0.1f;
    [SerializeField, Range(.5f, 3f)] private float differencesPower = 1f;
    [SerializeField, Range(0f, 1f)] private float fallOffPower = 0.5f;
    [SerializeField] private float bassContribution = 0.3f;
    [SerializeField] private float baseValue;
    [SerializeField] private float randomizationPower;
    [SerializeField] private CanvasGroup canvasGroup;
    [SerializeField] private Material perspectiveMaterial;
    [SerializeField] private RectTransform background;

    /// <summary>
    /// Band i spans the samples from divider i up to divider i+1, giving widths 2, 2, 4, 8 and so
    /// on up to 256; the last divider must equal the sample count of 512.
    /// </summary>
    private int[] bandsDividers = { 0, 2, 4, 8, 16, 32, 64, 128, 256, 512 };
    private RectTransform rectTransform;
    private Canvas canvas;
    private CanvasScaler canvasScaler;
    private RythmContext rythmContext;
    private float[] samples;
    private float[] bands;
    private float[] columnsBuffer;
    private float[] columnsRandomOffset;

    private void Awake()
    {
        canvas = GetComponentInParent<Canvas>();
        canvasScaler = canvas.GetComponent<CanvasScaler>();
        rectTransform = GetComponent<RectTransform>();
    }

    private void Start()
    {
        samples = new float[512];

        bands = new float[bandsDividers.Length - 1];

        //setup audio columns
        columnsBuffer = new float[audioColumns];
        // The column buffers are sized by audioColumns, so the pool must not hold more instances
        // than that.
        audioColumnsPool.PrepareInstances(audioColumns);

        columnsRandomOffset = new float[audioColumns];
    }

    private void OnDestroy()
    {
        if (rythmContext == null)
        {
            return;
        }
        rythmContext.BeatSystem.OnBeat -= OnBeat;
    }

    private void Update()
    {
        if (rythmContext == null)
        {
            return;
        }
        // A 1920-wide background with a 1920 reference width gives a scale of 1.
        perspectiveMaterial.SetFloat("_Scale", background.rect.width / canvasScaler.referenceResolution.x);

        UpdateAudioColumns();
    }

    public void Enable()
    {
        enabled = true;
    }

    public void Disable()
    {
        enabled = false;
    }

    public void Init(RythmContext rhythmContext)
    {
        this.rythmContext = rhythmContext;
        rhythmContext.BeatSystem.OnBeat += OnBeat;
    }

    private void UpdateAudioColumns()
    {
        //retrieving data about bands
        AudioSource audioSource = rythmContext.MusicController.SegmentedSongPlayer.CurrentAudioSource;
        if (audioSource == null)
        {
            return;
        }
        audioSource.GetSpectrumData(samples, 0, FFTWindow.Blackman);

        for (int i = 0; i < bandsDividers.Length - 1; i++)
        {
            int from = bandsDividers[i];
            int to = bandsDividers[i + 1];
            bands[i] = new ArraySegment<float>(samples, from, to - from).Sum();
        }

        var processedBands = new float[bands.Length];

        for (int i = 0; i < processedBands.Length; i++)
        {
            // Every band has a share of band 1, which covers samples 2 and 3, added to it.
            processedBands[i] = bands[1] * bassContribution + bands[i];
            // The power curve keeps 0.35 fixed and spreads values around it; with a power of 2,
            // 0.175 becomes 0.0875.
            processedBands[i] = Mathf.Pow(processedBands[i] / 0.35f, differencesPower) * 0.35f;
            processedBands[i] += baseValue;
            // Higher bands are scaled down linearly; with a fall-off of 0.5, band 0 keeps its full
            // value, band 4 keeps 0.75 of it and band 8 keeps 0.5.
            processedBands[i] *= 1 - (float)i / (processedBands.Length - 1) * fallOffPower;
        }

        for (int i = 0; i < audioColumnsPool.Instances.Count; i++)
        {
            var instance = audioColumnsPool.Instances[i];

            // Distance from the centre picks the band: with 32 columns, column 16 maps to band 0,
            // column 24 to band 4 and column 0 to band 8.
            var instancePosInBands = Mathf.Abs((-audioColumnsPool.Instances.Count / 2f + i) / (audioColumnsPool.Instances.Count / 2f)) * (processedBands.Length - 1);
            var lowerBandIndex = Mathf.FloorToInt(instancePosInBands);
            var higherBandIndex = Mathf.CeilToInt(instancePosInBands);

            lowerBandIndex = Mathf.Max(lowerBandIndex, 0);
            higherBandIndex = Mathf.Min(higherBandIndex, processedBands.Length - 1);

            var outerBandPos = instancePosInBands - lowerBandIndex;

            // A quarter sine biases the blend toward the higher band; halfway between two bands
            // the weight is about 0.71.
            var interpolationValue = Mathf.Sin(Mathf.PI * outerBandPos / 2f);

            var columnValue = Mathf.Lerp(processedBands[lowerBandIndex], processedBands[higherBandIndex], interpolationValue) * columnsScale + columnsRandomOffset[i] * randomizationPower;

            // Peak hold: a higher value raises the column at once, and otherwise it shrinks by
            // bandsBufferDecrease times columnsScale per second.
            if (columnValue > columnsBuffer[i])
            {
                columnsBuffer[i] = columnValue;
            }
            else
            {
                columnsBuffer[i] -= bandsBufferDecrease * columnsScale * Time.deltaTime;
            }

            instance.sizeDelta = new Vector2(instance.sizeDelta.x, columnsBuffer[i]);
        }
    }

    private void OnBeat()
    {
        for (int i = 0; i < columnsRandomOffset.Length; i++)
        {
            // Offsets lie between -0.5 and 0.5 and stay fixed until the next beat.
            columnsRandomOffset[i] = Random.value - 0.5f;
        }
    }
}
