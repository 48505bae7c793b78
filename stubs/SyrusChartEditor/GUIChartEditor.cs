// Stand-in for Syrus.Plugins.ChartEditor.GUIChartEditor (Syrus chart editor): the immediate-mode
// chart calls. Rendering is plain here: a chart is begun, given its series and ended, and nothing
// is drawn.
using UnityEngine;

namespace Syrus.Plugins.ChartEditor
{
    public static class GUIChartEditor
    {
        public static void BeginChart(Rect rect, Color backgroundColor, params ChartOption[] options)
        {
        }

        public static void PushLineChart(Vector2[] points, Color color)
        {
        }

        public static void PushPoint(Vector2 point, Color color)
        {
        }

        public static void EndChart()
        {
        }
    }
}
