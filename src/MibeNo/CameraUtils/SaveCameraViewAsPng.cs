/*
 * Inspector buttons that write an image to filePath. Save renders this camera at imageSize as
 * RGBA32 and writes the encoded PNG. SaveGameView captures the whole game view through
 * ScreenCapture.
 */
using NaughtyAttributes;
using System.IO;
using UnityEngine;

namespace MibeNo.CameraUtils
{
	[RequireComponent(typeof(Camera))]
	public class SaveCameraViewAsPng : MonoBehaviour
	{
		[SerializeField] private Vector2Int imageSize = new(512, 512);
		[SerializeField] private string filePath;

		[Button("Save")]
		public void Save()
		{
			byte[] bytes = CameraRendering.RenderToTexture(GetComponent<Camera>(), imageSize, TextureFormat.RGBA32).EncodeToPNG();
			File.WriteAllBytes(filePath, bytes);
		}

		[Button("Save game view")]
		public void SaveGameView()
		{
			ScreenCapture.CaptureScreenshot(filePath);
		}
	}
}
