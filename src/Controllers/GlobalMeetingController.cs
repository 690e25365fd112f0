/*
 * Turns XRTC engine callbacks and screen-share changes into updates of the shared meeting model in
 * GlobalMeetingInfo and into notifications for the rest of the app. The singleton is created
 * lazily and subscribes its handlers inside the same lock that creates it, so the first access to
 * Instance is what starts listening. Audio and video callbacks set attendee camera and mute flags,
 * and speaker changes are forwarded as InternalEvents. Leaving the room maps the engine's exit
 * reason to an ErrorCode, sends an OVER command and asks the main window to close.
 */
using log4net;
using System.Windows.Xps;
using lansaTor.Models;
using lansaTor.Utils;
using lansaTor.XrtcWrapper;

namespace lansaTor.Controllers
{
    /// <summary>
    /// 处理会中的相关操作
    /// </summary>
    class GlobalMeetingController
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(GlobalMeetingController));
        private static GlobalMeetingController _instance = null;
        private static readonly object Padlock = new object();
        private GlobalMeetingController()
        {

        }

        public static GlobalMeetingController Instance
        {
            get
            {
                // Every access takes the lock, so two threads reading Instance at the same moment
                // still get one controller, with each handler subscribed once.
                lock (Padlock)
                {
                    if (_instance != null)
                    {
                        return _instance;
                    }

                    _instance = new GlobalMeetingController();
                    // Runs once, before any caller receives the instance, because later accesses
                    // return early at the null check above.
                    _instance.InitXRTCEventProcessor();
                    return _instance;
                }
            }
        }

        private void InitXRTCEventProcessor()
        {

            XRTCCallbackEvents.OnExitRoom += XRTCCallbackEventsOnOnExitRoom;
            XRTCCallbackEvents.OnUserAudioAvailable += XRTCCallbackEventsOnOnUserAudioAvailable;
            XRTCCallbackEvents.OnLocalAudioMuted += XRTCCallbackEvents_OnLocalAudioMuted;
            XRTCCallbackEvents.OnUserVideoAvailable += XRTCCallbackEventsOnOnUserVideoAvailable;
            XRTCCallbackEvents.OnLocalVideoMuted += XRTCCallbackEvents_OnLocalVideoMuted;
            XRTCCallbackEvents.OnSpeakingUserChange += XRTCCallbackEventsOnOnSpeakingUserChange;

            InternalEvents.ShareScreenStateChanged += OnShareScreenAvailable;
        }

        private void InternalEvents_OnIsFirstEstablishingConnectionEvent()
        {
            if (GlobalMeetingInfo.RpcParam.transcribe == 1)
            {
                CommandController.SendCommand(new CommandArgs
                {
                    command = "SWITCH_TRANSCRIBE",
                    data = new
                    {
                        status = "on"
                    }
                }, false);
            }
        }   

        private void OnShareScreenAvailable(Attendee attendee)
        {
            // A tip appears only when someone other than the local user stops sharing. Share
            // starts and the local user's own share are ignored.
            if (!attendee.isSharing)
            {
                if (attendee.accountId != GlobalMeetingInfo.LocalAccountId)
                {
                    // Names longer than 16 characters are cut to their first 16 and followed by
                    // "...". For example, a 20-character name shows characters 1 to 16 and then
                    // the dots.
                    if (attendee.name.Length > 16)
                    {
                        var attendeeName = attendee.name.Substring(0, 16);
                        InternalEvents.TriggerMainWindowTopTipChanged($"\"{attendeeName}...\"的桌面共享已结束", 3, 0);
                    }
                    else
                    {
                        InternalEvents.TriggerMainWindowTopTipChanged($"\"{attendee.name}\"的桌面共享已结束", 3, 0);
                    }
                }
             
            }
        }


    

        private void XRTCCallbackEventsOnOnSpeakingUserChange(string userid)
        {
            // The speaker's attendee record is looked up by account id and passed on as is,
            // including null if that id is unknown.
            InternalEvents.TriggerSpeakerChanged(GlobalMeetingInfo.Meeting.GetAttendeeByAccountId(userid));
        }

        private void XRTCCallbackEvents_OnLocalVideoMuted(bool muteState)
        {
            // The engine reports mute state, so the value is inverted: muteState true stores
            // camera open as false.
            GlobalMeetingInfo.Meeting.SetAttendeeOpenCamera(XRTCRoomInfos.LocalUserId, !muteState);
        }

        private void XRTCCallbackEvents_OnLocalAudioMuted(bool muteState)
        {
            // The stored value is a forbid flag, so muteState passes through unchanged, unlike the
            // camera case above.
            GlobalMeetingInfo.Meeting.SetAttendeeSoundForbid(XRTCRoomInfos.LocalUserId, muteState);
        }


        private void XRTCCallbackEventsOnOnUserVideoAvailable(string userid, bool available)
        {
            // Unlike the local camera callback, the remote one reports availability, so the value
            // is stored without inverting.
            GlobalMeetingInfo.Meeting.SetAttendeeOpenCamera(userid, available);
        }

        private void XRTCCallbackEventsOnOnUserAudioAvailable(string userid, XRTCAudioType audioType, bool available)
        {
            // Only microphone audio updates the attendee, and other audio types leave the flag
            // alone. Availability is inverted into the forbid flag.
            if (audioType == XRTCAudioType.XRTCAudioType_Micro)
            {
                GlobalMeetingInfo.Meeting.SetAttendeeSoundForbid(userid, !available);
            }
        }

        private void XRTCCallbackEventsOnOnExitRoom(int reason)
        {
            // Set before the dialog check, so it is set even when the handler returns early.
            RtcMessageController.IsClosing = true;
            Log.Info($"XRTCCallbackEventsOnOnExitRoom,reason:{reason}");

            // While the end-meeting confirmation is showing, this handler sends no OVER command
            // and does not close the main window.
            if (GlobalMeetingInfo.IsShowingEndMeetingDialog)
            {
                Log.Info("The meeting is currently ending, please wait a moment...");
                return;
            }
            
        
            var retcode = GetErrorCodeByReason(reason);
            // endReason becomes "1" only when the local attendee is found, is a host, and left for
            // a reason other than repeat login or being kicked. Every other case sends "2",
            // including a local attendee missing from the meeting.
            var endReason = "2";
            var attendee = GlobalMeetingInfo.Meeting.GetAttendeeByAccountId(GlobalMeetingInfo.LocalAccountId);
            if (attendee != null
                && RoleEnumHelper.IsHost(attendee.role)
                && !(reason == (int)XRTCExitReason.REPEAT_LOGIN || reason == (int)XRTCExitReason.BE_KICKED))//主持人被踢或重复进入房间时下面的reason错误
            {
                endReason = "1";           
            }

            // The OVER command carries the description of the mapped ErrorCode, and the same
            // ErrorCode goes to the main-window close request.
            CommandController.SendCommand(new CommandArgs
            {
                command = "OVER",
                data = new
                {
                    reason=endReason,
                    error_info = retcode.Description
                }
            }, false);
            InternalEvents.TriggerMainWindowClose(retcode, false);
        }

        /// <summary>
        /// Maps the four known exit reasons to their ErrorCode. Any other value gives
        /// OtherReasonQuitRoom.
        /// </summary>
        private ErrorCode GetErrorCodeByReason(int reason)
        {
            if (reason == (int)XRTCExitReason.SELF_EXIT)
            {
                return ErrorCode.UserQuitMeeting;
            }else if (reason == (int)XRTCExitReason.BE_KICKED)
            {
                return ErrorCode.BeKickedByServer;
            }else if (reason == (int)XRTCExitReason.ROOM_DISBANDED)
            {
                return ErrorCode.RoomHasBeenDisbanded;
            }else if (reason == (int)XRTCExitReason.REPEAT_LOGIN)
            {
                return ErrorCode.RepeatLogin;
            }

            return ErrorCode.OtherReasonQuitRoom;
        }
    }
}
