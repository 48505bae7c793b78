using UnityEngine;

namespace MibeNo.Utility
{
    public static class AnimatorUtils
    {
        /// <summary>
        /// True when the named state is the current state of the named layer, or the state a
        /// transition on that layer is heading to. An unknown layer plays nothing.
        /// </summary>
        public static bool IsStatePlaying(Animator animator, string layerName, string stateName)
        {
            int layerIndex = animator.GetLayerIndex(layerName);
            if (layerIndex < 0)
            {
                return false;
            }

            if (animator.GetCurrentAnimatorStateInfo(layerIndex).IsName(stateName))
            {
                return true;
            }

            return animator.IsInTransition(layerIndex) && animator.GetNextAnimatorStateInfo(layerIndex).IsName(stateName);
        }
    }
}
