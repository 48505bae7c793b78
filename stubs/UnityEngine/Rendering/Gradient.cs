// Stand-in for UnityEngine.Gradient and GradientColorKey (Unity engine): a colour gradient given
// by its colour keys.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    [Serializable]
    public class Gradient
    {
        [SerializeField] private GradientColorKey[] colorKeysValue = new GradientColorKey[0];

        public GradientColorKey[] colorKeys
        {
            get => (GradientColorKey[])colorKeysValue.Clone();
            set => colorKeysValue = value == null ? new GradientColorKey[0] : (GradientColorKey[])value.Clone();
        }
    }
}
