/*
 * Draws one or more value sequences as line charts, each spread across a fixed horizontal range,
 * with the vertical range set by the caller. FillChart pushes one line per data set, and
 * GetChartOptions supplies the bounds, origin, axes and grid that frame them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Syrus.Plugins.ChartEditor;
using UnityEngine;

public class AutoAdjustedChart : IChart
{
    private readonly List<DataSet> dataSets;
    private readonly float minY;
    private readonly float maxY;

    public AutoAdjustedChart(IEnumerable<float> values, float minY, float maxY) : this(new List<DataSet>
    {
        new DataSet(values, Color.white)
    }, minY, maxY)
    {
    }

    public AutoAdjustedChart(IEnumerable<DataSet> dataSets, float minY, float maxY)
    {
        // Copies the sequence of data sets into a list, but each set's values are still enumerated
        // only when FillChart runs.
        this.dataSets = new List<DataSet>(dataSets);
        this.minY = minY;
        this.maxY = maxY;
    }

    public void FillChart()
    {
        foreach (var dataSet in dataSets)
        {
            // Each value's index becomes x = i / count, so four values land at x 0, 0.25, 0.5 and
            // 0.75, inside the -0.1 to 1.1 bounds; an empty set yields no points.
            GUIChartEditor.PushLineChart(dataSet.Values
                .Select((x, i) =>
                    new Vector2((float)i / dataSet.Values.Count(), x)).ToArray(), dataSet.Color);
        }
    }

    public IEnumerable<ChartOption> GetChartOptions()
    {
        return new[]
        {
            GUIChartEditorOptions.ChartBounds(-0.1f,
                1.1f, minY, maxY),
            GUIChartEditorOptions.SetOrigin(ChartOrigins.BottomLeft),
            GUIChartEditorOptions.ShowAxes(Color.green),
            GUIChartEditorOptions.ShowGrid(0.25f, 0, Color.blue,false)
        };
    }

    public class DataSet
    {
        public IEnumerable<float> Values { get; }
        public Color Color { get; }

        public DataSet(IEnumerable<float> values, Color color)
        {
            Values = values;
            Color = color;
        }
    }
}
