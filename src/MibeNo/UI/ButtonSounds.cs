/*
 * Plays the hover sound when the pointer enters and the click sound on a click, but only while the
 * required Selectable is interactable, so disabled buttons stay silent.
 */
using MibeNo.Audio;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MibeNo.UI
{
    [RequireComponent(typeof(Selectable))]
    public class ButtonSounds : MonoBehaviour, IPointerEnterHandler, IPointerClickHandler
    {
        [SerializeField]
        private SoundEffect hoverSound;

        [SerializeField]
        private SoundEffect clickSound;

        /// <summary>
        /// The handlers read interactable on every event rather than caching it, so toggling it at
        /// runtime takes effect at once.
        /// </summary>
        private Selectable button;

        private void Awake()
        {
            button = GetComponent<Selectable>();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (!button.interactable)
            {
                return;
            }
            hoverSound.Play();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!button.interactable)
            {
                return;
            }
            clickSound.Play();
        }
    }
}
