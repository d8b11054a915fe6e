/* Stand-in for the iOS camera plugin that iOSNativeInterface reaches through [DllImport("__Internal")]:
   built as lib__Internal.so, it keeps the camera session's state instead of driving a camera. */

enum { CLOSED, OPEN, PLAYING, PAUSED, STOPPED };

static int session = CLOSED;
static double exposureValue;

void _openCameraSession(void) { session = OPEN; }
void _playCameraSession(void) { session = PLAYING; }
void _pauseCameraSession(void) { session = PAUSED; }
void _stopCameraSession(void) { session = STOPPED; }
void _setExposureValue(double setting) { exposureValue = setting; }

/* Host-facing (not the plugin's API): the kept state, read back by the example and tests. */
int _cameraSessionState(void) { return session; }
double _cameraExposureValue(void) { return exposureValue; }
void _resetCameraSession(void) { session = CLOSED; exposureValue = 0; }
