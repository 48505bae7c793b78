/*
 * Updates two text labels when the previewed animation changes: one shows the upper-cased display
 * name, and the other shows the one-based position out of the list length.
 */
using TMPro;
using System.Collections.Generic;
using UnityEngine;

namespace DordeRix.PixelPrototypePlayer
{
    public class DemoUIManager : MonoBehaviour
    {
        // UI Components
        public TextMeshProUGUI label;
        public TextMeshProUGUI indexLabel;

        public void OnAnimationChanged(PlayerPreviewAnimation animation, int currentAnimation,
            List<PlayerPreviewAnimation> animations)
        {
            label.text = animation.name.ToUpper();
            // For index 0 in a list of 5 animations, this shows "1 / 5".
            indexLabel.text = (currentAnimation + 1).ToString() + " / " + animations.Count.ToString();
        }
    }
}
