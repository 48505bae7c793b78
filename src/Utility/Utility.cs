/*
 * Rectangle helpers for 2D work: the world area an orthographic camera shows, scaling a rect about
 * its centre, and listing its corners.
 */
using UnityEngine;

namespace Utility
{
    public static class Utility
    {
        public static Rect GetCameraRect(Camera camera)
        {
            // orthographicSize is half the visible height. Size 5 with aspect 16/9 gives height 10
            // and width about 17.78, and the rect starts at the camera position minus (8.89, 5).
            var height = camera.orthographicSize * 2;
            var width = height * camera.aspect;
            return new Rect(camera.transform.position - new Vector3(width / 2, height / 2), new Vector2(width, height));
        }

        public static Rect ScaledRelativeToCenter(this Rect rect, float scale)
        {
            // A 10x10 rect at (0,0) with scale 0.5 gets offset (5,5), size (5,5) and position
            // (2.5,2.5), so its centre stays at (5,5).
            var offset = rect.size * (1 - scale);
            rect.size = rect.size * scale;
            rect.position = rect.position + offset / 2f;

            return rect;
        }

        public static Vector2[] Corners(this Rect rect, bool relative = false)
        {
            // Corners run min-min, min-max, max-max, max-min, tracing the outline in order.
            var points = new[]
            {
                new Vector2(rect.xMin, rect.yMin), new Vector2(rect.xMin, rect.yMax),
                new Vector2(rect.xMax, rect.yMax), new Vector2(rect.xMax, rect.yMin)
            };
            
            if (relative)
            {
                for (var i = 0; i < 4; i++)
                {
                    // Relative mode moves the rect's own position to the origin, so the first
                    // corner becomes (0,0).
                    points[i] -= rect.position;
                }
            }

            return points;
        }
    }
}
