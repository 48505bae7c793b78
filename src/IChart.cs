/*
 * Supplies chart-editor options and fills in the chart's data.
 */
using Syrus.Plugins.ChartEditor;

using System.Collections.Generic;

public interface IChart
{
    IEnumerable<ChartOption> GetChartOptions();

    void FillChart();
}
