// Stand-in for Cinemachine.CinemachineCore (Cinemachine): the blend override hook, the brain events
// and the list of enabled virtual cameras that the brains choose from.
using System.Collections.Generic;
using UnityEngine;

namespace Cinemachine
{
    public sealed class CinemachineCore
    {
        private CinemachineCore()
        {
        }

        public delegate CinemachineBlendDefinition GetBlendOverrideDelegate(ICinemachineCamera fromVcam,
            ICinemachineCamera toVcam, CinemachineBlendDefinition defaultBlend, MonoBehaviour owner);

        public static GetBlendOverrideDelegate GetBlendOverride;

        // Raised by a brain after it has placed its camera for the frame.
        public static CinemachineBrain.BrainEvent CameraUpdatedEvent = new CinemachineBrain.BrainEvent();

        // Raised by a brain when it goes to another virtual camera without a blend.
        public static CinemachineBrain.BrainEvent CameraCutEvent = new CinemachineBrain.BrainEvent();

        // Enabled virtual cameras, in the order they were enabled.
        internal static readonly List<CinemachineVirtualCamera> ActiveCameras = new List<CinemachineVirtualCamera>();

        internal enum Stage
        {
            Body,
            Noise = 2,
        }

        // The live camera: the highest priority, and of equal priorities the one enabled last.
        internal static CinemachineVirtualCamera FindLiveCamera()
        {
            CinemachineVirtualCamera best = null;
            ActiveCameras.RemoveAll(c => c == null);
            foreach (var camera in ActiveCameras)
            {
                if (camera.isActiveAndEnabled && (best == null || camera.Priority >= best.Priority))
                {
                    best = camera;
                }
            }
            return best;
        }
    }
}
