// Stand-in for UnityEngine.Rendering.Universal.Internal.ForwardLights (the game's modified Universal
// Render Pipeline): the table of per-light data (exposure) that the game registers for its lights.
using System.Collections.Generic;

namespace UnityEngine.Rendering.Universal.Internal
{
    public class ForwardLights
    {
        public static Dictionary<Light, CustomLightData> customLightDatas = new Dictionary<Light, CustomLightData>();

        public class CustomLightData
        {
            public float exposure;
        }
    }
}
