// Stand-in for UnityEngine.RectTransform (Unity engine): anchors, pivot, size and the rectangle
// that they give inside the parent's rectangle.
using System;

namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        private Vector2 anchorMinValue = new Vector2(0.5f, 0.5f);
        private Vector2 anchorMaxValue = new Vector2(0.5f, 0.5f);
        private Vector2 pivotValue = new Vector2(0.5f, 0.5f);
        private Vector2 sizeDeltaValue = new Vector2(100f, 100f);

        public Vector2 anchorMin
        {
            get => anchorMinValue;
            set => KeepAnchoredPosition(() => anchorMinValue = value);
        }

        public Vector2 anchorMax
        {
            get => anchorMaxValue;
            set => KeepAnchoredPosition(() => anchorMaxValue = value);
        }

        public Vector2 pivot
        {
            get => pivotValue;
            set => KeepAnchoredPosition(() => pivotValue = value);
        }

        public Vector2 sizeDelta
        {
            get => sizeDeltaValue;
            set => KeepAnchoredPosition(() => sizeDeltaValue = value);
        }

        public Vector2 anchoredPosition
        {
            get => (Vector2)localPosition - AnchorReference();
            set
            {
                var reference = AnchorReference();
                localPosition = new Vector3(reference.x + value.x, reference.y + value.y, localPosition.z);
            }
        }

        public Rect rect
        {
            get
            {
                var size = Size();
                return new Rect(-pivotValue.x * size.x, -pivotValue.y * size.y, size.x, size.y);
            }
        }

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDeltaValue, pivotValue);
            set
            {
                var offset = value - offsetMin;
                sizeDelta = sizeDeltaValue - offset;
                anchoredPosition += Vector2.Scale(offset, Vector2.one - pivotValue);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDeltaValue, Vector2.one - pivotValue);
            set
            {
                var offset = value - offsetMax;
                sizeDelta = sizeDeltaValue + offset;
                anchoredPosition += Vector2.Scale(offset, pivotValue);
            }
        }

        /// <summary>
        /// A null array or one shorter than four throws here when the first corner is written,
        /// whereas Unity's RectTransform logs an error and returns without writing anything;
        /// GetWorldCorners, which calls this first, behaves the same way.
        /// </summary>
        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            var r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin);
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            GetLocalCorners(fourCornersArray);
            for (var i = 0; i < 4; i++)
            {
                fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
            }
        }

        internal override void CopyLocalFrom(Transform other)
        {
            base.CopyLocalFrom(other);
            if (other is RectTransform source)
            {
                anchorMinValue = source.anchorMinValue;
                anchorMaxValue = source.anchorMaxValue;
                pivotValue = source.pivotValue;
                sizeDeltaValue = source.sizeDeltaValue;
            }
        }

        private Vector2 ParentSize() => parent is RectTransform p ? p.rect.size : Vector2.zero;

        private Vector2 Size() => sizeDeltaValue + Vector2.Scale(anchorMaxValue - anchorMinValue, ParentSize());

        // Where the pivot sits, in the parent's space, when anchoredPosition is zero.
        private Vector2 AnchorReference()
        {
            if (!(parent is RectTransform p))
            {
                return Vector2.zero;
            }
            var parentRect = p.rect;
            var anchor = anchorMinValue + Vector2.Scale(anchorMaxValue - anchorMinValue, pivotValue);
            return parentRect.position + Vector2.Scale(anchor, parentRect.size);
        }

        private void KeepAnchoredPosition(Action change)
        {
            var anchored = anchoredPosition;
            change();
            anchoredPosition = anchored;
        }
    }
}
