/*
 * Bridges the native XrtcWrapper library to the application. initialize registers managed
 * callbacks through P/Invoke. Each callback either runs inline on the native thread or is queued
 * onto one of four named action pools, then updates room state, dialogs and tips before raising
 * the matching public static event. Static fields hold the state these callbacks share: connection
 * flags and the retry count used by Reconnect, the current speaking user and per-user volumes,
 * debounce timers for camera and mic errors, and a one-minute reconnect timer. Raw local audio
 * frames also pass through a Disruptor ring buffer, whose two handlers batch them for Speex
 * encoding and can append them to a local file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Threading;
using Disruptor;
using Disruptor.Dsl;
using lansaTor.Common.Utils;
using lansaTor.Controllers;
using lansaTor.IData;
using lansaTor.Models;
using lansaTor.TipsModule;
using lansaTor.Utils;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace lansaTor.XrtcWrapper
{
    /// <summary>
    /// Every member is static, so there is one set of callback state per process. Subscribers
    /// attach to the public events below and are called on whichever thread raises them: a pool
    /// worker for queued callbacks, or the native callback thread for the ones handled inline, such
    /// as video frames and test volumes.
    /// </summary>
    public static class XRTCCallbackEvents
    {
        /// <summary>
        /// Logger for this class's own messages. It is separate from WrapperLog, which receives
        /// native wrapper info lines, and Log4Sdk, which receives the native SDK's log stream, so
        /// the three can be routed independently.
        /// </summary>
        private static readonly ILog Log = log4net.LogManager.GetLogger("XRTCAPI");

        public static event OnEnterRoomEventHandler OnEnterRoom;
        public static event OnExitRoomEventHandler OnExitRoom;
        public static event OnRemoteUserEnterRoomEventHandlerExt OnRemoteUserEnterRoom;
        public static event OnRemoteUserLeaveRoomEventHandler OnRemoteUserLeaveRoom;
        public static event OnLocalVideoMutedEventHandler OnLocalVideoMuted;

        /// <summary>
        /// Called by other code after it changes local camera state. It keeps three views in step:
        /// the local state flag, the local user's entry in XRTCRoomInfos, and subscribers.
        /// muteState true means video is off, so both stores receive the negated value.
        /// </summary>
        internal static void CallLocalVideoMuted(bool muteState)
        {
            LocalStateManagement.GetInstance().IsCameraOpen = !muteState;
            XRTCRoomInfos.UpdateVideoAvailable(XRTCRoomInfos.LocalUserId, !muteState);
            OnLocalVideoMuted?.Invoke(muteState);
        }

        public static event OnLocalVideoStartErrorEventHandler OnLocalVideoStartError;
        public static event OnLocalVideoRenderErrorEventHandler OnLocalVideoRenderError;
        public static event OnLocalAudioMutedEventHandler OnLocalAudioMuted;

        /// <summary>
        /// Mirrors CallLocalVideoMuted for the microphone. On mute it also clears any speaking
        /// indicator held by the local user, so the UI stops showing them as the active speaker.
        /// </summary>
        internal static void CallLocalAudioMuted(bool muteState)
        {
            LocalStateManagement.GetInstance().IsMicOpen = !muteState;
            XRTCRoomInfos.UpdateAudioAvailable(XRTCRoomInfos.LocalUserId, !muteState);
            OnLocalAudioMuted?.Invoke(muteState);
            if (muteState)
            {
                // Resetting the cached local volume makes onUserVoiceVolume see any later non-zero
                // reading as a change and report it again after unmute.
                _mLocalUserVoiceVolume = 0;
                if (_mSpeakingUser == XRTCRoomInfos.LocalUserId)
                {
                    _mSpeakingUser = "";
                    OnSpeakingUserChange?.Invoke("");
                }
            }
        }

        public static event OnLocalAudioStartErrorEventHandler OnLocalAudioStartError;
        public static event OnUserVideoAvailableEventHandler OnUserVideoAvailable;
        public static event OnUserAudioAvailableEventHandler OnUserAudioAvailable;
        public static event OnFirstVideoFrameEventHandler OnFirstVideoFrame;
        public static event OnTestVideoFrameEventHandler OnTestVideoFrame;
        public static event OnFirstAudioFrameEventHandler OnFirstAudioFrame;
        public static event OnSendFirstLocalVideoFrameEventHandler OnSendFirstLocalVideoFrame;
        public static event OnSendFirstLocalAudioFrameEventHandler OnSendFirstLocalAudioFrame;
        public static event OnOpenSettingDialogEventHander OnOpenSettingDialog;
        public static event OnDevicePermissionDeniedEventHander OnDevicePermissionDenied;

        /// <summary>
        /// Public entry point so code outside this class can raise OnDevicePermissionDenied, for
        /// example to show or hide a permission banner for the given device type.
        /// </summary>
        public static void OnDevicePermissionDeniedEvent(XRTCDeviceType type, bool isVisible)
        {
            OnDevicePermissionDenied?.Invoke(type, isVisible);
        }

        public static event OnLocalNetworkQualityEventHandler OnLocalNetworkQuality;
        public static event OnConnectionLostEventHandler OnConnectionLost;
        public static event OnTryToReconnectEventHandler OnTryToReconnect;
        public static event OnConnectionRecoveryEventHandler OnConnectionRecovery;
        public static event OnRemoteUserVoiceVolumeEventHandler OnRemoteUserVoiceVolume;
        public static event OnLocalUserVoiceVolumeEventHandler OnLocalUserVoiceVolume;
        public static event OnSpeakingUserChangeEventHandler OnSpeakingUserChange;
        public static event OnDeviceChangeEventHandler OnDeviceChange;
        public static event Action<XRTCDeviceType, int> OnDeviceUpdate;
        public static event Action<uint> OnTestMicVolumeUpdate;
        public static event Action<uint> OnTestSpeakerVolumeUpdate;
        public static event OnSystemDefaultDeviceChangedEventHandler OnSystemDefaultDeviceChange;
        public static event OnScreenCaptureCoveredEventHandler OnScreenCaptureCovered;
        public static event OnScreenCaptureStartedEventHandler OnScreenCaptureStarted;
        public static event OnScreenCapturePausedEventHandler OnScreenCapturePaused;
        public static event OnScreenCaptureResumedEventHandler OnScreenCaptureResumed;
        public static event OnScreenCaptureStopedEventHandler OnScreenCaptureStoped;
        public static event OnRemoteScreenCapturePausedEventHandler OnRemoteScreenCapturePaused;
        public static event OnRemoteScreenCaptureResumedEventHandler OnRemoteScreenCaptureResumed;
        public static event OnLocalVideoFrameCallbackEventHandlerExt OnLocalVideoFrameCallback;
        public static event OnLocalAudioFrameCallbackEventHandlerExt OnLocalAudioFrameCallback;
        public static event OnRemoteVideoFrameCallbackEventHandlerExt OnRemoteVideoFrameCallback;
        public static event OnRemoteAudioFrameCallbackEventHandlerExt OnRemoteAudioFrameCallback;

        /// <summary>
        /// One shared render setting applied to every remote stream when its first frame arrives in
        /// onFirstVideoFrame: no rotation, fit fill mode, mirroring disabled. The static
        /// constructor fills it in before any callback can run.
        /// </summary>
        private static readonly XRTCRenderParams RemoteRenderParams = new XRTCRenderParams();

        #region 通话回调线程池
        /// <summary>
        /// Separate pools let audio, video and device work queue independently, so a burst of audio
        /// frames does not wait behind general room and network callbacks, and the reverse.
        /// </summary>
        private static readonly QueuedActionPool CommonEventInvokeThreadPool =
            new QueuedActionPool("CommonEventInvokeThreadPool");

        private static readonly QueuedActionPool AudioInvokeThreadPool = new QueuedActionPool("AudioInvokeThreadPool");
        private static readonly QueuedActionPool VideoInvokeThreadPool = new QueuedActionPool("VideoInvokeThreadPool");
        private static readonly QueuedActionPool DeviceInvokeThreadPool = new QueuedActionPool("DeviceInvokeThreadPool");

        /// <summary>
        /// Queues an action on the general callback pool. Exceptions are caught and logged inside
        /// the queued wrapper, so a failing subscriber never propagates an exception into the pool
        /// or back toward the native caller. Most native callbacks go through here.
        /// </summary>
        private static void InvokeAsync(Action todo)
        {
            CommonEventInvokeThreadPool.QueueWorkItem(
                new Action(() =>
                {
                    try
                    {
                        todo.Invoke();
                    }
                    catch (Exception e)
                    {
                        Log.Error("系统回调发生未处理的异常", e);
                    }
                }), true);
        }

        /// <summary>
        /// Same wrapping as InvokeAsync, but on the audio pool. Local audio frame delivery and the
        /// first-audio-frame notification use it.
        /// </summary>
        private static void InvokeAudioSync(Action todo)
        {
            AudioInvokeThreadPool.QueueWorkItem(
                new Action(() =>
                {
                    try
                    {
                        todo.Invoke();
                    }
                    catch (Exception e)
                    {
                        Log.Error("音频回调发生未处理的异常", e);
                    }
                }), true);
        }

        /// <summary>
        /// Public video-pool counterpart of InvokeAsync, so other classes can queue video-related
        /// work with the same catch-and-log behaviour.
        /// </summary>
        public static void InvokeVideoSync(Action todo)
        {
            VideoInvokeThreadPool.QueueWorkItem(
                new Action(() =>
                {
                    try
                    {
                        todo.Invoke();
                    }
                    catch (Exception e)
                    {
                        Log.Error("视频回调发生未处理的异常", e);
                    }
                }), true);
        }

        /// <summary>
        /// Public device-pool counterpart, used for device work that should not run on the general
        /// callback pool.
        /// </summary>
        public static void InvokeDeviceSync(Action todo)
        {
            DeviceInvokeThreadPool.QueueWorkItem(
                new Action(() =>
                {
                    try
                    {
                        todo.Invoke();
                    }
                    catch (Exception e)
                    {
                        Log.Error("异步处理设备相关发生未处理的异常", e);
                    }
                }), true);
        }

        #endregion

        /// <summary>
        /// Each set* import below hands a managed delegate to the native library as a function
        /// pointer. The delegates passed in are the static fields further down, which stay
        /// referenced, so the garbage collector cannot reclaim them while native code may still
        /// call them.
        /// </summary>
        [DllImport("XrtcWrapper.dll", EntryPoint = "setLogCallbackFunc")]
        private static extern void setLogCallbackFunc(LogCallbackEventHandler logCallback);

        [DllImport("XrtcWrapper.dll", EntryPoint = "setOnErrorFunc")]
        private static extern void setOnErrorFunc(OnErrorEventHandler onError);

        [DllImport("XrtcWrapper.dll", EntryPoint = "setOnWarningFunc")]
        private static extern void setOnWarningFunc(OnWarningEventHandler onWarning);

        [DllImport("XrtcWrapper.dll", EntryPoint = "setOnEnterRoomFunc")]
        private static extern void setOnEnterRoomFunc(OnEnterRoomEventHandler onEnterRoom);

        [DllImport("XrtcWrapper.dll", EntryPoint = "setOnExitRoomFunc")]
        private static extern void setOnExitRoomFunc(OnExitRoomEventHandler onExitRoom);

        [DllImport("XrtcWrapper.dll", EntryPoint = "setOnRemoteUserEnterRoomFunc")]
        private static extern void setOnRemoteUserEnterRoomFunc(OnRemoteUserEnterRoomEventHandler onRemoteUserEnterRoomFunc);

        [DllImport("XrtcWrapper.dll", EntryPoint = "setOnRemoteUserLeaveRoomFunc")]
        private static extern void setOnRemoteUserLeaveRoomFunc(OnRemoteUserLeaveRoomEventHandler onRemoteUserLeaveRoomFunc);

        /// <summary>
        /// Takes a user id plus a delegate; passing null as the delegate is how
        /// stopRemoteVideoFrameCallback unregisters frame delivery for that id.
        /// </summary>
        [DllImport("XrtcWrapper.dll", EntryPoint = "setOnRemoteVideoFrameCallbackFunc")]
        private static extern void setOnRemoteVideoFrameCallbackFunc(string userid,
            OnRemoteVideoFrameCallbackEventHandler onRemoteVideoFrameCallbackFunc, XRTCVideoPixelFormat pixelFormat);

        [DllImport("XrtcWrapper.dll", EntryPoint = "setOnUserVideoAvailableFunc")]
        private static extern void setOnUserVideoAvailableFunc(OnUserVideoAvailableEventHandler onUserVideoAvailableFunc);

        [DllImport("XrtcWrapper.dll", EntryPoint = "setOnUserSubStreamAvailableFunc")]
        private static extern void setOnUserSubStreamAvailableFunc(OnUserSubStreamAvailableEventHandler onUserSubStreamAvailableFunc);

        [DllImport("XrtcWrapper.dll", EntryPoint = "setOnUserAudioAvailableFunc")]
        private static extern void setOnUserAudioAvailableFunc(OnUserAudioAvailableEventHandler onUserAudioAvailableFunc);

        [DllImport("XrtcWrapper.dll", EntryPoint = "setOnFirstVideoFrameFunc")]
        private static extern void setOnFirstVideoFrameFunc(OnFirstVideoFrameEventHandler onFirstVideoFrame);

        [DllImport("XrtcWrapper.dll", EntryPoint = "setOnFirstAudioFrameFunc")]
        private static extern void setOnFirstAudioFrameFunc(OnFirstAudioFrameEventHandler onFirstAudioFrame);

        [DllImport("XrtcWrapper.dll", EntryPoint = "setOnSendFirstLocalVideoFrameFunc")]
        private static extern void setOnSendFirstLocalVideoFrameFunc(OnSendFirstLocalVideoFrameEventHandler onSendFirstLocalVideoFrame);

        [DllImport("XrtcWrapper.dll", EntryPoint = "setOnSendFirstLocalAudioFrameFunc")]
        private static extern void setOnSendFirstLocalAudioFrameFunc(OnSendFirstLocalAudioFrameEventHandler onSendFirstLocalAudioFrame);

        [DllImport("XrtcWrapper.dll", EntryPoint = "setOnNetworkQualityFunc")]
        private static extern void setOnNetworkQualityFunc(OnNetworkQualityEventHandler onNetworkQuality);

        [DllImport("XrtcWrapper.dll", EntryPoint = "setOnStatisticsFunc")]
        private static extern void setOnStatisticsFunc(OnStatisticsEventHandler onStatistics);

        [DllImport("XrtcWrapper.dll", EntryPoint = "setOnConnectionLostFunc")]
        private static extern void setOnConnectionLostFunc(OnConnectionLostEventHandler onConnectionLost);

        [DllImport("XrtcWrapper.dll", EntryPoint = "setOnTryToReconnectFunc")]
        private static extern void setOnTryToReconnectFunc(OnTryToReconnectEventHandler onTryToReconnect);

        [DllImport("XrtcWrapper.dll", EntryPoint = "setOnConnectionRecoveryFunc")]
        private static extern void setOnConnectionRecoveryFunc(OnConnectionRecoveryEventHandler onConnectionRecovery);

        [DllImport("XrtcWrapper.dll", EntryPoint = "setOnUserVoiceVolumeFunc")]
        private static extern void setOnUserVoiceVolumeFunc(OnUserVoiceVolumeEventHandler func);

        [DllImport("XrtcWrapper.dll", EntryPoint = "setOnDeviceChangeFunc")]
        private static extern void setOnDeviceChangeFunc(OnDeviceChangeEventHandler onDeviceChange);

        [DllImport("XrtcWrapper.dll", EntryPoint = "setSystemDefaultDeviceChangedFunc")]
        private static extern void setSystemDefaultDeviceChangedFunc(
            OnSystemDefaultDeviceChangedEventHandler onSystemDefaultDeviceChanged);

        [DllImport("XrtcWrapper.dll", EntryPoint = "setOnTestMicVolumeFunc")]
        private static extern void setOnTestMicVolumeFunc(OnTestMicVolumeEventHandler onTestMicVolume);

        [DllImport("XrtcWrapper.dll", EntryPoint = "setOnTestSpeakerVolumeFunc")]
        private static extern void setOnTestSpeakerVolumeFunc(OnTestSpeakerVolumeEventHandler OnTestSpeakerVolume);

        [DllImport("XrtcWrapper.dll", EntryPoint = "setOnScreenCaptureCoveredFunc")]
        private static extern void setOnScreenCaptureCoveredFunc(OnScreenCaptureCoveredEventHandler onScreenCaptureCovered);

        [DllImport("XrtcWrapper.dll", EntryPoint = "setOnScreenCaptureStartedFunc")]
        private static extern void setOnScreenCaptureStartedFunc(OnScreenCaptureStartedEventHandler onScreenCaptureStarted);

        [DllImport("XrtcWrapper.dll", EntryPoint = "setOnScreenCapturePausedFunc")]
        private static extern void setOnScreenCapturePausedFunc(OnScreenCapturePausedEventHandler onScreenCapturePaused);

        [DllImport("XrtcWrapper.dll", EntryPoint = "setOnScreenCaptureResumedFunc")]
        private static extern void setOnScreenCaptureResumedFunc(OnScreenCaptureResumedEventHandler onScreenCaptureResumed);

        [DllImport("XrtcWrapper.dll", EntryPoint = "setOnScreenCaptureStopedFunc")]
        private static extern void setOnScreenCaptureStopedFunc(OnScreenCaptureStopedEventHandler onScreenCaptureStoped);

        [DllImport("XrtcWrapper.dll", EntryPoint = "setOnRemoteScreenCapturePausedFunc")]
        private static extern void setOnRemoteScreenCapturePausedFunc(
            OnRemoteScreenCapturePausedEventHandler onRemoteScreenCapturePaused);

        [DllImport("XrtcWrapper.dll", EntryPoint = "setOnRemoteScreenCaptureResumedFunc")]
        private static extern void setOnRemoteScreenCaptureResumedFunc(
            OnRemoteScreenCaptureResumedEventHandler onRemoteScreenCaptureResumed);

        [DllImport("XrtcWrapper.dll", EntryPoint = "setOnLocalVideoFrameCallbackFunc")]
        private static extern void setOnLocalVideoFrameCallbackFunc(OnLocalVideoFrameCallbackEventHandler
            onLocalVideoFrameCallback, XRTCVideoPixelFormat pixelFormat);

        [DllImport("XrtcWrapper.dll", EntryPoint = "setOnCameraTestVideoFrameCallbackWrapper")]
        private static extern void setOnCameraTestVideoFrameCallbackWrapper(
            OnCameraTestVideoFrameCallbackEventHandler onCameraTestVideoFrame);

        /// <summary>
        /// Registers the processed local audio callback together with the requested frame format.
        /// The last flag asks for Speex-encoded data to be passed alongside each frame.
        /// </summary>
        [DllImport("XrtcWrapper.dll", EntryPoint = "setOnLocalAudioFrameCallbackFunc")]
        private static extern void setOnLocalAudioFrameCallbackFunc(OnLocalAudioFrameCallbackEventHandler
            onLocalAudioFrameCallback, XRTCAudioFrameCallbackParam param, bool callbackSpeexEncData);

        [DllImport("XrtcWrapper.dll", EntryPoint = "setGetCustomSignatureConfigLengthFunc")]
        private static extern void setGetCustomSignatureConfigLengthFunc(
            GetCustomSignatureConfigLengthEventHandler onGetCustomSignatureConfigLength);

        [DllImport("XrtcWrapper.dll", EntryPoint = "setGetCustomSignatureConfigContentFunc")]
        private static extern void setGetCustomSignatureConfigContentFunc(
            GetCustomSignatureConfigContentEventHandler onGetCustomSignatureConfigContent);

        [DllImport("XrtcWrapper.dll", EntryPoint = "setLogInfoFunc")]
        private static extern void setLogInfoFunc(OnLogInfoEventHandler logInfoFunc);

        [DllImport("XrtcWrapper.dll", EntryPoint = "setOnDefaultDeviceChangeWrapperFunc")]
        private static extern void setOnDefaultDeviceChangeWrapperFunc(OnDefaultDeviceChangeEventHandler defaultDeviceChangeFunc);

        /// <summary>
        /// The "origin" local audio callback feeds the Disruptor pipeline in
        /// OnOriginLocalAudioFrameCallback, separately from the processed callback above.
        /// </summary>
        [DllImport("XrtcWrapper.dll", EntryPoint = "setOnOriginLocalAudioFrameCallbackWrapperFunc")]
        private static extern void setOnOriginLocalAudioFrameCallbackWrapperFunc(
            OnOriginLocalAudioFrameCallbackEventHandler onOriginLocalAudioFrameCallback);

        [DllImport("XrtcWrapper.dll", EntryPoint = "setOnFault")]
        private static extern void setOnFault(OnFaultEventHandler onFaultWrapper);

        /// <summary>
        /// Counts failed enter-room attempts that the user chose to retry. Reconnect compares it
        /// with a limit of 2 before the first successful entry and 3 after one;
        /// onConnectionRecovery resets it to 0.
        /// </summary>
        private static int _retryEnterRoomCount;

        private static readonly string SdkRtcUrl = "https://xrtc-gateway.example";
        /// <summary>
        /// True after a successful enter-room or connection recovery, false after a connection
        /// loss. TimerCallback checks it when the one-minute timer fires to decide whether to give
        /// up and show the failure dialogs.
        /// </summary>
        private static bool _isFxConnected;
        /// <summary>
        /// True until the first successful onEnterRoom. It picks the failure texts and retry limits
        /// in Reconnect and whether the retry path calls XRTCApi.RetryEnterRoom.
        /// </summary>
        private static bool _isFirstConnected = true;

        /// <summary>
        /// Each delegate is stored in a static field, not passed as a method group directly, so the
        /// instance handed to native code stays reachable for the whole process. A temporary
        /// delegate could be collected and leave native code calling freed memory.
        /// </summary>
        private static LogCallbackEventHandler _logCallbackFunc = onLogCallback;
        private static OnErrorEventHandler _onErrorFunc = onError;
        private static OnWarningEventHandler _onWarningFunc = onWarning;
        private static OnEnterRoomEventHandler _onEnterRoomFunc = onEnterRoom;
        private static OnExitRoomEventHandler _onExitRoomFunc = onExitRoom;
        private static OnRemoteUserEnterRoomEventHandler _onRemoteUserEnterRoomFunc = onRemoteUserEnterRoom;
        private static OnRemoteUserLeaveRoomEventHandler _onRemoteUserLeaveRoomFunc = onRemoteUserLeaveRoom;
        private static OnUserVideoAvailableEventHandler _onUserVideoAvailableFunc = onUserVideoAvailable;
        private static OnUserSubStreamAvailableEventHandler _onUserSubStreamAvailableFunc = onUserSubStreamAvailable;
        private static OnUserAudioAvailableEventHandler _onUserAudioAvailableFunc = onUserAudioAvailable;
        private static OnFirstVideoFrameEventHandler _onFirstVideoFrameFunc = onFirstVideoFrame;
        private static OnFirstAudioFrameEventHandler _onFirstAudioFrameFunc = onFirstAudioFrame;
        private static OnSendFirstLocalVideoFrameEventHandler _onSendFirstLocalVideoFrameFunc = onSendFirstLocalVideoFrame;
        private static OnSendFirstLocalAudioFrameEventHandler _onSendFirstLocalAudioFrameFunc = onSendFirstLocalAudioFrame;
        private static OnNetworkQualityEventHandler _onNetworkQualityFunc = onNetworkQuality;
        private static OnStatisticsEventHandler _onStatisticsFunc = onStatistics;
        private static OnConnectionLostEventHandler _onConnectionLostFunc = onConnectionLost;
        private static OnTryToReconnectEventHandler _onTryToReconnectFunc = onTryToReconnect;
        private static OnConnectionRecoveryEventHandler _onConnectionRecoveryFunc = onConnectionRecovery;
        private static OnUserVoiceVolumeEventHandler _onUserVoiceVolumeFunc = onUserVoiceVolume;
        private static OnDeviceChangeEventHandler _onDeviceChangeFunc = onDeviceChange;
        private static OnSystemDefaultDeviceChangedEventHandler _onSystemDefaultDeviceChangedFunc = OnSystemDefaultDeviceChanged;
        private static OnScreenCaptureCoveredEventHandler _onScreenCaptureCoveredFunc = onScreenCaptureCovered;
        private static OnScreenCaptureStartedEventHandler _onScreenCaptureStartedFunc = onScreenCaptureStarted;
        private static OnScreenCapturePausedEventHandler _onScreenCapturePausedFunc = onScreenCapturePaused;
        private static OnScreenCaptureResumedEventHandler _onScreenCaptureResumedFunc = onScreenCaptureResumed;
        private static OnScreenCaptureStopedEventHandler _onScreenCaptureStopedFunc = onScreenCaptureStoped;
        private static OnRemoteScreenCapturePausedEventHandler _onRemoteScreenCapturePausedFunc = onRemoteScreenCapturePaused;
        private static OnRemoteScreenCaptureResumedEventHandler _onRemoteScreenCaptureResumedFunc = onRemoteScreenCaptureResumed;
        private static OnLocalVideoFrameCallbackEventHandler _onLocalVideoFrameCallbackFunc = onLocalVideoFrameCallback;
        private static OnLocalAudioFrameCallbackEventHandler _onLocalAudioFrameCallbackFunc = onLocalAudioFrameCallback;
        private static OnOriginLocalAudioFrameCallbackEventHandler _onOriginLocalAudioFrameCallback = OnOriginLocalAudioFrameCallback;
        private static OnCameraTestVideoFrameCallbackEventHandler _onCameraTestVideoFrameCallbackFunc = onCamreaTestVideoFrameCallback;
        private static OnRemoteVideoFrameCallbackEventHandler _onRemoteVideoFrameCallbackFunc = onRemoteVideoFrameCallback;
        private static GetCustomSignatureConfigLengthEventHandler _getCustomSignatureConfigLengthFunc = onGetCustomSignatureConfigLength;
        private static GetCustomSignatureConfigContentEventHandler _getCustomSignatureConfigContentFunc = onGetCustomSignatureConfigContent;
        private static OnLogInfoEventHandler _onLogInfoEvnetFunc = OnLogInfoFunc;
        private static OnDefaultDeviceChangeEventHandler _onDefaultDeviceChangeFunc = OnDefaultDeviceChangeFunc;
        private static OnFaultEventHandler _onFaultFunc = OnFault;
        private static OnTestSpeakerVolumeEventHandler _onTestSpeakerVolumeFunc = TestSpeakerVolume;
        private static OnTestMicVolumeEventHandler _onTestMicVolumeEventHandler = TestMicVolume;

        /// <summary>
        /// Guards the one-time wiring of the camera and mic debounce timers on the first onError
        /// call.
        /// </summary>
        private static bool _isInit = true;

        /// <summary>
        /// Latest camera or mic error awaiting a dialog. Permission errors take priority over other
        /// device errors until the debounce timer fires and resets the cache to ERR_NULL.
        /// </summary>
        private static XRTCLiteAVError MicErrorCache = XRTCLiteAVError.ERR_NULL;
        private static XRTCLiteAVError CameraErrorCache = XRTCLiteAVError.ERR_NULL;
        private static readonly object lockObj = new object();

        /// <summary>
        /// One-shot 500 ms timers. onError restarts them on every device error, so a burst of
        /// errors produces a single dialog about 500 ms after the last one.
        /// </summary>
        private static readonly System.Timers.Timer timeCamera = new System.Timers.Timer();
        private static readonly System.Timers.Timer timeMic = new System.Timers.Timer();

        /// <summary>
        /// Runs before the first use of the class, so RemoteRenderParams is filled before any
        /// native callback can apply it.
        /// </summary>
        static XRTCCallbackEvents()
        {
            RemoteRenderParams.rotation = XRTCVideoRotation.XRTCVideoRotation0;
            RemoteRenderParams.fillMode = XRTCVideoFillMode.XRTCVideoFillMode_Fit;
            RemoteRenderParams.mirrorType = XRTCVideoMirrorType.XRTCVideoMirrorType_Disable;
        }

        /// <summary>
        /// Must run once before native callbacks are expected. The two enable*VideoFrameCallback
        /// calls only queue their registration on the general pool, so they may finish after the
        /// direct registrations that follow; every other callback is registered synchronously.
        /// </summary>
        internal static void initialize()
        {
            Log.Info("XRTCCallback initialize ----------------------------- ");
            // 16 kHz, mono, 16-bit PCM gives 32,000 bytes per second, so a 320-byte chunk is 160
            // samples, or 10 ms. The final true asks for Speex-encoded data alongside each frame.
            EnableLocalAudioFrameCallback(true, new XRTCAudioFrameCallbackParam
            {
                audioFormat = XRTCAudioFrameFormat.XRTCAudioFrameFormatPCM,
                sampleRate = 16000,
                channel = 1,
                bitDepth = 16
            }, true);
            enableLocalVideoFrameCallback(true, XRTCVideoPixelFormat.XRTCVideoPixelFormat_BGRA32);
            enableRemoteVideoFrameCallback(true, XRTCVideoPixelFormat.XRTCVideoPixelFormat_BGRA32);
            setLogCallbackFunc(_logCallbackFunc);
            setOnErrorFunc(_onErrorFunc);
            setOnWarningFunc(_onWarningFunc);
            setOnEnterRoomFunc(_onEnterRoomFunc);
            setOnExitRoomFunc(_onExitRoomFunc);
            setOnRemoteUserEnterRoomFunc(_onRemoteUserEnterRoomFunc);
            setOnRemoteUserLeaveRoomFunc(_onRemoteUserLeaveRoomFunc);
            setOnUserVideoAvailableFunc(_onUserVideoAvailableFunc);
            setOnUserSubStreamAvailableFunc(_onUserSubStreamAvailableFunc);
            setOnUserAudioAvailableFunc(_onUserAudioAvailableFunc);
            setOnFirstVideoFrameFunc(_onFirstVideoFrameFunc);
            setOnFirstAudioFrameFunc(_onFirstAudioFrameFunc);
            setOnSendFirstLocalVideoFrameFunc(_onSendFirstLocalVideoFrameFunc);
            setOnSendFirstLocalAudioFrameFunc(_onSendFirstLocalAudioFrameFunc);
            setOnNetworkQualityFunc(_onNetworkQualityFunc);
            setOnStatisticsFunc(_onStatisticsFunc);
            setOnConnectionLostFunc(_onConnectionLostFunc);
            setOnTryToReconnectFunc(_onTryToReconnectFunc);
            setOnConnectionRecoveryFunc(_onConnectionRecoveryFunc);
            setOnUserVoiceVolumeFunc(_onUserVoiceVolumeFunc);
            setOnDeviceChangeFunc(_onDeviceChangeFunc);
            setSystemDefaultDeviceChangedFunc(_onSystemDefaultDeviceChangedFunc);
            setOnScreenCaptureCoveredFunc(_onScreenCaptureCoveredFunc);
            setOnScreenCaptureStartedFunc(_onScreenCaptureStartedFunc);
            setOnScreenCapturePausedFunc(_onScreenCapturePausedFunc);
            setOnScreenCaptureResumedFunc(_onScreenCaptureResumedFunc);
            setOnScreenCaptureStopedFunc(_onScreenCaptureStopedFunc);
            setOnRemoteScreenCapturePausedFunc(_onRemoteScreenCapturePausedFunc);
            setOnRemoteScreenCaptureResumedFunc(_onRemoteScreenCaptureResumedFunc);
            setGetCustomSignatureConfigLengthFunc(_getCustomSignatureConfigLengthFunc);
            setGetCustomSignatureConfigContentFunc(_getCustomSignatureConfigContentFunc);
            setLogInfoFunc(_onLogInfoEvnetFunc);
            setOnDefaultDeviceChangeWrapperFunc(_onDefaultDeviceChangeFunc);
            setOnCameraTestVideoFrameCallbackWrapper(_onCameraTestVideoFrameCallbackFunc);
            setOnFault(_onFaultFunc);
            setOnTestSpeakerVolumeFunc(_onTestSpeakerVolumeFunc);
            setOnTestMicVolumeFunc(_onTestMicVolumeEventHandler);
        }

        /// <summary>
        /// Re-registers only the native log callback, for use without repeating the whole
        /// initialize sequence.
        /// </summary>
        public static void SetLogCallbackFunc()
        {
            setLogCallbackFunc(_logCallbackFunc);
        }

        /// <summary>
        /// Fires on a pool thread about 500 ms after the last camera error. A permission error
        /// flags the camera as denied and offers to open the system privacy page for the webcam.
        /// Any other cached error names the current camera and offers the settings dialog, page 0.
        /// All UI work is posted to the WPF dispatcher because dialogs must be created on the UI
        /// thread.
        /// </summary>
        private static void OnTimedCameraEvent(Object sender, ElapsedEventArgs e)
        {
            if (CameraErrorCache == XRTCLiteAVError.ERR_CAMERA_NOT_AUTHORIZED)
            {
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    OnDevicePermissionDenied?.Invoke(XRTCDeviceType.XMediaDeviceTypeCamera, true);
                    DeviceErrorList.CameraError = true;
                    var tipDialogCamera = new DeviceErrorDialog // 弹框
                    {
                        Owner = MainWindow.Instance()
                    };
                    tipDialogCamera.Init("讯飞会议需要访问摄像头权限", "请在系统“设置-隐私”中，为讯飞会议启用摄像头权限并重启应用", "前往设置", () =>
                    {
                        try
                        {
                            WinHelper.StartCMDCommand("start ms-settings:privacy-webcam");
                        }
                        catch (Exception e)
                        {
                            Log.Error("打开失败" + e);
                        }

                        tipDialogCamera.Close();
                    });

                    // The dialog is centred on the main window only while that window is visible;
                    // otherwise it is centred on the screen.
                    tipDialogCamera.WindowStartupLocation = MainWindow.Instance().IsVisible ? WindowStartupLocation.CenterOwner : //判断父窗体显示状态
                        WindowStartupLocation.CenterScreen; //加载，屏幕中心
                    tipDialogCamera.ShowDialog();
                });
            }
            else
            {
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    var tipDialogCamera = new DeviceErrorDialog // 弹框
                    {
                        Owner = MainWindow.Instance()
                    };
                    var info = XRTCApi.GetCurrentDeviceInfo(XRTCDeviceType.XMediaDeviceTypeCamera);
                    tipDialogCamera.Init("开启视频失败",
                        "当前摄像头" + info.deviceName + "异常，请选择其他可用摄像头或检查设备连接。",
                        false, () =>
                        {
                            OnOpenSettingDialog?.Invoke(0);
                        });
                    tipDialogCamera.WindowStartupLocation = MainWindow.Instance().IsVisible ? WindowStartupLocation.CenterOwner : //判断父窗体显示状态
                        WindowStartupLocation.CenterScreen; //加载，屏幕中心
                    tipDialogCamera.ShowDialog();
                });
            }

            // Clearing the cache lets a new burst of errors start a fresh priority decision.
            CameraErrorCache = XRTCLiteAVError.ERR_NULL;
        }

        /// <summary>
        /// Microphone counterpart of OnTimedCameraEvent. A permission error offers the system
        /// microphone privacy page; any other cached error offers the settings dialog, page 2.
        /// </summary>
        private static void OnTimedMicEvent(Object sender, ElapsedEventArgs e)
        {
            if (MicErrorCache == XRTCLiteAVError.ERR_MIC_NOT_AUTHORIZED)
            {
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    OnDevicePermissionDenied?.Invoke(XRTCDeviceType.XMediaDeviceTypeMic, true);
                    DeviceErrorList.MicroPhoneError = true;
                    var tipDialogMic = new DeviceErrorDialog // 弹框
                    {
                        Owner = MainWindow.Instance()
                    };
                    tipDialogMic.Init("讯飞会议需要访问麦克风权限", "请在系统“设置-隐私”中，为讯飞会议启用麦克风权限并重启应用", "前往设置", () =>
                    {
                        try
                        {
                            WinHelper.StartCMDCommand("start ms-settings:privacy-microphone");
                        }
                        catch (Exception e)
                        {
                            Log.Debug(e + "打开失败");
                        }
                    });
                    tipDialogMic.WindowStartupLocation = MainWindow.Instance().IsVisible ? WindowStartupLocation.CenterOwner : //判断父窗体显示状态
                        WindowStartupLocation.CenterScreen; //加载，屏幕中心
                    tipDialogMic.ShowDialog();
                });
            }
            else
            {
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    var tipDialogMic = new DeviceErrorDialog // 弹框
                    {
                        Owner = MainWindow.Instance()
                    };
                    tipDialogMic.Init("麦克风异常", "系统检测到当前麦克风异常，请选择其他可用麦克风", "选择麦克风", () =>
                    {
                        OnOpenSettingDialog?.Invoke(2);
                    });
                    tipDialogMic.WindowStartupLocation = MainWindow.Instance().IsVisible ? WindowStartupLocation.CenterOwner : //判断父窗体显示状态
                        WindowStartupLocation.CenterScreen; //加载，屏幕中心
                    tipDialogMic.ShowDialog();
                });
            }

            MicErrorCache = XRTCLiteAVError.ERR_NULL;
        }

        /// <summary>
        /// Entry point for native error codes. It runs on the native callback thread and does only
        /// quick work inline (caching, timer restarts, one tip). The rest is queued with
        /// InvokeAsync: retry dialogs for room and server errors, stopping the failed device,
        /// falling back to another mic or speaker, and screen-share failure notices.
        /// </summary>
        private static void onError(XRTCLiteAVError errCode, string errMsg, IntPtr extraInfo)
        {
            Log.Error($"onError: {errCode} {errMsg}");

            // The lock makes the Elapsed subscription happen once even if two errors arrive
            // together. Without the _isInit flag, each error would add another handler, and one
            // timer tick would show several dialogs.
            if (_isInit)
            {
                lock (lockObj) //锁
                {
                    timeCamera.Elapsed += OnTimedCameraEvent;
                    timeCamera.AutoReset = false; //是否重复执行
                    timeCamera.Interval = 500;

                    timeMic.Elapsed += OnTimedMicEvent;
                    timeMic.AutoReset = false; //是否重复执行
                    timeMic.Interval = 500;

                    _isInit = false;
                }
            }

            // Room, credential and server errors all lead to Reconnect, which decides between a
            // retry dialog and a final failure dialog based on the retry count.
            switch (errCode)
            {
                case XRTCLiteAVError.ERR_SERVER_INFO_SERVICE_SUSPENDED:
                case XRTCLiteAVError.ERR_USER_PASSWORD_INVALID:
                case XRTCLiteAVError.ERR_USER_IS_FULL:
                case XRTCLiteAVError.ERR_USER_KEY_INVALID:
                case XRTCLiteAVError.ERR_USER_INVALID:
                case XRTCLiteAVError.ERR_ROOM_REQUEST_TOKEN_TIMEOUT:
                case XRTCLiteAVError.ERR_ROOM_REQUEST_ENTER_ROOM_TIMEOUT:
                case XRTCLiteAVError.ERR_ROOM_ENTER_FAIL:
                case XRTCLiteAVError.ERR_ROOM_ALREADY_EXIST:
                case XRTCLiteAVError.ERR_ROOM_INVALID:
                    InvokeAsync(Reconnect);
                    break;

                case XRTCLiteAVError.ERR_CAMERA_OCCUPY:
                case XRTCLiteAVError.ERR_CAMERA_SET_PARAM_FAIL:
                case XRTCLiteAVError.ERR_CAMERA_NOT_AUTHORIZED:
                case XRTCLiteAVError.ERR_CAMERA_START_FAIL:
                    // Priority rule: NOT_AUTHORIZED always wins, and other camera errors only
                    // overwrite a non-permission value. For example, OCCUPY, then NOT_AUTHORIZED,
                    // then START_FAIL within 500 ms leaves NOT_AUTHORIZED cached, so the
                    // permission dialog is shown.
                    if (errCode == XRTCLiteAVError.ERR_CAMERA_NOT_AUTHORIZED)
                    {
                        CameraErrorCache = errCode;
                    }
                    else
                    {
                        if (CameraErrorCache != XRTCLiteAVError.ERR_CAMERA_NOT_AUTHORIZED)
                        {
                            CameraErrorCache = errCode;
                        }
                    }

                    // Stop then Start restarts the 500 ms countdown; this debounces the dialog.
                    timeCamera.Stop();
                    timeCamera.Start();

                    // Local video is stopped so the engine does not keep a failed capture open,
                    // and subscribers are told why.
                    InvokeAsync(() =>
                    {
                        XRTCApi.StopLocalVideo();
                        OnLocalVideoStartError?.Invoke(errCode, errMsg);
                    });
                    break;
                case XRTCLiteAVError.ERR_MIC_OCCUPY:
                case XRTCLiteAVError.ERR_MIC_SET_PARAM_FAIL:
                case XRTCLiteAVError.ERR_MIC_NOT_AUTHORIZED:
                case XRTCLiteAVError.ERR_MIC_START_FAIL:
                    // For the mic, both NOT_AUTHORIZED and SET_PARAM_FAIL are sticky against
                    // OCCUPY and START_FAIL. NOT_AUTHORIZED can still replace SET_PARAM_FAIL,
                    // because it is assigned unconditionally.
                    if (errCode == XRTCLiteAVError.ERR_MIC_NOT_AUTHORIZED)
                    {
                        MicErrorCache = errCode;
                    }
                    else
                    {
                        if (MicErrorCache != XRTCLiteAVError.ERR_MIC_NOT_AUTHORIZED &&
                            MicErrorCache != XRTCLiteAVError.ERR_MIC_SET_PARAM_FAIL)
                        {
                            MicErrorCache = errCode;
                        }
                    }

                    timeMic.Stop();
                    timeMic.Start();

                    InvokeAsync(() =>
                    {
                        // Stops local audio and tells subscribers the start failed, mirroring the
                        // camera path.
                        XRTCApi.StopLocalAudio(true);
                        OnLocalAudioStartError?.Invoke(errCode, errMsg);
                    });
                    break;
                // The saved preferred mic is read from the registry. If it is unset, or no listed
                // device's PID matches it (case-insensitive), the engine falls back to the system
                // default through DelaySetSystemDevice. Otherwise the saved mic is selected again.
                case XRTCLiteAVError.ERR_MIC_NOT_FOUND:
                    InvokeAsync(() =>
                    {
                        string micUID = RegistryHelper.ReadValue("device\\", "default_mic", "");
                        if (string.IsNullOrEmpty(micUID))
                        {
                            DelaySetSystemDevice(XRTCDeviceState.XRTCDeviceUnknown, XRTCDeviceType.XMediaDeviceTypeMic,
                                "");
                        }
                        else
                        {
                            var micList = XRTCApi.GetDeviceList(XRTCDeviceType.XMediaDeviceTypeMic);
                            bool flagMicChanged = false;
                            foreach (var micInfo in micList)
                            {
                                if (!string.IsNullOrEmpty(micUID) && micUID.ToLower() == micInfo.devicePID.ToLower())
                                {
                                    flagMicChanged = true;
                                    XRTCApi.setCurrentDevice(XRTCDeviceType.XMediaDeviceTypeMic, micUID, true);
                                    break;
                                }
                            }

                            // 当未找到已知的麦克风设备时 设置为系统默认设备
                            if (!flagMicChanged)
                            {
                                DelaySetSystemDevice(XRTCDeviceState.XRTCDeviceUnknown,
                                    XRTCDeviceType.XMediaDeviceTypeMic, "");
                            }
                        }
                    });
                    break;
                // Only reports the failure when no speaker devices are listed at all; a start
                // failure with devices present produces no tip here.
                case XRTCLiteAVError.ERR_SPEAKER_START_FAIL:
                    InvokeAsync(() =>
                    {
                        var speakerList = XRTCApi.GetDeviceList(XRTCDeviceType.XMediaDeviceTypeSpeaker);
                        if (speakerList == null || speakerList.Count == 0)
                        {
                            InternalEvents.TriggerMainWindowTopTipChanged(
                                "无可用扬声器设备", (int)ChangeType.Add, (int)TipType.NormalWithTime);
                        }
                    });
                    break;
                // Same fallback as the mic-not-found case, using the saved default_speaker
                // registry value.
                case XRTCLiteAVError.ERR_SPEAKER_NOT_FOUND:
                    InvokeAsync(() =>
                    {
                        string speakerUID = RegistryHelper.ReadValue("device\\", "default_speaker", "");
                        if (string.IsNullOrEmpty(speakerUID))
                        {
                            DelaySetSystemDevice(XRTCDeviceState.XRTCDeviceUnknown,
                                XRTCDeviceType.XMediaDeviceTypeSpeaker, "");
                        }
                        else
                        {
                            var speakerList = XRTCApi.GetDeviceList(XRTCDeviceType.XMediaDeviceTypeSpeaker);
                            bool flagSpeakerChanged = false;
                            foreach (var speakerInfo in speakerList)
                            {
                                if (!string.IsNullOrEmpty(speakerUID) && speakerUID.ToLower() == speakerInfo.devicePID.ToLower())
                                {
                                    Log.Warn("切换设备" + speakerInfo.deviceName + ":" +  speakerUID);
                                    flagSpeakerChanged = true;
                                    XRTCApi.setCurrentDevice(XRTCDeviceType.XMediaDeviceTypeSpeaker, speakerUID, true);
                                    break;
                                }
                            }

                            // 当未找到已知的扬声器设备时 设置为系统默认设备
                            if (!flagSpeakerChanged)
                            {
                                DelaySetSystemDevice(XRTCDeviceState.XRTCDeviceUnknown,
                                    XRTCDeviceType.XMediaDeviceTypeSpeaker, "");
                            }
                        }
                    });
                    break;
                // The warning is logged and the screen-share failure notice is raised from the
                // pool, not the native thread.
                case XRTCLiteAVError.ERR_SCREEN_CAPTURE_START_FAIL:
                    InvokeAsync(() =>
                    {
                        Log.Warn($"开启共享失败：{errCode}，{errMsg}");
                        MessageEvents.OnNotifyScreenCaptureFailed();
                    });
                    break;

                case XRTCLiteAVError.ERR_SERVER_ADDRESS_INVALID:
                    InvokeAsync(Reconnect);
                    break;

                // LocalVideoRenderError queues again itself, so the event reaches subscribers
                // after two trips through the general pool.
                case XRTCLiteAVError.ERR_LOCAL_CAMERA_VIDEO_RENDER_OPERATION_FAILED:
                    InvokeAsync(LocalVideoRenderError);
                    break;

                // The muted-speaker tip is shown at most once per process, because
                // firstSpeakerMuteTips is never set back to true.
                case XRTCLiteAVError.ERR_SPEAKER_MUTED:
                    if (firstSpeakerMuteTips)
                    {
                        firstSpeakerMuteTips = false;
                        InternalEvents.TriggerMainWindowTopTipChanged(
                            "检测到操作系统已静音，建议调高系统扬声器音量", (int)ChangeType.Add, (int)TipType.NormalWithTime);
                    }
                    break;
            }
        }

        /// <summary>
        /// Decides what happens after a failed enter-room or an error that needs a new connection.
        /// Past the retry limit, it shows the final failure dialog, whose only action notifies the
        /// host of the failed join, closes the websocket and closes the main window. Below the
        /// limit, it clears the meeting content and shows a retry dialog. Retrying bumps the count
        /// and rebuilds the connection.
        /// </summary>
        private static void Reconnect()
        {
            Log.Info($"不再重连飞讯，第{_retryEnterRoomCount}次入会失败，是否入会成功过{!_isFirstConnected}");
            // && binds tighter than ||, so the limit is 2 failed retries before any successful
            // entry and 3 after one. Trace for a first join: fail with count 0, retry, count 1;
            // fail, retry, count 2; the next failure reaches the final dialog.
            if (_isFirstConnected && _retryEnterRoomCount >= 2 || !_isFirstConnected && _retryEnterRoomCount >= 3)
            {
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    if (TopTipsDialog.GetInstance().Contains("网络异常，正在连接…"))
                    {
                        TopTipsDialog.GetInstance().RemoveTips("网络异常，正在连接…");
                    }

                    var enterRoomFailDialog2 = EnterRoomFailDialog2.GetInstance();
                    enterRoomFailDialog2.SetTips("网络异常，请稍后重试");
                    enterRoomFailDialog2.Owner = MainWindow.Instance();
                    enterRoomFailDialog2.Topmost = true;
                    enterRoomFailDialog2.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    enterRoomFailDialog2.ShowDialog(() =>
                    {
                        RtcMessageController.NotifyElectronJoinMeetingFail();
                        RtcMessageController.IsClosing = true;
                        RtcMessageController.CloseWebsocketClient(false);
                        InternalEvents.TriggerMainWindowClose(ErrorCode.LeaveEnterRoomFail, false);
                    });
                });
            }
            else
            {
                // Below the limit the meeting view is cleared first, so the room UI is not left
                // showing stale content behind the retry dialog.
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    MainWindow.Instance().MainContent.Content = null;
                    if (TopTipsDialog.GetInstance().Contains("网络异常，正在连接…"))
                    {
                        TopTipsDialog.GetInstance().RemoveTips("网络异常，正在连接…");
                    }

                    var tips = "";
                    var tipsMain = "";
                    // The wording depends on whether the user was ever in the room: a first failed
                    // entry gets a join-failed message, a drop after being connected gets a
                    // network message.
                    if (_isFirstConnected)
                    {
                        tips = "进入会议失败";
                        tipsMain = "网络异常，请稍后重试";
                    }
                    else
                    {
                        tips = "网络异常";
                        tipsMain = "请先检查网络设置，再尝试重新入会";
                    }

                    if (RtcConnectFailDialog.instance != null && RtcConnectFailDialog.instance.Visibility == Visibility.Visible)
                    {
                        RtcConnectFailDialog.instance.Hide();
                    }

                    var enterRoomFailDialog = EnterRoomFailDialog.GetInstance();
                    // The button reads as "rejoin" only for the first retry after having been
                    // connected; every other case reads as "retry".
                    enterRoomFailDialog.SetRightButton(!_isFirstConnected && _retryEnterRoomCount == 0 ? "重新入会" : "重试");
                    enterRoomFailDialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    enterRoomFailDialog.Topmost = true;
                    // The first callback is the retry action and the second is the cancel action.
                    // Cancel ends the session the same way as the final failure dialog.
                    enterRoomFailDialog.ShowDialog(tips, tipsMain, () =>
                    {
                        _retryEnterRoomCount++;
                        // Clearing the speaking user before reconnecting stops the participant
                        // panel from showing a stale speaker after rejoining.
                        _mSpeakingUser = ""; /*参会人面板重置说话状态，否则退出后再次进入参会人面板会显示上次退出前的状态。*/
                        OnSpeakingUserChange?.Invoke("");
                        RtcMessageController.CloseWebsocketClient(true);
                        MainWindow.Instance().ReConnectMeeting(); // 重新建连
                        // Stop then Start restarts the one-minute timer. If the retry has not
                        // connected by the time it fires, TimerCallback calls Reconnect again.
                        Stop();
                        Start();
                        // RetryEnterRoom is only called before the first successful entry; after
                        // one, the rebuilt connection from ReConnectMeeting is used instead.
                        if (_isFirstConnected)
                        {
                            XRTCApi.RetryEnterRoom();
                        }
                    }, () =>
                    {
                        RtcMessageController.NotifyElectronJoinMeetingFail();
                        RtcMessageController.IsClosing = true;
                        RtcMessageController.CloseWebsocketClient(false);
                        InternalEvents.TriggerMainWindowClose(ErrorCode.LeaveEnterRoomFail, false);
                    });
                });
            }
        }

        /// <summary>
        /// Builds the gateway signature from the date, host and authorization entries in
        /// rpcParam.fxRtcInfo, matched by exact key. A missing key produces a null value in
        /// signParams. The signature is set as a query-type custom sign before entering the room,
        /// because the native side asks for it through the custom-signature callbacks during entry.
        /// </summary>
        private static void ReConnectXRtc(RpcParam rpcParam, int roomId, string userId, string userName)
        {
            Log.Debug("ReConnectXRtc sdkRtcUrl:" + SdkRtcUrl);

            // Constructing the Uri throws if SdkRtcUrl is malformed, before any sign parameters
            // are set.
            var uri = new Uri(SdkRtcUrl);
            _ = uri.Host;
            var date = rpcParam.fxRtcInfo.FirstOrDefault(item => item.key == "date")?.value;
            var hostSign = rpcParam.fxRtcInfo.FirstOrDefault(item => item.key == "host")?.value;
            var authorization = rpcParam.fxRtcInfo.FirstOrDefault(item => item.key == "authorization")?.value;

            var signParams = new Dictionary<string, string>
            {
                {"host", hostSign},
                {"date", date},
                {"authorization", authorization}
            };
            // Setting the sign params goes through XrtcGatewaySignParams here, which marks the
            // cached sign JSON for regeneration.
            XRTCApi.SetXrtcGatewaySignParams(XRTCCustomSignAuthType.XRTCCustomSignAuthTypeQuery, signParams);
            XRTCApi.EnterRoom(SdkRtcUrl, rpcParam.sdkAppId, userId, userName, authorization, roomId,
                "unknown", null);
        }

        /// <summary>
        /// Warnings are only logged; no state changes or events follow.
        /// </summary>
        private static void onWarning(XRTCLiteAVWarning warningCode, string warningMsg, IntPtr extraInfo)
        {
            Log.Error($"onWarning: {warningCode} {warningMsg}");
        }

        /// <summary>
        /// Result below zero is a failed entry and goes to Reconnect. Zero or above marks the
        /// session connected, hides any failure dialogs and the reconnecting tip, records the local
        /// user and raises OnEnterRoom.
        /// </summary>
        private static void onEnterRoom(int result)
        {
            // DateTime ticks are 100 ns, so dividing by 10,000 stores milliseconds. For example,
            // 638,000,000,000,000,000 ticks store 63,800,000,000,000 ms.
            ObjCache<string, long>.SetCache("fxsdk_init_end", DateTime.Now.Ticks / 10000); // 记录飞讯初始化结束时间
            InvokeAsync(() =>
            {
                Log.Info("onEnterRoom: " + result);
                if (result < 0)
                {
                    Reconnect();
                }
                else
                {
                    // Clearing these flags ends the connecting phase: later connection losses run
                    // the full ConnectionLost path, and later failures use the post-connection
                    // retry limit of 3.
                    _isMeetingConnecting = false;
                    _isFirstConnected = false;
                    _isFxConnected = true;
                    Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        if (EnterRoomFailDialog.instance != null && EnterRoomFailDialog.instance.IsVisible)
                        {
                            EnterRoomFailDialog.instance.Hide();
                        }
                        if (EnterRoomFailDialog2.instance != null && EnterRoomFailDialog2.instance.IsVisible)
                        {
                            EnterRoomFailDialog2.instance.Hide();
                        }
                        if (TopTipsDialog.GetInstance().Contains("网络异常，正在连接…"))
                        {
                            TopTipsDialog.GetInstance().RemoveTips("网络异常，正在连接…");
                        }
                    });

                    // The local user is added to the room info store with the local icon colour
                    // and the current time, so the participant list includes them.
                    XRTCRoomInfos.AddOrUpdateXUserInfo(new XUserInfo()
                    {
                        userId = XRTCRoomInfos.LocalUserId,
                        userName = XRTCRoomInfos.LocalUserName,
                        iconColor = HeadColorUtil.GetUserIconColor(true),
                        joinTime = DateTime.Now
                    });
                    OnEnterRoom?.Invoke(result);
                }
            });
        }

        /// <summary>
        /// Resets the persisted meeting state to 0 and clears every cached user before subscribers
        /// hear of the exit, so handlers see an empty room.
        /// </summary>
        private static void onExitRoom(int reason)
        {
            InvokeAsync(() =>
            {
                Log.Info("onExitRoom: " + reason);
                LocalDatabase.Setting.Write(LocalDatabase.Setting.SettingKey.MEETING_STATE, 0);
                XRTCRoomInfos.RemoveAllXUserInfo();
                OnExitRoom?.Invoke(reason);
            });
        }

        /// <summary>
        /// A single reusable instance: each remote join clears and refills it, then hands the same
        /// object to the room info store and to subscribers.
        /// </summary>
        private static XUserInfo _xUserInfo = new XUserInfo();

        /// <summary>
        /// userData is copied into a managed string on the native thread before queueing, so the
        /// queued work never reads the native buffer. The rest runs on the general pool.
        /// </summary>
        private static void onRemoteUserEnterRoom(string userId, IntPtr userData, uint userDataLen)
        {
            var userIdLocal = userId;
            string uData = null;
            unsafe
            {
                // userDataLen is used as a count of 16-bit characters: the buffer is read as
                // UTF-16 chars, and a length of 0 leaves uData null.
                if (userDataLen > 0)
                {
                    uData = new string((char*)userData.ToPointer(), 0, (int)userDataLen);
                }
            }

            InvokeAsync(() =>
            {
                Log.Info("onRemoteUserEnterRoom: " + userIdLocal + " " + uData);
                _xUserInfo.Clear();
                _xUserInfo.userId = userIdLocal;
                _xUserInfo.iconColor = HeadColorUtil.GetUserIconColor(userIdLocal);
                if (uData != null)
                {
                    // The user data is parsed as a JSON object, and only a top-level userName
                    // property is used. Parse exceptions are caught and logged by InvokeAsync,
                    // which also skips the join event for that user.
                    JObject obj = JObject.Parse(uData);
                    if (obj.IsPropertyExist("userName"))
                        _xUserInfo.userName = (string)obj["userName"];
                }

                _xUserInfo.joinTime = DateTime.Now;
                // Without a userName in the data, the user id becomes the display name.
                _xUserInfo.userName ??= userIdLocal;
                XRTCRoomInfos.AddOrUpdateXUserInfo(_xUserInfo);

                OnRemoteUserEnterRoom?.Invoke(userIdLocal, _xUserInfo);
            });
        }

        /// <summary>
        /// Removes the user, notifies subscribers and clears the speaking indicator if it belonged
        /// to the leaving user.
        /// </summary>
        private static void onRemoteUserLeaveRoom(string userId, int reason)
        {
            InvokeAsync(() =>
            {
                Log.Info("onRemoteUserLeaveRoom: " + userId + " " + reason);
                // A leave notice carrying the local account id is ignored, so the local user is
                // never removed from their own room list by this path.
                if (GlobalMeetingInfo.LocalAccountId == userId)
                {
                    Log.Info("onRemoteUserLeaveRoom: 远端离会的消息里收到自己离会的消息，不做处理");
                    return;
                }

                XRTCRoomInfos.RemoveXUserInfo(userId);
                OnRemoteUserLeaveRoom?.Invoke(userId, reason);
                if (_mSpeakingUser == userId)
                {
                    _mSpeakingUser = "";
                    OnSpeakingUserChange?.Invoke("");
                }
            });
        }

        /// <summary>
        /// Updates the stored video flag before subscribers run, so handlers that query
        /// XRTCRoomInfos see the new value.
        /// </summary>
        private static void onUserVideoAvailable(string userId, bool available)
        {
            InvokeAsync(() =>
            {
                Log.Info("onUserVideoAvailable: " + userId + " " + available);

                XRTCRoomInfos.UpdateVideoAvailable(userId, available);
                OnUserVideoAvailable?.Invoke(userId, available);
            });
        }

        /// <summary>
        /// Substream availability tracks a remote user's screen share. The sharing state is first
        /// reset with both flags false, then the sharing flag is set to the new availability.
        /// </summary>
        private static void onUserSubStreamAvailable(string userId, bool available)
        {
            InvokeAsync(() =>
            {
                Log.Info("onUserSubStreamAvailable: " + userId + " " + available);
                XRTCRoomInfos.UpdateSubStreamAvailable(userId, available);
                GlobalMeetingInfo.Meeting.SetAttendeeSharingState(userId, false, false);
                GlobalMeetingInfo.Meeting.SetAttendeeSharing(userId, available);
            });
        }

        /// <summary>
        /// Also clears the speaking indicator when the current speaker's audio goes away, so a
        /// muted user does not stay highlighted.
        /// </summary>
        private static void onUserAudioAvailable(string userId, XRTCAudioType audioType, bool available)
        {
            InvokeAsync(() =>
            {
                Log.Info("onUserAudioAvailable: " + userId + " " + available);

                XRTCRoomInfos.UpdateAudioAvailable(userId, available);
                OnUserAudioAvailable?.Invoke(userId, audioType, available);
                if (!available && _mSpeakingUser == userId)
                {
                    _mSpeakingUser = "";
                    OnSpeakingUserChange?.Invoke("");
                }
            });
        }

        /// <summary>
        /// An empty userId means the local stream. Remote frames get the shared render params
        /// before subscribers are told; local frames are handled in the else branch. Subscriber
        /// calls go through InvokeMeetingSync rather than directly from the pool.
        /// </summary>
        private static void onFirstVideoFrame(string userId, XRTCVideoStreamType streamType, int width, int height)
        {
            Log.Debug($"【{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")}】，onFirstVideoFrame: {userId} {streamType} {width} {height}");
            InvokeAsync(() =>
            {
                Log.Info("onFirstVideoFrame: " + userId + " " + streamType + " " + width + " " + height);
                if (!String.IsNullOrEmpty(userId))
                {
                    XRTCApi.SetRemoteRenderParams(userId, streamType, RemoteRenderParams);
                    GlobalMeetingInfo.Meeting.InvokeMeetingSync(() =>
                    {
                        OnFirstVideoFrame?.Invoke(userId, streamType, width, height);
                    });
                }
                else
                {
                    // Local substream (screen share) first frames are ignored; only the main
                    // camera stream is reported.
                    if (streamType != XRTCVideoStreamType.XRTCVideoStreamTypeSub)
                    {
                        // A frame can arrive after the camera was closed. In that case it is
                        // dropped so the attendee is not marked as having the camera on.
                        if (!LocalStateManagement.GetInstance().IsCameraOpen)
                        {
                            Log.Info("onFirstVideoFrame: 已经关闭摄像头了");
                            return;
                        }

                        // The first local camera frame proves the camera works, so the
                        // permission-denied banner and the camera error flag are cleared.
                        GlobalMeetingInfo.Meeting.SetAttendeeOpenCamera(GlobalMeetingInfo.LocalAccountId, true);
                        OnDevicePermissionDenied?.Invoke(XRTCDeviceType.XMediaDeviceTypeCamera, false);
                        DeviceErrorList.CameraError = false;
                        GlobalMeetingInfo.Meeting.InvokeMeetingSync(() =>
                        {
                            OnFirstVideoFrame?.Invoke(GlobalMeetingInfo.LocalAccountId, streamType, width, height);
                        });
                    }
                }
            });
        }

        /// <summary>
        /// Only logged. The public OnFirstAudioFrame event is not raised from here.
        /// </summary>
        private static void onFirstAudioFrame(string userId, XRTCAudioType audioType)
        {
            InvokeAsync(() =>
            {
                Log.Info("onFirstAudioFrame: " + userId);
            });
        }

        /// <summary>
        /// Only logged; OnSendFirstLocalVideoFrame is not raised from here.
        /// </summary>
        private static void onSendFirstLocalVideoFrame(XRTCVideoStreamType streamType)
        {
            InvokeAsync(() =>
            {
                Log.Info("onSendFirstLocalVideoFrame: " + streamType);
            });
        }

        /// <summary>
        /// The first sent audio frame shows the current mic works. Its PID, lowercased, is removed
        /// from the device error list inline on the native thread, and the permission banner is
        /// cleared on the audio pool.
        /// </summary>
        private static void onSendFirstLocalAudioFrame()
        {
            XRTCDeviceInfo defaultMic = XRTCApi.GetCurrentDeviceInfo(XRTCDeviceType.XMediaDeviceTypeMic);
            // index >= 0 means a current mic was found; the error list holds lowercase PIDs, hence
            // the ToLower on both check and removal.
            if (defaultMic.index >= 0 && DeviceErrorList.ErrorList.Contains(defaultMic.devicePID.ToLower()))
            {
                DeviceErrorList.ErrorList.Remove(defaultMic.devicePID.ToLower());
            }

            InvokeAudioSync(() =>
            {
                Log.Info("onSendFirstLocalAudioFrame: ");
                OnSendFirstLocalAudioFrame?.Invoke();
                OnDevicePermissionDenied?.Invoke(XRTCDeviceType.XMediaDeviceTypeMic, false);
                DeviceErrorList.MicroPhoneError = false;
            });
        }

        /// <summary>
        /// Raises OnLocalVideoRenderError from the general pool.
        /// </summary>
        private static void LocalVideoRenderError()
        {
            InvokeAsync(() =>
            {
                Log.Info("LocalVideoRenderError: ");
                OnLocalVideoRenderError?.Invoke();
            });
        }

        /// <summary>
        /// Averages only the positive samples and maps the average to the nearest quality level
        /// within 0.5. For example, [1, 2, 2, 0] keeps [1, 2, 2], averages 1.667, and returns Good.
        /// No positive samples give 0, and an average between 4.5 and 5.5 gives Unknown, since
        /// there is no level 5.
        /// </summary>
        private static XRTCQuality CalculateOverallQuality(List<int> qualityValues)
        {
            var validValues = qualityValues.FindAll(i => i > 0);
            double averageOfList = validValues.Count > 0 ? validValues.Average() : 0;

            // Ranges are checked in order, so a boundary value such as exactly 1.5 matches
            // Excellent before Good.
            if (Math.Abs(averageOfList - 1) <= 0.5)
                return XRTCQuality.XRTCQuality_Excellent;
            if (Math.Abs(averageOfList - 2) <= 0.5)
                return XRTCQuality.XRTCQuality_Good;
            if (Math.Abs(averageOfList - 3) <= 0.5)
                return XRTCQuality.XRTCQuality_Poor;
            if (Math.Abs(averageOfList - 4) <= 0.5)
                return XRTCQuality.XRTCQuality_Bad;
            if (Math.Abs(averageOfList - 6) <= 0.5)
                return XRTCQuality.XRTCQuality_Down;
            return XRTCQuality.XRTCQuality_Unknown;
        }

        /// <summary>
        /// Population standard deviation over all samples, zeros included. For example, [1, 3] has
        /// mean 2 and returns sqrt((1 + 1) / 2) = 1. The only caller passes 150 samples.
        /// </summary>
        private static double CalculateFluctuation(IReadOnlyCollection<int> qualityValues)
        {
            var mean = qualityValues.Count > 0 ? qualityValues.Average() : 0;
            return Math.Sqrt(qualityValues.Sum(val => Math.Pow(val - mean, 2)) / qualityValues.Count);
        }

        /// <summary>
        /// Last level sent to OnLocalNetworkQuality: 3 for good or excellent, 2 poor, 1 bad, -1
        /// down, 0 anything else. The event fires only when this changes.
        /// </summary>
        private static int m_localNetworkQuality = 0;
        /// <summary>
        /// Collects raw quality values until 150 are present, then they are summarised in the log
        /// and cleared.
        /// </summary>
        private static readonly Queue<int> NetworkStatistics = new Queue<int>();

        /// <summary>
        /// Saturating counter from 0 to 4 that smooths poor-network reports. Poor-or-worse samples
        /// raise it and better samples lower it, so the tip only appears and disappears after
        /// several samples in a row.
        /// </summary>
        private static int _poorCount = 0;
        private static bool isShowNetPoorTips = false;
        private static bool needProcessLost = true;
        /// <summary>
        /// Resets the poor-network smoothing on the general pool, so it does not race with
        /// onNetworkQuality updating the same fields there.
        /// </summary>
        public static void ReSetPoorTips()
        {
            InvokeAsync(() =>
            {
                _poorCount = 0;
                isShowNetPoorTips = false;
            });
        }

        /// <summary>
        /// Every local quality sample is uploaded, drives the poor-network tip, is collected for
        /// periodic statistics, and, when its mapped level changes, is sent to
        /// OnLocalNetworkQuality. Remote quality data is not read.
        /// </summary>
        private static void onNetworkQuality(XRTCQualityInfo localQuality, IntPtr remoteQuality,  uint remoteQualityCount)
        {
            InvokeAsync(() =>
            {
                CommandController.UploadNetworkQualityStatistics((int)localQuality.quality, 0);
                if (localQuality.quality > XRTCQuality.XRTCQuality_Good)
                {
                    Log.Info($"网络状态: {localQuality.quality}");
                }
                else
                {
                    Log.Debug($"网络状态: {localQuality.quality}");
                }

                // This relies on the XRTCQuality declaration order: Poor and everything declared
                // after it count as poor or worse.
                if (localQuality.quality >= XRTCQuality.XRTCQuality_Poor)
                {
                    if (_poorCount < 4)
                    {
                        _poorCount++;
                    }
                    // The tip is shown once the counter reaches 4, meaning at least four poor
                    // samples with few good ones in between.
                    if (_poorCount >= 4 && !isShowNetPoorTips)
                    {
                        // When a failure dialog or the reconnecting tip is already showing, the
                        // lambda returns here. That sample is then also left out of
                        // NetworkStatistics and the OnLocalNetworkQuality check.
                        if ((EnterRoomFailDialog.instance != null && EnterRoomFailDialog.instance.IsVisible) ||
                            (EnterRoomFailDialog2.instance != null && EnterRoomFailDialog2.instance.IsVisible))
                        {
                            Log.Info("已展示网络异常弹框，不展示网络不佳了");
                            return;
                        }

                        if (TopTipsDialog.GetInstance().Contains("网络异常，正在连接…"))
                        {
                            Log.Info("已展示网络异常提示，不展示网络不佳了");
                            return;
                        }

                        isShowNetPoorTips = true;
                        InternalEvents.TriggerMainWindowTopTipChanged("当前您的网络状态不佳", (int)ChangeType.Add, (int)TipType.NormalWithout);
                    }
                }
                else
                {
                    // Counts down on better samples. Starting from 4, three good samples bring it
                    // to 1, which removes the tip and allows it to be shown again later.
                    if (_poorCount > 0)
                    {
                        _poorCount--;
                        if (_poorCount == 1)
                        {
                            isShowNetPoorTips = false;
                            // Dispatcher.Invoke blocks this pool thread until the tip is removed
                            // on the UI thread, so the removal finishes before the next sample is
                            // handled.
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                if (TopTipsDialog.GetInstance().Contains("当前您的网络状态不佳"))
                                {
                                    TopTipsDialog.GetInstance().RemoveTips("当前您的网络状态不佳");
                                }
                            });
                        }
                    }
                }

                // After 150 samples the overall level and fluctuation (standard deviation × 100,
                // truncated) are logged, and the window starts again.
                NetworkStatistics.Enqueue((int)localQuality.quality);
                if (NetworkStatistics.Count >= 150)
                {
                    var qualityValues = NetworkStatistics.ToList();
                    var overallQuality = CalculateOverallQuality(qualityValues);
                    var fluctuation = CalculateFluctuation(qualityValues);
                    Log.Info($"Network Overall Quality: {overallQuality}");
                    Log.Info($"Network Fluctuation: {(int)(fluctuation * 100)}");
                    Log.Debug("Network sample data of network quality :" + JsonExtends.ToJson(qualityValues));
                    NetworkStatistics.Clear();
                }

                // Default 0 covers levels not matched below, for example Unknown.
                var quality = 0;
                var localQua = localQuality.quality;

                if (localQua is XRTCQuality.XRTCQuality_Excellent or XRTCQuality.XRTCQuality_Good)
                {
                    quality = 3;
                }
                else if (localQuality.quality == XRTCQuality.XRTCQuality_Poor)
                {
                    quality = 2;
                }
                else if (localQua >= XRTCQuality.XRTCQuality_Bad && localQua < XRTCQuality.XRTCQuality_Down)
                {
                    quality = 1;
                }
                else if (localQuality.quality == XRTCQuality.XRTCQuality_Down)
                {
                    quality = -1;
                }

                if (quality != m_localNetworkQuality)
                {
                    // && binds before ||, so the detailed line is logged when recovering from -1,
                    // or whenever the new level is 1, 0 or -1.
                    if (quality != -1 && m_localNetworkQuality == -1 || quality != 3 && quality != 2)
                    {
                        Log.Info($"终端类型：windows, 用户ID: {GlobalMeetingInfo.LocalAccountId}, 飞讯网络质量：{localQuality.quality}, " +
                                 $"L0:{NetworkQualityUtil.GetNetWorkQualityLevel(NetworkQualityUtil.NetworkQualityLevel.L0)}, " +
                                 $"L3:{NetworkQualityUtil.GetNetWorkQualityLevel(NetworkQualityUtil.NetworkQualityLevel.L3)}, " +
                                 $"L6:{NetworkQualityUtil.GetNetWorkQualityLevel(NetworkQualityUtil.NetworkQualityLevel.L6)}, " +
                                 $"L12:{NetworkQualityUtil.GetNetWorkQualityLevel(NetworkQualityUtil.NetworkQualityLevel.L12)} ");
                    }
                    m_localNetworkQuality = quality;
                    OnLocalNetworkQuality?.Invoke(m_localNetworkQuality);
                }
            });
        }

        /// <summary>
        /// Statistics are only acknowledged in the debug log; the pointer is not read.
        /// </summary>
        private static void onStatistics(IntPtr statis)
        {
            Log.Debug($"[NetworkStatistics Debug]onStatistics");
        }

        // 一分钟超时
        private static readonly System.Timers.Timer _timer = new System.Timers.Timer();
        /// <summary>
        /// Fires once, 60 s after Start. If the connection has not come back by then, Reconnect
        /// shows the retry or final failure dialog. The check runs on the general pool like the
        /// other connection callbacks.
        /// </summary>
        private static void TimerCallback(Object sender, ElapsedEventArgs elapsedEventArgs)
        {
            Log.Debug("1分钟计时到了");
            InvokeAsync(() =>
            {
                if (!_isFxConnected)
                {
                    Reconnect();
                }
            });
        }
        /// <summary>
        /// Removing the handler before stopping keeps handlers from piling up: each Start adds
        /// TimerCallback again, so without this a later tick would call Reconnect more than once.
        /// </summary>
        private static void Stop()
        {
            if (_timer == null)
                return;
            _timer.Elapsed -= TimerCallback;
            _timer.Stop();
        }

        /// <summary>
        /// 启动计时
        /// </summary>
        private static void Start()
        {
            // AutoReset false makes this a single 60-second deadline, not a repeating check.
            // Always pair it with Stop beforehand, as the callers do.
            _timer.Elapsed += TimerCallback;
            _timer.AutoReset = false; //是否重复执行
            _timer.Interval = 60 * 1000;
            _timer.Start();
        }

        /// <summary>
        /// Handled on the general pool so the UI and timer work in ConnectionLost does not run on
        /// the native thread.
        /// </summary>
        private static void onConnectionLost()
        {
            InvokeAsync(ConnectionLost);
        }

        /// <summary>
        /// True from a connection loss until recovery or a successful entry. It keeps repeated loss
        /// callbacks from restarting the timer and re-posting the tip.
        /// </summary>
        private static bool _isMeetingConnecting = false;


        /// <summary>
        /// async void so it can wait 30 s without blocking the pool. It replaces the service and
        /// poor-network tips with the reconnecting warning, then starts the one-minute deadline.
        /// </summary>
        private static async void ConnectionLost()
        {
            Log.Info($"onConnectionLost: 网络中断，是否正在重连：{_isMeetingConnecting}");
            if (!_isMeetingConnecting)
            {
                // 避免重复触发
                _isMeetingConnecting = true;
                _isFxConnected = false;
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    if (TopTipsDialog.GetInstance().Contains("服务异常，正在连接…"))
                        TopTipsDialog.GetInstance().RemoveTips("服务异常，正在连接…");
                    if (TopTipsDialog.GetInstance().Contains("当前您的网络状态不佳"))
                    {
                        TopTipsDialog.GetInstance().RemoveTips("当前您的网络状态不佳");
                    }

                    InternalEvents.TriggerMainWindowTopTipChanged("网络异常，正在连接…", (int)ChangeType.Add,
                        (int)TipType.WarningWithout);
                });
                Stop();
                Start();

                // If the connection is still down after 30 s and the local user is sharing their
                // screen, the share is closed. Recovery within 30 s leaves it running.
                await Task.Delay(30000);
                if (_isMeetingConnecting && LocalStateManagement.GetInstance().LocalSharingScreenStatus ==
                    LocalStateManagement.SharingScreenStatusEnum.Started)
                {
                    InternalEvents.TriggerCloseShare();
                }
            }
        }

        /// <summary>
        /// Only logs the attempt and sends a tracking event through IDataController; connection
        /// state is left to onConnectionLost and onConnectionRecovery.
        /// </summary>
        private static void onTryToReconnect()
        {
            InvokeAsync(() =>
            {
                Log.Info("onConnectionTryToReconnect: 正在尝试重连");

                IData.IDataController.GetInstance().SendMapEvent(IDateCode.P4000074, null);
            });
        }

        /// <summary>
        /// Undoes everything ConnectionLost set up: the retry count goes back to 0, the session is
        /// marked connected, the deadline timer is stopped, the meeting room view is reloaded,
        /// warning tips and failure dialogs are removed, and the websocket state is rechecked.
        /// </summary>
        private static void onConnectionRecovery()
        {
            InvokeAsync(() =>
            {
                _retryEnterRoomCount = 0;
                _isFxConnected = true;
                _isMeetingConnecting = false;
                Stop();
                Log.Info("onConnectionRecovery: 网络已恢复");
                OnConnectionRecovery?.Invoke();
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    MainWindow.Instance().LoadMeetingRoom();
                    if (TopTipsDialog.GetInstance().Contains("网络异常，正在连接…"))
                    {
                        TopTipsDialog.GetInstance().RemoveTips("网络异常，正在连接…");
                    }
                    if (TopTipsDialog.GetInstance().Contains("当前您的网络状态不佳"))
                    {
                        TopTipsDialog.GetInstance().RemoveTips("当前您的网络状态不佳");
                    }
                    if (EnterRoomFailDialog.instance != null && EnterRoomFailDialog.instance.IsVisible)
                    {
                        EnterRoomFailDialog.instance.Hide();
                    }
                    if (EnterRoomFailDialog2.instance != null && EnterRoomFailDialog2.instance.IsVisible)
                    {
                        EnterRoomFailDialog2.instance.Hide();
                    }
                });

                RtcMessageController.CheckWsState();
            });
        }

        /// <summary>
        /// Last local volume reported to OnLocalUserVoiceVolume. Only changes are reported, and
        /// muting resets it to 0.
        /// </summary>
        private static int _mLocalUserVoiceVolume = 0;
        /// <summary>
        /// Last reported volume per remote user id. Entries are added on first report and never
        /// removed here.
        /// </summary>
        private static Dictionary<string, int> _remoteUserVolumeMap = new Dictionary<string, int>();
        /// <summary>
        /// User id currently shown as speaking, or empty for nobody. It is written from the native
        /// volume callback, the mute and leave handlers, and the retry path.
        /// </summary>
        private static string _mSpeakingUser = "";
        /// <summary>
        /// Time of the last speaker switch. It enforces a 2-second minimum between switches.
        /// </summary>
        private static DateTime _mSpeakingUserChangeTime;

        /// <summary>
        /// Runs inline on the native thread. It reads the native array of volume entries, sends
        /// per-user volume changes through the general pool, and picks the loudest eligible user as
        /// the speaker. Exceptions are caught here because nothing wraps this callback.
        /// </summary>
        private static void onUserVoiceVolume(IntPtr userVolumes, uint userVolumesCount, uint totalVolume)
        {
            try
            {
                // An empty or null array means nothing to process, so the speaker stays as it was.
                if (userVolumes == IntPtr.Zero || userVolumesCount <= 0)
                    return;
                var volumeInfoArray = userVolumes.IntPtrToStructureList<XRTCVolumeInfo>((int)userVolumesCount);
                int maxVolume = 0;
                // Starting from the current speaker means that when every volume is 0, nobody is
                // louder, and the speaker is kept.
                string maxVolumeUser = _mSpeakingUser;
                for (int i = 0; i < volumeInfoArray.Count; i++)
                {
                    var uid = volumeInfoArray[i].userId;
                    // An empty uid or the local id is the local user. Their volume only counts
                    // while the local mic is unmuted.
                    if (string.IsNullOrEmpty(uid) || uid == XRTCRoomInfos.LocalUserId)
                    {
                        if (!XRTCRoomInfos.LocalAudioMuted)
                        {
                            if (volumeInfoArray[i].volume > maxVolume)
                            {
                                maxVolume = (int)volumeInfoArray[i].volume;
                                maxVolumeUser = XRTCRoomInfos.LocalUserId;
                            }

                            int volume = (int)volumeInfoArray[i].volume;
                            // The queued lambda reads _mLocalUserVoiceVolume when it runs, so
                            // subscribers get the newest value rather than the one at queue time.
                            if (volume != _mLocalUserVoiceVolume)
                            {
                                _mLocalUserVoiceVolume = volume;
                                InvokeAsync(() => { OnLocalUserVoiceVolume?.Invoke(_mLocalUserVoiceVolume); });
                            }
                        }
                    }
                    else
                    {
                        // Remote users are only considered if they are known to XRTCRoomInfos and
                        // have audio available, so users who muted cannot become the speaker.
                        var userInfo = XRTCRoomInfos.GetXUserInfo(uid);
                        if (!userInfo.isEmpty() && userInfo.audioAvailable)
                        {
                            if (volumeInfoArray[i].volume > maxVolume)
                            {
                                maxVolume = (int)volumeInfoArray[i].volume;
                                maxVolumeUser = uid;
                            }

                            int volume = (int)volumeInfoArray[i].volume;
                            // A user's first report always raises OnRemoteUserVoiceVolume; later
                            // ones only when the value changed.
                            if (_remoteUserVolumeMap.ContainsKey(uid))
                            {
                                int lastVolume = _remoteUserVolumeMap[uid];
                                if (volume != lastVolume)
                                {
                                    _remoteUserVolumeMap[uid] = volume;
                                    InvokeAsync(() => { OnRemoteUserVoiceVolume?.Invoke(uid, volume); });
                                }
                            }
                            else
                            {
                                _remoteUserVolumeMap.Add(uid, volume);
                                InvokeAsync(() => { OnRemoteUserVoiceVolume?.Invoke(uid, volume); });
                            }
                        }
                    }
                }

                // Ties keep the earlier entry, because only a strictly greater volume replaces
                // maxVolume.
                if (maxVolumeUser != _mSpeakingUser)
                {
                    // A change is accepted if no one is currently shown, or if 2 s have passed.
                    // For example, A is set at t = 0 and B is louder at t = 1.2 s: ignored. B
                    // still loudest at t = 2.1 s: switch to B.
                    if (string.IsNullOrEmpty(_mSpeakingUser) || DateTime.Now.Subtract(_mSpeakingUserChangeTime).TotalSeconds >= 2)
                    {
                        _mSpeakingUser = maxVolumeUser;
                        _mSpeakingUserChangeTime = DateTime.Now;
                        InvokeAsync(() => { OnSpeakingUserChange?.Invoke(_mSpeakingUser); });
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("处理onUserVoiceVolume发生异常", e);
            }
        }

        /// <summary>
        /// Called when a mic or speaker is removed while the user has pinned a device. If the
        /// removed id exactly matches the saved registry value (case-sensitive here), the pin is
        /// cleared, the device follows the system again, and DelaySetSystemDevice switches to the
        /// system default.
        /// </summary>
        private static void CheckedDefaultDeviceRemove(XRTCDeviceType deviceType, string deviceId)
        {
            Log.Debug("CheckedDefaultDeviceRemove start xrtcDeviceType: " + deviceType + " ");
            if (deviceType == XRTCDeviceType.XMediaDeviceTypeSpeaker)
            {
                string speakerUID = RegistryHelper.ReadValue("device\\", "default_speaker", "");
                if (!string.IsNullOrEmpty(speakerUID) && speakerUID == deviceId)
                {
                    RegistryHelper.WriteValue("device\\", "default_speaker", "");
                    XRTCApi.SpeakerConsistentWithSystem = true;
                    DelaySetSystemDevice(XRTCDeviceState.XRTCDeviceStateRemove, deviceType, deviceId);
                }
            }
            else if (deviceType == XRTCDeviceType.XMediaDeviceTypeMic)
            {
                string micUID = RegistryHelper.ReadValue("device\\", "default_mic", "");
                if (!string.IsNullOrEmpty(micUID) && micUID == deviceId)
                {
                    RegistryHelper.WriteValue("device\\", "default_mic", "");
                    XRTCApi.MicConsistentWithSystem = true;
                    DelaySetSystemDevice(XRTCDeviceState.XRTCDeviceStateRemove, deviceType, deviceId);
                }
            }
        }

        /// <summary>
        /// Looks up the system default for the type and selects it only if it appears in the device
        /// list, matching PIDs case-insensitively. When it is found, the saved preference is
        /// cleared, the follow-system flag is set, and OnDeviceChange is raised for a removal. If
        /// no listed device matches, nothing changes.
        /// </summary>
        private static void DelaySetSystemDevice(XRTCDeviceState state, XRTCDeviceType deviceType, string deviceId)
        {
            var deviceInfoArray = XRTCApi.GetDeviceList(deviceType);
            var deviceIdDefault = XRTCApi.GetDefaultAudioDevice(deviceType);
            foreach (var deviceInfo in deviceInfoArray)
            {
                if (!string.IsNullOrEmpty(deviceIdDefault) && deviceIdDefault.ToLower() == deviceInfo.devicePID.ToLower())
                {
                    Log.Info("切换设备" + deviceInfo.deviceName + ":" + deviceIdDefault);
                    XRTCApi.setCurrentDevice(deviceType, deviceIdDefault, true);
                    // 只有当拔出的是默认的设备时才进行通知
                    if (deviceType == XRTCDeviceType.XMediaDeviceTypeSpeaker)
                    {
                        RegistryHelper.WriteValue("device\\", "default_speaker", "");
                        XRTCApi.SpeakerConsistentWithSystem = true;
                        // Subscribers hear of the removal only when the switch was caused by a
                        // removal; the not-found error paths pass Unknown and stay silent.
                        if (state == XRTCDeviceState.XRTCDeviceStateRemove)
                        {
                            OnDeviceChange?.Invoke(deviceId, deviceType, XRTCDeviceState.XRTCDeviceStateRemove);
                        }
                    }
                    else if (deviceType == XRTCDeviceType.XMediaDeviceTypeMic)
                    {
                        RegistryHelper.WriteValue("device\\", "default_mic", "");
                        XRTCApi.MicConsistentWithSystem = true;
                        if (state == XRTCDeviceState.XRTCDeviceStateRemove)
                        {
                            OnDeviceChange?.Invoke(deviceId, deviceType, XRTCDeviceState.XRTCDeviceStateRemove);
                        }
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// When the OS default mic or speaker changes and the app follows the system for that type,
        /// the engine switches to it. An empty deviceId is replaced by a fresh query of the
        /// default. The raw event is forwarded to subscribers in every case.
        /// </summary>
        private static void OnSystemDefaultDeviceChanged(XRTCDeviceType deviceType, string deviceId)
        {
            InvokeAsync(() =>
            {
                Log.Info($"OnSystemDefaultDeviceChanged: {deviceId} deviceType:{deviceType} " +
                         $"扬声器是否与系统保持一致：{XRTCApi.SpeakerConsistentWithSystem} " +
                         $"麦克风是否与系统保持一致：{XRTCApi.MicConsistentWithSystem}");
                if (XRTCApi.SpeakerConsistentWithSystem && deviceType == XRTCDeviceType.XMediaDeviceTypeSpeaker)
                {
                    // The third argument to setCurrentDevice is always true here, because this
                    // block only runs for the speaker type.
                    string deviceIdLocal = !string.IsNullOrEmpty(deviceId) ? deviceId : XRTCApi.GetDefaultAudioDevice(XRTCDeviceType.XMediaDeviceTypeSpeaker);
                    Log.Info("与系统保持一致(扬声器):" + deviceIdLocal);
                    if (!string.IsNullOrEmpty(deviceIdLocal))
                    {
                        XRTCApi.setCurrentDevice(XRTCDeviceType.XMediaDeviceTypeSpeaker, deviceIdLocal,
                            deviceType == XRTCDeviceType.XMediaDeviceTypeSpeaker);
                    }
                }

                if (XRTCApi.MicConsistentWithSystem && deviceType == XRTCDeviceType.XMediaDeviceTypeMic)
                {
                    string deviceIdLocal = !string.IsNullOrEmpty(deviceId) ? deviceId :
                        XRTCApi.GetDefaultAudioDevice(XRTCDeviceType.XMediaDeviceTypeMic);
                    Log.Info("与系统保持一致(麦克风)" + deviceIdLocal);
                    if (!string.IsNullOrEmpty(deviceIdLocal))
                    {
                        XRTCApi.setCurrentDevice(XRTCDeviceType.XMediaDeviceTypeMic, deviceIdLocal,
                            deviceType == XRTCDeviceType.XMediaDeviceTypeMic);
                        // After a mic switch the control bar's audio timer is reset on the UI
                        // thread. Invoke blocks the pool thread until that finishes.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            MainWindow.Instance().MeetingRoom.MeetingControlBar.ReSetAudioTimer();
                        });
                    }
                }

                OnSystemDefaultDeviceChange?.Invoke(deviceType, deviceId);
            });
        }

        //设备添加删除回调
        private static void onDeviceChange(string deviceId, XRTCDeviceType deviceType, XRTCDeviceState deviceState)
        {
            //设备添加 刷新当前设备列表
            InvokeAsync(() =>
            {
                // Queued on the general pool, with its own catch so the logged exception includes
                // the device id, type and state.
                Log.Info($"onDeviceChange: {deviceId} {deviceType} {deviceState}");
                try
                {
                    // On camera removal, the first remaining camera is selected. For a mic or
                    // speaker, only a pinned device (not following the system) needs the check for
                    // whether the pinned one was removed; otherwise the engine has already moved
                    // to the default.
                    if (deviceState == XRTCDeviceState.XRTCDeviceStateRemove)
                    {
                        if (deviceType == XRTCDeviceType.XMediaDeviceTypeCamera)
                        {
                            var deviceInfoList = XRTCApi.GetDeviceList(XRTCDeviceType.XMediaDeviceTypeCamera);
                            if (deviceInfoList != null && deviceInfoList.Count > 0)
                            {
                                XRTCApi.setCurrentDevice(XRTCDeviceType.XMediaDeviceTypeCamera,
                                    deviceInfoList[0].devicePID, true);
                            }

                            // Reports how many cameras remain, so the UI can reflect a count of
                            // zero.
                            OnDeviceUpdate?.Invoke(deviceType, deviceInfoList.Count);
                        }
                        else if (deviceType == XRTCDeviceType.XMediaDeviceTypeMic)
                        {
                            //查看SDK是否已经切换到默认设备
                            if (!XRTCApi.MicConsistentWithSystem)
                            {
                                Log.Debug("需要判断是不是默认麦克风被移除了");
                                CheckedDefaultDeviceRemove(XRTCDeviceType.XMediaDeviceTypeMic, deviceId);
                            }

                            OnDeviceChange?.Invoke(deviceId, deviceType, deviceState);
                        }
                        else if (deviceType == XRTCDeviceType.XMediaDeviceTypeSpeaker)
                        {
                            //查看SDK是否已经切换到默认设备
                            if (!XRTCApi.SpeakerConsistentWithSystem)
                            {
                                Log.Debug("需要判断是不是默认扬声器被移除了");
                                CheckedDefaultDeviceRemove(XRTCDeviceType.XMediaDeviceTypeSpeaker, deviceId);
                            }

                            OnDeviceChange?.Invoke(deviceId, deviceType, deviceState);
                        }
                    }
                    else if (deviceState == XRTCDeviceState.XRTCDeviceStateAdd)
                    {
                        // A newly added camera becomes the current camera right away; a new mic or
                        // speaker is only reported, not selected.
                        if (deviceType == XRTCDeviceType.XMediaDeviceTypeCamera)
                        {
                            XRTCApi.setCurrentDevice(XRTCDeviceType.XMediaDeviceTypeCamera, deviceId, true);
                            var deviceInfoList = XRTCApi.GetDeviceList(XRTCDeviceType.XMediaDeviceTypeCamera);
                            OnDeviceUpdate?.Invoke(deviceType, deviceInfoList.Count);
                        }
                        else if (deviceType == XRTCDeviceType.XMediaDeviceTypeMic)
                        {
                            var deviceInfoList = XRTCApi.GetDeviceList(XRTCDeviceType.XMediaDeviceTypeMic);
                            OnDeviceUpdate?.Invoke(deviceType, deviceInfoList.Count);
                            OnDeviceChange?.Invoke(deviceId, deviceType, deviceState);
                        }
                        else if (deviceType == XRTCDeviceType.XMediaDeviceTypeSpeaker)
                        {
                            OnDeviceChange?.Invoke(deviceId, deviceType, deviceState);
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Error("设备列表变更引发异常，参数：" + deviceId + "," + deviceType.ToString() + "," + deviceState.ToString(),
                        e);
                }
            });
        }

        /// <summary>
        /// Runs on the native thread and forwards the mic test level without queueing, so
        /// subscribers must marshal to the UI thread themselves.
        /// </summary>
        private static void TestMicVolume(uint volume)
        {
            OnTestMicVolumeUpdate?.Invoke(volume);
        }

        /// <summary>
        /// Speaker test counterpart of TestMicVolume, also raised on the native thread.
        /// </summary>
        private static void TestSpeakerVolume(uint volume)
        {
            OnTestSpeakerVolumeUpdate?.Invoke(volume);
        }

        private static void onScreenCaptureCovered()
        {
            InvokeAsync(() =>
            {
                Log.Info("onScreenCaptureCovered: ");
                OnScreenCaptureCovered?.Invoke();
            });
        }

        /// <summary>
        /// Marks the local user as having a substream before subscribers run, so room info and the
        /// share UI agree.
        /// </summary>
        private static void onScreenCaptureStarted()
        {
            InvokeAsync(() =>
            {
                Log.Info("onScreenCaptureStarted: ");
                XRTCRoomInfos.UpdateSubStreamAvailable(XRTCRoomInfos.LocalUserId, true);
                OnScreenCaptureStarted?.Invoke();
            });
        }

        private static void onScreenCapturePaused(int reason)
        {
            InvokeAsync(() =>
            {
                Log.Info("onScreenCapturePaused: " + reason);
                OnScreenCapturePaused?.Invoke(reason);
            });
        }

        private static void onScreenCaptureResumed(int reason)
        {
            InvokeAsync(() =>
            {
                Log.Info("onScreenCaptureResumed: " + reason);
                OnScreenCaptureResumed?.Invoke(reason);
            });
        }

        /// <summary>
        /// Clears the local substream flag before subscribers are told the share stopped, whatever
        /// the reason code.
        /// </summary>
        private static void onScreenCaptureStoped(int reason)
        {
            InvokeAsync(() =>
            {
                Log.Info("onScreenCaptureStoped: " + reason);
                XRTCRoomInfos.UpdateSubStreamAvailable(XRTCRoomInfos.LocalUserId, false);
                OnScreenCaptureStoped?.Invoke(reason);
            });
        }

        /// <summary>
        /// Only updates the attendee's sharing state. The public OnRemoteScreenCapturePaused event
        /// is raised separately through NtyOnRemoteScreenCapturePaused.
        /// </summary>
        private static void onRemoteScreenCapturePaused(string userId)
        {
            InvokeAsync(() =>
            {
                Log.Info("onRemoteScreenCapturePaused: " + userId);
                GlobalMeetingInfo.Meeting.SetAttendeeSharingState(userId, true, true);
            });
        }

        /// <summary>
        /// Lets other code raise OnRemoteScreenCapturePaused once it has handled the state change,
        /// keeping the event separate from the native callback.
        /// </summary>
        public static void NtyOnRemoteScreenCapturePaused(string userId)
        {
            OnRemoteScreenCapturePaused?.Invoke(userId);
        }

        /// <summary>
        /// Resume counterpart: marks the attendee's share as not paused, leaving the event to
        /// NtyOnRemoteScreenCaptureResumed.
        /// </summary>
        private static void onRemoteScreenCaptureResumed(string userId)
        {
            InvokeAsync(() =>
            {
                Log.Info("onRemoteScreenCaptureResumed: " + userId);
                GlobalMeetingInfo.Meeting.SetAttendeeSharingState(userId, false, true);
            });
        }

        public static void NtyOnRemoteScreenCaptureResumed(string userId)
        {
            OnRemoteScreenCaptureResumed?.Invoke(userId);
        }

        /// <summary>
        /// Queued on the general pool; enable false passes a null delegate, which unregisters local
        /// frame delivery.
        /// </summary>
        public static void enableLocalVideoFrameCallback(bool enable,
            XRTCVideoPixelFormat pixelFormat = XRTCVideoPixelFormat.XRTCVideoPixelFormat_BGRA32)
        {
            InvokeAsync(() => { setOnLocalVideoFrameCallbackFunc(enable ? _onLocalVideoFrameCallbackFunc : null, pixelFormat); });
        }

        /// <summary>
        /// Applies to the null user id. Enabling registers _onRemoteVideoFrameCallbackFunc, and
        /// disabling registers null.
        /// </summary>
        public static void enableRemoteVideoFrameCallback(bool enable,
            XRTCVideoPixelFormat pixelFormat = XRTCVideoPixelFormat.XRTCVideoPixelFormat_BGRA32)
        {
            InvokeAsync(() =>
            {
                if (enable)
                {
                    setRemoteVideoFrameCallback(null, pixelFormat);
                }
                else
                {
                    stopRemoteVideoFrameCallback(null, pixelFormat);
                }
            });
        }

        public static void setRemoteVideoFrameCallback(string userid, XRTCVideoPixelFormat pixelFormat = XRTCVideoPixelFormat.XRTCVideoPixelFormat_BGRA32)
        {
            setOnRemoteVideoFrameCallbackFunc(userid, _onRemoteVideoFrameCallbackFunc, pixelFormat);
        }

        public static void stopRemoteVideoFrameCallback(string userid, XRTCVideoPixelFormat pixelFormat = XRTCVideoPixelFormat.XRTCVideoPixelFormat_BGRA32)
        {
            setOnRemoteVideoFrameCallbackFunc(userid, null, pixelFormat);
        }

        /// <summary>
        /// Runs inline on the native thread, and frame.data is passed to subscribers as a raw
        /// pointer. Substream (screen share) frames are not forwarded.
        /// </summary>
        private static void onLocalVideoFrameCallback(XRTCVideoStreamType streamType, ref XRTCVideoFrame frame)
        {
            if (OnLocalVideoFrameCallback != null && streamType != XRTCVideoStreamType.XRTCVideoStreamTypeSub)
            {
                OnLocalVideoFrameCallback(streamType, frame.data, (int)frame.width, (int)frame.height);
            }
        }

        private static void onCamreaTestVideoFrameCallback(string userid, XRTCVideoStreamType streamType,
            ref XRTCVideoFrame frame)
        {
            var width = (int)frame.width;
            var height = (int)frame.height;
            // data is a native pointer that is valid only during this call, so handlers run here
            // on the native thread and must copy it before returning.
            try
            {
                if (OnTestVideoFrame != null)
                {
                    OnTestVideoFrame?.Invoke(streamType, frame.data, width, height);
                }
            }
            catch (Exception e)
            {
                Log.Error("视频回调发生未处理的异常", e);
            }
        }

        /// <summary>
        /// The frame arrives by value, but its data field is still a native pointer, passed
        /// straight to subscribers on the native thread.
        /// </summary>
        private static void onRemoteVideoFrameCallback(string userid, XRTCVideoStreamType streamType,
            XRTCVideoFrame frame)
        {
            var width = (int)frame.width;
            var height = (int)frame.height;
            if (OnRemoteVideoFrameCallback != null)
            {
                OnRemoteVideoFrameCallback(userid, streamType, frame.data, width, height);
            }
        }

        /// <summary>
        /// Logs the settings as JSON and registers or clears the processed audio callback. The
        /// origin-frame callback that feeds the Disruptor is registered every time, even when
        /// enable is false.
        /// </summary>
        public static void EnableLocalAudioFrameCallback(bool enable, XRTCAudioFrameCallbackParam param,
            bool callbackSpeexEncData)
        {
            Log.Info(
                $"enableLocalAudioFrameCallback: {enable} {param.ToJson()} callbackSpeexEncData: {callbackSpeexEncData}");
            setOnLocalAudioFrameCallbackFunc(enable ? _onLocalAudioFrameCallbackFunc : null, param, callbackSpeexEncData);
            setOnOriginLocalAudioFrameCallbackWrapperFunc(_onOriginLocalAudioFrameCallback);
        }

        /// <summary>
        /// The native buffer in use (Speex data, else the PCM frame) is copied before queueing, so
        /// the audio pool only reads a managed copy after the native call has returned.
        /// </summary>
        private static void onLocalAudioFrameCallback(ref XRTCAudioFrame frame, IntPtr speexEncData, int encDataLength)
        {
            // encDataLength > 0 means the native side supplied Speex data, so that buffer is
            // copied; otherwise the PCM frame's length bytes are copied. The same test tells
            // subscribers which kind they received.
            var data = encDataLength > 0
                ? speexEncData.IntPtrToByteArray(encDataLength)
                : frame.data.IntPtrToByteArray((int)frame.length);
            InvokeAudioSync(() =>
            {
                if (OnLocalAudioFrameCallback != null)
                {
                    OnLocalAudioFrameCallback(data, encDataLength > 0);
                }
            });
        }

        #region 通话本地录音和发送网关

        /// <summary>
        /// 缓存程序日志的目录，以便在入会后确定本地音频文件路径
        /// </summary>
        private static String localAudioCachePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)
                                                    + @"\lansaTor\logs\";

        /// <summary>
        /// 暂存当前传入的数据
        /// </summary>
        private static readonly byte[] AudioBuffer = new byte[320 * 4]; //两个消费者，扩大4倍


#region 写本地文件2
        /// <summary>
        /// Ring-buffer slot. Each slot owns a fixed 320-byte array that is reused, and the producer
        /// overwrites it for every new frame.
        /// </summary>
        private class AudioCallbackEvent
        {
            public byte[] Audio { get; } = new byte[320];
        }
#endregion
        
        
        /// <summary>
        /// 当前数据下标
        /// </summary>
        private static int _position = 0;

        /// <summary>
        /// 第一次创建本地文件
        /// </summary>
        private static bool isFirst = true;

        /// <summary>
        /// 打开本地文件
        /// </summary>
        private static FileStream fs;

        /// <summary>
        /// Auth type reported to the native side in onGetCustomSignatureConfigContent; it can only
        /// be set from outside.
        /// </summary>
        internal static XRTCCustomSignAuthType XrtcGatewaySignAuthType { private get; set; }

        private static Dictionary<string, string> m_xrtcGatewaySignParams;

        /// <summary>
        /// Replacing the parameters marks the cached JSON as stale, so the next native request
        /// rebuilds it.
        /// </summary>
        internal static Dictionary<string, string> XrtcGatewaySignParams
        {
            private get { return m_xrtcGatewaySignParams; }
            set
            {
                m_xrtcGatewaySignParams = value;
                needGenerateNewSign = true;
            }
        }

        /// <summary>
        /// Serialises the sign parameters through an ExpandoObject, so each key becomes a JSON
        /// property. The result is cached until the parameters are replaced. Until the first
        /// assignment the cache stays "{}" and the parameters are never read.
        /// </summary>
        private static string getXrtcGatewaySignJson()
        {
            if (needGenerateNewSign)
            {
                dynamic signObject = new ExpandoObject();
                IDictionary<string, object> dic = signObject;
                foreach (var pair in XrtcGatewaySignParams)
                {
                    dic[pair.Key] = pair.Value;
                }

                lastSignJson = JsonExtends.ToJson(signObject);
                Log.Info("getXrtcGatewaySignJson: length " + lastSignJson.Length);
                needGenerateNewSign = false;
            }

            return lastSignJson;
        }

        /// <summary>
        /// Cached JSON returned to the native side. Both signature callbacks read it, so the length
        /// and the content agree unless the parameters are replaced between the two calls.
        /// </summary>
        private static string lastSignJson = "{}";
        private static bool needGenerateNewSign = false;

        private static void onGetCustomSignatureConfigLength(ref uint config_length)
        {
            Log.Debug("onGetCustomSignatureConfigLength: ");
            // One more than the string length, leaving room for a terminating null. For example, a
            // 120-character JSON reports 121.
            config_length = (uint)(getXrtcGatewaySignJson().Length + 1);
        }

        /// <summary>
        /// Fills the native struct with the auth type and the same cached JSON whose length was
        /// just reported.
        /// </summary>
        private static void onGetCustomSignatureConfigContent(ref XRTCCustomSignConfig config_content)
        {
            Log.Debug("onGetCustomSignatureConfigContent: ");
            config_content.auth_type_ = XrtcGatewaySignAuthType;
            config_content.auth_config_ = getXrtcGatewaySignJson();
        }

        /// <summary>
        /// Routes the wrapper's own info messages to the XRTCWRAPPER logger at debug level.
        /// </summary>
        private static void OnLogInfoFunc(string msg)
        {
            WrapperLog.Debug(msg);
        }

        /// <summary>
        /// Shows a tip naming the new current device. The name comes from the device list by
        /// case-insensitive PID match, and the last match wins. The first mic and first camera
        /// notification are skipped, while speakers are always announced. Nothing is shown when the
        /// id matches no listed device.
        /// </summary>
        private static void OnDefaultDeviceChangeFunc(string deviceId, XRTCDeviceType deviceType)
        {
            var deviceList = XRTCApi.GetDeviceList(deviceType);
            string deviceName = "";
            foreach (var deviceInfo in deviceList)
            {
                if (deviceId.ToLower() == deviceInfo.devicePID.ToLower())
                {
                    deviceName = deviceInfo.deviceName;
                }
            }

            string deviceTypeStr = "";
            // The first mic change only flips firstMicTips, so the initial device selection at
            // startup produces no tip.
            if (deviceType == XRTCDeviceType.XMediaDeviceTypeMic)
            {
                if (!firstMicTips)
                {
                    deviceTypeStr = "当前麦克风设备为";
                }
                else
                {
                    firstMicTips = false;
                }
            }

            if (deviceType == XRTCDeviceType.XMediaDeviceTypeCamera)
            {
                if (!firstCameraTips)
                {
                    deviceTypeStr = "当前摄像头设备为";
                }
                else
                {
                    firstCameraTips = false;
                }
            }

            if (deviceType == XRTCDeviceType.XMediaDeviceTypeSpeaker)
            {
                deviceTypeStr = "当前扬声器设备为";
            }

            // Both a name and a prefix are required, which also filters out the skipped first mic
            // and camera notices.
            if (deviceName != "" && deviceTypeStr != "")
            {
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    Log.Info(deviceTypeStr + deviceName);
                    InternalEvents.TriggerMainWindowTopTipChanged(
                        deviceTypeStr + "\"" +
                        deviceName + "\"", (int)ChangeType.Add, (int)TipType.NormalWithTime);
                });
            }
        }

        private static bool firstMicTips = true;
        private static bool firstCameraTips = true;
        private static bool firstSpeakerMuteTips = true;
        /// <summary>
        /// Created lazily on the first raw audio frame. volatile makes the assignment in
        /// InitialAudioDisruptor visible to the native audio thread that checks it.
        /// </summary>
        private static volatile Disruptor.Dsl.Disruptor<AudioCallbackEvent> _audioDisruptor = null;

        /// <summary>
        /// Builds and starts the audio ring buffer: 1024 slots, a single producer, and a blocking
        /// wait strategy that times out after 10 ms. Both handlers see every published event: one
        /// batches for Speex sending and the other optionally records to a file.
        /// </summary>
        private static void InitialAudioDisruptor()
        {
            // Disruptor requires a power-of-two size; 1024 slots of 320 bytes hold about 10 s of
            // audio at the 10 ms per chunk computed for the 16 kHz mono 16-bit format.
            var disruptor = new Disruptor.Dsl.Disruptor<AudioCallbackEvent>(() => new AudioCallbackEvent(), 1024
                , TaskScheduler.Default,
                ProducerType.Single, new TimeoutBlockingWaitStrategy(TimeSpan.FromMilliseconds(10)));
            //消费者 每320字节调用一次，加入后续存储
            disruptor.HandleEventsWith(new SendAudioEventHandler(), new SaveAudioEventHandler());
            disruptor.Start();
            _audioDisruptor = disruptor;
        }

        /// <summary>
        /// Producer side, running on the native audio thread. It claims a slot without blocking,
        /// copies the native frame into that slot's array and publishes it. When every slot is
        /// still held by the consumers, the frame is dropped and a warning is logged.
        /// </summary>
        private static void OnOriginLocalAudioFrameCallback(ref XRTCAudioFrame frame)
        {
            if (_audioDisruptor == null)
            {
                InitialAudioDisruptor();
            }

            var ringBuffer = _audioDisruptor!.RingBuffer;
            long sequence;
            // TryNext fails instead of waiting when the ring is full, so a slow consumer can never
            // stall the native audio thread.
            if (ringBuffer.TryNext(out sequence))
            {
                try
                {
                    var audioCallbackEvent = ringBuffer[sequence];
                    frame.data.IntPtrToByteArray((int)frame.length, audioCallbackEvent.Audio);
                }
                finally
                {
                    // Publishing in finally guarantees every claimed sequence is published even if
                    // the copy throws; an unpublished sequence would stop both consumers from
                    // moving past it.
                    ringBuffer.Publish(sequence);
                }
            }
            else
            {
                Log.Warn("音频缓冲区已满，当前音频将被丢失");
            }
        }

        /// <summary>
        /// Collects four 320-byte chunks into AudioBuffer (0, 320, 640, 960, then 1280 bytes),
        /// Speex-encodes the full buffer, and queues the result to OnLocalAudioFrameCallback with
        /// speexEncoded true. The shared position and buffer are only touched by this handler.
        /// </summary>
        private class SendAudioEventHandler : IEventHandler<AudioCallbackEvent>
        {
            public void OnEvent(AudioCallbackEvent data, long sequence, bool endOfBatch)
            {
                if (_position < AudioBuffer.Length)
                {
                    data.Audio.CopyTo(AudioBuffer, _position);
                    _position += data.Audio.Length;
                }

                // The encoder returns its own array, so AudioBuffer can be refilled right away
                // while the queued send still holds the encoded data.
                if (_position >= AudioBuffer.Length)
                {
                    // 编码
                    var speexData = SpeexHelper.Instance().Encode(AudioBuffer);
                    // 发送
                    InvokeAudioSync(() =>
                    {
                        OnLocalAudioFrameCallback?.Invoke(speexData, true);
                    });
                    _position = 0;
                }
            }
        }

        /// <summary>
        /// When local audio caching is enabled (value 1), each raw 320-byte chunk is appended to a
        /// per-meeting file. The stream is opened once and kept open, and write errors are logged
        /// without stopping the pipeline.
        /// </summary>
        private class SaveAudioEventHandler : IEventHandler<AudioCallbackEvent>
        {
            public void OnEvent(AudioCallbackEvent data, long sequence, bool endOfBatch)
            {
                // 本地录音
                if (GlobalMeetingInfo.CacheLocalAudio == 1)
                {
                    try
                    {
                        if (isFirst)
                        {
                            string filePath = localAudioCachePath + "/audio_" +
                                              GlobalMeetingInfo.Meeting.MeetingId;
                            // An existing file for the same meeting id is appended to, so
                            // rejoining the same meeting continues one recording.
                            FileMode mode = File.Exists(filePath) ? FileMode.Append : FileMode.Create;
                            fs = new FileStream(filePath, mode);
                            isFirst = false;
                        }

                        fs.Write(data.Audio, 0, data.Audio.Length);
                    }
                    catch (Exception e)
                    {
                        Log.Warn("写入本地音频文件时出错", e);
                    }
                }
            }
        }

        /// <summary>
        /// 写当前数据到本地文件
        /// </summary>
        private static void WriteAudioFile(uint sampleRate, uint channel, byte[] temp, byte[] speex)
        {
            // Same lazy open and append rules as SaveAudioEventHandler, sharing its isFirst flag
            // and stream. Only temp is written, and the sample rate and channel count are logged
            // once, when the file is first opened.
            if (GlobalMeetingInfo.CacheLocalAudio == 1)
            {
                try
                {
                    if (isFirst)
                    {
                        Log.Info($"采样率：{sampleRate} 声道数：{channel}");
                        //打开本地文件
                        string filePath = localAudioCachePath + "/audio_" +
                                          GlobalMeetingInfo.Meeting.MeetingId;
                        FileMode mode = File.Exists(filePath) ? FileMode.Append : FileMode.Create;
                        fs = new FileStream(filePath, mode);
                        isFirst = false;
                    }

                    //写数据到本地
                    fs.Write(temp, 0, temp.Length);
                }
                catch (Exception e)
                {
                    Log.Warn("写入本地音频文件时出错", e);
                }
            }
        }

        #endregion

        private static readonly ILog WrapperLog = log4net.LogManager.GetLogger("XRTCWRAPPER");
        private static readonly ILog Log4Sdk = log4net.LogManager.GetLogger("log4sdk");

        /// <summary>
        /// The native log text is decoded from the pointer as UTF-8, then written at debug level
        /// with its level and module to the log4sdk logger.
        /// </summary>
        private static void onLogCallback(IntPtr ptr, XRTCLogLevel level, string module)
        {
            string logContent = Marshal.PtrToStringUTF8(ptr);
            Log4Sdk.Debug($"[XRTCSDK] [{level}]  {logContent} ({module})");
        }

        /// <summary>
        /// Native fault notice; only an info line is logged.
        /// </summary>
        private static void OnFault()
        {
            Log.Info("崩溃了");
        }

        /// <summary>
        /// Private delegates describe the native callback signatures passed to the set* imports.
        /// The public ones are the shapes subscribers attach to on the events above.
        /// </summary>
        private delegate void GetCustomSignatureConfigContentEventHandler(ref XRTCCustomSignConfig config_content);
        private delegate void GetCustomSignatureConfigLengthEventHandler(ref uint config_length);
        private delegate void LogCallbackEventHandler(IntPtr ptr, XRTCLogLevel level, string module);
        private delegate void OnCameraTestVideoFrameCallbackEventHandler(string userId, XRTCVideoStreamType streamType, ref XRTCVideoFrame frame);
        public delegate void OnConnectionLostEventHandler();
        public delegate void OnConnectionRecoveryEventHandler();
        private delegate void OnDefaultDeviceChangeEventHandler(string deviceInfo, XRTCDeviceType deviceType);
        public delegate void OnDeviceChangeEventHandler(string deviceId, XRTCDeviceType deviceType, XRTCDeviceState state);
        public delegate void OnDevicePermissionDeniedEventHander(XRTCDeviceType type, bool isVisible);
        public delegate void OnEnterRoomEventHandler(int result);
        private delegate void OnErrorEventHandler(XRTCLiteAVError errCode, string errMsg, IntPtr extraInfo);
        public delegate void OnExitRoomEventHandler(int reason);
        private delegate void OnFaultEventHandler();
        public delegate void OnFirstAudioFrameEventHandler(string userId, XRTCAudioType audioType);
        public delegate void OnFirstVideoFrameEventHandler(string userId, XRTCVideoStreamType streamType, int width, int height);
        /// <summary>
        /// A positive encDataLength signals that speexEncData holds encoded audio; 0 means only the
        /// PCM frame is valid.
        /// </summary>
        private delegate void OnLocalAudioFrameCallbackEventHandler(ref XRTCAudioFrame frame, IntPtr speexEncData, int encDataLength);
        public delegate void OnLocalAudioFrameCallbackEventHandlerExt(byte[] data, bool speexEncoded);
        public delegate void OnLocalAudioMutedEventHandler(bool muteState);
        public delegate void OnLocalAudioStartErrorEventHandler(XRTCLiteAVError errorCode, string errMsg);
        public delegate void OnLocalNetworkQualityEventHandler(int quality);
        public delegate void OnLocalUserVoiceVolumeEventHandler(int volume);
        private delegate void OnLocalVideoFrameCallbackEventHandler(XRTCVideoStreamType streamType, ref XRTCVideoFrame frame);
        public delegate void OnLocalVideoFrameCallbackEventHandlerExt(XRTCVideoStreamType streamType, IntPtr data, int width, int height);
        public delegate void OnLocalVideoMutedEventHandler(bool muteState);
        public delegate void OnLocalVideoRenderErrorEventHandler();
        public delegate void OnLocalVideoStartErrorEventHandler(XRTCLiteAVError errorCode, string errMsg);
        private delegate void OnLogInfoEventHandler(string logInfo);
        private delegate void OnNetworkQualityEventHandler(XRTCQualityInfo localQuality, IntPtr remoteQuality, uint remoteQualityCount);
        public delegate void OnOpenSettingDialogEventHander(int page);
        private delegate void OnOriginLocalAudioFrameCallbackEventHandler(ref XRTCAudioFrame frame);
        private delegate void OnRemoteAudioFrameCallbackEventHandler(string userid, ref XRTCAudioFrame frame, IntPtr speexEncData, int encDataLength);
        public delegate void OnRemoteAudioFrameCallbackEventHandlerExt(string userid, byte[] data, bool speexEncoded);
        public delegate void OnRemoteScreenCapturePausedEventHandler(string userId);
        public delegate void OnRemoteScreenCaptureResumedEventHandler(string userId);
        /// <summary>
        /// userData is read as userDataLen UTF-16 characters, not bytes, by onRemoteUserEnterRoom.
        /// </summary>
        private delegate void OnRemoteUserEnterRoomEventHandler(string userId, IntPtr userData, uint userDataLen);
        public delegate void OnRemoteUserEnterRoomEventHandlerExt(string userId, XUserInfo userInfo);
        public delegate void OnRemoteUserLeaveRoomEventHandler(string userId, int reason);
        public delegate void OnRemoteUserVoiceVolumeEventHandler(string uid, int volume);
        /// <summary>
        /// Unlike the local video delegate, the frame struct is passed by value, not by ref.
        /// </summary>
        private delegate void OnRemoteVideoFrameCallbackEventHandler(string userid, XRTCVideoStreamType streamType, XRTCVideoFrame frame);
        public delegate void OnRemoteVideoFrameCallbackEventHandlerExt(string userid, XRTCVideoStreamType streamType, IntPtr data, int width, int height);
        public delegate void OnScreenCaptureCoveredEventHandler();
        public delegate void OnScreenCapturePausedEventHandler(int reason);
        public delegate void OnScreenCaptureResumedEventHandler(int reason);
        public delegate void OnScreenCaptureStartedEventHandler();
        public delegate void OnScreenCaptureStopedEventHandler(int reason);
        public delegate void OnSendFirstLocalAudioFrameEventHandler();
        public delegate void OnSendFirstLocalVideoFrameEventHandler(XRTCVideoStreamType streamType);
        public delegate void OnSpeakingUserChangeEventHandler(string userId);
        private delegate void OnStatisticsEventHandler(IntPtr statics);
        public delegate void OnSystemDefaultDeviceChangedEventHandler(XRTCDeviceType deviceType, string deviceId);
        public delegate void OnTestMicVolumeEventHandler(uint volume);
        public delegate void OnTestSpeakerVolumeEventHandler(uint volume);
        public delegate void OnTestVideoFrameEventHandler(XRTCVideoStreamType streamType, IntPtr data, int width, int height);
        public delegate void OnTryToReconnectEventHandler();
        public delegate void OnUserAudioAvailableEventHandler(string userId, XRTCAudioType audioType, bool available);
        public delegate void OnUserSubStreamAvailableEventHandler(string userId, bool available);
        public delegate void OnUserVideoAvailableEventHandler(string userId, bool available);
        public delegate void OnUserVoiceVolumeEventHandler(IntPtr userVolumes, uint userVolumesCount, uint totalVolume);
        private delegate void OnWarningEventHandler(XRTCLiteAVWarning warningCode, string warningMsg, IntPtr extraInfo);
    }
}
