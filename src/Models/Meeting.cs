/*
 * Holds the current meeting's settings and three attendee lists: confirmed attendees, attendees
 * reported by RTC before they were confirmed, and role-only stubs for accounts found in neither
 * list. Notification updates (AddOrUpdateAttendee with notify true) add confirmed attendees and
 * merge any pending RTC entry or stub role for them. RTC updates (notify false, or SetAttendees)
 * change attendees already confirmed in place and park unknown accounts in the pending list. Most
 * public setters queue their work through InvokeMeetingSync onto the shared MeetingThreadPool, and
 * changes are reported to the UI through InternalEvents.
 */
using lansaTor.Common.Utils;
using lansaTor.Controllers;
using lansaTor.XrtcWrapper;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace lansaTor.Models
{
    /// <summary>
    /// The locks and the worker pool are static, so every Meeting instance shares them;
    /// AttendeesLock is taken around access to Attendees, RtcAttendeesLock around RtcAttendees and
    /// SpecialAttendeesLock around reads of SpecialAttendees.
    /// </summary>
    public class Meeting
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(Meeting));
        
        /// <summary>
        ///  参会者相关
        /// </summary>
        private static readonly ReaderWriterLockSlim AttendeesLock = new ReaderWriterLockSlim();

        // 自定义工作线程
        private static readonly QueuedActionPool MeetingThreadPool = new QueuedActionPool("MeetingThreadPool");

        // 存放rtc先入会的人
        private static readonly ReaderWriterLockSlim RtcAttendeesLock = new ReaderWriterLockSlim();
        // 异常的人
        private static readonly ReaderWriterLockSlim SpecialAttendeesLock = new ReaderWriterLockSlim();

        /// <summary>
        /// 焦点视频区的焦点视频的用户
        /// </summary>
        public string FocusUser;
        
        /// <summary>
        /// 高亮显示的用户
        /// </summary>
        public string HighLightUserId;

        /// <summary>
        /// 会议标题
        /// </summary>
        public string Title { get; internal set; }

        /// <summary>
        /// 会议加入地址
        /// </summary>
        public string JoinUrl { get; internal set; }

        /// <summary>
        /// 会议ID
        /// </summary>
        public long MeetingId { get; internal set; }

        /// <summary>
        /// 会议密码
        /// </summary>
        public string Password { get; internal set; }

        /// <summary>
        /// 会议发起者ID
        /// </summary>

        public string Initiator { get; internal set; }

        public string InitiatorName
        {
            internal set { _initiatorName = value; }
            get
            {
                // Looks the initiator up in the attendee list on every read and caches the found
                // name in _initiatorName. When the list has no matching account, or Initiator is
                // empty, the getter returns null; a value given to the setter is only overwritten
                // by a later lookup and is never returned directly.
                if (Attendees!=null && !string.IsNullOrEmpty(Initiator))
                {
                    AttendeesLock.EnterReadLock();
                    Attendee attendee = Attendees.FirstOrDefault(a => a.accountId == Initiator);
                    AttendeesLock.ExitReadLock();
                    if (attendee != null)
                    {
                        _initiatorName = attendee.name;
                        return _initiatorName;
                    }
                }
                return null;
            }
        }
        private string _initiatorName;

        /// <summary>
        /// 会议pmi号
        /// </summary>
        public int Pmi { get; internal set; }

        /// <summary>
        /// 会议类型
        /// </summary>
        public int MeetingType { get; internal set; }

        /// <summary>
        /// 全员静音
        /// </summary>
        public bool AllSoundOff { get; internal set; }

        /// <summary>
        /// 允许自主解除静音
        /// </summary>
        public bool AllowSelfRelieve { get; internal set; } = true;

        /// <summary>
        /// 设置全员静音时间
        /// </summary>
        public long AllSoundOffTime { get; internal set; }

        /// <summary>
        /// 会议页面显示语言
        /// </summary>
        public string Lang { get; internal set; }

        /// <summary>
        /// 是否需要直播
        /// </summary>
        public bool IsLive { get; internal set; }

        /// <summary>
        /// 是否开启会议屏幕水印
        /// </summary>
        public bool ScreenWatermark { get; internal set; }

        /// <summary>
        /// 是否开启会议屏幕水印
        /// </summary>
        public bool ScreenWatermarkSwitch { get; internal set; }


        public bool IsMilefenUser { get; set; }
        /// <summary>
        /// 会议开始时间
        /// </summary>
        public long StartTime { get; internal set; }

        /// <summary>
        /// 转写
        /// </summary>
        public bool AllowTranscribe { get; internal set; }


        /// <summary>
        /// 转写:转写语言(翻译语言)
        /// </summary>
        public bool Translate { get; internal set; }

        /// <summary>
        /// 白板
        /// </summary>

        public bool WhiteBoardSharing { get; internal set; }

        /// <summary>
        /// 主持人共享白板参会者账号
        /// </summary>
        public string WhiteBoardSharingAid { get; internal set; }

        /// <summary>
        /// 联合批注白板
        /// </summary>
        public bool WhiteBoardCollaboration { get; internal set; }

        /// <summary>
        /// 联合批注白板共享者账号id
        /// </summary>
        public string WhiteBoardCollaborationAid { get; internal set; }

        /// <summary>
        /// 网页共享
        /// </summary>

        public bool SharePermission { get; internal set; }

        /// <summary>
        /// 参会范围 1所有人可见（默认）2仅主持人
        /// </summary>
        public int ShareRange { get; internal set; } = 1;

        /// <summary>
        /// 讨论范围 1所有人2仅主持人3仅个人
        /// </summary>
        public int ChatRange { get; internal set; } = 1;


        /// <summary>
        /// 全景用户
        /// </summary>
        public List<long> GlobalPerspectiveUserIds { get; internal set; }

        /// <summary>
        /// 虚拟背景用户
        /// </summary>
        public List<long> SpecifyMemberUserIds { get; internal set; }

        /// <summary>
        /// 视频研讨室成员账号
        /// </summary>
        public List<long> VideoScreenUserIds { get; internal set; }

        /// <summary>
        /// 会议第一次加载
        /// </summary>
        public bool IsFirstLoad { get; set; } = true;

        /// <summary>
        /// 焦点视频开启的2人，23语言模式
        /// </summary>
        public List<string> FocusUserIds { get; internal set; }

        /// <summary>
        /// 共享屏幕的用户账号
        /// </summary>
        public string sharingAid
        {
            internal set { _sharingAid = value; }
            get
            {
                // Takes the first attendee flagged isSharing and caches its account id in
                // _sharingAid. If the list is non-empty but nobody is sharing, the last cached
                // value is returned unchanged. An empty list returns an empty string without
                // touching the cache.
                List<Attendee> tmpList = Attendees;
                if (tmpList != null && tmpList.Count > 0)
                {
                    AttendeesLock.EnterReadLock();
                    foreach (var attendee in Attendees.Where(attendee => attendee.isSharing))
                    {
                        _sharingAid = attendee.accountId;
                        break;
                    }
                    AttendeesLock.ExitReadLock();
                    return _sharingAid;
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Cache behind sharingAid, written by its setter, by the getter's scan and by Clear.
        /// </summary>
        private string _sharingAid;


        /// <summary>
        /// 会议创建者的账号id账号id
        /// </summary>
        public string Creator { get; internal set; }

        /// <summary>
        /// 会议是否锁定
        /// </summary>
        public bool IsLock { get; internal set; }

        /// <summary>
        /// 参会者列表
        /// </summary>
        public List<Attendee> Attendees { get; private set; }

        /// <summary>
        /// rtc先入会的用户
        /// </summary>
        private List<Attendee> RtcAttendees { get; set; }

        /// <summary>
        /// 通知的先入会的用户比较特殊，除了role其他都为空
        /// </summary>
        private List<Attendee> SpecialAttendees { get; set; }

        /// <summary>
        /// 全员禁止开启摄像头
        /// </summary>
        public bool CameraForbid { get; internal set; }

        /// <summary>
        /// 全员禁止发言
        /// </summary>
        public bool SoundForbid { get; internal set; }

        /// <summary>
        /// 开启了等候室
        /// </summary>
        public bool WaitingRoom { get; internal set; }

        /// <summary>
        /// 会议是直播会议
        /// </summary>
        public bool equityStatus;

        /// <summary>
        /// 是否有转写权限
        /// </summary>
        public bool HasTransRights;

        /// <summary>
        /// 账户收费类型
        /// </summary>
        public int AccountFeeType { get; internal set; }

        /// <summary>
        /// 是否允许与会者发布直播转写字幕
        /// </summary>
        public bool AttendeeSubtitlesStatus;

        /// <summary>
        /// 试用账号剩余试用时长
        /// </summary>
        public int TrialRemainingTime;

        /// <summary>
        /// 是否提示试用账号试用时长到时
        /// </summary>

        public bool InformTrialTimeout;

        /// <summary>
        /// 会议限制时长（可供外部认证接口修改）
        /// </summary>
        public long ConfigMeetingLimitTime { get; internal set; }

        /// <summary>
        /// 会议提醒时长
        /// </summary>
        public long ConfigMeetingRemindTime { get; internal set; }

        /// <summary>
        /// Every list except FocusUserIds starts empty, so the lookups and lock-protected scans
        /// below never meet a null list; FocusUserIds stays null until assigned, which Clear allows
        /// for with ?.
        /// </summary>
        public Meeting()
        {
            Attendees = new List<Attendee>();
            RtcAttendees = new List<Attendee>();
            SpecialAttendees = new List<Attendee>();
            GlobalPerspectiveUserIds = new List<long>();
            SpecifyMemberUserIds = new List<long>();
            VideoScreenUserIds = new List<long>();
            AllowSelfRelieve = true;
        }

        /// <summary>
        /// 会议开始时间
        /// </summary>
        public long StartUpTime;

        /// <summary>
        /// Copies the list under the read lock so the caller can enumerate it while queued work
        /// adds or removes entries. Only the list is new; the Attendee objects in it are the same
        /// instances the setters change.
        /// </summary>
        public List<Attendee> GetAttendees()
        {
            AttendeesLock.EnterReadLock();
            List<Attendee> temp = new List<Attendee>(Attendees);
            AttendeesLock.ExitReadLock();
            return temp;
        }

        /// <summary>
        /// The removal runs later on the meeting pool. Every entry with the account id is removed.
        /// Events fire only when at least one entry was removed, and the true flag marks a leave,
        /// where AddOrUpdateAttendee passes false for an enter.
        /// </summary>
        public void RemoveAttendee(string accountId)
        {
            InvokeMeetingSync(() =>
            {
                Log.Debug("RemoveAttendee _accountId:" + accountId);
                try
                {
                    AttendeesLock.EnterWriteLock();
                    var removeAttendCount = Attendees.RemoveAll(a => a.accountId == accountId);
                    AttendeesLock.ExitWriteLock();

                    if (removeAttendCount > 0)
                    {
                        InternalEvents.TriggerAttendeeListChanged(Attendees.Count);
                        InternalEvents.TriggerUserEnterOrLeave(accountId, true);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("RemoveAttendee error,_accountId:" + accountId + ",error message:" + ex.Message, ex);
                }
                
                
            });
        }

        /// <summary>
        /// Merges an attendee from one of two sources. With notify true a new account is appended
        /// to Attendees, and then either its pending RTC entry is merged (role, name, remaining RTC
        /// fields, focus video) and dropped, or a role kept in SpecialAttendees is applied. With
        /// notify false an unknown account goes to RtcAttendees and a known one is updated in
        /// place. Example: RTC reports account A with role 2 first; A waits in RtcAttendees, and
        /// when the notification adds A, SetAttendeeRole finds the new entry, sets role 2 and fires
        /// the role event.
        /// </summary>
        public void AddOrUpdateAttendee(Attendee _attendee, bool notify = false)
        {
            InvokeMeetingSync(() =>
            {
                try
                {
                    //先判断是否在会议参会者列表中
                    AttendeesLock.EnterReadLock();
                    Attendee attendee = Attendees.FirstOrDefault(item => item.accountId == _attendee.accountId);
                    AttendeesLock.ExitReadLock();
                    if (notify)
                    {
                        // 如果是通知则不用判断是否在rtc先入会列表中，直接添加到参会者列表中
                        // 因为如果notify为true，那么说明是通知的变更消息，没有rtc的消息，说不定后面就会收到rtc的消息，那么rtc消息中会有表示是否是新加入参会者的标志
                        if (attendee == null)
                        {
                            //添加到参会者列表
                            AttendeesLock.EnterWriteLock();
                            Attendees.Add(_attendee);
                            AttendeesLock.ExitWriteLock();
                            //通知UI层 用户变更
                            InternalEvents.TriggerAttendeeListChanged(Attendees.Count);
                            //用户进出提示
                            InternalEvents.TriggerUserEnterOrLeave(_attendee.accountId, false);
                            //如果是rtc先通知了该用户
                            RtcAttendeesLock.EnterReadLock();
                            var rtcAttendee =
                                RtcAttendees.FirstOrDefault(item => item.accountId == _attendee.accountId);
                            RtcAttendeesLock.ExitReadLock();
                            if (rtcAttendee != null)
                            {
                                var accountId = _attendee.accountId;
                                // Role and name go through the setters so that each one fires its
                                // change event when it differs from the notification's value. They
                                // must run after the Add above, because the setters only look in
                                // Attendees.
                                SetAttendeeRole(accountId, rtcAttendee.role);
                                SetAttendeeName(accountId, rtcAttendee.name);
                                _attendee.UpdateFromRtcAttendee(rtcAttendee);
                                RtcAttendees.Remove(rtcAttendee);
                                // The true flag only changes the log line inside
                                // ProcessFocusVideo.
                                ProcessFocusVideo(rtcAttendee,true);
                            }
                            else
                            {

                                Log.Debug(_attendee.name + "，" + _attendee.accountId + " 不在rtc先入会列表");

                                //处理下通知mqtt先入会的规则
                                SpecialAttendeesLock.EnterReadLock();
                                var specialAttendee =
                                    SpecialAttendees.FirstOrDefault(item => item.accountId == _attendee.accountId);
                                SpecialAttendeesLock.ExitReadLock();
                                // A stub exists here only when SetAttendeeRole received a role for
                                // this account while it was in neither list; only that role is
                                // carried over.
                                if (specialAttendee != null)
                                {
                                    Log.Debug(specialAttendee.accountId + " 在SpecialAttendees中，可能是因为该用户异常掉线反复重连导致的");
                                    SetAttendeeRole(specialAttendee.accountId,specialAttendee.role);
                                }
                                // When no stub was found this is Remove(null), which finds nothing
                                // and leaves the list unchanged.
                                SpecialAttendees.Remove(specialAttendee);
                            }
                        }
                        else
                        {
                            //同一个人重复入会
                            Log.Info(_attendee.accountId + " 重复入会了");
                        }
                    }
                    else
                    {
                        //如果是rtc通知了用户相关的东西
                        //判断是否在参会者列表中，如果不在则添加到rtc先入会
                        if (attendee == null)
                        {
                            // The write lock covers the find, remove and add together, so the
                            // pending list keeps at most one entry per account, the newest one.
                            RtcAttendeesLock.EnterWriteLock();
                            var attendeeTmp =
                                RtcAttendees.FirstOrDefault(item => item.accountId == _attendee.accountId);
                            if (attendeeTmp != null)
                            {
                                RtcAttendees.Remove(attendeeTmp);
                            }
                            //添加到rtc先入会列表
                            RtcAttendees.Add(_attendee);
                            RtcAttendeesLock.ExitWriteLock();

                        }
                        else
                        {
                            //这个人在参会者列表中
                            var attendeeId = _attendee.accountId;
                            // The attendee is already confirmed: role and name use the setters to
                            // fire change events, then the remaining RTC fields are copied, and
                            // finally the focus video state is checked.
                            SetAttendeeRole(attendeeId, _attendee.role);
                            SetAttendeeName(attendeeId, _attendee.name);
                            attendee.UpdateFromRtcAttendee(_attendee);

                            ProcessFocusVideo(_attendee, false);
                            
                        }

                    }
                }
                catch (Exception ex)
                {
                    Log.Error($"AddOrUpdateAttendee error,_attendee:{_attendee.ToJson()},notify:{notify},error message:{ex.Message}", ex);
                }
            });
        }

        /// <summary>
        /// Acts only when the attendee reports focus video on, and works on
        /// GlobalMeetingInfo.Meeting, not on the instance that called it. If that meeting already
        /// focuses this account nothing happens; otherwise the focus user is replaced and the
        /// focus-changed event fires with true. A false focusVideoStatus never clears the focus
        /// here.
        /// </summary>
        private static void ProcessFocusVideo(Attendee attendee,bool isRtcFast)
        {
            if (attendee.focusVideoStatus)
            {
                Log.Debug($"是否是rtc先入会：{isRtcFast}");
                // 开启了焦点视频
                if (GlobalMeetingInfo.Meeting.FocusUser == attendee.accountId)
                {
                    Log.Debug("焦点视频还是之前那个人");
                    return;
                }

                GlobalMeetingInfo.Meeting.FocusUser = attendee.accountId;
                InternalEvents.TriggerFocusVideoChanged(attendee.accountId, true);
            }
        }

        /// <summary>
        /// Applies an RTC online list entry by entry with the same rules as the RTC path of
        /// AddOrUpdateAttendee. Unknown accounts replace their pending entry, and known ones get
        /// role, name and the other RTC fields. Confirmed attendees missing from the list are not
        /// removed, and focus video is not checked here. A null or empty list does nothing.
        /// </summary>
        public void SetAttendees(List<Attendee> rtcAttendees)
        {
            InvokeMeetingSync(() =>
            {
                // 这个参会者列表是rtcMeetingInfoChanged中给出的,里面都是实打实的rtc在线列表
                // 注：由于这个列表会变得很大，因此进行了精简，里面只包含与会议管理有关的属性，其他属性均从init信息中获取
                if (rtcAttendees != null && rtcAttendees.Count > 0)
                {
                    try
                    {
                        foreach (var item in rtcAttendees)
                        {
                            AttendeesLock.EnterReadLock();
                            Attendee attendee = Attendees.FirstOrDefault(a => a.accountId == item.accountId);
                            AttendeesLock.ExitReadLock();
                            // Each entry is looked up separately under the read lock, so a list of
                            // n entries takes the lock n times rather than once.
                            if (attendee == null)
                            {
                                RtcAttendeesLock.EnterWriteLock();
                                var attendeeTmp =
                                    RtcAttendees.FirstOrDefault(item1 => item1.accountId == item.accountId);
                                if (attendeeTmp != null)
                                {
                                    RtcAttendees.Remove(attendeeTmp);
                                }
                                RtcAttendees.Add(item);
                                RtcAttendeesLock.ExitWriteLock();
                            }
                            else
                            {
                                var accountId = attendee.accountId;
                                SetAttendeeRole(accountId, item.role);
                                SetAttendeeName(accountId, item.name);
                                attendee.UpdateFromRtcAttendee(item);
                            }
                            
                            //通知界面刷新
                            if (item.accountId == GlobalMeetingInfo.LocalAccountId)
                            {
                                // 如果当前用户角色变更了要通知上报
                                MessageEvents.OnNotifyMeetingInfo();

                                //根据更改的角色设置会中聊天状态
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    // Runs for each entry that is the local account, whether or
                                    // not anything changed, after the meeting info report.
                                    // Dispatcher.Invoke blocks the meeting worker until the UI
                                    // thread has reinitialised the chat state.
                                    ChatModule.ChatView.GetInstance().InitChatState();
                                });
                            }
                        }
                        
                        Log.Debug("SetAttendees end");
                    }
                    catch (Exception ex)
                    {
                        Log.Error("SetAttendees error, _attendees:" + rtcAttendees.ToJson() + " ", ex);
                    }
                }
            });
        }

        /// <summary>
        /// Queued wrapper for outside callers; the private SetAttendeeRole runs on the calling
        /// thread and is used from work that is already queued.
        /// </summary>
        public void SetAttendeeRoleSync(string accountId, int role)
        {
            InvokeMeetingSync(() =>
            {
                SetAttendeeRole(accountId, role);
            });
        }

        /// <summary>
        /// Checks three places in order. A confirmed attendee gets the role, plus a role-changed
        /// event only when the value differs. Otherwise a pending RTC entry is updated without any
        /// event. Otherwise a stub holding only the account id and role replaces any older stub in
        /// SpecialAttendees, for AddOrUpdateAttendee to apply once the notification confirms that
        /// account.
        /// </summary>
        private void SetAttendeeRole(string accountId, int role)
        {
            //1为入会成功，0为未做修改
            int res = 0;
            try
            {
                AttendeesLock.EnterReadLock();
                Attendee attendee = Attendees.FirstOrDefault(a => a.accountId == accountId);
                AttendeesLock.ExitReadLock();
                if (attendee != null)
                {
                    Log.Debug($"SetAttendeeRole,name:{attendee.name},_accountId:{accountId},oldRole:{attendee.role},newRole:{role}");
                    if (attendee.role != role)
                    {
                        attendee.role = role;
                        res = 1;
                    }
                    //通知UI层 用户角色变更
                    if (res > 0)
                    {
                        InternalEvents.TriggerUserRoleChanged(attendee);
                    }
                }
                else
                {
                    Log.Debug($"SetAttendeeRole，accountId:{accountId}，newRole:{role}，xrtc未入会");
                    //如果在会议中没找到该账户，则先判断是否在rtc先入会中
                    RtcAttendeesLock.EnterReadLock();
                    var rtcAttendee =
                        RtcAttendees.FirstOrDefault(item => item.accountId == accountId);
                    RtcAttendeesLock.ExitReadLock();
                    // The pending entry's role is later applied through SetAttendeeRole when the
                    // notification merges it, so that is when the event fires.
                    if (rtcAttendee != null)
                    {
                        rtcAttendee.role = role;
                    }
                    else
                    {
                        //记录进SpecialAttendees
                        SpecialAttendees.RemoveAll(item => item.accountId == accountId);
                        SpecialAttendees.Add(new Attendee()
                        {
                            accountId = accountId,
                            role = role
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("SetAttendeeRole error,_accountId:" + accountId + ",error message:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// No event fires for an unknown account or an unchanged value; the log then shows an empty
        /// old state for a missing attendee.
        /// </summary>
        public void SetAttendeeSoundForbid(string accountId, bool soundForbid)
        {
            InvokeMeetingSync(() =>
            {
                int res = 0;
                try
                {
                    AttendeesLock.EnterReadLock();
                    Attendee attendee = Attendees.FirstOrDefault(a => a.accountId == accountId);
                    AttendeesLock.ExitReadLock();
                    Log.Debug($"SetAttendeeSoundForbid，accountId:{accountId}，oldState：{attendee?.soundForbid}，newState:{soundForbid}");
                    if (attendee != null && attendee.soundForbid != soundForbid)
                    {
                        attendee.soundForbid = soundForbid;
                        res = 1;
                    }
                    if (res > 0)
                    {
                        //通知UI层静音状态变化
                        InternalEvents.TriggerUserAudioStateChanged(attendee);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error($"SetAttendeeSoundForbid error,_accountId:{accountId},_soundForbid:{soundForbid},error message:{ex.Message}", ex);
                }
            });
        }

        /// <summary>
        /// Unlike the other setters, this one fires the share-state event even when isSharing did
        /// not change, but only for a confirmed attendee.
        /// </summary>
        public void SetAttendeeSharing(string accountId, bool isSharing)
        {
            InvokeMeetingSync(() =>
            {
                try
                {
                    AttendeesLock.EnterReadLock();
                    Attendee attendee = Attendees.FirstOrDefault(a => a.accountId == accountId);
                    AttendeesLock.ExitReadLock();
                    if (attendee != null)
                    {
                        attendee.isSharing = isSharing;
                        // Updates the cached sharing id on GlobalMeetingInfo.Meeting, with an
                        // empty string when sharing stops; the sharingAid getter still rescans the
                        // list on each read.
                        GlobalMeetingInfo.Meeting.sharingAid = attendee.isSharing ? attendee.accountId : "";
                        Log.Info("共享才触发屏幕共享变更事件");
                        InternalEvents.TriggerShareScreenStateChanged(attendee);
                    }
                    else
                    {
                        Log.Info($"attendee is null._accountId:{accountId},_isSharing:{isSharing}");
                    }
                }
                catch (Exception ex)
                {
                    Log.Error($"SetAttendeeSharing error,_accountId:{accountId},_isSharing:{isSharing},error message:{ex.Message}",ex);
                }
            });
        }

        /// <summary>
        /// Same pattern as SetAttendeeSoundForbid: the video event fires only when a confirmed
        /// attendee's camera flag actually changes, and every other case is logged as a failure.
        /// </summary>
        public void SetAttendeeOpenCamera(string accountId, bool openCamera)
        {
            InvokeMeetingSync(() =>
            {
                //1为入会成功，0为未做修改
                int res = 0;
                try
                {
                    AttendeesLock.EnterReadLock();
                    Attendee attendee = Attendees.FirstOrDefault(a => a.accountId == accountId);
                    AttendeesLock.ExitReadLock();
                    Log.Debug($"SetAttendeeOpenCamera，accountId:{accountId}，oldState：{attendee?.openCamera}，newState:{openCamera}");
                    if (attendee != null && attendee.openCamera != openCamera)
                    {
                        attendee.openCamera = openCamera;
                        res = 1;
                    }
                    else
                    {
                        Log.Debug($"fail SetAttendeeOpenCamera accountId:{accountId},openCamera:{openCamera}");
                    }

                    if (res > 0)
                    {
                        //通知UI层 摄像头状态变化
                        InternalEvents.TriggerUserVideoStateChanged(attendee);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error($"SetAttendeeOpenCamera error accountId:{accountId} openCamera:{openCamera} error message:{ex.Message}", ex);
                }
            });
        }

        /// <summary>
        /// Queued wrapper for outside callers; the private SetAttendeeName runs on the calling
        /// thread.
        /// </summary>
        public void SetAttendeeNameSync(string accountId, string name)
        {
            InvokeMeetingSync(() =>
            {
                SetAttendeeName(accountId, name);
            });
        }

        /// <summary>
        /// Compares names by string equality. The name event carries only the account id and the
        /// new name, and it fires only when a confirmed attendee's name actually changed.
        /// </summary>
        private void SetAttendeeName(string accountId, string name)
        {
            try
            {
                //1为入会成功，0为未做修改
                int res = 0;
                AttendeesLock.EnterReadLock();
                Attendee attendee = Attendees.FirstOrDefault(a => a.accountId == accountId);
                AttendeesLock.ExitReadLock();
                Log.Debug($"SetAttendeeName，accountId:{accountId}，old name：{attendee?.name}，new name:{name}");
                if (attendee != null && attendee.name != name)
                {
                    attendee.name = name;
                    res = 1;
                }
                else
                {
                    Log.Debug("fail SetAttendeeName accountId:" + accountId + ",name:" + name);
                }
                if (res > 0)
                {
                    //通知UI层 改名
                    InternalEvents.TriggerUserNameChanged(accountId, name);
                }
            }
            catch (Exception ex)
            {
                Log.Error($"SetAttendeeName error,_accountId:{accountId},_name:{name},error message:{ex.Message}",ex);
            }
        }

        /// <summary>
        /// Not queued, so it runs on the caller's thread and can return an attendee before queued
        /// updates for it have been applied. It returns the shared instance, or null when the
        /// account is absent or the lookup throws.
        /// </summary>
        public Attendee GetAttendeeByAccountId(string accountId)
        {
            try
            {
                AttendeesLock.EnterReadLock();
                Attendee attendee = Attendees.FirstOrDefault(a => a.accountId == accountId);
                AttendeesLock.ExitReadLock();
                if (attendee != null)
                {
                    return attendee;
                }
            }
            catch (Exception ex)
            {
                Log.Error("GetAttendeeByAccountId error,_accountId:" + accountId + ",error message:" + ex.Message, ex);
            }
            return null;
        }

        /// <summary>
        /// Returns the first attendee, in list order, whose role passes IsHost (2 or 3), or null
        /// when there is none or the lookup throws.
        /// </summary>
        public Attendee GetAttendeeIsHost()
        {
            try
            {
                AttendeesLock.EnterReadLock();
                Attendee attendee = Attendees.FirstOrDefault(a => RoleEnumHelper.IsHost(a.role));
                AttendeesLock.ExitReadLock();

                if (attendee != null)
                {
                    return attendee;
                }
            }
            catch (Exception ex)
            {
                Log.Error("GetAttendeeIsHost error, message:" + ex.Message, ex);
            }
            return null;
        }
        
        /// <summary>
        /// The action runs later on the pool, so the caller gets no result and cannot rely on the
        /// change being visible when this returns. The wrapper logs any exception the action
        /// throws, so the exception does not reach the pool.
        /// </summary>
        public void InvokeMeetingSync(Action todo)
        {
            MeetingThreadPool.QueueWorkItem(() =>
            {
                try
                {
                    todo();
                }
                catch (Exception e)
                {
                    Log.Error("系统回调发生未处理的异常", e);
                }
            }, true);
        }

        /// <summary>
        /// Runs on the caller's thread and changes only the first pending RTC entry whose role is
        /// MainSpeaker or InferiorMainSpeaker, setting it to Focus without an event. Confirmed
        /// attendees are not touched.
        /// </summary>
        public void SetRtcHostToAttendee()
        {
            RtcAttendeesLock.EnterReadLock();
            var attendee = RtcAttendees.FirstOrDefault(item => 
                                                   item.role == (int) RoleEnum.MainSpeaker
                                                   || item.role == (int) RoleEnum.InferiorMainSpeaker);
            RtcAttendeesLock.ExitReadLock();
            if (attendee != null)
            {
                attendee.role = (int) RoleEnum.Focus;
            }
        }

        /// <summary>
        /// Sets the role to Focus directly on the calling thread, with no queueing and no
        /// role-changed event; an unknown account does nothing.
        /// </summary>
        public void SetFocusAttendee(string accountId)
        {
            AttendeesLock.EnterReadLock();
            Attendee attendee = Attendees.FirstOrDefault(item => 
                                                     item.accountId == accountId);
            AttendeesLock.ExitReadLock();
            if (attendee != null)
            {
                attendee.role = (int) RoleEnum.Focus;
            }
        }

        /// <summary>
        /// The pause flag is stored only for a confirmed attendee. When notify is true, pause or
        /// resume is still reported through XRTCCallbackEvents, even for an unknown account.
        /// </summary>
        public void SetAttendeeSharingState(string accountId, bool isPause, bool notify = true)
        {
            InvokeMeetingSync(() =>
            {
                try
                {
                    AttendeesLock.EnterReadLock();
                    Attendee attendee = Attendees.FirstOrDefault(a => a.accountId == accountId);
                    AttendeesLock.ExitReadLock();
                    if (attendee != null)
                    {
                        attendee.isSharingPause = isPause;
                    }
                    if (notify)
                    {
                        if (isPause)
                        {
                            XRTCCallbackEvents.NtyOnRemoteScreenCapturePaused(accountId);
                        }
                        else
                        {
                            XRTCCallbackEvents.NtyOnRemoteScreenCaptureResumed(accountId);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error($"SetAttendeeSharingState error,_accountId:{accountId},isPause:{isPause},error message:{ex.Message}",ex);
                }

            });
        }


        /// <summary>
        /// Runs synchronously and clears only the confirmed list and the focus and sharing state;
        /// the pending RTC list and the role stubs keep their entries.
        /// </summary>
        public void Clear()
        {
            AttendeesLock.EnterWriteLock();
            Attendees?.Clear();
            AttendeesLock.ExitWriteLock();

            FocusUserIds?.Clear();
            FocusUser = "";
            _sharingAid = "";

            InternalEvents.TriggerClearAttendee();
        }

        /// <summary>
        /// Logs each attendee from a background task so the caller does not wait, and passes the
        /// task to TaskExceptionTrap.LogExceptions.
        /// </summary>
        public void PrintAttendees()
        {
            TaskExceptionTrap.LogExceptions(Task.Run(() =>
            {
                AttendeesLock.EnterReadLock();
                Attendees.ForEach(attendee => { Log.Debug($"统计参会人,{attendee.accountId},{attendee.name}"); });
                AttendeesLock.ExitReadLock();
            }));
        }
    }
}
