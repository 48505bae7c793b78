// Stand-in for Cinemachine.CinemachineBrain (Cinemachine): in LateUpdate it takes the live virtual
// camera (highest priority, enabled) and puts its own camera where that one is. A change of camera
// is made at once (no blend is played); when the blend chosen for it (override hook, custom blends,
// default) is a cut, CameraCutEvent is raised. CameraUpdatedEvent follows every update.
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Cinemachine
{
    public class CinemachineBrain : MonoBehaviour
    {
        public CinemachineBlendDefinition m_DefaultBlend = new CinemachineBlendDefinition(CinemachineBlendDefinition.Style.EaseInOut, 2f);

        public CinemachineBlenderSettings m_CustomBlends;

        [NonSerialized]
        private CinemachineVirtualCamera liveCamera;

        [Serializable]
        public class BrainEvent : UnityEvent<CinemachineBrain>
        {
        }

        private void LateUpdate()
        {
            var next = CinemachineCore.FindLiveCamera();
            var previous = liveCamera == null ? null : liveCamera;
            if (next != previous)
            {
                liveCamera = next;
                if (next != null && IsCut(previous, next))
                {
                    CinemachineCore.CameraCutEvent.Invoke(this);
                }
            }
            if (liveCamera != null)
            {
                transform.SetPositionAndRotation(liveCamera.transform.position, liveCamera.transform.rotation);
            }
            CinemachineCore.CameraUpdatedEvent.Invoke(this);
        }

        private bool IsCut(CinemachineVirtualCamera from, CinemachineVirtualCamera to)
        {
            if (from == null)
            {
                return true;
            }
            var blend = m_CustomBlends != null
                ? m_CustomBlends.GetBlendForVirtualCameras(from.Name, to.Name, m_DefaultBlend)
                : m_DefaultBlend;
            if (CinemachineCore.GetBlendOverride != null)
            {
                blend = CinemachineCore.GetBlendOverride(from, to, blend, this);
            }
            return blend.BlendTime <= 0f;
        }
    }
}
