using UnityEngine;

namespace MibeNo.Debugging
{
    public static class DebugSettings
    {
        /// <summary>
        /// The debug screens and shortcuts work in the editor and in development builds only.
        /// </summary>
        public static bool DebugEnabled()
        {
            return Application.isEditor || Debug.isDebugBuild;
        }
    }
}
