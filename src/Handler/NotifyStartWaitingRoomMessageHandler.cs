/*
 * Handles the notice that the waiting room was switched on. GetInstance hands out one lazily
 * created instance, and ProcessMessage sets the shared meeting's WaitingRoom flag when the message
 * reports success.
 */
using System;
using System.Web;
using lansaTor.Controllers;
using Newtonsoft.Json.Linq;

namespace lansaTor.Handler;

public class NotifyStartWaitingRoomMessageHandler : IMessageHandler
{
    private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(NotifyStartWaitingRoomMessageHandler));

    private static NotifyStartWaitingRoomMessageHandler _instance;
    private static readonly object LockObject = new();

    private NotifyStartWaitingRoomMessageHandler()
    {
    }

    public static NotifyStartWaitingRoomMessageHandler GetInstance()
    {
        // Fast path that skips the lock once the instance exists; the second check inside the lock
        // stops two racing callers from each creating one.
        if (_instance != null)
        {
            return _instance;
        }

        lock (LockObject)
        {
            if (_instance == null)
            {
                _instance = new NotifyStartWaitingRoomMessageHandler();
            }
        }

        return _instance;
    }

    public void ProcessMessage(EventArgs eventArgs)
    {
        Log.Debug("等候室开启");
        MessageEventArgs Args = (MessageEventArgs) eventArgs;
        // A false result leaves WaitingRoom as it was and never sets it to false.
        if ((bool) Args.data["result"])
        {
            GlobalMeetingInfo.Meeting.WaitingRoom = true;
        }
    }
}
