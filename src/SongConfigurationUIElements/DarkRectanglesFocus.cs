/*
 * Dims the parts of a bar outside a focused range using anchors only. One rectangle is stretched
 * from the left edge to the start, and another from the end to the right edge.
 */
using UnityEngine;

namespace SongConfigurationUIElements
{
    public class DarkRectanglesFocus : MonoBehaviour
    {
        [SerializeField]
        private RectTransform leftRect;
        [SerializeField]
        private RectTransform rightRect;

        public void SetFocusedRange(float normalizedStart, float normalizedEnd)
        {
            // Both inputs are clamped to 0..1. A range of 0.25–0.75 dims the left and right
            // quarters.
            normalizedStart = Mathf.Clamp01(normalizedStart);
            normalizedEnd = Mathf.Clamp01(normalizedEnd);

            leftRect.anchorMax = new Vector2(normalizedStart, leftRect.anchorMax.y);
            leftRect.anchorMin = new Vector2(0f, leftRect.anchorMin.y);

            // The left rect's offsets are zeroed so it fills its anchors exactly. The right rect's
            // offsets keep whatever values they already have.
            leftRect.offsetMin = new Vector2(0f, leftRect.offsetMin.y);
            leftRect.offsetMax = new Vector2(0f, leftRect.offsetMax.y);

            rightRect.anchorMin = new Vector2(normalizedEnd, rightRect.anchorMin.y);
            rightRect.anchorMax = new Vector2(1f, rightRect.anchorMax.y);
        }
    }
}
