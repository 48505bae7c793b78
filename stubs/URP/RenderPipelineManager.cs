// Stand-in for UnityEngine.Rendering.RenderPipelineManager and ScriptableRenderContext (Unity
// engine): beginFrameRendering is raised once a frame after LateUpdate, when the engine would render,
// with the enabled cameras; nothing is drawn.
using System;

namespace UnityEngine.Rendering
{
    public static class RenderPipelineManager
    {
        static RenderPipelineManager()
        {
            EngineLoop.FrameRendering += () =>
            {
                beginFrameRendering?.Invoke(new ScriptableRenderContext(), Camera.allCameras);
            };
        }

        public static event Action<ScriptableRenderContext, Camera[]> beginFrameRendering;
    }

    public struct ScriptableRenderContext
    {
    }
}
