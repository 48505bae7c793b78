/*
 * Keeps a UI element over a world-space target. Each LateUpdate, after Update has run, it projects
 * the target through worldCamera and places the element at that screen point plus screenOffset.
 */
using UnityEngine;

namespace MibeNo.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class UITrackGameObject : MonoBehaviour
    {
        [SerializeField]
        private Transform target;
        [SerializeField]
        private Camera worldCamera;
        [SerializeField]
        private Vector2 screenOffset;

        private RectTransform rectTransform;

        private Canvas canvas;


        private void Awake()
        {
            rectTransform = (RectTransform)transform;
            canvas = rectTransform.GetComponentInParent<Canvas>();
        }

        private void Start()
        {
            // Anchoring to the parent's lower-left corner lets anchoredPosition be measured from
            // the same corner as screen coordinates.
            rectTransform.anchorMin = rectTransform.anchorMax = Vector3.zero;
            UpdatePosition();
        }

        private void LateUpdate()
        {
            UpdatePosition();
        }

        private void UpdatePosition()
        {
            Vector2 endPosition = (Vector2)worldCamera.WorldToScreenPoint(target.position) + screenOffset;
            // Converts pixels to canvas units: a screen point of (800, 450) with an offset of (0,
            // 20) and a scale factor of 2 becomes (400, 235).
            endPosition /= canvas.scaleFactor;
            rectTransform.anchoredPosition = endPosition;
        }

        public void SetTarget(Transform target)
        {
            this.target = target;
        }

        public void SetCamera(Camera worldCamera)
        {
            this.worldCamera = worldCamera;
        }

        public void SetCanvas(Canvas canvas)
        {
            this.canvas = canvas;
        }
    }
}
