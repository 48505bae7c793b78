// Stand-in for Syrus.Plugins.ChartEditor.ChartOrigins (Syrus chart editor): where a chart puts its
// origin. Carried by the options only; charts are not drawn here.
namespace Syrus.Plugins.ChartEditor
{
    public enum ChartOrigins
    {
        BottomLeft,
        Lower,
        Centre
    }
}
