/*
 * Turns pointer presses on a rect into playback progress. While the button is held, Update maps
 * the mouse's x position across the rect's width to 0..1 and passes it to PlaybackArea with
 * notification on. It then raises OnChangedWithMouse with the same change.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI.Extensions;

namespace SongConfigurationUIElements
{
    public class PlaybackAreaInputHandler : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        [SerializeField]
        private PlaybackArea playbackArea;
        private RectTransform rectTransform;
        private Canvas parentCanvas;

        private bool mouseDown;
        public bool CurrentlyControlling => mouseDown;
        /// <summary>
        /// Null forces an update on the first frame after a press.
        /// </summary>
        private Vector2? lastSignificantMousePosition;
        public event System.Action<PlaybackArea.ProgressChange> OnChangedWithMouse;

        private void Awake()
        {
            rectTransform = (RectTransform) transform;
            parentCanvas = rectTransform.GetParentCanvas();
        }

        private void Update()
        {
            if (mouseDown)
            {
                // The indicator moves only when the mouse has shifted more than one pixel
                // horizontally since the last move.
                if (!lastSignificantMousePosition.HasValue || Mathf.Abs(Mouse.current.position.value.x - lastSignificantMousePosition.Value.x) > 1f)
                {
                    MoveTimeIndicatorBasedOnMouse(Mouse.current);
                    lastSignificantMousePosition = Mouse.current.position.value;
                }
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            mouseDown = true;
            lastSignificantMousePosition = null;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            mouseDown = false;
        }

        public void MoveTimeIndicatorBasedOnMouse(Mouse mouse)
        {
            // A Screen Space Overlay canvas needs a null camera for the conversion below.
            var cam = parentCanvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : parentCanvas.worldCamera;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, mouse.position.value, cam, out var localPoint);
            // InverseLerp clamps its result. With xMin -200, xMax 200 and a local x of 100,
            // progress is 0.75, and points beyond the edges give 0 or 1.
            var progress = Mathf.InverseLerp(rectTransform.rect.xMin, rectTransform.rect.xMax, localPoint.x);
            Debug.Log($"Mouse pos: {mouse.position.value},  Local point: {localPoint}  Progress: {progress}");
            // Notify is true, so PlaybackArea.OnChanged fires for this same change as well as this
            // handler's event.
            var change = playbackArea.SetTimeIndicator(progress, true);
            OnChangedWithMouse?.Invoke(change);
        }
    }
}
