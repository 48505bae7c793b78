using UnityEngine;

namespace MibeNo.CameraUtils
{
	public static class CameraRendering
	{
		/// <summary>
		/// Renders the camera's view off screen at the given size and reads it back into a new
		/// texture. The camera's target and the active render texture are restored afterwards.
		/// </summary>
		public static Texture2D RenderToTexture(Camera camera, Vector2Int size, TextureFormat format)
		{
			RenderTexture renderTexture = new RenderTexture(size.x, size.y, 24);
			RenderTexture previousTarget = camera.targetTexture;
			RenderTexture previousActive = RenderTexture.active;

			camera.targetTexture = renderTexture;
			camera.Render();

			RenderTexture.active = renderTexture;
			Texture2D texture = new Texture2D(size.x, size.y, format, false);
			texture.ReadPixels(new Rect(0, 0, size.x, size.y), 0, 0);
			texture.Apply();

			camera.targetTexture = previousTarget;
			RenderTexture.active = previousActive;
			Object.Destroy(renderTexture);

			return texture;
		}
	}
}
