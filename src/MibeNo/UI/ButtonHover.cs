/*
 * Scales a RectTransform up on hover, down on press, and back on exit or release, using three
 * prebuilt scale transitions. Awake builds all three from the scale the object has at that moment,
 * so that captured scale is the base for every later transition. Each Show method stops all three
 * transitions before it starts one. With automatic turned off, the pointer handlers return at once
 * and only direct calls to ShowPressed, ShowHovered or ShowRegular change the scale. Hover and
 * press are skipped while an attached Selectable is not interactable.
 */
using MibeNo.UI.Animations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MibeNo.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ButtonHover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
    {
        [SerializeField]
        private float hoveredScale = 1.1f;
        [SerializeField]
        private float pressedScale = 0.95f;
        [SerializeField]
        private float hoverAnimDuration = 0.25f;
        [SerializeField]
        private float pressAnimDuration = 0.1f;
        [SerializeField]
        private bool automatic = true;

        private ScaleTransitionAnimation toHoveredTransition;
        private ScaleTransitionAnimation toPressedTransition;
        private ScaleTransitionAnimation toRegularTransition;

        /// <summary>
        /// Optional: GetComponent returns null when no Selectable is attached, and the interactable
        /// checks below are then skipped.
        /// </summary>
        private Selectable selectable;

        private void Awake()
        {
            selectable = GetComponent<Selectable>();
            RectTransform tf = GetComponent<RectTransform>();
            // With a starting scale of 1, a hoveredScale of 1.1 builds this transition from 1 to
            // 1.1 and a pressedScale of 0.95 gives 1 to 0.95. The regular transition uses the
            // captured scale for both ends.
            toHoveredTransition = new ScaleTransitionAnimation(tf, tf.localScale, tf.localScale * hoveredScale, hoverAnimDuration, hoverAnimDuration, DG.Tweening.Ease.OutCubic);
            toPressedTransition = new ScaleTransitionAnimation(tf, tf.localScale, tf.localScale * pressedScale, pressAnimDuration, pressAnimDuration, DG.Tweening.Ease.OutCubic);
            toRegularTransition = new ScaleTransitionAnimation(tf, tf.localScale, tf.localScale, hoverAnimDuration, hoverAnimDuration, DG.Tweening.Ease.OutCubic);
        }
        private void OnDestroy()
        {
            StopCurrentAnimation();
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (!automatic)
            {
                return;
            }

            // Release returns to the captured scale even when the Selectable is not interactable,
            // because only enter and down check it.
            StopCurrentAnimation();
            toRegularTransition.Show();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (!automatic)
            {
                return;
            }
            if (selectable != null)
            {
                if (!selectable.interactable)
                {
                    return;
                }
            }

            ShowHovered();
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (!automatic)
            {
                return;
            }
            if (selectable != null)
            {
                if (!selectable.interactable)
                {
                    return;
                }
            }
            ShowPressed();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (!automatic)
            {
                return;
            }
            ShowRegular();
        }

        private void StopCurrentAnimation()
        {
            toHoveredTransition?.Stop();
            toPressedTransition?.Stop();
            toRegularTransition?.Stop();
        }

        public void ShowPressed()
        {
            StopCurrentAnimation();
            toPressedTransition.Show();
        }

        public void ShowHovered()
        {
            StopCurrentAnimation();
            toHoveredTransition.Show();
        }

        public void ShowRegular()
        {
            StopCurrentAnimation();
            toRegularTransition.Show();
        }
    }
}
