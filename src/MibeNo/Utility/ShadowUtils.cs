using UnityEngine;

namespace MibeNo.Utility
{
    public static class ShadowUtils
    {
        /// <summary>
        /// The transform of the room or level on show, set whenever the shown one changes, so the
        /// shadow volume follows the playing area rather than the camera.
        /// </summary>
        public static Transform customShadowVolumeCenter;
    }
}
