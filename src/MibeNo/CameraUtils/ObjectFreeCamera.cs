/*
 * Orbits the camera around a target at the fixed distance measured in Awake. Right-mouse drag
 * deltas rotate it, and it is then placed back along its own forward axis so it faces the target.
 */
using UnityEngine;

namespace MibeNo.CameraUtils
{
	public class ObjectFreeCamera : MonoBehaviour
	{
		[SerializeField] private Transform target = null;
		[SerializeField] private float rotationSensitivity = 10f;

		private Vector2 currentPosition;
		private Vector2 deltaPositon;
		private Vector2 lastPositon;

		private float distance;

		private void Awake()
		{
			transform.LookAt(target, Vector3.up);
			distance = (target.position - transform.position).magnitude;
		}

		private void OnEnable()
		{
			UpdatePosition(Vector2.zero);
		}

		private void Update()
		{
			currentPosition = Input.mousePosition;

			if (Input.GetMouseButtonDown(1))
			{
				lastPositon = Input.mousePosition;
			}

			deltaPositon = currentPosition - lastPositon;

			// The position is only refreshed while dragging, so a moving target is not followed
			// otherwise.
			if (Input.GetMouseButton(1))
			{
				UpdatePosition(deltaPositon);
			}

			lastPositon = currentPosition;
		}

		private void UpdatePosition(Vector2 deltaMousePos)
		{
			// Transform.Rotate works in local space here, so pitch and yaw compound and roll can
			// build up over many drags.
			transform.Rotate(new Vector3(-deltaMousePos.y, deltaMousePos.x) * rotationSensitivity * Time.deltaTime);
			transform.position = target.position + transform.rotation * Vector3.back * distance;
		}

		public void SetTarget(Transform target)
		{
			this.target = target;

			UpdatePosition(Vector2.zero);
		}

	}
}
