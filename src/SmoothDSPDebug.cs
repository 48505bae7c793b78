/*
 * Debug graph comparing raw AudioSettings.dspTime, SmoothDSP.ValueOnFrameStart and the line
 * re-evaluated from SmoothDSP's fit. Update records both series against unscaled time every frame.
 * A coroutine redraws the chart into a texture shown by a RawImage four times a second of scaled
 * time.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Syrus.Plugins.ChartEditor;
using UnityEngine;
using UnityEngine.UI;

public class SmoothDSPDebug : MonoBehaviour
{
    [SerializeField] private RawImage graphImage;
    [SerializeField] private float graphTimeRange = 0.2f;

    private Texture2D graphTexture;

    private LinkedList<Vector2> smoothTimes = new();
    private LinkedList<Vector2> dspTimes = new();

    private void Awake()
    {
        // Texture pixel size is fixed from the RawImage rect at Awake.
        graphTexture = new Texture2D((int)graphImage.rectTransform.rect.width, (int)graphImage.rectTransform.rect.height);
        graphImage.texture = graphTexture;
    }

    private void OnEnable()
    {
        // Unity stops this coroutine when the component is disabled, and OnEnable restarts it.
        StartCoroutine(DrawChartCoro());
    }

    private void Update()
    {
        smoothTimes.AddLast(new Vector2((float)Time.unscaledTimeAsDouble, (float)SmoothDSP.ValueOnFrameStart));
        dspTimes.AddLast(new Vector2((float)Time.unscaledTimeAsDouble, (float)AudioSettings.dspTime));

        // At most one old point is dropped per frame, so the lists shrink back to graphTimeRange
        // only gradually.
        if (smoothTimes.Last().x - smoothTimes.First().x > graphTimeRange)
        {
            smoothTimes.RemoveFirst();
        }

        if (dspTimes.Last().x - dspTimes.First().x > graphTimeRange)
        {
            dspTimes.RemoveFirst();
        }
    }

    private IEnumerator DrawChartCoro()
    {
        while (true)
        {
            yield return new WaitForSeconds(0.25f);
            DrawChart();
        }
    }

    private void DrawChart()
    {
        // Keeps only points newer than graphTimeRange seconds. First below throws if none remain.
        var dspTimes = this.dspTimes.Where(x => Time.unscaledTimeAsDouble - x.x < graphTimeRange);
        var smoothTimes = this.smoothTimes.Where(x => Time.unscaledTimeAsDouble - x.x < graphTimeRange);

        // The first raw DSP point becomes the origin, so all three series are plotted relative to
        // it.
        var axesOrigin = dspTimes.First();
        var dspTimesClamped = dspTimes.Select(x => x - axesOrigin).ToArray();
        var smoothedTimesClamped = smoothTimes.Select(x => x - axesOrigin).ToArray();
        // Calling EvaulateDSPAtTime here also refits and overwrites SmoothDSP's shared slope and
        // intercept.
        var evaluatedDSPTimes = smoothTimes.Select(x => new Vector2(x.x, (float)SmoothDSP.EvaulateDSPAtTime(x.x)) - axesOrigin).ToArray();

        // Chart bounds come from the last raw DSP point, relative to the origin.
        var lastLocal = dspTimesClamped.Last();
        float xRange = lastLocal.x;
        float yRange = lastLocal.y;

        GUIChartEditor.BeginChart(new Rect(0, 0, graphTexture.width, graphTexture.height), Color.black,
            GUIChartEditorOptions.ChartBounds(0, xRange, 0, yRange),
            GUIChartEditorOptions.SetOrigin(ChartOrigins.Centre),
            GUIChartEditorOptions.ShowAxes(Color.gray),
            GUIChartEditorOptions.ShowGrid(0.01f, 0.01f, new Color(0.1f, 0.1f, 0.1f), false),
            GUIChartEditorOptions.DrawToTexture(graphTexture));

        GUIChartEditor.PushLineChart(dspTimesClamped, Color.white);
        GUIChartEditor.PushLineChart(smoothedTimesClamped, Color.yellow);
        GUIChartEditor.PushLineChart(evaluatedDSPTimes, Color.green);

        GUIChartEditor.EndChart();
    }
}
