/*
 * Wraps native iOS camera functions linked into the app: static methods call __Internal plugin
 * functions to open, play, pause or stop the camera session, pass an OpenGL texture pointer and
 * set exposure, skipping each call in the macOS editor. One component instance is kept in a static
 * field, and later duplicates destroy their GameObject. setCameraStatus updates the camera-open
 * flag from a string and getCameraStatus reads it.
 */
using UnityEngine;
using System.Runtime.InteropServices;

public class iOSNativeInterface : MonoBehaviour {

    public static iOSNativeInterface instance;
    private bool isCameraOpen;



    [DllImport("__Internal")]
    private static extern void _openCameraSession();

    [DllImport("__Internal")]
    private static extern void _playCameraSession();

    [DllImport("__Internal")]
    private static extern void _pauseCameraSession();

    [DllImport("__Internal")]
    private static extern void _receiveOpenGLTexturePointer(long ptr);

    [DllImport("__Internal")]
    private static extern void _setExposureValue(double setting);

    [DllImport("__Internal")]
    private static extern void _stopCameraSession();

    [DllImport("__Internal")]
    public static extern string GetSettingsURL();

    [DllImport("__Internal")]
    public static extern void OpenSettings();

    



    void Awake()
    {
        // The first instance to wake claims the static field; later ones destroy their whole
        // GameObject, not just this component.
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != null && instance != this)
        {
            GameObject.Destroy(this.gameObject);
        }

    }

    public static void openCameraSession()
    {
        // Only the macOS editor is excluded; every other platform makes the native call.
        if (Application.platform != RuntimePlatform.OSXEditor)
            _openCameraSession();
    }

    public static void stopCameraSession()
    {
        if (Application.platform != RuntimePlatform.OSXEditor)
            _stopCameraSession();
    }
    public static void sendOpenGLTexturePointer(long ptr)
    {
        if (Application.platform != RuntimePlatform.OSXEditor)
            _receiveOpenGLTexturePointer(ptr);
    }

    public void setCameraStatus(string message)
    {

        // Only the exact, case-sensitive text "true" marks the camera open; any other string,
        // including null, marks it closed.
        if (message == "true")
        {
            isCameraOpen = true;
        }
        else
        {
            isCameraOpen = false;
        }
    }


    public bool getCameraStatus()
    {
        return isCameraOpen;
    }

    public static void PauseCameraSession()
    {
        if (Application.platform != RuntimePlatform.OSXEditor)
            _pauseCameraSession();
    }

    public static void PlayCameraSession()
    {
        if (Application.platform != RuntimePlatform.OSXEditor)
            _playCameraSession();
    }

    public static void SetExposureValue(double exposureValue)
    {
        if (Application.platform != RuntimePlatform.OSXEditor)
            _setExposureValue(exposureValue);
    }
}
