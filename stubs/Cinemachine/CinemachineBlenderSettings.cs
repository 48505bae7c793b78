// Stand-in for Cinemachine.CinemachineBlenderSettings (Cinemachine): an asset of blends chosen by the
// names of the cameras blended from and to.
using System;
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineBlenderSettings : ScriptableObject
    {
        public const string kBlendFromAnyCameraName = "**ANY CAMERA**";

        public CustomBlend[] m_CustomBlends;

        [Serializable]
        public struct CustomBlend
        {
            public string m_From;
            public string m_To;
            public CinemachineBlendDefinition m_Blend;
        }

        // An exact match first, then a blend from any camera to this one, then from this one to any.
        internal CinemachineBlendDefinition GetBlendForVirtualCameras(string fromName, string toName, CinemachineBlendDefinition defaultBlend)
        {
            CinemachineBlendDefinition? anyToThis = null;
            CinemachineBlendDefinition? thisToAny = null;
            foreach (var blend in m_CustomBlends ?? new CustomBlend[0])
            {
                if (blend.m_From == fromName && blend.m_To == toName)
                {
                    return blend.m_Blend;
                }
                if (blend.m_From == kBlendFromAnyCameraName && blend.m_To == toName)
                {
                    anyToThis ??= blend.m_Blend;
                }
                else if (blend.m_From == fromName && blend.m_To == kBlendFromAnyCameraName)
                {
                    thisToAny ??= blend.m_Blend;
                }
            }
            return anyToThis ?? thisToAny ?? defaultBlend;
        }
    }
}
