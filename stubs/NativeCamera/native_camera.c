/* Stand-in for the iOS camera plugin that iOSNativeInterface reaches through [DllImport("__Internal")]:
   built as lib__Internal.so, it keeps the camera session's state instead of driving a camera. */
#include <stdlib.h>
#include <string.h>
#include <stdint.h>

enum { CLOSED, OPEN, PLAYING, PAUSED, STOPPED };

static int session = CLOSED;
static int64_t texturePointer;
static double exposureValue;
static int settingsOpened;

void _openCameraSession(void) { session = OPEN; }
void _playCameraSession(void) { session = PLAYING; }
void _pauseCameraSession(void) { session = PAUSED; }
void _stopCameraSession(void) { session = STOPPED; }
void _receiveOpenGLTexturePointer(int64_t ptr) { texturePointer = ptr; }
void _setExposureValue(double setting) { exposureValue = setting; }

/* The app's page in the system settings (iOS's settings URL); the .NET marshaller frees it. */
char* GetSettingsURL(void) { return strdup("app-settings:"); }

void OpenSettings(void) { settingsOpened = 1; }

/* Host-facing (not the plugin's API): the kept state, read back by the example and tests. */
int _cameraSessionState(void) { return session; }
int64_t _cameraTexturePointer(void) { return texturePointer; }
double _cameraExposureValue(void) { return exposureValue; }
void _resetCameraSession(void) { session = CLOSED; texturePointer = 0; exposureValue = 0; settingsOpened = 0; }
