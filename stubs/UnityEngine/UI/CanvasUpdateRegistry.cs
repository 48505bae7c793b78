// Stand-in for UnityEngine.UI.CanvasUpdateRegistry and ICanvasElement (Unity UI): elements queued
// for a layout rebuild before the canvas is drawn. Layout is not computed here, so a queued
// element has nothing done to it.
namespace UnityEngine.UI
{
    public interface ICanvasElement
    {
    }

    public class CanvasUpdateRegistry
    {
        public static bool RegisterCanvasElementForLayoutRebuild(ICanvasElement element) => element != null;
    }
}
