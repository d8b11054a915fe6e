/*
 * Drives the device camera through a WebCamTexture and copies each new frame into OpenCV mats for
 * the capture pipeline. Awake picks the first camera that is not front facing and requests the
 * Medium preset size, and Initialize starts it. On the first real frame Update sizes
 * CaptureController's static preview fields and mats and raises OnCachedCameraProperties. Later
 * frames are converted into PreviewMatrix and passed to
 * CaptureController.Instance.FillCameraMatrix. FilledCameraMat is true only from that Update until
 * the same frame's LateUpdate.
 */
using UnityEngine;
using OpenCVForUnity;

namespace DiscoCapture
{
	public struct DeviceResolution
	{
		public ResolutionPreset preset;
		public int width;
		public int height;

		/// <summary>
		/// Width and height are filled in by DiscoUtils.Resolution for the preset.
		/// </summary>
		public DeviceResolution(ResolutionPreset _preset)
		{
			this.preset = _preset;
			DiscoUtils.Resolution(preset, out width, out height);
		}

		public override string ToString()
		{
			return this.preset + " - [" + this.width + ", " + this.height + "]";
		}
	}
	public class DeviceCameraController : MonoBehaviour {

		public delegate void HandleNatCamPreviewUpdate();
		public delegate void HandleCameraPropertiesCached();
		public delegate void HandleExposureBiasChanged(float exposureBias);

		public event HandleNatCamPreviewUpdate OnPreviewUpdate;
		public event HandleCameraPropertiesCached OnCachedCameraProperties;
		public event HandleExposureBiasChanged OnExposureBiasChanged;

		public WebCamTexture webcamTexture;
		public DeviceResolution resolution;
		public static Mat PreviewMatrix;
		public static Color32[] PreviewColors;

		public int currentCamera;
		public WebCamDevice webCamDevice;
		
		public static bool CameraStarted;
		public static bool CameraInitComplete;
		public static bool FilledCameraMat;
		public static int frameCount;
		private static int _framesToWait = 1;
		private bool _hasCachedProperties;

		void Awake () {

			resolution = new DeviceResolution(ResolutionPreset.Medium);
			// If every camera is front facing, currentCamera stays 0 and webCamDevice keeps its
			// default value.
			for ( var cameraIndex = 0; cameraIndex < WebCamTexture.devices.Length; cameraIndex++ )
			{
				if ( !WebCamTexture.devices[cameraIndex].isFrontFacing )
				{
					currentCamera = cameraIndex;
					webCamDevice = WebCamTexture.devices[cameraIndex];
					break;
				}
			}

			webcamTexture = new WebCamTexture(webCamDevice.name, resolution.width, resolution.height);

		}

		private void OnDestroy()
		{
			webcamTexture.Stop();
		}

		void Update ()
		{
			if ( !CameraStarted )
				return;

			if ( webcamTexture == null || !webcamTexture.isPlaying || !webcamTexture.didUpdateThisFrame)
				return;

			// Until the camera delivers, the texture reports a 16x16 placeholder; these frames are
			// skipped. The camera may deliver its nearest supported size instead of the requested one.
			if ( !tryPassingSize() )
				return;

			// The first real frame only allocates buffers, so no conversion happens on it.
			if ( !_hasCachedProperties )
			{
				cacheCameraProperties();
				_hasCachedProperties = true;
				return;
			}

			// The frame after caching counts as 1 and is skipped while _framesToWait is 1, so
			// conversion starts on the frame after that.
			++frameCount;
			if ( frameCount <= _framesToWait) return;
			Utils.webCamTextureToMat(webcamTexture, PreviewMatrix, PreviewColors);
			CaptureController.Instance.FillCameraMatrix();
			FilledCameraMat = true;
		}
		
		private void LateUpdate()
		{
			FilledCameraMat = false;
		}

		public void Initialize()
		{
			webcamTexture.Play();
			CameraStarted = true;
		}

		private bool tryPassingSize()
		{
			return webcamTexture.width > 16 && webcamTexture.height > 16;
		}

		private void cacheCameraProperties()
		{
			// Sizes follow the size the texture actually delivers, not the requested preset. All
			// CaptureController preview fields are set before OnCachedCameraProperties fires, so
			// handlers can build objects such as CornerProcessor that read them.
			PreviewMatrix = new Mat(new Size(webcamTexture.width, webcamTexture.height), CvType.CV_8UC3);
			PreviewColors = new Color32[webcamTexture.width * webcamTexture.height];
			CaptureController.PreviewWidth = webcamTexture.width;
			CaptureController.PreviewHeight = webcamTexture.height;
			CaptureController.PreviewSize = new Size(CaptureController.PreviewWidth, CaptureController.PreviewHeight);
			CaptureController.CameraMat =
				new Mat(CaptureController.PreviewSize, CvType.CV_8UC3);
			if (OnCachedCameraProperties != null)
				OnCachedCameraProperties();

			ColorClassifierData.Initialize();
		}
	}
}
