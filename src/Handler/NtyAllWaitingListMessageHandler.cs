/*
 * Applies a full waiting-list notice. It sets the meeting's waiting-room flag, turns the account
 * list into attendees and passes them to MessageEvents.UpdateWaitingList. For scene 2 it also
 * updates the join tip, the control bar's tracked account ids and its waiting-room count on the UI
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using lansaTor.Controllers;
using lansaTor.Models;
using lansaTor.TipsModule;
using Newtonsoft.Json.Linq;

namespace lansaTor.Handler;

public class NtyAllWaitingListMessageHandler : IMessageHandler
{
    private static NtyAllWaitingListMessageHandler _instance;
    private static readonly object LockObject = new();

    private NtyAllWaitingListMessageHandler()
    {
    }

    public static NtyAllWaitingListMessageHandler GetInstance()
    {
        if (_instance != null)
        {
            return _instance;
        }

        lock (LockObject)
        {
            if (_instance == null)
            {
                _instance = new NtyAllWaitingListMessageHandler();
            }
        }

        return _instance;
    }

    public void ProcessMessage(EventArgs eventArgs)
    {
        MessageEventArgs Args = (MessageEventArgs) eventArgs;
        // A missing or null scene becomes 0.
        int scene = Args.data["scene"] ?? 0;
        GlobalMeetingInfo.Meeting.WaitingRoom = (bool) Args.data["waitingRoom"];
        // If accountList is absent or not a JSON array, attendees is null and only the
        // waiting-room flag changes.
        List<Attendee> attendees = (Args.data["accountList"] as JArray)?.ToObject<List<Attendee>>();
        if (attendees != null)
        {
            // The second argument is false only for scene 3; for example, scene 2 or 0 passes
            // true.
            MessageEvents.UpdateWaitingList(attendees, scene != 3);
            if (scene == 2)
            {
                var appInstance = Application.Current;
                // WPF controls must be touched on the dispatcher thread; InvokeAsync queues the
                // work, so the handler returns without waiting for it.
                appInstance!.Dispatcher.InvokeAsync(() =>
                {
                    if (GlobalMeetingInfo.ShowWaitingRoomTips)
                    {
                        if (attendees.Count > 0)
                        {
                            if (WaitingRoomAttendeeJoinTips.GetInstance().Visibility != Visibility.Visible)
                            {
                                WaitingRoomAttendeeJoinTips.GetInstance().Visibility = Visibility.Visible;
                            }
                            
                            WaitingRoomAttendeeJoinTips.GetInstance().UpdateCount(attendees.Count);
                            // The list is rebuilt from scratch so it holds exactly this notice's
                            // account ids.
                            MainWindow.Instance().MeetingRoom.MeetingControlBar.waitingRoomTipsAid.Clear();
                            foreach (Attendee attendee in attendees)
                            {
                                MainWindow.Instance().MeetingRoom.MeetingControlBar.waitingRoomTipsAid.Add(attendee
                                    .accountId);
                            }
                        }

                        // This also runs for an empty list: 0 attendees sets the count to 0 and
                        // leaves the join tip untouched.
                        MainWindow.Instance().MeetingRoom.MeetingControlBar
                            .UpdateClearWaitingRoomCount(attendees.Count);
                    }
                });
            }
        }
    }
}
