/*
 * Orbits the camera around a target point, the target's position plus an offset, using yaw, pitch
 * and distance. Awake derives the starting values from where the camera already sits. Each Update
 * then turns right-mouse drags into yaw and pitch changes and plus or minus keys into zoom. It
 * then rebuilds position and rotation from those three values, so the camera follows a moving
 * target.
 */
using NaughtyAttributes;
using UnityEngine;

namespace MibeNo.CameraUtils
{
	public class ObjectAxisCamera : MonoBehaviour
	{
		[SerializeField] private bool setStartPitch = false;
		[SerializeField] [Range(-90f, 90f)] [ShowIf(nameof(setStartPitch))] private float startPitch = 0f;
		[SerializeField] private Transform target = null;
		[SerializeField] private Vector3 targetOffset = Vector3.zero;
		[SerializeField] private float verticalRotationSensitivity = 10f;
		[SerializeField] private float horizontalRotationSensitivity = 20f;
		[SerializeField] [Range(-90f, 90f)] private float minPitch = -90f;
		[SerializeField] [Range(-90f, 90f)] private float maxPitch = 90f;
		[Header("Zoom")]
		[SerializeField] private float maxDistance = 500f;
		[SerializeField] private float minDistance = 0f;
		[SerializeField] private float zoomSpeed = 100f;

		private Vector2 currentPosition;
		private Vector2 deltaPositon;
		private Vector2 lastPositon;
		private bool inputEnabled = true;

		[SerializeField] [ReadOnly] private float yaw;
		[SerializeField] [ReadOnly] private float pitch;

		public float Yaw => yaw;
		public float Pitch => pitch;

		private float originalDistance;
		private float currentDistance;

		private Vector3 TargetPosition => target.position + targetOffset;

		private void Awake()
		{
			transform.LookAt(target, Vector3.up);

			Vector3 targetRelPos = TargetPosition - transform.position;

			// Yaw is the signed angle between world forward and the flattened offset, negated to
			// match the Euler y convention. A target straight along +Z gives 0.
			yaw = -Vector3.SignedAngle(new(targetRelPos.x, 0, targetRelPos.z), Vector3.forward, Vector3.up);

			if (setStartPitch)
			{
				pitch = startPitch;
			}
			else
			{
				Vector3 targetRelPosFlat = new(targetRelPos.x, 0f, targetRelPos.z);
				if (Mathf.Approximately(targetRelPosFlat.sqrMagnitude, 0f))
				{
					// A target straight above or below has no horizontal offset to measure
					// against. The pitch is therefore set to fully up (-90) or fully down (90).
					pitch = targetRelPos.y > 0f ? -90f : 90f;
				}
				else
				{
					// A positive pitch means the target lies below the camera, matching a downward
					// Euler x rotation.
					pitch = Vector3.SignedAngle(targetRelPos, targetRelPosFlat, Vector3.Cross(targetRelPos, Vector3.up));
				}
			}

			ValidateAngles();

			// Measured to the offset point, which is the point UpdatePosition orbits. Without
			// clamping or a start pitch, the first UpdatePosition keeps the camera where it was.
			originalDistance = (TargetPosition - transform.position).magnitude;
			currentDistance = originalDistance;

			UpdatePosition();
		}

		private void ValidateAngles()
		{
			// Wraps yaw into 0 to 360, e.g. -30 becomes 330, and clamps pitch to the configured
			// range.
			yaw = Mathf.Repeat(yaw, 360);
			pitch = Mathf.Clamp(pitch, minPitch, maxPitch);
		}

		private void OnEnable()
		{
			UpdatePosition();
		}

		private void OnValidate()
		{
			// Keeps the clamp range valid if minPitch is raised above maxPitch in the inspector.
			maxPitch = Mathf.Max(maxPitch, minPitch);
		}

		private void Update()
		{
			currentPosition = Input.mousePosition;

			if (inputEnabled && Input.GetMouseButtonDown(1))
			{
				// Resetting on the press frame makes the first drag delta zero, so the view does
				// not jump by how far the mouse moved while the button was up.
				lastPositon = Input.mousePosition;
			}

			deltaPositon = currentPosition - lastPositon;

			if (inputEnabled && Input.GetMouseButton(1))
			{
				// Example: a 5 pixel move in a 1/60 s frame with sensitivity 20 turns yaw by about
				// 1.67 degrees.
				yaw += deltaPositon.x * Time.deltaTime * horizontalRotationSensitivity;
				pitch += -deltaPositon.y * Time.deltaTime * verticalRotationSensitivity;
				ValidateAngles();
			}

			if (inputEnabled)
			{
				if (Input.GetKey(KeyCode.Plus) || Input.GetKey(KeyCode.KeypadPlus) || Input.GetKey(KeyCode.Equals))
				{
					currentDistance -= zoomSpeed * Time.deltaTime;
				}
				else if (Input.GetKey(KeyCode.Minus) || Input.GetKey(KeyCode.KeypadMinus))
				{

					currentDistance += zoomSpeed * Time.deltaTime;
				}
				// The distance is clamped only while input is enabled.
				currentDistance = Mathf.Clamp(currentDistance, minDistance, maxDistance);
			}

			UpdatePosition();

			lastPositon = currentPosition;
		}

		private void UpdatePosition()
		{
			// Yaw about world up, applied after pitch about local x, leaves no roll. With yaw 0,
			// pitch 0 and distance 10, the camera sits 10 units toward -Z from the target, facing
			// +Z.
			Quaternion rotation = Quaternion.Euler(0f, yaw, 0f) * Quaternion.Euler(pitch, 0f, 0f);
			transform.position = TargetPosition + rotation * Vector3.back * currentDistance;
			transform.rotation = rotation;
		}

		public void SetTarget(Transform target)
		{
			this.target = target;

			UpdatePosition();
		}

		public void SetTargetOffset(Vector3 offset)
		{
			targetOffset = offset;

			UpdatePosition();
		}

		public void SetYaw(float yaw)
		{
			this.yaw = yaw;
			ValidateAngles();
			UpdatePosition();
		}

		public void SetInputEnabled(bool enabled)
		{
			// Disabling input stops rotation and zoom, but Update still repositions the camera
			// every frame.
			this.inputEnabled = enabled;
		}
	}
}
