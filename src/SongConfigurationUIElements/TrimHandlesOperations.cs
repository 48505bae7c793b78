/*
 * Converts the mouse's horizontal position over a trim handle's area into a 0–1 fraction across
 * that area.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace SongConfigurationUIElements
{
    public static class TrimHandlesOperations
    {
        public static float GetHandleMouseProgress(Canvas parentCanvas, RectTransform handlesMovableArea, TrimHandle handle)
        {
            var mousePosition = Mouse.current?.position.value ?? Vector2.zero;

            var area = handlesMovableArea;
            var camera = parentCanvas.renderMode is RenderMode.ScreenSpaceOverlay ? null : parentCanvas.worldCamera;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(area, mousePosition, camera, out var localMousePosition);
            // The handle's drag offset is added before mapping, and InverseLerp clamps positions
            // outside the area to 0 or 1.
            localMousePosition += handle.DragMouseHandleOffset;
            return Mathf.InverseLerp(area.rect.xMin, area.rect.xMax, localMousePosition.x);
        }
    }
}
