// Stand-in for Cinemachine's impulse system (Cinemachine): CinemachineImpulseSource accepts impulses
// and CinemachineImpulseListener holds its reaction settings; nothing shakes the camera.
using System;
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineImpulseSource : MonoBehaviour
    {
        public void GenerateImpulseWithVelocity(Vector3 velocity)
        {
        }
    }

    public class CinemachineImpulseListener : MonoBehaviour
    {
        public ImpulseReaction m_ReactionSettings;

        [Serializable]
        public struct ImpulseReaction
        {
            public NoiseSettings m_SecondaryNoise;
        }
    }
}
