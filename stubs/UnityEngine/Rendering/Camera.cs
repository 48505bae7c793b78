// Stand-in for UnityEngine.Camera (Unity engine): the projection maths between world, viewport and
// screen space, for a perspective or orthographic camera. Nothing is rendered.
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public static Camera main => allCameras.FirstOrDefault(c => c.CompareTag("MainCamera"));

        public static Camera[] allCameras => FindObjectsOfType<Camera>().Where(c => c.isActiveAndEnabled).ToArray();

        public bool orthographic { get; set; }

        public float orthographicSize { get; set; } = 5f;

        public float fieldOfView { get; set; } = 60f;

        public float nearClipPlane { get; set; } = 0.3f;

        public float farClipPlane { get; set; } = 1000f;

        public RenderTexture targetTexture { get; set; }

        private float? aspectValue;

        public float aspect
        {
            get => aspectValue ?? (float)pixelWidth / pixelHeight;
            set => aspectValue = value;
        }

        public void ResetAspect() => aspectValue = null;

        // Nothing is drawn here: rendering leaves the target as it was.
        public void Render()
        {
        }

        /// <summary>
        /// The width is always the whole target texture or screen, since this stub has no viewport
        /// rect; in Unity, a camera's pixelWidth and pixelHeight cover only its viewport rect,
        /// which may be part of the target.
        /// </summary>
        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;

        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;

        // The point in the camera's own space (x right, y up, z the distance along its forward axis).
        private Vector3 ToCameraSpace(Vector3 position)
        {
            return Quaternion.Inverse(transform.rotation) * (position - transform.position);
        }

        private Vector2 HalfExtentsAt(float depth)
        {
            var halfHeight = orthographic ? orthographicSize : depth * Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
            return new Vector2(halfHeight * aspect, halfHeight);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var local = ToCameraSpace(position);
            var half = HalfExtentsAt(local.z);
            return new Vector3(0.5f + local.x / (2f * half.x), 0.5f + local.y / (2f * half.y), local.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));

        public Vector3 ViewportToScreenPoint(Vector3 position) => new Vector3(position.x * pixelWidth, position.y * pixelHeight, position.z);

        public Vector3 ScreenToViewportPoint(Vector3 position) => new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z);

        public Ray ScreenPointToRay(Vector3 position)
        {
            var viewport = ScreenToViewportPoint(position);
            Vector3 PointAt(float depth)
            {
                var half = HalfExtentsAt(depth);
                var local = new Vector3((viewport.x - 0.5f) * 2f * half.x, (viewport.y - 0.5f) * 2f * half.y, depth);
                return transform.position + transform.rotation * local;
            }
            var near = PointAt(nearClipPlane);
            return new Ray(near, PointAt(farClipPlane) - near);
        }
    }
}
