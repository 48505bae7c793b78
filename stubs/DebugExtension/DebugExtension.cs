// Stand-in for DebugExtension (Debug Drawing Extension, asset store): gizmo shapes drawn in the
// scene view. Rendering is plain here: the calls are accepted and draw nothing.
using UnityEngine;

public static class DebugExtension
{
    public static void DrawPoint(Vector3 position, Color color, float scale)
    {
    }

    public static void DrawCircle(Vector3 position, Color color, float radius)
    {
    }

    public static void DrawCone(Vector3 position, Vector3 direction, Color color, float angle)
    {
    }

    public static void DrawArrow(Vector3 position, Vector3 direction, float headSize, Color color)
    {
    }
}
