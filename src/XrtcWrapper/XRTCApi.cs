/*
 * Wraps the native XrtcWrapper.dll engine in one static facade for room entry, camera and
 * microphone control, screen sharing, device lists, watermark, recording and window helpers.
 * Encoder, render, QoS and screen-capture settings live in static fields that the static
 * constructor fills with defaults, and later calls either edit them and push them to the engine or
 * replay them, as StartLocalVideo does. Initialize must run first: it starts the native layer,
 * wires the callback layer in XRTCCallbackEvents and pushes the QoS and sub-stream encoder
 * settings. EnterRoom keeps its arguments so RetryEnterRoom can replay them, and it records the
 * local user and room in XRTCRoomInfos.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Runtime.InteropServices;
using lansaTor.Common.Utils;
using lansaTor.Controllers;
using lansaTor.Models;
using log4net;
using Newtonsoft.Json;

namespace lansaTor.XrtcWrapper
{
    public static partial class XRTCApi
    {
        private static readonly ILog Log = LogManager.GetLogger("XRTCAPI");
        /// <summary>
        /// Set to true by SetXrtcGatewaySignParams and passed to every later enterRoom call as
        /// needCustomeSignature; nothing in this class sets it back to false.
        /// </summary>
        private static bool _mNeedCustomSignature = false;
        /// <summary>
        /// QoS preference and control mode, filled in the static constructor and sent to the engine
        /// once, from Initialize.
        /// </summary>
        private static readonly XRTCNetworkQosParam NetWorkQosParam = default(XRTCNetworkQosParam);
        /// <summary>
        /// Main camera encoder settings; setVideoEncQuality changes resolution and bitrates here,
        /// and StartLocalVideo resends the whole struct whenever it starts a fresh preview.
        /// </summary>
        private static XRTCVideoEncParam _mLocalVideoEncParam = default(XRTCVideoEncParam);
        /// <summary>
        /// Local render settings (rotation, fill mode, mirror), resent on each fresh preview start,
        /// so a mirror choice made by SetLocalRenderMirror survives a camera restart.
        /// </summary>
        private static XRTCRenderParams _mLocalRenderParams = default(XRTCRenderParams);
        /// <summary>
        /// Encoder settings for the screen-share sub stream, used by both screen-capture start
        /// paths and by SetSubStreamEncoderParam.
        /// </summary>
        private static XRTCVideoEncParam _mScreenCaptureEncParam = default(XRTCVideoEncParam);
        /// <summary>
        /// Capture options handed to selectScreenCaptureTarget each time a share target is chosen.
        /// </summary>
        private static XRTCScreenCaptureProperty _mScreenCaptureProperty = default(XRTCScreenCaptureProperty);
        /// <summary>
        /// Only ever 0 (off) or 5 (on), as SetBeautyState writes it; GetBeautyState and
        /// StartLocalVideo read it as a flag.
        /// </summary>
        private static int _mBeautyLevel = 0;
        /// <summary>
        /// Passed as the enableAIANS argument of enterRoom on every entry.
        /// </summary>
        private static readonly bool NeedDenoise = true;
        /// <summary>
        /// Last render window given to StartLocalVideo or UpdateLocalView; the parameterless
        /// StartLocalVideo reuses it.
        /// </summary>
        private static nint _mLocalRenderView = IntPtr.Zero;
        private static bool _speakerConsistentWithSystem = false;
        private static readonly object SpeakerLockObj = new object();
        /// <summary>
        /// These fields hold the arguments of the most recent EnterRoom so RetryEnterRoom can
        /// replay them; before any EnterRoom they are null or zero and location is "unknown".
        /// </summary>
        private static string serverAddress;
        private static string sdkAppId;
        private static string userId;
        private static string userName;
        private static string userSig;
        private static int roomId;
        private static string location = "unknown";
        private static string[] domainArray = null;
        /// <summary>
        /// Like the speaker flag, guarded by its own lock object, so reads and writes of the mic
        /// flag never wait on the speaker flag.
        /// </summary>
        private static bool _micConsistentWithSystem = false;
        private static readonly object MicLockObj = new object();

        /// <summary>
        /// Signature of the begin and end callbacks that DragResize accepts.
        /// </summary>
        public delegate void WindowResizeCallback();

        /// <summary>
        /// Each import binds to the XrtcWrapper.dll export whose EntryPoint is given; string
        /// arguments use the DllImport default marshalling, which is ANSI when no CharSet is set.
        /// </summary>
        [DllImport("XrtcWrapper.dll", EntryPoint = "initialize")]
        private static extern void initialize(XRTCLogLevel logLevel = XRTCLogLevel.XRTCLogLevelDebug, string logPath = "");
        [DllImport("XrtcWrapper.dll", EntryPoint = "initCarshDump")]
        private static extern void initCarshDump();
        [DllImport("XrtcWrapper.dll", EntryPoint = "killOtherProcess")]
        private static extern void killOtherProcess();
        [DllImport("XrtcWrapper.dll", EntryPoint = "uninitialize")]
        public static extern void uninitialize();
        /// <summary>
        /// roomId is unsigned here; EnterRoom casts its int room id before calling.
        /// </summary>
        [DllImport("XrtcWrapper.dll", EntryPoint = "enterRoom")]
        private static extern void enterRoom(string serverAddress, string sdkAppId, string userId, string userSig, uint roomId, string extra, bool needCustomeSignature = false, bool enableAIANS = false);
        /// <summary>
        /// Receives a pointer to a native array of ANSI string pointers plus the entry count, which
        /// EnterRoom builds in unmanaged memory.
        /// </summary>
        [DllImport("XrtcWrapper.dll", EntryPoint = "setDoMainArray")]
        private static extern void setDoMainArray(nint domainArray, uint domainArraySize);
        [DllImport("XrtcWrapper.dll", EntryPoint = "exitRoom")]
        private static extern void exitRoom();
        [DllImport("XrtcWrapper.dll", EntryPoint = "startLocalPreview")]
        private static extern void startLocalPreview(nint rendView);
        [DllImport("XrtcWrapper.dll", EntryPoint = "updateLocalView")]
        private static extern void updateLocalView(nint rendView);
        [DllImport("XrtcWrapper.dll", EntryPoint = "stopLocalPreview")]
        private static extern void stopLocalPreview();
        [DllImport("XrtcWrapper.dll", EntryPoint = "muteLocalVideo")]
        private static extern void muteLocalVideo(bool mute);
        [DllImport("XrtcWrapper.dll", EntryPoint = "startRemoteView")]
        public static extern void startRemoteView(string userId, XRTCVideoStreamType streamType, nint rendView);
        [DllImport("XrtcWrapper.dll", EntryPoint = "updateRemoteView")]
        public static extern void updateRemoteView(string userId, XRTCVideoStreamType streamType, nint rendView);
        [DllImport("XrtcWrapper.dll", EntryPoint = "stopRemoteView")]
        public static extern void stopRemoteView(string userId, XRTCVideoStreamType streamType);
        [DllImport("XrtcWrapper.dll", EntryPoint = "stopAllRemoteView")]
        public static extern void stopAllRemoteView();
        [DllImport("XrtcWrapper.dll", EntryPoint = "muteRemoteVideoStream")]
        public static extern void muteRemoteVideoStream(string userId, bool mute);
        [DllImport("XrtcWrapper.dll", EntryPoint = "muteAllRemoteVideoStreams")]
        public static extern void muteAllRemoteVideoStreams(bool mute);
        [DllImport("XrtcWrapper.dll", EntryPoint = "setVideoEncoderParam")]
        private static extern void setVideoEncoderParam(ref XRTCVideoEncParam param);
        [DllImport("XrtcWrapper.dll", EntryPoint = "setNetworkQosParam")]
        private static extern void setNetworkQosParam(ref XRTCNetworkQosParam param);
        [DllImport("XrtcWrapper.dll", EntryPoint = "setLocalRenderParams")]
        private static extern void setLocalRenderParams(ref XRTCRenderParams param);
        [DllImport("XrtcWrapper.dll", EntryPoint = "setVideoEncoderRotation")]
        private static extern void setVideoEncoderRotation(XRTCVideoRotation rotation);
        [DllImport("XrtcWrapper.dll", EntryPoint = "setVideoEncoderMirror")]
        private static extern void setVideoEncoderMirror(bool mirror);
        [DllImport("XrtcWrapper.dll", EntryPoint = "setRemoteRenderParams")]
        private static extern void setRemoteRenderParams(string userId, XRTCVideoStreamType streamType, ref XRTCRenderParams param);
        [DllImport("XrtcWrapper.dll", EntryPoint = "setRemoteVideoStreamType")]
        public static extern void setRemoteVideoStreamType(string userId, XRTCVideoStreamType stream_type);
        [DllImport("XrtcWrapper.dll", EntryPoint = "startLocalAudio")]
        private static extern void startLocalAudio(XRTCAudioQuality quality);
        [DllImport("XrtcWrapper.dll", EntryPoint = "stopLocalAudio")]
        private static extern void stopLocalAudio();
        [DllImport("XrtcWrapper.dll", EntryPoint = "stopRemoteViewRender")]
        private static extern void stopRemoteViewRender(bool stop);
        [DllImport("XrtcWrapper.dll", EntryPoint = "muteLocalAudio")]
        private static extern void muteLocalAudio(bool mute);
        [DllImport("XrtcWrapper.dll", EntryPoint = "muteRemoteAudio")]
        private static extern void muteRemoteAudio(string userId, XRTCAudioType audioType, bool mute);
        [DllImport("XrtcWrapper.dll", EntryPoint = "muteAllRemoteAudio")]
        private static extern void muteAllRemoteAudio(bool mute);
        [DllImport("XrtcWrapper.dll", EntryPoint = "setRemoteAudioVolume")]
        private static extern void setRemoteAudioVolume(string userId, int volume);
        [DllImport("XrtcWrapper.dll", EntryPoint = "setAudioCaptureVolume")]
        public static extern void setAudioCaptureVolume(int volume);
        [DllImport("XrtcWrapper.dll", EntryPoint = "getAudioCaptureVolume")]
        private static extern int getAudioCaptureVolume();
        [DllImport("XrtcWrapper.dll", EntryPoint = "setAudioPlayoutVolume")]
        public static extern void setAudioPlayoutVolume(int volume);
        [DllImport("XrtcWrapper.dll", EntryPoint = "getAudioPlayoutVolume")]
        private static extern int getAudioPlayoutVolume();
        [DllImport("XrtcWrapper.dll", EntryPoint = "enableAudioVolumeEvaluation")]
        private static extern void enableAudioVolumeEvaluation(uint interval);
        [DllImport("XrtcWrapper.dll", EntryPoint = "setBeautyStyle")]
        private static extern void setBeautyStyle(XRTCBeautyStyle style, uint beautyLevel, uint whitenessLevel, uint ruddinessLevel);
        [DllImport("XrtcWrapper.dll", EntryPoint = "setDenosie")]
        private static extern void setDenosie(uint level);
        [DllImport("XrtcWrapper.dll", EntryPoint = "enableRemoteScreenWatermark")]
        private static extern void enableRemoteScreenWatermark(bool enable, string ext);
        [DllImport("XrtcWrapper.dll", EntryPoint = "startSystemAudioLoopback")]
        public static extern void startSystemAudioLoopback();
        [DllImport("XrtcWrapper.dll", EntryPoint = "stopSystemAudioLoopback")]
        public static extern void stopSystemAudioLoopback();
        [DllImport("XrtcWrapper.dll", EntryPoint = "setSystemAudioLoopbackVolume")]
        private static extern void setSystemAudioLoopbackVolume(uint volume);
        /// <summary>
        /// rendView may be IntPtr.Zero, as StartScreenCapture passes it; the encoder param is
        /// passed by reference to the stored struct.
        /// </summary>
        [DllImport("XrtcWrapper.dll", EntryPoint = "startScreenCapture")]
        private static extern void startScreenCapture(nint rendView, XRTCVideoStreamType stream_type, ref XRTCVideoEncParam param);
        [DllImport("XrtcWrapper.dll", EntryPoint = "stopScreenCapture")]
        public static extern void stopScreenCapture();
        [DllImport("XrtcWrapper.dll", EntryPoint = "startExternalInterfaceScreen")]
        private static extern void startExternalInterfaceScreen(string deviceId, nint rendView, XRTCVideoStreamType stream_type, ref XRTCVideoEncParam param);
        [DllImport("XrtcWrapper.dll", EntryPoint = "stopExternalInterfaceScreen")]
        private static extern void stopExternalInterfaceScreen();
        [DllImport("XrtcWrapper.dll", EntryPoint = "pauseScreenCapture")]
        private static extern void pauseScreenCapture();
        [DllImport("XrtcWrapper.dll", EntryPoint = "resumeScreenCapture")]
        private static extern void resumeScreenCapture();
        /// <summary>
        /// Returns a pointer to a packed array of source-info structs and writes the entry count to
        /// listSize; GetScreenCaptureSourceList walks it and then calls
        /// releaseScreenCaptureSourcesPtr.
        /// </summary>
        [DllImport("XrtcWrapper.dll", EntryPoint = "getScreenCaptureSourceList")]
        private static extern nint getScreenCaptureSourceList(ref SIZE thumbSize, ref SIZE iconSize, ref int listSize);
        [DllImport("XrtcWrapper.dll", EntryPoint = "releaseScreenCaptureSourcesPtr")]
        private static extern void releaseScreenCaptureSourcesPtr();
        [DllImport("XrtcWrapper.dll", EntryPoint = "selectScreenCaptureTarget")]
        private static extern void selectScreenCaptureTarget(ref XRTCScreenCaptureSourceInfo source, ref XRTCScreenCaptureProperty property);
        [DllImport("XrtcWrapper.dll", EntryPoint = "setSubStreamEncoderParam")]
        private static extern void setSubStreamEncoderParam(ref XRTCVideoEncParam param);
        [DllImport("XrtcWrapper.dll", EntryPoint = "addExcludedShareWindow")]
        public static extern void addExcludedShareWindow(nint window);
        [DllImport("XrtcWrapper.dll", EntryPoint = "removeExcludedShareWindow")]
        public static extern void removeExcludedShareWindow(nint window);
        [DllImport("XrtcWrapper.dll", EntryPoint = "removeAllExcludedShareWindow")]
        public static extern void removeAllExcludedShareWindow();
        /// <summary>
        /// Returns a pointer to an array of device-info structs, with the count written to
        /// listSize; GetDeviceList copies the entries out.
        /// </summary>
        [DllImport("XrtcWrapper.dll", EntryPoint = "getDeviceList")]
        private static extern nint getDeviceList(XRTCDeviceType deviceType, ref int listSize);
        /// <summary>
        /// Public so other code can switch devices directly; the calls in this class pass hasTips
        /// as false.
        /// </summary>
        [DllImport("XrtcWrapper.dll", EntryPoint = "setCurrentDevice")]
        public static extern int setCurrentDevice(XRTCDeviceType deviceType, string deviceId, bool hasTips = true);
        /// <summary>
        /// Returns a pointer to an ANSI device id string, read through GetDefaultDeviceId.
        /// </summary>
        [DllImport("XrtcWrapper.dll", EntryPoint = "getDefaultDevice")]
        private static extern nint getDefaultDevice(XRTCDeviceType deviceType);
        [DllImport("XrtcWrapper.dll", EntryPoint = "getCurrentDevice")]
        private static extern nint getCurrentDevice(XRTCDeviceType deviceType);
        [DllImport("XrtcWrapper.dll", EntryPoint = "setCurrentDeviceVolume")]
        public static extern int setCurrentDeviceVolume(XRTCDeviceType deviceType, uint volume);
        [DllImport("XrtcWrapper.dll", EntryPoint = "getCurrentDeviceVolume")]
        public static extern uint getCurrentDeviceVolume(XRTCDeviceType deviceType);
        [DllImport("XrtcWrapper.dll", EntryPoint = "setCurrentDeviceMute")]
        public static extern int setCurrentDeviceMute(XRTCDeviceType deviceType, bool mute);
        [DllImport("XrtcWrapper.dll", EntryPoint = "getCurrentDeviceMute")]
        public static extern bool getCurrentDeviceMute(XRTCDeviceType deviceType);
        [DllImport("XrtcWrapper.dll", EntryPoint = "startMicDeviceTest")]
        private static extern int startMicDeviceTest(uint interval);
        [DllImport("XrtcWrapper.dll", EntryPoint = "stopMicDeviceTest")]
        public static extern int stopMicDeviceTest();
        [DllImport("XrtcWrapper.dll", EntryPoint = "startSpeakerDeviceTest")]
        private static extern int startSpeakerDeviceTest(string filePath);
        [DllImport("XrtcWrapper.dll", EntryPoint = "stopSpeakerDeviceTest")]
        public static extern int stopSpeakerDeviceTest();
        [DllImport("XrtcWrapper.dll", EntryPoint = "startCameraDeviceTest")]
        private static extern int startCameraDeviceTest();
        [DllImport("XrtcWrapper.dll", EntryPoint = "stopCameraDeviceTest")]
        public static extern int stopCameraDeviceTest();
        [DllImport("XrtcWrapper.dll", EntryPoint = "startWaterMark")]
        public static extern void startWaterMark(int width, int height, nint parent);
        [DllImport("XrtcWrapper.dll", EntryPoint = "stopWaterMark")]
        public static extern void stopWaterMark();
        [DllImport("XrtcWrapper.dll", EntryPoint = "updateWaterMark")]
        public static extern void updateWaterMark(int x, int y, int width, int height);
        [DllImport("XrtcWrapper.dll", EntryPoint = "DestroyWaterMark")]
        public static extern void DestroyWaterMark();
        [DllImport("XrtcWrapper.dll", EntryPoint = "setWaterMarkContent")]
        private static extern void setWaterMarkContent(string name, string phone);
        [DllImport("XrtcWrapper.dll", EntryPoint = "recordInit")]
        private static extern void recordInit(int recordType, string userId);
        [DllImport("XrtcWrapper.dll", EntryPoint = "recordDestroy")]
        private static extern void recordDestroy();
        [DllImport("XrtcWrapper.dll", EntryPoint = "recordSetConfig")]
        private static extern void recordSetConfig(int bitrate, string roomId, string recordPath, int width, int height, int encodeType);
        /// <summary>
        /// userInfo is marshalled as an array of structs, and length is a separate argument that
        /// the native side receives as given.
        /// </summary>
        [DllImport("XrtcWrapper.dll", EntryPoint = "recordStart")]
        private static extern void recordStart(int align, XRTCUserVideoInfo[] userInfo, int length, int videoTemplate);
        [DllImport("XrtcWrapper.dll", EntryPoint = "recordUpdate")]
        private static extern void recordUpdate(int align, XRTCUserVideoInfo[] userInfo, int length, int videoTemplate);
        [DllImport("XrtcWrapper.dll", EntryPoint = "recordPause")]
        private static extern void recordPause();
        [DllImport("XrtcWrapper.dll", EntryPoint = "recordResume")]
        private static extern void recordResume();
        [DllImport("XrtcWrapper.dll", EntryPoint = "recordStop")]
        private static extern void recordStop();
        [DllImport("XrtcWrapper.dll", EntryPoint = "setWindowDisplayAffinity")]
        private static extern void setWindowDisplayAffinity(nint hwnd);
        [DllImport("XrtcWrapper.dll", EntryPoint = "showFullScreen")]
        private static extern void showFullScreen(nint hwnd);
        [DllImport("XrtcWrapper.dll", EntryPoint = "exitFullScreen")]
        private static extern void exitFullScreen(nint hwnd);
        /// <summary>
        /// role is an int chosen by GetDefaultAudioDevice: 0 for the microphone and 1 for the
        /// speaker.
        /// </summary>
        [DllImport("XrtcWrapper.dll", EntryPoint = "GetDefaultAudioDevice")]
        private static extern nint GetDefaultAudioDevice(int role);
        [DllImport("XrtcWrapper.dll", EntryPoint = "sentryValueSetbyKey")]
        private static extern void sentryValueSetbyKey(string key, string value);
        [DllImport("XrtcWrapper.dll", EntryPoint = "initSentry")]
        private static extern void initSentry(string dsn, string env);
        [DllImport("XrtcWrapper.dll", EntryPoint = "muteLocalScreenAudio")]
        private static extern void muteLocalScreenAudio(bool mute);
        [DllImport("XrtcWrapper.dll", EntryPoint = "GetWindowRect4CS")]
        public static extern void GetWindowRect4CS(nint hWnd, ref int x, ref int y, ref int width, ref int height);
        [DllImport("XrtcWrapper.dll", EntryPoint = "SetWindowPosWithTopMost4CS")]
        public static extern void SetWindowPosWithTopMost4CS(nint hWnd, int x, int y);
        [DllImport("XrtcWrapper.dll", EntryPoint = "ShowWindowWithTopMost4CS")]
        public static extern void ShowWindowWithTopMost4CS(nint hWnd);
        [DllImport("XrtcWrapper.dll", EntryPoint = "HideWindowWithTopMost4CS")]
        public static extern void HideWindowWithTopMost4CS(nint hWnd);
        [DllImport("XrtcWrapper.dll", EntryPoint = "GetSystemScaleFactor")]
        public static extern int GetSystemScaleFactor(nint hWnd);
        [DllImport("XrtcWrapper.dll", EntryPoint = "GetSystemScaleFactorForMonitor")]
        public static extern int GetSystemScaleFactorForMonitor(nint hWnd);
        [DllImport("XrtcWrapper.dll", EntryPoint = "RemoveWindowIcon")]
        public static extern int RemoveWindowIcon(nint hWnd);
        /// <summary>
        /// min, max and resizerBorderSize are forwarded as plain ints, and the two callbacks are
        /// handed over as function pointers for the native side to call.
        /// </summary>
        [DllImport("XrtcWrapper.dll", EntryPoint = "DragResize")]
        public static extern int DragResize(nint hWnd, int min, int max, int resizerBorderSize, WindowResizeCallback begin, WindowResizeCallback end);
        [DllImport("XrtcWrapper.dll", EntryPoint = "SetAdditionalWndProcToMainWindow")]
        public static extern void SetAdditionalWndProcToMainWindow(nint hWnd);
        [DllImport("XrtcWrapper.dll", EntryPoint = "IsMainWindowDraging")]
        public static extern int IsMainWindowDraging();

        /// <summary>
        /// Flag shared across threads; every get and set goes through SpeakerLockObj so each access
        /// is a single locked read or write.
        /// </summary>
        public static bool SpeakerConsistentWithSystem
        {
            get
            {
                lock (SpeakerLockObj)
                {
                    return _speakerConsistentWithSystem;
                }
            }
            set
            {
                lock (SpeakerLockObj)
                {
                    _speakerConsistentWithSystem = value;
                }
            }
        }

        public static bool MicConsistentWithSystem
        {
            get
            {
                lock (MicLockObj)
                {
                    return _micConsistentWithSystem;
                }
            }
            set
            {
                lock (MicLockObj)
                {
                    _micConsistentWithSystem = value;
                }
            }
        }

        /// <summary>
        /// Runs once before the first use of the class and fills the default settings; the camera
        /// starts at 1280x720 landscape, 20 fps, bitrate 1000 with a floor of 200 and adaptive
        /// resolution, while the screen share starts at 1920x1080, 15 fps, bitrate 2000 with a
        /// floor of 1000 and fixed resolution.
        /// </summary>
        static XRTCApi()
        {
            NetWorkQosParam.preference = XRTCVideoQosPreference.XRTCVideoQosPreferenceClear;
            NetWorkQosParam.controlMode = XRTCQosControlMode.XRTCQosControlModeServer;

            _mLocalVideoEncParam.videoResolution = XRTCVideoResolution.XRTCVideoResolution_1280_720;
            _mLocalVideoEncParam.resMode = XRTCVideoResolutionMode.XRTCVideoResolutionModeLandscape;
            _mLocalVideoEncParam.videoFps = 20u;
            _mLocalVideoEncParam.videoBitrate = 1000u;
            _mLocalVideoEncParam.minVideoBitrate = 200u;
            _mLocalVideoEncParam.enableAdjustRes = true;

            _mLocalRenderParams.rotation = XRTCVideoRotation.XRTCVideoRotation0;
            _mLocalRenderParams.fillMode = XRTCVideoFillMode.XRTCVideoFillMode_Fit;
            _mLocalRenderParams.mirrorType = XRTCVideoMirrorType.XRTCVideoMirrorType_Disable;

            _mScreenCaptureEncParam.videoResolution = XRTCVideoResolution.XRTCVideoResolution_1920_1080;
            _mScreenCaptureEncParam.resMode = XRTCVideoResolutionMode.XRTCVideoResolutionModeLandscape;
            _mScreenCaptureEncParam.videoFps = 15u;
            _mScreenCaptureEncParam.videoBitrate = 2000u;
            _mScreenCaptureEncParam.minVideoBitrate = 1000u;
            _mScreenCaptureEncParam.enableAdjustRes = false;

            // Screen capture defaults: capture the mouse, draw a highlight border of width 5 in
            // the given color, use the high-performance path, skip child windows and send the
            // border.
            _mScreenCaptureProperty.enableCaptureMouse = true;
            _mScreenCaptureProperty.enableHighLight = true;
            _mScreenCaptureProperty.enableHighPerformance = true;
            _mScreenCaptureProperty.highLightColor = 6275603;
            _mScreenCaptureProperty.highLightWidth = 5;
            _mScreenCaptureProperty.enableCaptureChildWindow = false;
            _mScreenCaptureProperty.enablesendborder = true;
        }

        /// <summary>
        /// Order matters here: the log callback is registered before the native initialize so it is
        /// in place when the engine starts, and the QoS and sub-stream encoder settings are pushed
        /// only after the native and callback layers are set up.
        /// </summary>
        public static void Initialize(XRTCLogLevel logLevel)
        {
            Log.Info($"XRTCApi initialize: {logLevel} ----------------------------- ");
            XRTCCallbackEvents.SetLogCallbackFunc();
            initialize(logLevel, "");
            killOtherProcess();
            initCarshDump();
            XRTCCallbackEvents.initialize();
            // Both values come from the defaults set in the static constructor, so the engine
            // starts with the clear-picture QoS preference under server control and the
            // screen-share encoder settings.
            SetNetworkQosParam(NetWorkQosParam);
            SetSubStreamEncoderParam(_mScreenCaptureEncParam);
        }

        /// <summary>
        /// Must be called before EnterRoom to have effect, since the flag is read only when
        /// enterRoom is invoked; the auth type and parameters are stored on XRTCCallbackEvents for
        /// its later use.
        /// </summary>
        public static void SetXrtcGatewaySignParams(XRTCCustomSignAuthType authType, Dictionary<string, string> signParams)
        {
            _mNeedCustomSignature = true;
            XRTCCallbackEvents.XrtcGatewaySignAuthType = authType;
            XRTCCallbackEvents.XrtcGatewaySignParams = signParams;
        }

        /// <summary>
        /// Replays the stored arguments of the last EnterRoom, including the same userSig and
        /// domain list; called before any EnterRoom it passes null strings and room 0.
        /// </summary>
        public static void RetryEnterRoom()
        {
            EnterRoom(serverAddress, sdkAppId, userId, userName, userSig, roomId, location, domainArray);
        }

        /// <summary>
        /// Stores the arguments for RetryEnterRoom, records a start timestamp, builds the extra
        /// JSON, hands the domain list to the engine and then enters the room; XRTCRoomInfos is
        /// updated only after the native enterRoom call returns.
        /// </summary>
        public static void EnterRoom(string serverAddress, string sdkAppId, string userId, string userName, string userSig, int roomId, string location = "unknown", string[] domainArray = null)
        {
            XRTCApi.serverAddress = serverAddress;
            XRTCApi.sdkAppId = sdkAppId;
            XRTCApi.userId = userId;
            XRTCApi.userName = userName;
            XRTCApi.userSig = userSig;
            XRTCApi.roomId = roomId;
            XRTCApi.location = location;
            XRTCApi.domainArray = domainArray;
            // Ticks are 100 ns units, so dividing by 10000 gives milliseconds; for example
            // 638,000,000,000,000,000 ticks becomes 63,800,000,000,000 ms.
            ObjCache<string, long>.SetCache("fxsdk_init_start", DateTime.Now.Ticks / 10000L);
            Log.Debug($"enterRoom: serverAddress[{serverAddress}] sdkAppId[{sdkAppId}] userId[{userId}] userName[{userName}] roomId[{roomId}] location[{location}] domainArray[{JsonExtends.ToJson<string[]>(domainArray, Formatting.None)}]");

            // The extra payload carries location plus a userData object with userName, clientType
            // 1 and joinTime, and is serialized by ToJsonToFx before being sent as a string.
            dynamic extra = new ExpandoObject();
            extra.location = location;
            extra.userData = new ExpandoObject();
            extra.userData.userName = userName;
            extra.userData.clientType = 1;
            // joinTime is raw DateTime ticks (100 ns units), unlike the millisecond value cached
            // above.
            extra.userData.joinTime = DateTime.Now.Ticks;

            // A null domain list becomes empty, so the buffer below is zero-sized and
            // setDoMainArray receives a count of 0.
            domainArray ??= Array.Empty<string>();
            // One pointer-sized slot per domain; with two domains on a 64-bit process this is 16
            // bytes, and the loop writes the string pointers at offsets 0 and 8.
            nint domainPtr = Marshal.AllocHGlobal(domainArray.Length * IntPtr.Size);
            for (int i = 0; i < domainArray.Length; i++)
            {
                // Each domain is copied into unmanaged memory as an ANSI string, and its address
                // goes into slot i of the pointer array.
                nint domainItem = Marshal.StringToHGlobalAnsi(domainArray[i]);
                Marshal.WriteIntPtr(domainPtr, i * IntPtr.Size, domainItem);
            }
            setDoMainArray(domainPtr, (uint)domainArray.Length);

            enterRoom(serverAddress, sdkAppId, userId, userSig, (uint)roomId, JsonExtends.ToJsonToFx<object>(extra), _mNeedCustomSignature, NeedDenoise);
            XRTCRoomInfos.LocalUserId = userId;
            XRTCRoomInfos.LocalUserName = userName;
            XRTCRoomInfos.RoomId = roomId;
        }

        public static void ExitRoom()
        {
            exitRoom();
        }

        /// <summary>
        /// Public entry point that reuses the last render window in _mLocalRenderView; ignore
        /// forces a full preview start even when the local video is not marked muted.
        /// </summary>
        public static void StartLocalVideo(bool ignore = false)
        {
            StartLocalVideo(_mLocalRenderView, ignore);
        }

        /// <summary>
        /// Picks a camera first: the engine's default id if it appears in the device list (compared
        /// case-insensitively), otherwise the first listed device; with no default id or no devices
        /// the current camera is left alone. Then either starts a full preview or only moves the
        /// existing one to a new window.
        /// </summary>
        private static void StartLocalVideo(nint rendView, bool ignore = false)
        {
            Log.Info($"startLocalVideo: {rendView}");
            string defaultDeviceId = GetDefaultDeviceId(XRTCDeviceType.XMediaDeviceTypeCamera);
            List<XRTCDeviceInfo> devices = GetDeviceList(XRTCDeviceType.XMediaDeviceTypeCamera);
            if (!string.IsNullOrEmpty(defaultDeviceId) && devices.Count > 0)
            {
                bool found = false;
                foreach (XRTCDeviceInfo device in devices)
                {
                    if (device.devicePID.ToLower() == defaultDeviceId.ToLower())
                    {
                        found = true;
                    }
                }
                // Example: default id "ABC" with devices "abc" and "xyz" selects "ABC"; default
                // "QQQ" with the same list falls back to "abc", the first entry.
                string deviceId = found ? defaultDeviceId : devices[0].devicePID;
                setCurrentDevice(XRTCDeviceType.XMediaDeviceTypeCamera, deviceId, false);
            }
            // A fresh start is needed when the local video is marked muted or the caller forces
            // it; encoder, render and beauty settings are reapplied because the preview is
            // starting over, and listeners are told the video is now unmuted.
            if (XRTCRoomInfos.LocalVideoMuted || ignore)
            {
                setVideoEncoderParam(_mLocalVideoEncParam);
                SetLocalRenderParams(_mLocalRenderParams);
                SetBeautyState(_mBeautyLevel > 0);
                Log.Info($"【{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}】，startLocalPreview: {rendView}");
                startLocalPreview(rendView);
                _mLocalRenderView = rendView;
                XRTCCallbackEvents.CallLocalVideoMuted(false);
                return;
            }
            // Preview is already running, so only the target window changes and the encoder and
            // render settings are left as they are.
            updateLocalView(rendView);
            _mLocalRenderView = rendView;
        }

        /// <summary>
        /// Moves the running preview to a new window and remembers it, so a later parameterless
        /// StartLocalVideo renders into this window.
        /// </summary>
        public static void UpdateLocalView(nint rendView)
        {
            Log.Info("updateLocalView: ");
            updateLocalView(rendView);
            _mLocalRenderView = rendView;
        }

        /// <summary>
        /// Stops the preview and reports the local video as muted; _mLocalRenderView keeps the old
        /// window, so a later StartLocalVideo goes back there.
        /// </summary>
        public static void StopLocalVideo()
        {
            stopLocalPreview();
            XRTCCallbackEvents.CallLocalVideoMuted(true);
        }

        /// <summary>
        /// Reverse of setVideoEncQuality: any resolution other than 1920x1080 or 1280x720 reads as
        /// 480P, so after setVideoEncQuality(VideoResolution_480P) stores 960x540 this still
        /// returns VideoResolution_480P.
        /// </summary>
        public static IEM_VideoEncQuality getVideoEncQuality()
        {
            if (_mLocalVideoEncParam.videoResolution == XRTCVideoResolution.XRTCVideoResolution_1920_1080)
            {
                return IEM_VideoEncQuality.VideoResolution_1080P;
            }
            if (_mLocalVideoEncParam.videoResolution == XRTCVideoResolution.XRTCVideoResolution_1280_720)
            {
                return IEM_VideoEncQuality.VideoResolution_720P;
            }
            return IEM_VideoEncQuality.VideoResolution_480P;
        }

        /// <summary>
        /// Rewrites resolution and bitrates in the stored camera encoder settings and sends them at
        /// once; fps, resolution mode and adaptive resolution keep their earlier values. Any value
        /// other than 1080P or 720P takes the 960x540 branch with bitrate 850 and floor 200.
        /// </summary>
        public static void setVideoEncQuality(IEM_VideoEncQuality videoEncQuality)
        {
            Log.Info($"setVideoEncQuality: {videoEncQuality}");
            if (videoEncQuality == IEM_VideoEncQuality.VideoResolution_1080P)
            {
                _mLocalVideoEncParam.videoResolution = XRTCVideoResolution.XRTCVideoResolution_1920_1080;
                _mLocalVideoEncParam.videoBitrate = 2500u;
                _mLocalVideoEncParam.minVideoBitrate = 1000u;
            }
            else if (videoEncQuality == IEM_VideoEncQuality.VideoResolution_720P)
            {
                _mLocalVideoEncParam.videoResolution = XRTCVideoResolution.XRTCVideoResolution_1280_720;
                _mLocalVideoEncParam.videoBitrate = 1000u;
                _mLocalVideoEncParam.minVideoBitrate = 200u;
            }
            else
            {
                _mLocalVideoEncParam.videoResolution = XRTCVideoResolution.XRTCVideoResolution_960_540;
                _mLocalVideoEncParam.videoBitrate = 850u;
                _mLocalVideoEncParam.minVideoBitrate = 200u;
            }
            setVideoEncoderParam(ref _mLocalVideoEncParam);
        }

        /// <summary>
        /// Logs the settings as JSON and forwards them by reference to the native export of the
        /// same name, which the extern overload above resolves to.
        /// </summary>
        private static void setVideoEncoderParam(XRTCVideoEncParam param)
        {
            Log.Info("setVideoEncoderParam: " + JsonExtends.ToJson<XRTCVideoEncParam>(param, Formatting.None));
            setVideoEncoderParam(ref param);
        }

        private static void SetNetworkQosParam(XRTCNetworkQosParam param)
        {
            Log.Info("setNetworkQosParam: " + JsonExtends.ToJson<XRTCNetworkQosParam>(param, Formatting.None));
            setNetworkQosParam(ref param);
        }

        private static void SetLocalRenderParams(XRTCRenderParams param)
        {
            Log.Info("setLocalRenderParams: " + JsonExtends.ToJson<XRTCRenderParams>(param, Formatting.None));
            setLocalRenderParams(ref param);
        }

        /// <summary>
        /// Updates the stored render params before sending them, so the mirror setting is also
        /// reapplied the next time StartLocalVideo starts a fresh preview.
        /// </summary>
        public static void SetLocalRenderMirror(bool mirror)
        {
            Log.Info($"setLocalRenderMirror: {mirror}");
            _mLocalRenderParams.mirrorType = mirror ? XRTCVideoMirrorType.XRTCVideoMirrorType_Enable : XRTCVideoMirrorType.XRTCVideoMirrorType_Disable;
            setLocalRenderParams(ref _mLocalRenderParams);
        }

        /// <summary>
        /// Reads the mirror state from GlobalMeetingInfo.MirrorState (1 means mirrored), not from
        /// _mLocalRenderParams.
        /// </summary>
        public static bool GetLocalRenderMirror()
        {
            return GlobalMeetingInfo.MirrorState == 1;
        }

        public static void SetVideoEncoderMirror(bool mirror)
        {
            setVideoEncoderMirror(mirror);
        }

        /// <summary>
        /// Logs and forwards per-user render settings; unlike the local render params, nothing is
        /// stored here for later reuse.
        /// </summary>
        public static void SetRemoteRenderParams(string userId, XRTCVideoStreamType streamType, XRTCRenderParams param)
        {
            Log.Info($"setRemoteRenderParams: {userId} {streamType} {JsonExtends.ToJson<XRTCRenderParams>(param, Formatting.None)}");
            setRemoteRenderParams(userId, streamType, ref param);
        }

        /// <summary>
        /// Listeners get the unmuted event before the native start call, and LocalAudioStarted is
        /// set after it.
        /// </summary>
        public static void StartLocalAudio()
        {
            Log.Info($"startLocalAudio:{XRTCRoomInfos.LocalAudioStarted} ");
            XRTCCallbackEvents.CallLocalAudioMuted(false);
            startLocalAudio(XRTCAudioQuality.XRTCAudioQualityDefault);
            XRTCRoomInfos.LocalAudioStarted = true;
        }

        /// <summary>
        /// onlyMute appears only in the log line; the native stopLocalAudio runs either way, and
        /// then the started flag is cleared and the muted event is raised.
        /// </summary>
        public static void StopLocalAudio(bool onlyMute)
        {
            Log.Info($"stopLocalAudio: onlyMute={onlyMute}");
            stopLocalAudio();
            XRTCRoomInfos.LocalAudioStarted = false;
            XRTCCallbackEvents.CallLocalAudioMuted(true);
        }

        public static void StopRemoteViewRender(bool onlyMute)
        {
            stopRemoteViewRender(onlyMute);
        }

        public static bool GetBeautyState()
        {
            return _mBeautyLevel > 0;
        }

        /// <summary>
        /// Turning beauty on uses level 5 for the smooth style, whiteness and ruddiness alike;
        /// turning it off sends 0 for all three.
        /// </summary>
        public static void SetBeautyState(bool switchState)
        {
            Log.Info($"setBeautyState: {switchState}");
            _mBeautyLevel = switchState ? 5 : 0;
            setBeautyStyle(XRTCBeautyStyle.XRTCBeautyStyleSmooth, (uint)_mBeautyLevel, (uint)_mBeautyLevel, (uint)_mBeautyLevel);
        }

        /// <summary>
        /// The target must be selected before the capture starts so the engine has a source;
        /// capture then runs on the sub stream with the stored screen encoder settings and no
        /// render window.
        /// </summary>
        public static void StartScreenCapture(XRTCScreenCaptureSourceType sourceType, nint sourceId)
        {
            Log.Debug($"开始屏幕共享：startScreenCapture{sourceId}");
            SelectScreenCaptureTarget(sourceType, sourceId);
            Log.Info("startScreenCapture: ");
            startScreenCapture(IntPtr.Zero, XRTCVideoStreamType.XRTCVideoStreamTypeSub, ref _mScreenCaptureEncParam);
        }

        /// <summary>
        /// Shares the same sub stream and encoder settings as StartScreenCapture, but the engine
        /// picks the source from deviceId instead of a selected target.
        /// </summary>
        public static void StartExternalInterfaceScreen(string deviceId)
        {
            Log.Info("startExternalInterfaceScreen: " + deviceId);
            startExternalInterfaceScreen(deviceId, IntPtr.Zero, XRTCVideoStreamType.XRTCVideoStreamTypeSub, ref _mScreenCaptureEncParam);
        }

        /// <summary>
        /// Walks the native array by fixed stride, copies name, type and id, and turns each
        /// non-empty BGRA thumbnail or icon into a bitmap, all before calling
        /// releaseScreenCaptureSourcesPtr, so the returned list holds only managed copies.
        /// </summary>
        public static List<ScreenCaptureSourceInfo> GetScreenCaptureSourceList(SIZE thumbSize, SIZE iconSize)
        {
            int count = 0;
            nint listPtr = getScreenCaptureSourceList(ref thumbSize, ref iconSize, ref count);
            List<ScreenCaptureSourceInfo> sources = new List<ScreenCaptureSourceInfo>();
            // Entry i sits at listPtr + i * itemSize; with a 200-byte struct the third entry
            // starts at offset 400.
            int itemSize = Marshal.SizeOf<XRTCScreenCaptureSourceInfo>();
            for (int i = 0; i < count; i++)
            {
                XRTCScreenCaptureSourceInfo nativeInfo = Marshal.PtrToStructure<XRTCScreenCaptureSourceInfo>(IntPtr.Add(listPtr, i * itemSize));
                ScreenCaptureSourceInfo info = new ScreenCaptureSourceInfo
                {
                    sourceType = nativeInfo.sourceType,
                    sourceId = nativeInfo.sourceId,
                    sourceName = nativeInfo.sourceName
                };
                // A zero length means the engine sent no image, and the thumbnail or icon is left
                // unset.
                int thumbLength = (int)nativeInfo.thumbBGRA.length;
                if (thumbLength > 0)
                {
                    byte[] thumbBytes = ObjectTools.IntPtrToByteArray(nativeInfo.thumbBGRA.buffer, thumbLength);
                    info.thumbImage = ObjectTools.ByteArrayToBitmapSource(thumbBytes, (int)nativeInfo.thumbBGRA.width, (int)nativeInfo.thumbBGRA.height);
                }
                int iconLength = (int)nativeInfo.iconBGRA.length;
                if (iconLength > 0)
                {
                    byte[] iconBytes = ObjectTools.IntPtrToByteArray(nativeInfo.iconBGRA.buffer, iconLength);
                    info.iconImage = ObjectTools.ByteArrayToBitmapSource(iconBytes, (int)nativeInfo.iconBGRA.width, (int)nativeInfo.iconBGRA.height);
                }
                sources.Add(info);
            }
            releaseScreenCaptureSourcesPtr();
            Log.Info($"getScreenCaptureSourceList: {thumbSize} {iconSize} {JsonExtends.ToJson<List<ScreenCaptureSourceInfo>>(sources, Formatting.None)}");
            return sources;
        }

        /// <summary>
        /// Only type and id are filled; every other field of the source struct stays at its default
        /// value.
        /// </summary>
        private static void SelectScreenCaptureTarget(XRTCScreenCaptureSourceType sourceType, nint sourceId)
        {
            Log.Info($"selectScreenCaptureTarget: {sourceType} {sourceId}");
            XRTCScreenCaptureSourceInfo source = default(XRTCScreenCaptureSourceInfo);
            source.sourceType = sourceType;
            source.sourceId = sourceId;
            selectScreenCaptureTarget(ref source, ref _mScreenCaptureProperty);
        }

        private static void SetSubStreamEncoderParam(XRTCVideoEncParam param)
        {
            Log.Info("setSubStreamEncoderParam: " + JsonExtends.ToJson<XRTCVideoEncParam>(param, Formatting.None));
            setSubStreamEncoderParam(ref _mScreenCaptureEncParam);
        }

        public static List<XRTCDeviceInfo> GetDeviceList(XRTCDeviceType deviceType)
        {
            int count = 0;
            nint listPtr = getDeviceList(deviceType, ref count);
            // The array stays owned by the engine (there is no release export), so each entry is
            // copied out here. A null pointer means no devices.
            return listPtr == IntPtr.Zero ? new List<XRTCDeviceInfo>() : listPtr.IntPtrToStructureList<XRTCDeviceInfo>(count);
        }

        public static XRTCDeviceInfo GetCurrentDeviceInfo(XRTCDeviceType deviceType)
        {
            nint infoPtr = getCurrentDevice(deviceType);
            // With no current device the engine returns null; index -1 tells the callers, which
            // test index >= 0, that there is none.
            return infoPtr == IntPtr.Zero ? new XRTCDeviceInfo { index = -1 } : Marshal.PtrToStructure<XRTCDeviceInfo>(infoPtr);
        }

        /// <summary>
        /// PtrToStringAnsi returns null for a null pointer, so callers can get null when the engine
        /// has no default device; StartLocalVideo treats that like an empty id.
        /// </summary>
        public static string GetDefaultDeviceId(XRTCDeviceType deviceType)
        {
            return Marshal.PtrToStringAnsi(getDefaultDevice(deviceType));
        }

        /// <summary>
        /// The 100 passed as the interval matches the 100 ms stated in the log line.
        /// </summary>
        public static int StartMicDeviceTest()
        {
            Log.Info("startMicDeviceTest: interval(100ms)");
            return startMicDeviceTest(100u);
        }

        /// <summary>
        /// The path is relative, so it is resolved against the process's current working directory.
        /// </summary>
        public static int StartSpeakerDeviceTest()
        {
            Log.Info("startSpeakerDeviceTest: filePath[test.mp3]");
            return startSpeakerDeviceTest(".\\Resources\\audio\\test.mp3");
        }

        /// <summary>
        /// Unlike StartLocalVideo, the default id is not checked against the device list and there
        /// is no fallback to the first camera.
        /// </summary>
        public static int StartCameraDeviceTest()
        {
            string deviceId = GetDefaultDeviceId(XRTCDeviceType.XMediaDeviceTypeCamera);
            setCurrentDevice(XRTCDeviceType.XMediaDeviceTypeCamera, deviceId, false);
            return startCameraDeviceTest();
        }

        /// <summary>
        /// Empty names become one space and empty phones two spaces; names over 12 characters are
        /// cut to 10 plus "..." and an explicit NUL, so a 15-character name becomes 14 characters,
        /// while a 12-character name is left as is.
        /// </summary>
        public static void SetWaterMarkContent(string name, string phone)
        {
            name = string.IsNullOrEmpty(name) ? " " : name;
            phone = string.IsNullOrEmpty(phone) ? "  " : phone;
            if (name.Length > 12)
            {
                name = string.Concat(name.AsSpan(0, 10), "...\0");
            }
            setWaterMarkContent(name, phone);
        }

        /// <summary>
        /// The recording methods below are direct pass-throughs to the native recorder exports,
        /// with no state kept in this class.
        /// </summary>
        public static void RecordInit(int recordType, string userId)
        {
            recordInit(recordType, userId);
        }

        public static void RecordDestroy()
        {
            recordDestroy();
        }

        public static void RecordSetConfig(int bitrate, string roomId, string recordPath, int width, int height, int encodeType)
        {
            recordSetConfig(bitrate, roomId, recordPath, width, height, encodeType);
        }

        /// <summary>
        /// length is forwarded as given and is not checked against userInfo.Length here.
        /// </summary>
        public static void RecordStart(int align, XRTCUserVideoInfo[] userInfo, int length, int videoTemplate)
        {
            recordStart(align, userInfo, length, videoTemplate);
        }

        public static void RecordUpdate(int align, XRTCUserVideoInfo[] userInfo, int length, int videoTemplate)
        {
            recordUpdate(align, userInfo, length, videoTemplate);
        }

        public static void RecordPause()
        {
            recordPause();
        }

        public static void RecordResume()
        {
            recordResume();
        }

        public static void RecordStop()
        {
            recordStop();
        }

        /// <summary>
        /// The window helpers below pass the handle straight to the native exports without any
        /// checks.
        /// </summary>
        public static void SetWindowDisplayAffinity(nint hwnd)
        {
            setWindowDisplayAffinity(hwnd);
        }

        public static void ShowFullScreen(nint hwnd)
        {
            showFullScreen(hwnd);
        }

        public static void ExitFullScreen(nint hwnd)
        {
            exitFullScreen(hwnd);
        }

        /// <summary>
        /// Maps the device type to the native role, 0 for the microphone and 1 for the speaker; any
        /// other type returns an empty string without calling the engine.
        /// </summary>
        public static string GetDefaultAudioDevice(XRTCDeviceType type)
        {
            int role;
            if (type == XRTCDeviceType.XMediaDeviceTypeMic)
            {
                role = 0;
            }
            else if (type == XRTCDeviceType.XMediaDeviceTypeSpeaker)
            {
                role = 1;
            }
            else
            {
                return "";
            }
            return Marshal.PtrToStringAnsi(GetDefaultAudioDevice(role));
        }

        /// <summary>
        /// The dsn falls back to an empty string when extension, winCpp or dsn is null; the
        /// account, meeting and pmi values are set by key before initSentry is called.
        /// </summary>
        public static void InitSentry(RpcParam rpcParam, string env)
        {
            string dsn = rpcParam.@extension?.winCpp?.dsn ?? "";
            sentryValueSetbyKey("id", rpcParam.accountId);
            sentryValueSetbyKey("meetingId", rpcParam.meetingId);
            sentryValueSetbyKey("pmi", rpcParam.pmi);
            initSentry(dsn, env);
        }

        /// <summary>
        /// Direct pass-through to muteLocalScreenAudio.
        /// </summary>
        public static void MuteLocalScreenAudio(bool mute)
        {
            muteLocalScreenAudio(mute);
        }
    }
}
