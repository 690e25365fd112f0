/*
 * Does the same for whiteboard sharing. One lazily created instance records the sharing status and
 * the operator's account id on the shared meeting. It raises a top tip when someone other than the
 * initiator made the change.
 */
using System;
using System.Web;
using lansaTor.Controllers;
using Newtonsoft.Json.Linq;

namespace lansaTor.Handler;

public class NotifySwitchWhiteboardSharingMessageHandler : IMessageHandler
{
    private static NotifySwitchWhiteboardSharingMessageHandler _instance;
    private static readonly object LockObject = new();

    private NotifySwitchWhiteboardSharingMessageHandler()
    {
    }

    public static NotifySwitchWhiteboardSharingMessageHandler GetInstance()
    {
        if (_instance != null)
        {
            return _instance;
        }

        lock (LockObject)
        {
            if (_instance == null)
            {
                _instance = new NotifySwitchWhiteboardSharingMessageHandler();
            }
        }

        return _instance;
    }

    public void ProcessMessage(EventArgs eventArgs)
    {
        MessageEventArgs Args = (MessageEventArgs) eventArgs;
        string whiteBoardShareStatus = Args.data["whiteBoardShareStatus"];
        string aid = Args.data["operatorAid"];
        // Only the exact string "on" turns sharing on; every other value counts as off.
        GlobalMeetingInfo.Meeting.WhiteBoardSharing = whiteBoardShareStatus == "on";
        GlobalMeetingInfo.Meeting.WhiteBoardSharingAid = aid;
        if (aid != GlobalMeetingInfo.Meeting.Initiator)
        {
            // Picks the text from the raw status string, which gives the same result as the flag
            // stored above.
            InternalEvents.TriggerMainWindowTopTipChanged(whiteBoardShareStatus == "on" ? "主持人已开启白板分享" : "主持人已关闭白板分享", 3, 0);
        }
    }
}
