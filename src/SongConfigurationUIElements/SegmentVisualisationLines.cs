/*
 * Draws two three-point UI lines linking the top corners of a lower rect to a segment along the
 * bottom edge of an upper rect. All points are computed in screen space from world corners, then
 * made relative to each line's parent. LateUpdate counter-scales the object by
 * GlobalSettings.UIScale.
 */
using UnityEngine;
using UnityEngine.UI.Extensions;
using System.Linq;

namespace SongConfigurationUIElements
{
    public class SegmentVisualisationLines : MonoBehaviour
    {
        [SerializeField]
        private UILineRenderer leftLine;
        [SerializeField]
        private UILineRenderer rightLine;

        private RectTransform rectTransform;
        private Canvas parentCanvas;
        /// <summary>
        /// A Screen Space Overlay canvas needs a null camera for screen conversions.
        /// </summary>
        Camera UICamera => parentCanvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : parentCanvas.worldCamera;

        private void Awake()
        {
            rectTransform = (RectTransform)transform;
            parentCanvas = rectTransform.GetParentCanvas();
        }

        public void SetLines(RectTransform lowerRect, RectTransform upperRect, float upperRectSegmentNormalizedStart, float upperRectSegmentNormalizedEnd)
        {
            Vector2[] LineRelativePoints(UILineRenderer lineRenderer, Vector2[] points)
            {
                // Converts screen points into offsets from the screen position of the line's
                // parent.
                return points.Select(x => x - RectTransformUtility.WorldToScreenPoint(UICamera, lineRenderer.transform.parent.position)).ToArray();
            }

            var lowerRectCorners = new Vector3[4];
            // Unity fills corners as bottom-left, top-left, top-right, bottom-right.
            lowerRect.GetWorldCorners(lowerRectCorners);

            var upperRectCorners = new Vector3[4];
            upperRect.GetWorldCorners(upperRectCorners);

            // Height of the upper rect in world units, measured from its bottom-left to its
            // top-left corner.
            float upperRectHeight = (upperRectCorners[1] - upperRectCorners[0]).y;

            // Top-left corner of the lower rect.
            var leftLinePointOnLowerRectScreenPos = RectTransformUtility.WorldToScreenPoint(UICamera, lowerRectCorners[1]);
            // A point along the upper rect's bottom edge at the segment start fraction. A value of
            // 0.25 lands a quarter of the way across.
            var leftLinePointTopT = Vector3.Lerp(upperRectCorners[0], upperRectCorners[3], upperRectSegmentNormalizedStart);
            var leftLinePointTopScreenPos = RectTransformUtility.WorldToScreenPoint(UICamera, leftLinePointTopT);
            // The third point is offset upward from the bottom-edge point by upperRectHeight.
            var leftLinePointBottomScreenPos = leftLinePointTopScreenPos + (Vector2.up * upperRectHeight); // Lowest point of upper rect
            leftLine.Points = LineRelativePoints(leftLine, new[]
            {
                leftLinePointOnLowerRectScreenPos,
                leftLinePointTopScreenPos,
                leftLinePointBottomScreenPos
            });

            // The right line mirrors the left one, using the lower rect's top-right corner and the
            // segment end fraction.
            var rightLinePointOnLowerRectScreenPos = RectTransformUtility.WorldToScreenPoint(UICamera, lowerRectCorners[2]);
            var rightLinePointTopT = Vector3.Lerp(upperRectCorners[0], upperRectCorners[3], upperRectSegmentNormalizedEnd);
            var rightLinePointTopScreenPos = RectTransformUtility.WorldToScreenPoint(UICamera, rightLinePointTopT);
            var rightLinePointBottomScreenPos = rightLinePointTopScreenPos + (Vector2.up * upperRectHeight); // Lowest point of upper rect
            rightLine.Points = LineRelativePoints(rightLine, new[]
            {
                rightLinePointOnLowerRectScreenPos,
                rightLinePointTopScreenPos,
                rightLinePointBottomScreenPos
            });
        }

        private void LateUpdate()
        {
            // Undoes the global UI scale for this object, so a UIScale of 2 gives a local scale of
            // 0.5.
            transform.localScale = Vector3.one / GlobalSettings.UIScale;
        }
    }
}
