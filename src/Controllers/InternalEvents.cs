/*
 * Acts as a process-wide static event hub: code that detects a change calls one of the Trigger
 * methods, which usually writes a log4net debug line and then raises the matching static event,
 * and other parts of the client subscribe to those events. Handlers run synchronously on the
 * caller's thread, except in TriggerUserUpdate and TriggerSwitchLocalCamera, which first move onto
 * the WPF dispatcher thread. TriggerSwitchLocalCamera also reads camera availability from the
 * LocalStateManagement singleton before it starts or stops local video through XRTCApi. The
 * first-connection event is paired with a flag and a shared lock so that subscribers attaching
 * after the connection exists can still react.
 */
using lansaTor.Common.Utils;
using lansaTor.SubtitleModule;
using lansaTor.Utils;
using lansaTor.XrtcWrapper;
using log4net;
using Newtonsoft.Json;
using System;
using System.Windows;

namespace lansaTor.Controllers
{
    /// <summary>
    /// 程序内部事件，主要用于代理事件
    /// </summary>
    public class InternalEvents
    {   
        // 忽略静态字段初始化器，因为我们打算只在app. xaml中初始化Log4Net日志管理器
#pragma warning disable CA1810
        static InternalEvents()
#pragma warning restore CA1810
        {
        }

        /// <summary>
        /// Because the class declares an explicit static constructor, C# runs this initializer on
        /// the first access to a static member of the class rather than at an earlier, unspecified
        /// time, so the logger is fetched only once the class is first used.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(InternalEvents));

        /// <summary>
        ///  参会人列表变更
        /// </summary>
        public static event Action<int> AttendeeListChanged;

        /// <summary>
        ///  参会人进入或离开会议
        /// </summary>
        public static event Action<string, bool> UserEnterOrLeave;

        /// <summary>
        ///  参会人信息变更
        /// </summary>
        public static event Action<Models.Attendee> UserUpdate;

        /// <summary>
        /// 说话人变更
        /// </summary>
        public static event Action<Models.Attendee> SpeakerChanged;

        /// <summary>
        ///  mainWindow窗口关闭
        /// </summary>
        public static event Action<ErrorCode, bool> OnMainWindowClose;

        /// <summary>
        ///  等候室窗口关闭
        /// </summary>
        public static event Action<ErrorCode, bool> OnWaitingRoomWindowClose;

        /// <summary>
        /// mainWindow窗口中间提示状态
        /// </summary>
        public static event Action<string, int> OnMainWindowCenterTipChanged;

        /// <summary>
        /// mainWindow窗口顶部提示状态
        /// </summary>
        public static event Action<string, int, int> OnMainWindowTopTipChanged;

        /// <summary>
        /// mainWindow窗口延长会议
        /// </summary>
        public static event Action<int, int, int> OnMainWindowExtendMeetingChanged;

        /// <summary>
        /// 参会人音频变更事件
        /// </summary>
        public static event Action<Models.Attendee> UserAudioStateChanged;

        /// <summary>
        /// 参会人设备类型变更事件
        /// </summary>
        public static event Action<string, int> UserDeviceTypeChanged;

        /// <summary>
        /// 角色变更事件
        /// </summary>
        public static event Action<Models.Attendee> UserRoleChanged;

        /// <summary>
        /// 焦点视频变更事件
        /// </summary>
        public static event Action<string, bool> FocusVideoChanged;

        /// <summary>
        /// 视频变更事件
        /// </summary>
        public static event Action<Models.Attendee> UserVideoStateChanged;

        /// <summary>
        /// 共享屏幕变更事件
        /// </summary>
        public static event Action<Models.Attendee> ShareScreenStateChanged;

        /// <summary>
        /// 名称变更事件
        /// </summary>
        public static event Action<string, string> UserNameChanged;

        /// <summary>
        /// 全员静音事件
        /// </summary>
        public static event Action AllMuteEvent;

        /// <summary>
        /// 等候室入会事件
        /// </summary>
        public static event Action<string> JoinFromWaitingRoomEvent;

        /// <summary>
        /// WebSocketSharp客户端重新连接
        /// </summary>
        public static event Action OnWebSocketSharpClientReconnect;

        /// <summary>
        /// 第一次建立连接
        /// </summary>
        public static event Action OnIsFirstEstablishingConnectionEvent;

        /// <summary>
        /// 已建立过首次连接；与订阅同在 FirstConnectionLock 下读写，晚于连接建立的订阅者据此补做
        /// </summary>
        public static bool IsFirstConnectionEstablished { get; private set; }
        /// <summary>
        /// Public so subscribers can hold it around their own check of IsFirstConnectionEstablished
        /// and their subscription; since the trigger sets the flag and copies the handlers under
        /// this same lock, a subscriber either lands in that copy and is called, or finds the flag
        /// already true and does its catch-up itself, with no window in which both are missed.
        /// </summary>
        public static readonly object FirstConnectionLock = new object();

        /// <summary>
        /// 打开本地摄像头的辅助事件
        /// </summary>
        /// <remarks>
        /// 第一个参数表示打开还是闭关本地摄像头的事件，true: 打开，false: 关闭
        /// </remarks>
        public static event Action<bool> SwitchLocalCamera;

        /// <summary>
        /// 断开语音rtc事件
        /// </summary>
        public static event Action<bool> RtcCloseByAudio;

        /// <summary>
        /// 清除与会者列表事件
        /// </summary>
        public static event Action ClearAttendees;

        /// <summary>
        /// 选择共享的桌面或者窗口的position事件
        /// </summary>
        public static event Action<int> ChooseSharePositionEvent;

        /// <summary>
        /// 自动结束共享事件
        /// </summary>
        public static event Action CloseShare;

        /// <summary>
        /// 控制字幕状态的事件
        /// </summary>
        public static event Action<bool> ControlCaption;

        /// <summary>
        /// 控制是否允许成员开启字幕的事件
        /// </summary>
        public static event Action<bool> AllowAttendeeOpen;

        /// <summary>
        /// 关闭字幕设置pop
        /// </summary>
        public static event Action CloseCaptionSetting;

        /// <summary>
        /// 移除字幕item
        /// </summary>
        public static event Action<string> RemoveCaptionItem;

        /// <summary>
        /// 字幕对象语言变更
        /// </summary>
        public static event Action<CaptionLanguageSupport> OriginLanguageChanged;

        /// <summary>
        /// 字幕翻译语言变更
        /// </summary>
        public static event Action<CaptionLanguageSupport> TranslateLanguageChanged;

        /// <summary>
        /// 允许双语变更
        /// </summary>
        public static event Action<bool> AllowTranslateShowStateChanged;

        /// <summary>
        /// 获取字幕系统配置成功，更新可选语言列表
        /// </summary>
        public static event Action GetCaptionSysConfigSuccess;

        /// <summary>
        /// 更新Item变更
        /// </summary>
        public static event Action UpdateCaptionItem;

        /// <summary>
        /// 全局字体大小变更
        /// </summary>
        public static event Action CaptionTextSizeChange;

        /// <summary>
        ///  购买字幕权益成功事件
        /// </summary>
        public static event Action PurchasedCaptionRights;

        /// <summary>
        /// 字幕置顶事件
        /// </summary>
        public static event Action SetTopMostEvent;

        /// <summary>
        /// 字幕体验权益使用完成，会议结束事件
        /// </summary>
        public static event Action CaptionTrialTimeOut;

        /// <summary>
        /// 接收语音事件
        /// </summary>
        public static event Action<bool> VoiceReceiptChanged;

        /// <summary>
        /// 触发第一次建立连接事件
        /// </summary>
        public static void TriggerIsFirstEstablishingConnectionEvent()
        {   
            Log.Debug($"TriggerIsFirstEstablishingConnectionEvent");
            // The delegate is copied while the lock is held and invoked after the lock is
            // released, so handlers never run inside FirstConnectionLock and a slow handler cannot
            // hold up threads waiting to subscribe.
            Action handlers;
            lock (FirstConnectionLock)
            {
                // Set before the copy is taken, and only ever set to true in this class, so once
                // the connection has been triggered the flag stays true.
                IsFirstConnectionEstablished = true;
                handlers = OnIsFirstEstablishingConnectionEvent;
            }
            // A null copy means nobody had subscribed yet; the flag is still set, which is what
            // later subscribers rely on.
            handlers?.Invoke();
        }


        /// <summary>
        /// 触发进入参会人列表变更事件
        /// </summary>
        /// <param name="attendeesCount">场会人个数</param>
        public static void TriggerAttendeeListChanged(int attendeesCount)
        {   
            Log.Debug($"TriggerAttendeeListChanged");
            // The null-conditional call reads the event field once, so it does nothing when there
            // are no subscribers and does not throw if the last handler is removed between the
            // check and the call; the same holds for every other event raised here.
            AttendeeListChanged?.Invoke(attendeesCount);
        }

        /// <summary>
        /// 触发参会人进入或离开会议事件
        /// </summary>
        /// <param name="accountId">参会人账号</param>
        /// <param name="isLeave">是否离开</param>
        public static void TriggerUserEnterOrLeave(string accountId, bool isLeave)
        {
            Log.Debug($"TriggerUserEnterOrLeave:account:{accountId},isLeave:{isLeave}");
            // Handlers receive the account and isLeave, with true meaning the attendee left.
            UserEnterOrLeave?.Invoke(accountId, isLeave);
        }

        /// <summary>
        /// 触发参会人信息变更事件
        /// </summary>
        /// <param name="attendee">参会人对象</param>
        public static void TriggerUserUpdate(Models.Attendee attendee)
        {   
            // Only the method name is logged, not which attendee changed.
            Log.Debug($"TriggerUserUpdate");
            // Dispatcher.Invoke is synchronous: the calling thread waits until every UserUpdate
            // handler has returned on the UI thread, and a call made from the UI thread runs the
            // delegate directly. Application.Current is only non-null while a WPF Application
            // object exists.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                // Running here lets handlers update UI-bound objects without their own thread
                // switch; the other Trigger methods, apart from TriggerSwitchLocalCamera, give no
                // such guarantee.
                UserUpdate?.Invoke(attendee);
            });
        }


        /// <summary>
        /// 触发mainWindow窗口关闭通知. 
        /// </summary>
        public static void TriggerMainWindowClose(ErrorCode errorCode, bool isConfirmAgain = true)
        {
            // Unlike most triggers nothing is logged; isConfirmAgain defaults to true and is
            // passed to every handler unchanged.
            OnMainWindowClose?.Invoke(errorCode, isConfirmAgain);
        }

        /// <summary>
        /// 触发等候室窗口关闭通知. 
        /// </summary>
        public static void TriggerWaitingRoomWindowClose(ErrorCode errorCode, bool isConfirmAgain = true)
        {
            OnWaitingRoomWindowClose?.Invoke(errorCode, isConfirmAgain);
        }

        /// <summary>
        /// 触发mainWindow窗口会议中间提示框消息
        /// </summary>
        public static void TriggerMainWindowCenterTipChanged(string message, int duration = 3)
        {
            // Message and duration are forwarded as given; a call that passes only a message sends
            // the default 3.
            OnMainWindowCenterTipChanged?.Invoke(message, duration);
        }

        /// <summary>
        /// 触发mainWindow窗口会议顶部提示框消息
        /// </summary>
        public static void TriggerMainWindowTopTipChanged(string message, int duration = 3, int type = 0)
        {
            // The log records the message text but neither duration nor type.
            Log.Debug($"触发顶部弹tips提醒：{message}");
            // type defaults to 0; what each value means is decided by the subscribers.
            OnMainWindowTopTipChanged?.Invoke(message, duration, type);
        }

        /// <summary>
        /// 触发mainWindow窗口会议顶部时间剩余提示框动作
        /// </summary>
        public static void TriggerMainWindowExtendMeetingChanged(int remainingTime, int width = 230, int height = 300)
        {
            // The default size of 230 by 300 is used when a caller gives only the remaining time;
            // all three values go to handlers unchanged.
            OnMainWindowExtendMeetingChanged?.Invoke(remainingTime, width, height);
        }

        /// <summary>
        ///  触发参会人音频状态变更事件
        /// </summary>
        /// <param name="attendee">参会人对象</param>
        public static void TriggerUserAudioStateChanged(Models.Attendee attendee)
        {
            // The interpolated string, including ToJson on the attendee, is built before Log.Debug
            // is called, so the attendee is serialized on every call even when debug logging is
            // off; the same applies to the other ToJson log lines below.
            Log.Debug($"触发参会人音频变更事件，触发参会人：{attendee.ToJson()}");
            UserAudioStateChanged?.Invoke(attendee);
        }

        /// <summary>
        ///  触发参会人设备类型变更事件
        /// </summary>
        /// <param name="accountId">参会人账号</param>
        /// <param name="deviceType">设备类型</param>
        public static void TriggerUseDeviceTypeChanged(string accountId, int deviceType)
        {
            // Only the account is logged; deviceType reaches the handlers but not the log.
            Log.Debug($"触发用户设备类型变更事件，触发参会人：{accountId}");
            UserDeviceTypeChanged?.Invoke(accountId, deviceType);
        }


        /// <summary>
        /// 触发参会人角色变更事件
        /// </summary>
        /// <param name="attendee">参会人对象</param>
        public static void TriggerUserRoleChanged(Models.Attendee attendee)
        {
            Log.Debug($"触发角色变更事件，触发参会人：{attendee.ToJson()}");
            UserRoleChanged?.Invoke(attendee);
        }

        /// <summary>
        /// 触发焦点视频开关变更事件
        /// </summary>
        /// <param name="accountId">参会人账号</param>
        /// <param name="isFocusVideo">是否焦点视频</param>
        public static void TriggerFocusVideoChanged(string accountId, bool isFocusVideo)
        {
            Log.Debug($"触发焦点视频变更事件，触发参会人：{accountId}，isFocusVideo：{isFocusVideo}");
            // Handlers receive the account and whether it is now the focus video, not an Attendee
            // object.
            FocusVideoChanged?.Invoke(accountId, isFocusVideo);
        }


        /// <summary>
        ///  触发参会人视频状态变更事件
        /// </summary>
        /// <param name="attendee">参会人对象</param>
        public static void TriggerUserVideoStateChanged(Models.Attendee attendee)
        {
            Log.Debug($"触发参会人视频变更事件，触发参会人：{attendee.ToJson()}");
            UserVideoStateChanged?.Invoke(attendee);
        }


        /// <summary>
        ///  触发共享屏幕变更事件
        /// </summary>
        /// <param name="attendee">参会人对象</param>
        public static void TriggerShareScreenStateChanged(Models.Attendee attendee)
        {
            Log.Debug($"触发共享屏幕变更事件，触发参会人：{attendee.ToJson()}");
            ShareScreenStateChanged?.Invoke(attendee);
        }

        /// <summary>
        /// 触发说话人变更事件
        /// </summary>
        /// <param name="attendee">参会人对象</param>
        public static void TriggerSpeakerChanged(Models.Attendee attendee)
        {
            Log.Debug($"触发说话人变更事件，当前说话人：{attendee.ToJson()}");
            // Unlike UserUpdate, this is raised on the caller's thread, so handlers that touch WPF
            // elements run on whatever thread the caller used.
            SpeakerChanged?.Invoke(attendee);
        }

        /// <summary>
        ///  触发参会人名称变更事件
        /// </summary>
        /// <param name="accountId">参会人账号</param>
        /// <param name="name">名称</param>
        public static void TriggerUserNameChanged(string accountId, string name)
        {
            Log.Debug($"触发名称变更事件，触发参会人：accountId:{accountId}, name:{name}");
            UserNameChanged?.Invoke(accountId, name);
        }

        /// <summary>
        ///  触发全员静音
        /// </summary>
        /// <param name="accountId">参会人账号</param>
        public static void TriggerAllMute(string accountId)
        {
            // accountId is used only in the log; AllMuteEvent carries no arguments, so handlers
            // cannot tell who muted everyone.
            Log.Debug($"触发全员静音事件，触发参会人：{accountId}");
            AllMuteEvent?.Invoke();
        }


        /// <summary>
        ///  触发webSocketSharp客户端重新连接
        /// </summary>
        public static void TriggerWebSocketSharpClientReconnect()
        {   
            Log.Debug($"TriggerWebSocketSharpClientReconnect");
            OnWebSocketSharpClientReconnect?.Invoke();
        }

        /// <summary>
        /// 触发本地摄像头开关事件
        /// </summary>
        /// <param name="open">true: 打开，false: 关闭</param>
        public static void TriggerSwitchLocalCamera(bool open)
        {
            // The availability check, the event and the XRTC call all run in that order on the UI
            // thread, and the caller blocks until they finish.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                // When no camera device is available, the user gets a top tip with the default
                // duration 3 and type 0 and the method returns, so neither SwitchLocalCamera
                // handlers nor XRTCApi are reached; any status other than Disable carries on.
                if (LocalStateManagement.GetInstance().CameraStatus == LocalStateManagement.CameraStatusEnum.Disable)
                {
                    Log.Debug($"打开或关闭本地摄像头：无可用设备");
                    // Going through the trigger means the tip is also logged and raised through
                    // OnMainWindowTopTipChanged, here on the UI thread.
                    TriggerMainWindowTopTipChanged("无可用摄像头");
                    return;

                }


                Log.Debug($"打开或关闭本地摄像头{open}");
                // Handlers hear the requested state before local video is actually started or
                // stopped below.
                SwitchLocalCamera?.Invoke(open);
                if (!open)
                {
                    // Closing ends with StopLocalVideo only after every SwitchLocalCamera handler
                    // has returned.
                    XRTCApi.StopLocalVideo();
                }
                else
                {
                    XRTCApi.StartLocalVideo(false);
                }
            });
        }

        /// <summary>
        /// 触发从等候室入会事件
        /// </summary>
        /// <param name="accountId">参会人账号</param>
        public static void TriggerJoinFromWaitingRoom(string accountId)
        {
            Log.Debug($"触发从等候室入会事件，触发参会人：{accountId}");
            JoinFromWaitingRoomEvent?.Invoke(accountId);
        }


        /// <summary>
        /// 触发从rtc断开语音事件
        /// </summary>
        /// <param name="close">是否断开</param>
        public static void TriggerRtcCloseByAudio(bool close)
        {
            Log.Debug($"触发因为音频原因导致rtc断开事件,{close}");
            // Both true and false are logged and forwarded.
            RtcCloseByAudio?.Invoke(close);
        }

        /// <summary>
        /// 触发清除与会人列表事件
        /// </summary>
        public static void TriggerClearAttendee()
        {
            Log.Debug($"触发因为音频原因导致rtc断开事件");
            // Subscribers to ClearAttendees run first, then AttendeeListChanged is raised with a
            // count of 0 so count listeners match the emptied list.
            ClearAttendees?.Invoke();
            // Raised directly rather than through TriggerAttendeeListChanged, so no second log
            // line is written.
            AttendeeListChanged?.Invoke(0);
        }

        /// <summary>
        /// 触发选择共享的桌面或者窗口的position事件
        /// </summary>
        /// <param name="position">共享的桌面或者窗口的position</param>
        public static void TriggerChooseSharePosition(int position)
        {
            Log.Debug($"触发选择共享桌面或者窗口的position事件:{position}");
            // The position value is passed through untouched; its meaning is set by whoever raises
            // and handles it.
            ChooseSharePositionEvent?.Invoke(position);
        }
        /// <summary>
        /// 触发自动结束共享事件
        /// </summary>
        public static void TriggerCloseShare()
        {
            Log.Debug($"触发自动结束共享事件");
            CloseShare?.Invoke();
        }

        /// <summary>
        /// 触发控制字幕开关
        /// </summary>
        /// <param name="open">true: 打开，false: 关闭</param>
        public static void TriggerControlCaption(bool open)
        {
            Log.Debug($"触发字幕开关状态事件");
            // open is not logged, only that the toggle fired.
            ControlCaption?.Invoke(open);
        }

        /// <summary>
        /// 触发是否允许成员开启字幕
        /// </summary>
        /// <param name="open">true: 允许，false: 不允许</param>
        public static void TriggerAllowAttendeeOpen(bool open)
        {
            Log.Debug($"触发是否允许成员开启字幕事件");
            AllowAttendeeOpen?.Invoke(open);
        }

        /// <summary>
        /// 触发关闭字幕设置pop
        /// </summary>
        public static void TriggerCloseCaptionSetting()
        {
            Log.Debug($"触发关闭字幕设置事件");
            CloseCaptionSetting?.Invoke();
        }


        /// <summary>
        /// 触发移除字幕item
        /// </summary>
        /// <param name="accountId">参会人账号</param>
        public static void TriggerRemoveItem(string accountId)
        {
            Log.Debug($"触发移除字幕item事件");
            // accountId is passed to handlers but not logged.
            RemoveCaptionItem?.Invoke(accountId);
        }


        /// <summary>
        /// 字幕语言变更
        /// </summary>
        /// <param name="lang">支持语言</param>
        public static void TriggerOriginLanguageChanged(CaptionLanguageSupport lang)
        {
            Log.Debug($"触发字幕语言变更事件");
            // The CaptionLanguageSupport object is handed to handlers as is; no copy is made here.
            OriginLanguageChanged?.Invoke(lang);
        }

        /// <summary>
        /// 字幕翻译语言变更
        /// </summary>
        /// <param name="lang">支持语言</param>
        public static void TriggerTranlsateLanguageChanged(CaptionLanguageSupport lang)
        {
            Log.Debug($"触发字幕翻译语言变更事件");
            TranslateLanguageChanged?.Invoke(lang);
        }


        /// <summary>
        /// 双语字幕开关变更
        /// </summary>
        /// <param name="isAllow">是否允许双语显示</param>
        public static void TriggerAllowTranslateShowStateChanged(bool isAllow)
        {
            Log.Debug($"触发是否允许双语显示变更事件");
            AllowTranslateShowStateChanged?.Invoke(isAllow);
        }

        /// <summary>
        /// 触发获取字幕系统配置成功事件
        /// </summary>
        public static void TriggerGetCaptionSysConfigSuccess()
        {
            Log.Debug($"触发获取字幕配置成功事件");
            // No arguments are passed; the event only signals that the fetch succeeded.
            GetCaptionSysConfigSuccess?.Invoke();
        }

        /// <summary>
        /// 触发字幕item样式变更事件
        /// </summary>
        public static void TriggerUpdateCaptionItem()
        {
            Log.Debug($"触发更新字幕条样式事件");
            // No style data travels with the event; it only tells handlers to refresh.
            UpdateCaptionItem?.Invoke();
        }

        /// <summary>
        /// 触发字幕字号事件
        /// </summary>
        public static void TriggerCaptionTextSizeChanged()
        {
            Log.Debug($"触发字幕字体大小变更事件");
            CaptionTextSizeChange?.Invoke();
        }

        /// <summary>
        /// 触发购买成功事件
        /// </summary>
        public static void TriggerPurchasedCaptionRights()
        {
            Log.Debug($"[Purchase Caption Rights]Trigger user purchase caption event");
            PurchasedCaptionRights?.Invoke();
        }

        /// <summary>
        /// 字幕层置顶
        /// </summary>
        public static void TriggerSetTopMost()
        {
            Log.Debug($"字幕置顶事件");
            SetTopMostEvent?.Invoke();
        }

        /// <summary>
        /// 字幕体验权益试用结束，会议结束通知
        /// </summary>
        public static void TriggerCaptionTrialTimeOut()
        {
            Log.Debug($"字幕试用到期事件");
            // Handlers run synchronously, so the trigger returns only after every end-of-meeting
            // reaction attached here has finished.
            CaptionTrialTimeOut?.Invoke();
        }

        /// <summary>
        /// 触发接收语音变更事件
        /// </summary>
        public static void TriggerVoiceReceiptChanged(bool enable)
        {
            Log.Debug($"接收语音状态改变事件");
            // enable is forwarded to handlers but not included in the log message.
            VoiceReceiptChanged?.Invoke(enable);
        }
    }
}
