using System;
using System.Windows;
using System.Windows.Controls;
using lansaTor.Controllers;
using lansaTor.Utils;

namespace lansaTor.Handler;

/// <summary>
/// Singleton handler for the start-waiting-room response; the state change and tip both run on the
/// UI thread.
/// </summary>
public class RspStartWaitingRoomMessageHandler : IMessageHandler
{
    private static readonly log4net.ILog Log =
        log4net.LogManager.GetLogger(typeof(RspStartWaitingRoomMessageHandler));

    private static RspStartWaitingRoomMessageHandler _instance;
    private static readonly object LockObject = new();

    private RspStartWaitingRoomMessageHandler()
    {
    }

    public static RspStartWaitingRoomMessageHandler GetInstance()
    {
        if (_instance is not null) return _instance;
        // Double-checked locking: the second null check inside the lock stops two racing threads
        // from each creating an instance.
        lock (LockObject)
        {
            if (_instance is null) _instance = new RspStartWaitingRoomMessageHandler();
        }

        return _instance;
    }

    public void ProcessMessage(EventArgs eventArgs)
    {
        var args = (MessageEventArgs)eventArgs;
        bool result = args.data["result"];
        Application.Current.Dispatcher.InvokeAsync((() =>
        {
            Log.Info(result);
            if (result)
            {
                // Only a successful result sets the flag; a failure leaves the meeting's
                // waiting-room state unchanged but still shows a tip.
                GlobalMeetingInfo.Meeting.WaitingRoom = true;
            }

            InternalEvents.TriggerMainWindowTopTipChanged(result ? "已开启等候室" : "开启等候室失败");
        }));
    }
}
