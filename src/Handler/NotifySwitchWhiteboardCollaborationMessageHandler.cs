/*
 * Applies a whiteboard collaboration on/off notice to the shared meeting state through one lazily
 * created instance. It stores the new status and the operator's account id. It then shows a top
 * tip unless that operator is the meeting initiator.
 */
using System;
using System.Web;
using lansaTor.Controllers;
using Newtonsoft.Json.Linq;

namespace lansaTor.Handler;

public class NotifySwitchWhiteboardCollaborationMessageHandler : IMessageHandler
{
    private static NotifySwitchWhiteboardCollaborationMessageHandler _instance;
    private static readonly object LockObject = new();

    private NotifySwitchWhiteboardCollaborationMessageHandler()
    {
    }

    public static NotifySwitchWhiteboardCollaborationMessageHandler GetInstance()
    {
        if (_instance != null)
        {
            return _instance;
        }

        lock (LockObject)
        {
            if (_instance == null)
            {
                _instance = new NotifySwitchWhiteboardCollaborationMessageHandler();
            }
        }

        return _instance;
    }

    public void ProcessMessage(EventArgs eventArgs)
    {
        MessageEventArgs Args = (MessageEventArgs) eventArgs;
        string whiteboardCollaborationStatus = Args.data["whiteboardCollaborationStatus"];
        string aid = Args.data["operatorAid"];
        // Only the exact string "on" enables collaboration; any other value counts as off.
        GlobalMeetingInfo.Meeting.WhiteBoardCollaboration = whiteboardCollaborationStatus == "on";
        GlobalMeetingInfo.Meeting.WhiteBoardCollaborationAid = aid;
        if (aid != GlobalMeetingInfo.Meeting.Initiator)
        {
            // The tip text follows the flag that was just stored; 3 and 0 are passed through
            // unchanged.
            InternalEvents.TriggerMainWindowTopTipChanged(GlobalMeetingInfo.Meeting.WhiteBoardCollaboration ? "主持人已开启白板协作" : "主持人已关闭白板协作", 3, 0);
        }
    }
}
