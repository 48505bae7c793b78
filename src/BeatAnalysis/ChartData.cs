/*
 * Holds a sequence of chart values together with the lowest and highest Y of the chart's vertical
 * range.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BeatAnalysis
{
    public class ChartData
    {
        public IEnumerable<float> DataSet { get; }
        public float MinY { get; }
        public float MaxY { get; }

        public ChartData(IEnumerable<float> dataSet, float minY, float maxY)
        {
            DataSet = dataSet;
            MinY = minY;
            MaxY = maxY;
        }
    }
}
