/*
 * Stand-in for XrtcWrapper.dll, the native media engine (device, capture and renderer host) that
 * XrtcWrapper/XRTCApi.cs, XrtcWrapper/XRTCCallbackEvents.cs, Controllers/AudioControl.cs and
 * BaseControl/CustomButtonCallback.cs call through DllImport. That engine can't be had, so this
 * library exports the same entry points with the same C signatures and does the plainest thing
 * for each:
 *   - it keeps every callback registered with it (set...Func / set...Wrapper / setOnFault);
 *   - enterRoom returns at once; on another thread, after a short delay, it calls the enter-room
 *     callback with a positive result (the elapsed milliseconds; the managed side treats >= 0 as
 *     success);
 *   - exitRoom, while in a room, calls the exit-room callback with XRTCExitReason SELF_EXIT (0);
 *   - device and screen-source lists are empty; there is no current device (NULL); default device
 *     ids are "";
 *   - volumes and mute flags read back what was last set; everything else does nothing and
 *     returns success (0).
 * It captures, plays and renders nothing.
 *
 * Build (see README.md):
 *   Linux:   gcc -shared -fPIC -o XrtcWrapper.dll xrtc_standin.c -lpthread
 *   Windows: cl /LD xrtc_standin.c /Fe:XrtcWrapper.dll
 *       or:  x86_64-w64-mingw32-gcc -shared -o XrtcWrapper.dll xrtc_standin.c -Wl,--kill-at
 */
#include <stddef.h>
#include <stdint.h>

#ifdef _WIN32
#define WIN32_LEAN_AND_MEAN
#include <windows.h>
#define XEXPORT __declspec(dllexport)
/* DllImport and marshalled delegates default to CallingConvention.Winapi, which is __stdcall on
   32-bit Windows (AudioControl also names StdCall); on x64 there is one convention only. */
#define XCALL __stdcall
#else
#include <pthread.h>
#include <unistd.h>
#define XEXPORT __attribute__((visibility("default")))
#define XCALL
#endif

/* C# bool marshals as a 4-byte BOOL; strings are ANSI char* unless a field says LPWStr (UTF-16). */
typedef int XBOOL;
typedef uint16_t xwchar;

/* Enum values this library defines (the managed enums in XrtcWrapper.cs carry the same). */
typedef enum { XRTCVideoStreamTypeLarge = 0, XRTCVideoStreamTypeSmall = 1, XRTCVideoStreamTypeSub = 2 } XRTCVideoStreamType;
typedef enum { XRTCVideoRotation0 = 0 } XRTCVideoRotation;
typedef enum {
    XRTCVideoResolution_960_540 = 0, XRTCVideoResolution_1280_720 = 1, XRTCVideoResolution_1920_1080 = 2
} XRTCVideoResolution;
typedef enum { XRTCVideoResolutionModeLandscape = 0 } XRTCVideoResolutionMode;
typedef enum { SELF_EXIT = 0, BE_KICKED = 1, ROOM_DISBANDED = 2, REPEAT_LOGIN = 3 } XRTCExitReason;
typedef enum {
    ERR_USER_PASSWORD_INVALID = -3340, ERR_USER_IS_FULL = -3341, ERR_USER_KEY_INVALID = -3342,
    ERR_USER_INVALID = -3343, ERR_ROOM_REQUEST_TOKEN_TIMEOUT = -3344, ERR_ROOM_ALREADY_EXIST = -3345,
    ERR_ROOM_INVALID = -3346
} XRTCLiteAVErrorStandIn; /* the enter-room codes XrtcWrapper.cs adds; the other codes as listed there */

/* Struct layouts as the managed side marshals them (sequential, natural alignment). */
typedef struct { int mainType; int subType; } XRTCVideoCodecType;
typedef struct {
    XRTCVideoResolution videoResolution;
    XRTCVideoResolutionMode resMode;
    unsigned int videoFps, videoBitrate, minVideoBitrate;
    char enableAdjustRes, enableAlpha; /* MarshalAs I1 */
    XRTCVideoCodecType codec;
    unsigned int gopSize;
    const char *fmtp;
} XRTCVideoEncParam;
typedef struct { int preference; int controlMode; } XRTCNetworkQosParam;
typedef struct { XRTCVideoRotation rotation; int fillMode; int mirrorType; } XRTCRenderParams;
typedef struct { int64_t width; int64_t height; } XRTCSize; /* C# SIZE: two 64-bit longs */
typedef struct { void *buffer; unsigned int length, width, height; } XRTCImageBuffer;
typedef struct {
    int sourceType;
    void *sourceId;
    const xwchar *sourceName;
    XRTCImageBuffer thumbBGRA, iconBGRA;
} XRTCScreenCaptureSourceInfo;
typedef struct {
    char enableCaptureMouse, enableHighLight, enableHighPerformance;
    int highLightColor, highLightWidth;
    char enableCaptureChildWindow, enablesendborder;
} XRTCScreenCaptureProperty;
typedef struct { int index; const xwchar *devicePID; const xwchar *deviceName; unsigned int isCurrentDevice; } XRTCDeviceInfo;
typedef struct { const xwchar *user_id; const xwchar *user_name; XBOOL is_screen; } XRTCUserVideoInfo;
typedef struct { int audioFormat; unsigned int sampleRate, channel, bitDepth; } XRTCAudioFrameCallbackParam;
typedef struct { const char *userId; unsigned int volume; } XRTCVolumeInfo; /* onUserVoiceVolume array element */
typedef struct { int denoiseType, denoiseLevel, voiceEnhance, voiceGain, voiceReceipt; } AudioProcessingConfig4IFM;

/* A registered managed callback; the two this library calls have their own types. */
typedef void (XCALL *xrtc_callback)(void);
typedef void (XCALL *on_enter_room_fn)(int result);
typedef void (XCALL *on_exit_room_fn)(int reason);

#define KEEP_CALLBACK(name) \
    static xrtc_callback name##_cb; \
    XEXPORT void XCALL name(xrtc_callback cb) { name##_cb = cb; }

KEEP_CALLBACK(setLogCallbackFunc)
KEEP_CALLBACK(setOnErrorFunc)
KEEP_CALLBACK(setOnWarningFunc)
KEEP_CALLBACK(setOnEnterRoomFunc)
KEEP_CALLBACK(setOnExitRoomFunc)
KEEP_CALLBACK(setOnRemoteUserEnterRoomFunc)
KEEP_CALLBACK(setOnRemoteUserLeaveRoomFunc)
KEEP_CALLBACK(setOnUserVideoAvailableFunc)
KEEP_CALLBACK(setOnUserSubStreamAvailableFunc)
KEEP_CALLBACK(setOnUserAudioAvailableFunc)
KEEP_CALLBACK(setOnFirstVideoFrameFunc)
KEEP_CALLBACK(setOnFirstAudioFrameFunc)
KEEP_CALLBACK(setOnSendFirstLocalVideoFrameFunc)
KEEP_CALLBACK(setOnSendFirstLocalAudioFrameFunc)
KEEP_CALLBACK(setOnNetworkQualityFunc)
KEEP_CALLBACK(setOnStatisticsFunc)
KEEP_CALLBACK(setOnConnectionLostFunc)
KEEP_CALLBACK(setOnTryToReconnectFunc)
KEEP_CALLBACK(setOnConnectionRecoveryFunc)
KEEP_CALLBACK(setOnUserVoiceVolumeFunc)
KEEP_CALLBACK(setOnDeviceChangeFunc)
KEEP_CALLBACK(setSystemDefaultDeviceChangedFunc)
KEEP_CALLBACK(setOnTestMicVolumeFunc)
KEEP_CALLBACK(setOnTestSpeakerVolumeFunc)
KEEP_CALLBACK(setOnScreenCaptureCoveredFunc)
KEEP_CALLBACK(setOnScreenCaptureStartedFunc)
KEEP_CALLBACK(setOnScreenCapturePausedFunc)
KEEP_CALLBACK(setOnScreenCaptureResumedFunc)
KEEP_CALLBACK(setOnScreenCaptureStopedFunc)
KEEP_CALLBACK(setOnRemoteScreenCapturePausedFunc)
KEEP_CALLBACK(setOnRemoteScreenCaptureResumedFunc)
KEEP_CALLBACK(setOnCameraTestVideoFrameCallbackWrapper)
KEEP_CALLBACK(setGetCustomSignatureConfigLengthFunc)
KEEP_CALLBACK(setGetCustomSignatureConfigContentFunc)
KEEP_CALLBACK(setLogInfoFunc)
KEEP_CALLBACK(setOnDefaultDeviceChangeWrapperFunc)
KEEP_CALLBACK(setOnOriginLocalAudioFrameCallbackWrapperFunc)
KEEP_CALLBACK(setOnFault)

/* The frame callbacks take extra arguments; the last registration is kept. */
static xrtc_callback remote_video_frame_cb, local_video_frame_cb, local_audio_frame_cb;
XEXPORT void XCALL setOnRemoteVideoFrameCallbackFunc(const char *userid, xrtc_callback cb, int pixelFormat) { remote_video_frame_cb = cb; }
XEXPORT void XCALL setOnLocalVideoFrameCallbackFunc(xrtc_callback cb, int pixelFormat) { local_video_frame_cb = cb; }
XEXPORT void XCALL setOnLocalAudioFrameCallbackFunc(xrtc_callback cb, XRTCAudioFrameCallbackParam param, XBOOL callbackSpeexEncData) { local_audio_frame_cb = cb; }

/* ---- room ---- */

#define ENTER_ROOM_DELAY_MS 200
static volatile int in_room;

#ifdef _WIN32
static DWORD WINAPI enter_room_thread(LPVOID arg)
{
    Sleep(ENTER_ROOM_DELAY_MS);
#else
static void *enter_room_thread(void *arg)
{
    usleep(ENTER_ROOM_DELAY_MS * 1000);
#endif
    on_enter_room_fn cb = (on_enter_room_fn)setOnEnterRoomFunc_cb;
    if (in_room && cb)
        cb(ENTER_ROOM_DELAY_MS);
    return 0;
}

XEXPORT void XCALL enterRoom(const char *serverAddress, const char *sdkAppId, const char *userId, const char *userSig,
                             unsigned int roomId, const char *extra, XBOOL needCustomeSignature, XBOOL enableAIANS)
{
    in_room = 1;
#ifdef _WIN32
    HANDLE thread = CreateThread(NULL, 0, enter_room_thread, NULL, 0, NULL);
    if (thread)
        CloseHandle(thread);
#else
    pthread_t thread;
    if (pthread_create(&thread, NULL, enter_room_thread, NULL) == 0)
        pthread_detach(thread);
#endif
}

XEXPORT void XCALL exitRoom(void)
{
    on_exit_room_fn cb = (on_exit_room_fn)setOnExitRoomFunc_cb;
    if (!in_room)
        return;
    in_room = 0;
    if (cb)
        cb(SELF_EXIT);
}

XEXPORT void XCALL initialize(int logLevel, const char *logPath) {}
XEXPORT void XCALL initCarshDump(void) {}
XEXPORT void XCALL killOtherProcess(void) {}
XEXPORT void XCALL uninitialize(void) {}
XEXPORT void XCALL setDoMainArray(const char **domainArray, unsigned int domainArraySize) {}

/* ---- video ---- */

XEXPORT void XCALL startLocalPreview(void *rendView) {}
XEXPORT void XCALL updateLocalView(void *rendView) {}
XEXPORT void XCALL stopLocalPreview(void) {}
XEXPORT void XCALL muteLocalVideo(XBOOL mute) {}
XEXPORT void XCALL startRemoteView(const char *userId, XRTCVideoStreamType streamType, void *rendView) {}
XEXPORT void XCALL updateRemoteView(const char *userId, XRTCVideoStreamType streamType, void *rendView) {}
XEXPORT void XCALL stopRemoteView(const char *userId, XRTCVideoStreamType streamType) {}
XEXPORT void XCALL stopAllRemoteView(void) {}
XEXPORT void XCALL muteRemoteVideoStream(const char *userId, XBOOL mute) {}
XEXPORT void XCALL muteAllRemoteVideoStreams(XBOOL mute) {}
XEXPORT void XCALL setVideoEncoderParam(XRTCVideoEncParam *param) {}
XEXPORT void XCALL setNetworkQosParam(XRTCNetworkQosParam *param) {}
XEXPORT void XCALL setLocalRenderParams(XRTCRenderParams *param) {}
XEXPORT void XCALL setVideoEncoderRotation(XRTCVideoRotation rotation) {}
XEXPORT void XCALL setVideoEncoderMirror(XBOOL mirror) {}
XEXPORT void XCALL setRemoteRenderParams(const char *userId, XRTCVideoStreamType streamType, XRTCRenderParams *param) {}
XEXPORT void XCALL setRemoteVideoStreamType(const char *userId, XRTCVideoStreamType stream_type) {}
XEXPORT void XCALL stopRemoteViewRender(XBOOL stop) {}
XEXPORT void XCALL setBeautyStyle(int style, unsigned int beautyLevel, unsigned int whitenessLevel, unsigned int ruddinessLevel) {}
XEXPORT void XCALL enableRemoteScreenWatermark(XBOOL enable, const char *ext) {}

/* ---- audio ---- */

static int capture_volume = 100, playout_volume = 100;

XEXPORT void XCALL startLocalAudio(int quality) {}
XEXPORT void XCALL stopLocalAudio(void) {}
XEXPORT void XCALL muteLocalAudio(XBOOL mute) {}
XEXPORT void XCALL muteRemoteAudio(const char *userId, int audioType, XBOOL mute) {}
XEXPORT void XCALL muteAllRemoteAudio(XBOOL mute) {}
XEXPORT void XCALL setRemoteAudioVolume(const char *userId, int volume) {}
XEXPORT void XCALL setAudioCaptureVolume(int volume) { capture_volume = volume; }
XEXPORT int XCALL getAudioCaptureVolume(void) { return capture_volume; }
XEXPORT void XCALL setAudioPlayoutVolume(int volume) { playout_volume = volume; }
XEXPORT int XCALL getAudioPlayoutVolume(void) { return playout_volume; }
XEXPORT void XCALL enableAudioVolumeEvaluation(unsigned int interval) {}
XEXPORT void XCALL setDenosie(unsigned int level) {}
XEXPORT void XCALL startSystemAudioLoopback(void) {}
XEXPORT void XCALL stopSystemAudioLoopback(void) {}
XEXPORT void XCALL setSystemAudioLoopbackVolume(unsigned int volume) {}
XEXPORT void XCALL muteLocalScreenAudio(XBOOL mute) {}

/* Controllers/AudioControl.cs */
XEXPORT void XCALL EnableMusicAndProfessionalMode(void) {}
XEXPORT void XCALL EnableDenoise(int level) {}
XEXPORT void XCALL SetVoiceEnhance(int enable) {}
XEXPORT void XCALL SetVoiceGain(int enable) {}
XEXPORT void XCALL SetVoiceReceipt(int enable) {}
XEXPORT void XCALL ConfigureCurrentAudioProcessConfig(AudioProcessingConfig4IFM configuration) {}
XEXPORT void XCALL ReleaseCurrentAudioProcessConfig(void) {}

/* ---- screen share ---- */

XEXPORT void XCALL startScreenCapture(void *rendView, XRTCVideoStreamType stream_type, XRTCVideoEncParam *param) {}
XEXPORT void XCALL stopScreenCapture(void) {}
XEXPORT void XCALL startExternalInterfaceScreen(const char *deviceId, void *rendView, XRTCVideoStreamType stream_type, XRTCVideoEncParam *param) {}
XEXPORT void XCALL stopExternalInterfaceScreen(void) {}
XEXPORT void XCALL pauseScreenCapture(void) {}
XEXPORT void XCALL resumeScreenCapture(void) {}

XEXPORT XRTCScreenCaptureSourceInfo *XCALL getScreenCaptureSourceList(XRTCSize *thumbSize, XRTCSize *iconSize, int *listSize)
{
    *listSize = 0;
    return NULL;
}

XEXPORT void XCALL releaseScreenCaptureSourcesPtr(void) {}
XEXPORT void XCALL selectScreenCaptureTarget(XRTCScreenCaptureSourceInfo *source, XRTCScreenCaptureProperty *property) {}
XEXPORT void XCALL setSubStreamEncoderParam(XRTCVideoEncParam *param) {}
XEXPORT void XCALL addExcludedShareWindow(void *window) {}
XEXPORT void XCALL removeExcludedShareWindow(void *window) {}
XEXPORT void XCALL removeAllExcludedShareWindow(void) {}

/* ---- devices (XRTCDeviceType: -1 unknown, 0 mic, 1 speaker, 2 camera) ---- */

static unsigned int device_volume[3] = {100, 100, 100};
static XBOOL device_mute[3];
#define KNOWN_DEVICE(type) ((type) >= 0 && (type) < 3)

XEXPORT XRTCDeviceInfo *XCALL getDeviceList(int deviceType, int *listSize)
{
    *listSize = 0;
    return NULL;
}

XEXPORT int XCALL setCurrentDevice(int deviceType, const char *deviceId, XBOOL hasTips) { return 0; }
XEXPORT const char *XCALL getDefaultDevice(int deviceType) { return ""; }
XEXPORT XRTCDeviceInfo *XCALL getCurrentDevice(int deviceType) { return NULL; }

XEXPORT int XCALL setCurrentDeviceVolume(int deviceType, unsigned int volume)
{
    if (KNOWN_DEVICE(deviceType))
        device_volume[deviceType] = volume;
    return 0;
}

XEXPORT unsigned int XCALL getCurrentDeviceVolume(int deviceType) { return KNOWN_DEVICE(deviceType) ? device_volume[deviceType] : 0; }

XEXPORT int XCALL setCurrentDeviceMute(int deviceType, XBOOL mute)
{
    if (KNOWN_DEVICE(deviceType))
        device_mute[deviceType] = mute;
    return 0;
}

XEXPORT XBOOL XCALL getCurrentDeviceMute(int deviceType) { return KNOWN_DEVICE(deviceType) ? device_mute[deviceType] : 0; }
XEXPORT int XCALL startMicDeviceTest(unsigned int interval) { return 0; }
XEXPORT int XCALL stopMicDeviceTest(void) { return 0; }
XEXPORT int XCALL startSpeakerDeviceTest(const char *filePath) { return 0; }
XEXPORT int XCALL stopSpeakerDeviceTest(void) { return 0; }
XEXPORT int XCALL startCameraDeviceTest(void) { return 0; }
XEXPORT int XCALL stopCameraDeviceTest(void) { return 0; }
XEXPORT const char *XCALL GetDefaultAudioDevice(int role) { return ""; }

/* ---- watermark, recording, sentry ---- */

XEXPORT void XCALL startWaterMark(int width, int height, void *parent) {}
XEXPORT void XCALL stopWaterMark(void) {}
XEXPORT void XCALL updateWaterMark(int x, int y, int width, int height) {}
XEXPORT void XCALL DestroyWaterMark(void) {}
XEXPORT void XCALL setWaterMarkContent(const char *name, const char *phone) {}
XEXPORT void XCALL recordInit(int recordType, const char *userId) {}
XEXPORT void XCALL recordDestroy(void) {}
XEXPORT void XCALL recordSetConfig(int bitrate, const char *roomId, const char *recordPath, int width, int height, int encodeType) {}
XEXPORT void XCALL recordStart(int align, const XRTCUserVideoInfo *userInfo, int length, int videoTemplate) {}
XEXPORT void XCALL recordUpdate(int align, const XRTCUserVideoInfo *userInfo, int length, int videoTemplate) {}
XEXPORT void XCALL recordPause(void) {}
XEXPORT void XCALL recordResume(void) {}
XEXPORT void XCALL recordStop(void) {}
XEXPORT void XCALL sentryValueSetbyKey(const char *key, const char *value) {}
XEXPORT void XCALL initSentry(const char *dsn, const char *env) {}

/* ---- window helpers (no window is touched) ---- */

XEXPORT void XCALL setWindowDisplayAffinity(void *hwnd) {}
XEXPORT void XCALL showFullScreen(void *hwnd) {}
XEXPORT void XCALL exitFullScreen(void *hwnd) {}
XEXPORT void XCALL GetWindowRect4CS(void *hWnd, int *x, int *y, int *width, int *height) {}
XEXPORT void XCALL SetWindowPosWithTopMost4CS(void *hWnd, int x, int y) {}
XEXPORT void XCALL ShowWindowWithTopMost4CS(void *hWnd) {}
XEXPORT void XCALL HideWindowWithTopMost4CS(void *hWnd) {}
XEXPORT int XCALL GetSystemScaleFactor(void *hWnd) { return 100; } /* percent: no scaling */
XEXPORT int XCALL GetSystemScaleFactorForMonitor(void *hWnd) { return 100; }
XEXPORT int XCALL RemoveWindowIcon(void *hWnd) { return 0; }
XEXPORT int XCALL DragResize(void *hWnd, int min, int max, int resizerBorderSize, xrtc_callback begin, xrtc_callback end) { return 0; }
XEXPORT void XCALL SetAdditionalWndProcToMainWindow(void *hWnd) {}
XEXPORT int XCALL IsMainWindowDraging(void) { return 0; }

/* BaseControl/CustomButtonCallback.cs (page buttons drawn by the engine; none is drawn here) */
KEEP_CALLBACK(SetOnPageBtnClickEventFunc)
XEXPORT void XCALL CreateButton(int width, int height, void *hwnd) {}
XEXPORT void XCALL SetCustomButtonPos(double leftX, double leftY, double rightX, double rightY) {}
XEXPORT void XCALL SetCustomButtonVisible(int isLeft, XBOOL isVisible) {}
