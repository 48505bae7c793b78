/*
 * Shows a full flash on Flash, then fades it out over 0.1 s with an OutCubic ease; Awake starts it
 * invisible.
 */
namespace MibeNo
{
    using DG.Tweening;
    using UnityEngine;
    using UnityEngine.UI;

    public class FlashSquare : MonoBehaviour
    {
        [SerializeField]
        private Image flashFill;

        private void Awake()
        {
            // Erase the flash.
            flashFill.color = flashFill.color.WithA(0.0f);
        }

        public void Flash()
        {
            flashFill.color = flashFill.color.WithA(1.0f);
            flashFill.DOFade(0.0f, 0.1f).SetEase(Ease.OutCubic);
        }
    }
}
