using UnityEngine;

namespace ValvaZa.DiscoSamurai.Racing
{
    /// <summary>
    /// The player's motorbike with one model per variant; the variant picked in the game is the
    /// one shown.
    /// </summary>
    public class CustomizedMotorModel : MonoBehaviour
    {
        [SerializeField] private GameObject[] motorVariants;

        /// <summary>
        /// Shows the variant at GlobalSettings.PickedMotorIndex and hides the others. An index
        /// outside the list falls back to the first variant.
        /// </summary>
        public void ApplyCustomization()
        {
            if (motorVariants == null || motorVariants.Length == 0)
            {
                return;
            }

            int pickedIndex = GlobalSettings.PickedMotorIndex;
            if (pickedIndex < 0 || pickedIndex >= motorVariants.Length)
            {
                pickedIndex = 0;
            }

            for (int i = 0; i < motorVariants.Length; i++)
            {
                if (motorVariants[i] != null)
                {
                    motorVariants[i].SetActive(i == pickedIndex);
                }
            }
        }
    }
}
