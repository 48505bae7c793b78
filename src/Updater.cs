/*
 * Relays Unity's LateUpdate to one callback, and the render pipeline's begin-frame event to any
 * added pre-render actions.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

public class Updater : MonoBehaviour
{
    private Action onLateUpdate;
    private Action onPreRender;

    private void LateUpdate()
    {
        onLateUpdate?.Invoke();
    }

    private void Awake()
    {
        RenderPipelineManager.beginFrameRendering += RenderPipelineManager_beginFrameRendering;
    }

    private void OnDestroy()
    {
        // The render pipeline event is static, so without this it would keep calling a destroyed
        // component.
        RenderPipelineManager.beginFrameRendering -= RenderPipelineManager_beginFrameRendering;
    }

    private void RenderPipelineManager_beginFrameRendering(ScriptableRenderContext arg1, Camera[] arg2)
    {
        onPreRender?.Invoke();
    }

    /// <summary>
    /// Replaces any earlier callback, unlike AddOnPreRenderAction, which accumulates.
    /// </summary>
    public void Init(Action onLateUpdate)
    {
        this.onLateUpdate = onLateUpdate;
    }

    public void AddOnPreRenderAction(Action onPreRender)
    {
        this.onPreRender += onPreRender;
    }
}
