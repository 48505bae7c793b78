using UnityEngine;

namespace MibeNo.Utility
{
    public static class RectTransformUtils
    {
        /// <summary>
        /// Puts both horizontal anchors at the same fraction of the parent's width, e.g. 0.5 pins
        /// the element to the parent's horizontal centre.
        /// </summary>
        public static void SetAnchorsX(this RectTransform rectTransform, float x)
        {
            rectTransform.anchorMin = new Vector2(x, rectTransform.anchorMin.y);
            rectTransform.anchorMax = new Vector2(x, rectTransform.anchorMax.y);
        }

        public static void SetAnchoredPositionX(this RectTransform rectTransform, float x)
        {
            rectTransform.anchoredPosition = new Vector2(x, rectTransform.anchoredPosition.y);
        }

        public static void SetAnchoredPositionY(this RectTransform rectTransform, float y)
        {
            rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, y);
        }
    }
}
