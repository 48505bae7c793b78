using UnityEngine;

namespace MibeNo.CameraUtils
{
	public static class CameraUtility
	{
		public static float PixelScaling { get; set; } = 1;

		/// <summary>
		/// Calculates direction from specified from vector to the point where used mouse is pointing on given height level ground.
		/// </summary>
		public static Vector3 MouseWorldDirection(Camera camera, Vector3 from, float groundHeight)
		{
			// A plane with normal up and distance -h holds every point with y equal to h, so
			// groundHeight 2 gives the plane y = 2.
			return MouseWorldDirection(camera, from, new Plane(Vector3.up, -groundHeight));
		}

		/// <summary>
		/// Calculates direction from specified from vector to the point where used mouse is pointing on given ground plane.
		/// </summary>
		public static Vector3 MouseWorldDirection(Camera camera, Vector3 from, Plane groundPlane)
		{
			// Mouse position is multiplied by PixelScaling before the ray is cast, so with a
			// scaling of 2, mouse position (100, 50) becomes screen point (200, 100).
			Ray ray = camera.ScreenPointToRay(Input.mousePosition * PixelScaling);
			groundPlane.Raycast(ray, out float distance);
			// The y component is dropped before normalizing, so the result is a flat direction on
			// the ground plane.
			return Vector3.Scale(ray.GetPoint(distance) - from, new(1f, 0f, 1f)).normalized;
		}
	}
}
