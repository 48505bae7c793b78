/*
 * Handles pointer input for one trim handle: it records where a drag started and how far the
 * handle sits from the cursor, and it tints the handle while hovered or dragged. OnPointerDown
 * converts both the mouse position and the handle's position into playbackArea's local space. It
 * stores their difference as DragMouseHandleOffset for code that moves the handle. Hover and press
 * flags together decide when the highlight turns off, so leaving the handle mid-drag keeps it
 * highlighted until release.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace SongConfigurationUIElements
{
    /// <summary>
    /// Class representing trim handle
    /// </summary>
    public class TrimHandle : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
    {
        //
        // Init
        //

        [SerializeField] private RectTransform  playbackArea;
        [SerializeField] private Image          image;

        public RectTransform RectTransform { get; private set; }
        
        //
        // Dragging
        //

        private bool    mouseDown   = false;
        private bool    mouseInside = false;

        public  bool    DragInProgress => mouseDown;
        public  Vector2 DragMouseHandleOffset { get; private set; }
        private Vector2 dragStartScreenPos;
        public  Vector2 DragStartScreenPos => dragStartScreenPos;
        
        private Canvas parentCanvas;

        //
        // Colors
        //
        
        private Color originalColor;

        private void Awake()
        {
            RectTransform = (RectTransform)transform;
            parentCanvas = RectTransform.GetParentCanvas();
            // Captured once so that highlighting can always return to the starting color.
            originalColor = image.color;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            mouseDown = true;

            //
            // Determine cursor offset on mouse down
            //
            
            Camera parentCanvasCamera = parentCanvas.renderMode == RenderMode.ScreenSpaceOverlay
                ? null
                : parentCanvas.worldCamera;
            // Screen-space overlay canvases need a null camera for RectTransformUtility, while
            // other modes use the canvas camera. With no mouse device, the cursor is taken as
            // (0,0).
            Vector2 mouseScreenPos      = UnityEngine.InputSystem.Mouse.current?.position.value                     ?? Vector2.zero;
            Vector2 handleScreenPos     = RectTransformUtility.WorldToScreenPoint(parentCanvasCamera, transform.position);

            dragStartScreenPos = mouseScreenPos;
            
            var rectTransform = (RectTransform)playbackArea.transform;

            RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform,
                                                                    mouseScreenPos,
                                                                    parentCanvasCamera,
                                                                    out Vector2 mouseLocalPoint);

            RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform,
                                                                    handleScreenPos,
                                                                    parentCanvasCamera,
                                                                    out Vector2 handleLocalPoint);
            
            // Example: a handle at local (120,0) and a mouse at (100,5) give an offset of (20,-5).
            DragMouseHandleOffset = handleLocalPoint - mouseLocalPoint;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            mouseDown = false;
            // Releasing outside the handle removes the highlight that OnPointerExit left in place
            // during the drag.
            if (!mouseInside)
            {
                ShowNotHighlighted();
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            mouseInside = true;
            ShowHighlighted();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            mouseInside = false;
            if (!DragInProgress)
            {
                ShowNotHighlighted();
            }
        }

        private void ShowHighlighted()
        {
            // Scales RGB by 0.95 and passes the original alpha to WithA: (1,1,1,0.5) gives 0.95
            // for each color channel, with 0.5 handed in as alpha.
            image.color = (originalColor * 0.95f).WithA(originalColor.a);
        }

        private void ShowNotHighlighted()
        {
            image.color = originalColor;
        }
    }
}
