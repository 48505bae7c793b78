/*
 * Moves a text label upward while fading it out, then destroys it. Call Init right after
 * instantiating it: Awake has already cached the components by then. Start runs before the first
 * frame and starts both tweens from the position Init set.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

namespace MibeNo.UI
{
    [RequireComponent(typeof(RectTransform), typeof(CanvasGroup))]
    public class FloatingText : MonoBehaviour
    {
        [SerializeField]
        private float speed = 100f;
        [SerializeField]
        private float duration = 1f;
        [SerializeField]
        private TextMeshProUGUI text;


        /// <summary>
        /// With the defaults, 100 units per second for 1 second gives a rise of 100 units.
        /// </summary>
        private float TravelHeight => speed * duration;

        private RectTransform rectTransform;
        private CanvasGroup canvasGroup;

        private void Awake()
        {
            rectTransform = (RectTransform)transform;
            canvasGroup = GetComponent<CanvasGroup>();
        }

        public void Init(Vector2 screenPosition, string text)
        {
            rectTransform.anchoredPosition = screenPosition;
            this.text.text = text;
        }


        private void Start()
        {
            rectTransform.DOAnchorPosY(rectTransform.anchoredPosition.y + TravelHeight, duration);
            canvasGroup.DOFade(0f, duration);
            Destroy(gameObject, duration);
        }
    }
}
