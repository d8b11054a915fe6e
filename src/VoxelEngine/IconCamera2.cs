using System.IO;
using UnityEngine;

namespace VoxelEngine
{
	/// <summary>
	/// On the icon camera: when asked, it saves the camera's render as a PNG beside the icon's JSON
	/// at the end of the frame.
	/// </summary>
	public class IconCamera2 : MonoBehaviour
	{
		public bool shouldSaveThisFrame;

		void LateUpdate()
		{
			if (!shouldSaveThisFrame)
				return;

			shouldSaveThisFrame = false;
			RenderTexture target = GetComponent<Camera>().targetTexture;
			var image = new Texture2D(target.width, target.height, TextureFormat.ARGB32, false);
			RenderTexture.active = target;
			image.ReadPixels(new Rect(0, 0, target.width, target.height), 0, 0, false);
			RenderTexture.active = null;

			File.WriteAllBytes(Application.persistentDataPath + IconEditor.iconDirectoryPath + IconEditor.instance.iconFileName + ".png", image.EncodeToPNG());
		}
	}
}
