// Stand-in for TMPro.ShaderUtilities (TextMeshPro): the shader property ids the game uses.
using UnityEngine;

namespace TMPro
{
    public static class ShaderUtilities
    {
        public static readonly int ID_MainTex = Shader.PropertyToID("_MainTex");
    }
}
