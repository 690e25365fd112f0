using System;
using System.Windows;
using System.Windows.Controls;
using lansaTor.Controllers;
using lansaTor.Utils;

namespace lansaTor.Handler;

//显示字幕相应消息处理器
public class RspSwitchSubtitles : IMessageHandler
{
    private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(RspSwitchSubtitles));
    private static RspSwitchSubtitles _instance;
    private static readonly object LockObject = new();

    private RspSwitchSubtitles()
    {
    }

    public static RspSwitchSubtitles GetInstance()
    {
        if (_instance is not null) return _instance;
        lock (LockObject)
        {
            if (_instance is null) _instance = new RspSwitchSubtitles();
        }

        return _instance;
    }

    public void ProcessMessage(EventArgs eventArgs)
    {
        var args = (MessageEventArgs)eventArgs;
        Log.Debug($"[CaptionSwitch Debug]received switch caption response message {Convert.ToString(args.data)}");

        // Once the user has been told the trial timed out, later responses are dropped so captions
        // cannot be switched back on.
        if (GlobalMeetingInfo.Meeting.InformTrialTimeout)
        {
            Log.Debug("[CaptionSwitch Debug]current user has been informed trial time out, so don't process response messsage anymore");
            return;
        }
        
        // data is read dynamically, so a missing key or a value of the wrong type fails here,
        // before anything is queued to the UI thread.
        string msg = args.data["msg"];
        bool result = args.data["result"];
        bool switchStatus = args.data["switchStatus"];
        bool equityStatus = args.data["equityStatus"];
        Application.Current.Dispatcher.InvokeAsync(() =>
        {
            Log.Info(result);
            GlobalMeetingInfo.Meeting.equityStatus = equityStatus;
            // Captions count as open only when the switch was requested on and the server accepted
            // it; any other combination stores false.
            GlobalMeetingInfo.IsOpenCaption = switchStatus & result;
            if (switchStatus & result)
            {
                InternalEvents.TriggerControlCaption(true);
            }
            // A failed switch-off shows no tip; a failed switch-on shows the server message, or
            // the default text when it is empty.
            if(switchStatus && !result)
            {
                InternalEvents.TriggerMainWindowTopTipChanged(string.IsNullOrEmpty(msg) ? "字幕开启失败" : msg);
            }
        });
    }
}
