// Stand-in for UnityEngine.LineRenderer (Unity engine): holds the line's points; nothing is drawn.
using System;

namespace UnityEngine
{
    public sealed class LineRenderer : Renderer
    {
        // A new line has two points, as in the engine.
        [SerializeField] private Vector3[] points = { Vector3.zero, new Vector3(0f, 0f, 1f) };

        public int positionCount
        {
            get => points.Length;
            set
            {
                var resized = points;
                Array.Resize(ref resized, Mathf.Max(0, value));
                points = resized;
            }
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= points.Length)
            {
                Debug.LogError($"LineRenderer.SetPosition index {index} is out of bounds (positionCount is {points.Length}).");
                return;
            }
            points[index] = position;
        }

        // Sets as many points as fit in positionCount, as the engine does.
        public void SetPositions(Vector3[] positions)
        {
            Array.Copy(positions, points, Mathf.Min(positions.Length, points.Length));
        }
    }
}
