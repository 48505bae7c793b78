using DG.Tweening;
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace ValvaZa.DiscoSamurai.Racing
{
    /// <summary>
    /// Road decal covering the stretch of one beat. Race dims or lights it as the beat comes
    /// closer, and it turns to the correct or incorrect colour once the player's input is judged.
    /// </summary>
    public class RaceSegmentHighlight : MonoBehaviour
    {
        private const string ColorProperty = "_Color";

        [SerializeField] private DecalProjector decalProjector;
        [SerializeField] private Color correctInputColor = Color.green;
        [SerializeField] private Color incorrectInputColor = Color.red;
        [SerializeField] private float feedbackColorDuration = 0.2f;

        private Material material;

        private void OnDestroy()
        {
            if (material != null)
            {
                material.DOKill();
            }
        }

        /// <summary>
        /// Places the decal on the middle lane at the given world distance and stretches it along
        /// the road to the given length.
        /// </summary>
        public void PutInWorld(RaceWorld world, float distance, float length)
        {
            world.PutInWorldAtPosition(gameObject, distance, 1f);
            decalProjector.size = new Vector3(decalProjector.size.x, decalProjector.size.y, length);
        }

        public void SetOpacity(float opacity)
        {
            decalProjector.fadeFactor = Mathf.Clamp01(opacity);
        }

        public void ShowCorrectInput()
        {
            TweenToColor(correctInputColor);
        }

        public void ShowIncorrectInput()
        {
            TweenToColor(incorrectInputColor);
        }

        private void TweenToColor(Color color)
        {
            // The material is copied on first use, so the shared one keeps its colour.
            if (material == null)
            {
                material = Instantiate(decalProjector.material);
                decalProjector.material = material;
            }

            material.DOKill();
            material.DOColor(color, ColorProperty, feedbackColorDuration);
        }
    }
}
