/*
 * Applies a role-change notification to the shared meeting state and shows matching notices in the
 * main window. ProcessMessage runs its work through GlobalMeetingInfo.Meeting.InvokeMeetingSync,
 * reading the target role, target account, operator and tip flag from the message data. When the
 * new role is host, the previous host found in the meeting state is set to role 8 first, and the
 * local user's host-only dialogs are closed on the UI dispatcher. The target's role is then
 * applied, the meeting time is queried, and a top tip is raised when showTips is set. Any
 * exception inside the work is logged and not rethrown.
 */
using System;
using lansaTor.Common.Utils;
using lansaTor.Controllers;
using lansaTor.TipsModule;
using log4net;
using lansaTor.Models;
using System.Windows;

namespace lansaTor.Handler
{
    /// <summary>
    /// 角色变更
    /// </summary>
    public class NotifyRoleChangeMessageHandler : IMessageHandler
    {
        /// <summary>
        /// Shared logger for every call through the single instance.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(NotifyRoleChangeMessageHandler));

        /// <summary>
        /// Created lazily by GetInstance and kept for the life of the process.
        /// </summary>
        private static NotifyRoleChangeMessageHandler _instance;
        /// <summary>
        /// Guards first creation of _instance so that concurrent first callers still get one
        /// object.
        /// </summary>
        private static readonly object LockObject = new object();

        /// <summary>
        /// Private so GetInstance is the only way to obtain the handler.
        /// </summary>
        private NotifyRoleChangeMessageHandler()
        {
        }

        /// <summary>
        /// Returns the existing instance without locking, and otherwise takes the lock and checks
        /// again, because another thread may have created the instance while this one waited.
        /// </summary>
        public static NotifyRoleChangeMessageHandler GetInstance()
        {
            if (_instance != null)
            {
                return _instance;
            }

            lock (LockObject)
            {
                if (_instance == null)
                {
                    _instance = new NotifyRoleChangeMessageHandler();
                }
            }

            return _instance;
        }

        /// <summary>
        /// eventArgs must be a MessageEventArgs. A failing cast or a wrongly typed data value
        /// throws inside the lambda and is caught and logged below.
        /// </summary>
        public void ProcessMessage(EventArgs eventArgs)
        {
            GlobalMeetingInfo.Meeting.InvokeMeetingSync(() =>
            {
                try
                {
                    var tempEventArgs = (MessageEventArgs)eventArgs;

                    Log.Debug($"角色修改111,MessageEventArgs:{tempEventArgs.ToJson()}");

                    var targetRole = (int)tempEventArgs.data["targetRole"];
                    var targetAccountId = (string)tempEventArgs.data["targetAccountId"];
                    // A null operatorAid becomes an empty string. The other keys get no default
                    // and must be present with the right type.
                    var operatorAid = (string)(tempEventArgs.data["operatorAid"] ?? string.Empty);
                    var showTips = (bool)tempEventArgs.data["showTips"];

                    // Read before SetAttendeeRoleSync below, so it holds the role from before this
                    // change. An account not found in the meeting gives 0. It is used by the
                    // co-host cancel check further down.
                    var oldRole = GlobalMeetingInfo.Meeting.GetAttendeeByAccountId(targetAccountId)?.role ?? 0;

                    Log.Debug(
                        $"角色修改222,oldRole:{oldRole},targetRole:{targetRole},targetAccountId:{targetAccountId},showTips:{showTips}");

                    if (lansaTor.Models.RoleEnumHelper.IsHost(targetRole))
                    {
                        // Looked up before the target's new role is applied, so this finds the
                        // host that is being replaced.
                        var oldHostAttendee = GlobalMeetingInfo.Meeting.GetAttendeeIsHost(); // 角色变更之前的主持人
                        // 多个主持人的时候，找到之前的主持人，并进行降级
                        if (oldHostAttendee != null)
                        {
                            // If the target already is the current host, nothing is demoted and no
                            // dialogs are touched.
                            if (targetAccountId != oldHostAttendee.accountId)
                            {
                                // 降级
                                Log.Debug("角色修改,原主持人是：" + oldHostAttendee.name + "，" + oldHostAttendee.accountId);
                                // The old host is set to role 8, the same value the co-host cancel
                                // check below compares targetRole with.
                                GlobalMeetingInfo.Meeting.SetAttendeeRoleSync(oldHostAttendee.accountId,
                                    8);
                                
                                // 特殊处理弹框
                                System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                                {
                                    // This lambda is queued on the UI dispatcher with InvokeAsync,
                                    // so it may run after the handler has moved on. It captures
                                    // oldHostAttendee and acts only when that account is the local
                                    // user.
                                    var lastOneMinuteCountdownEndMeetingDialog =
                                        LastOneMinuteCountdownEndMeetingDialog.GetInstance();

                                    // 判断提示“最后一分钟弹框”，是否同时弹出了，如果弹出，关闭该弹框，展示结束会议弹框
                                    if (oldHostAttendee.accountId == GlobalMeetingInfo.LocalAccountId &&
                                        lastOneMinuteCountdownEndMeetingDialog.Visibility == Visibility.Visible)
                                    {
                                        // The countdown dialog is switched to its KnowBorder view
                                        // with EndMeetingBorder hidden, and then the last-minute
                                        // dialog, which was visible at the same time, is closed.
                                        var countdownEndMeetingDialog = CountdownEndMeetingDialog.GetInstance();
                                        countdownEndMeetingDialog.KnowBorder.Visibility = Visibility.Visible;
                                        countdownEndMeetingDialog.EndMeetingBorder.Visibility = Visibility.Hidden;
                                        lastOneMinuteCountdownEndMeetingDialog.Close();
                                    }

                                    // 判断是否是原主持人,关闭之前 原主持人 的弹框
                                    if (oldHostAttendee.accountId == GlobalMeetingInfo.LocalAccountId)
                                    {
                                        // Each dialog is hidden only when it is currently visible.
                                        Log.Debug("角色修改,关闭原主持人的弹框");
                                        if (ExtendMeetingDialog.GetInstance().IsVisible)
                                        {
                                            ExtendMeetingDialog.GetInstance().Hide();
                                        }

                                        if (ExtendMeeting15MinutesTips.GetInstance().IsVisible)
                                        {
                                            ExtendMeeting15MinutesTips.GetInstance().Hide();
                                        }

                                        // The ten-minute tip is touched only when its instance
                                        // field is already set. Its countdown is stopped even when
                                        // the tip is not visible.
                                        if (LastTenMinutetTips.instance != null)
                                        {
                                            if (LastTenMinutetTips.GetInstance().IsVisible)
                                            {
                                                LastTenMinutetTips.GetInstance().Hide();
                                            }

                                            LastTenMinutetTips.GetInstance().StopCountdown();
                                        }

                                        // This can find the dialog already closed by the branch
                                        // above, in which case IsVisible is false and Hide is
                                        // skipped.
                                        if (LastOneMinuteCountdownEndMeetingDialog.GetInstance().IsVisible)
                                        {
                                            LastOneMinuteCountdownEndMeetingDialog.GetInstance().Hide();
                                        }

                                        if (WaitingRoomAttendeeJoinTips.GetInstance().Visibility == Visibility.Visible)
                                        {
                                            WaitingRoomAttendeeJoinTips.GetInstance().CloseTips();
                                        }

                                        // Runs for every local old host, whether or not any dialog
                                        // was open.
                                        MainWindow.Instance().MeetingRoom.MeetingControlBar.ClearWaitingRoomCount();
                                    }
                                });
                            }
                        }
                        else
                        {
                            // With no current host in the meeting state, there is nobody to
                            // demote, and this call is made instead.
                            GlobalMeetingInfo.Meeting.SetRtcHostToAttendee();
                        }

                        // 设置发起人
                        GlobalMeetingInfo.Meeting.Initiator = targetAccountId;
                        // Set on every host assignment, whichever account becomes host.
                        GlobalMeetingInfo.ShowWaitingRoomTips = true;

                        // 本人成为主持人后重新查询等候室
                        if (targetAccountId == GlobalMeetingInfo.LocalAccountId)
                        {
                            // 重新查询等候室
                            CommandController.SendCommand(new CommandArgs
                            {
                                command = "QUERY_WAITING_ROOM",
                                data = new
                                {
                                    scene = 2
                                }
                            });
                        }

                        // The rest of the handler runs for every role, host or not.
                        Log.Debug("角色修改333");
                    }

                    // Applied after any demotion above, so the old and new host are never both
                    // left with the host role here.
                    GlobalMeetingInfo.Meeting.SetAttendeeRoleSync(targetAccountId, targetRole);
                    // 角色转换后，查询会议时间
                    CommandController.SendCommand(new CommandArgs
                    {
                        command = "QUERY_MEETING_TIME"
                    });

                    // With showTips false, the role is still changed, but no tip of any kind is
                    // raised.
                    if (showTips)
                    {
                        // Stays null when no branch below produces a message, which suppresses the
                        // general tip at the end.
                        string tipsMsg = null;
                        if (lansaTor.Models.RoleEnumHelper.IsHost(targetRole))
                        {
                            if (targetAccountId == GlobalMeetingInfo.LocalAccountId) // 本人
                            {
                                tipsMsg = "您已成为主持人";
                            }
                            else
                            {
                                // A host who is another attendee is named in the tip. If the
                                // attendee is not found, no tip text is set.
                                var attendee = GlobalMeetingInfo.Meeting.GetAttendeeByAccountId(targetAccountId);
                                Log.Debug("角色修改555,参会人:" + attendee.ToJson());
                                if (attendee != null)
                                {
                                    var name = attendee.name;
                                    // Names longer than 16 characters are cut. For example, a
                                    // 20-character name keeps its first 16 characters plus "...",
                                    // giving 19 characters.
                                    if (name.Length > 16)
                                    {
                                        name = name.Substring(0, 16) + "...";
                                    }

                                    tipsMsg = "\"" + name + "\"已成为新的主持人";
                                }
                            }
                        }
                        else if (lansaTor.Models.RoleEnumHelper.IsLianXiHost(targetRole))
                        {
                            // 被设为联席主持人
                            if (targetAccountId == GlobalMeetingInfo.LocalAccountId)
                            {
                                tipsMsg = "您已被设为联席主持人";
                            }
                        }
                        
                        // Uses oldRole, captured before the update, to detect a drop from co-host
                        // to role 8. If the local user is both operator and target, both tips
                        // below are raised.
                        if (lansaTor.Models.RoleEnumHelper.IsLianXiHost(oldRole) && targetRole == 8)
                        {
                            if (GlobalMeetingInfo.LocalAccountId == operatorAid)
                            {
                                // 自己取消联席主持人
                                InternalEvents.TriggerMainWindowTopTipChanged("取消联席主持人成功", 3);
                            }

                            if (GlobalMeetingInfo.LocalAccountId == targetAccountId)
                            {
                                // 你被取消了
                                InternalEvents.TriggerMainWindowTopTipChanged("您已被取消联席主持人", 3);
                            }
                        }

                        if (tipsMsg != null)
                        {
                            // The 3 is passed to every top tip in this handler.
                            InternalEvents.TriggerMainWindowTopTipChanged(tipsMsg, 3);
                            Log.Debug("角色修改666");
                        }
                    }
                }
                catch (Exception e)
                {
                    // Catches everything thrown in the lambda, including the casts at the top, so
                    // a bad message changes only the state applied before the failure.
                    Log.Error("角色处理逻辑执行异常，ex:" + e.Message, e);
                }
            });
        }
    }
}
