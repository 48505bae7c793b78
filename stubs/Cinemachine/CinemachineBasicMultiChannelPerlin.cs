// Stand-in for Cinemachine.CinemachineBasicMultiChannelPerlin (Cinemachine): the noise stage of a
// virtual camera; it holds its profile and gains (the camera is not shaken).
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineBasicMultiChannelPerlin : CinemachineComponentBase
    {
        public NoiseSettings m_NoiseProfile;

        public float m_AmplitudeGain = 1f;

        public float m_FrequencyGain = 1f;

        internal override CinemachineCore.Stage Stage => CinemachineCore.Stage.Noise;
    }
}
