/*
 * Renders a collection of charts into pooled image slots, one texture per image. Each chart is
 * drawn into a fresh 1920 by 1080 texture, with its lines pushed by FillChart between BeginChart
 * and EndChart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Syrus.Plugins.ChartEditor;
using MibeNo.Utility;
using UnityEngine;
using UnityEngine.UI;

public class ChartBoard : MonoBehaviour
{
    [SerializeField] private FieldPool<RawImage> chartImagesPool = null!;

    private readonly Dictionary<RawImage, Texture2D> chartTextures = new Dictionary<RawImage, Texture2D>();

    public void DrawCharts(IEnumerable<IChart> charts)
    {
        chartImagesPool.PrepareInstances(charts.Count());
        // The sequence is counted and indexed repeatedly, so it must yield the same charts in the
        // same order each time.
        for (var i = 0; i < charts.Count(); i++)
        {
            var chart = charts.ElementAt(i);
            DrawChart(chartImagesPool.Instances[i], chart);
        }
    }

    private void DrawChart(RawImage rawImage, IChart chart)
    {
        // Unity textures are not garbage collected, so the one previously shown in this image is
        // destroyed before its replacement is made.
        if (chartTextures.TryGetValue(rawImage, out var oldTexture) && oldTexture != null)
            Destroy(oldTexture);
        var texture2D = new Texture2D(1920, 1080);
        chartTextures[rawImage] = texture2D;
        rawImage.texture = texture2D;

        GUIChartEditor.BeginChart(new Rect(0, 0, texture2D.width, texture2D.height),
            Color.black,
            chart.GetChartOptions().Append(GUIChartEditorOptions.DrawToTexture(texture2D)).ToArray());
        chart.FillChart();
        GUIChartEditor.EndChart();
    }
}
