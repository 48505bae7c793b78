/*
 * Relays clicks from a FloatingButton as its own OnClicked event. It also swaps the button image,
 * showing the play sprite while paused and the pause sprite while playing.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SongConfigurationUIElements
{
    public class PlayPauseButton : MonoBehaviour
    {
        [SerializeField]
        private FloatingButton floatingBtn;
        [SerializeField]
        private Image playPauseBtnImage;
        [SerializeField]
        private Sprite pauseSprite;
        [SerializeField]
        private Sprite playSprite;

        public event System.Action OnClicked;

        private void Awake()
        {
            floatingBtn.OnClicked += () => { OnClicked?.Invoke(); };
        }

        public void ShowPaused()
        {
            playPauseBtnImage.sprite = playSprite;
        }

        public void ShowUnpaused()
        {
            playPauseBtnImage.sprite = pauseSprite;
        }
    }
}
