// Stand-in for Syrus.Plugins.ChartEditor.GUIChartEditorOptions (Syrus chart editor): makes the
// options passed to GUIChartEditor.BeginChart. Each option keeps its arguments.
using UnityEngine;

namespace Syrus.Plugins.ChartEditor
{
    public static class GUIChartEditorOptions
    {
        public static ChartOption ChartBounds(float minX, float maxX, float minY, float maxY)
        {
            return new ChartOption(nameof(ChartBounds), minX, maxX, minY, maxY);
        }

        public static ChartOption SetOrigin(ChartOrigins origin)
        {
            return new ChartOption(nameof(SetOrigin), origin);
        }

        public static ChartOption ShowAxes(Color color)
        {
            return new ChartOption(nameof(ShowAxes), color);
        }

        public static ChartOption ShowGrid(float cellWidth, float cellHeight, Color color, bool showLabels)
        {
            return new ChartOption(nameof(ShowGrid), cellWidth, cellHeight, color, showLabels);
        }

        public static ChartOption DrawToTexture(Texture2D texture)
        {
            return new ChartOption(nameof(DrawToTexture), texture);
        }
    }
}
