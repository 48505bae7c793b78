// Stand-in for Syrus.Plugins.ChartEditor.ChartOption (Syrus chart editor): one setting of a chart,
// made by GUIChartEditorOptions. It keeps which setting it is and its arguments; rendering is
// plain, so nothing reads them to draw.
namespace Syrus.Plugins.ChartEditor
{
    public sealed class ChartOption
    {
        internal ChartOption(string name, params object[] arguments)
        {
            Name = name;
            Arguments = arguments;
        }

        internal string Name { get; }

        internal object[] Arguments { get; }
    }
}
