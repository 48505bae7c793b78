// Stand-in for Cinemachine.CinemachineVirtualCamera (Cinemachine): a camera placement with a
// priority; brains take the enabled one of highest priority. Its pipeline components (body, aim,
// noise) live on a child object "cm", one a stage, as in the package; they hold their settings.
using System.Linq;
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineVirtualCamera : MonoBehaviour, ICinemachineCamera
    {
        private const string PipelineName = "cm";

        public int m_Priority = 10;

        public string Name => name;

        public int Priority
        {
            get => m_Priority;
            set => m_Priority = value;
        }

        // Puts the camera at the given pose at once (it has no damping state to reset here).
        public void ForceCameraPosition(Vector3 pos, Quaternion rot)
        {
            transform.SetPositionAndRotation(pos, rot);
        }

        public T GetCinemachineComponent<T>() where T : CinemachineComponentBase
        {
            var pipeline = transform.Find(PipelineName);
            return pipeline == null ? null : pipeline.GetComponent<T>();
        }

        // Replaces the component of the same stage, if there is one.
        public T AddCinemachineComponent<T>() where T : CinemachineComponentBase
        {
            var pipeline = transform.Find(PipelineName);
            if (pipeline == null)
            {
                var pipelineObject = new GameObject(PipelineName);
                pipelineObject.hideFlags = HideFlags.HideInHierarchy;
                pipeline = pipelineObject.transform;
                pipeline.SetParent(transform, false);
            }
            var component = pipeline.gameObject.AddComponent<T>();
            foreach (var existing in pipeline.GetComponents<CinemachineComponentBase>().Where(c => c != component && c.Stage == component.Stage))
            {
                DestroyImmediate(existing);
            }
            return component;
        }

        private void OnEnable()
        {
            CinemachineCore.ActiveCameras.Remove(this);
            CinemachineCore.ActiveCameras.Add(this);
        }

        private void OnDisable()
        {
            CinemachineCore.ActiveCameras.Remove(this);
        }
    }
}
