// Stand-in for Cinemachine.NoiseSettings (Cinemachine): a noise profile asset, only referred to.
using UnityEngine;

namespace Cinemachine
{
    public class NoiseSettings : ScriptableObject
    {
    }
}
