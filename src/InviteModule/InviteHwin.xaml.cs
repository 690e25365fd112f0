/*
 * A small window that shows an H.323 terminal address for the current meeting and lets the user
 * copy it or dial an address typed into the input box. Both actions first check the local role and
 * then the meeting lock in GlobalMeetingInfo. They report the outcome through the main window's
 * top tip, then wait 400 ms and close the window.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using lansaTor.Controllers;
using log4net;

namespace lansaTor.InviteModule;

public partial class InviteHwin : Window
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(InviteHwin));

    public InviteHwin()
    {
        InitializeComponent();
        //设置分享的能加入的视频会议终端地址
        CpyText.Text = GlobalMeetingInfo.Meeting.Pmi + "@" + GlobalMeetingInfo.RpcParam.h323AccessIp;
        // Port 1720, the standard H.323 port, is left off; any other port is appended. For
        // example, port 1721 gives pmi@ip:1721.
        if (GlobalMeetingInfo.RpcParam.h323AccessPort != "1720")
        {
            CpyText.Text += ":" + GlobalMeetingInfo.RpcParam.h323AccessPort;
        }
    }

    private async void Close_Window(object sender, MouseButtonEventArgs e)
    {
        await Task.Delay(400);
        Close();
    }

    private void CopyH_LeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        CopyOpt();
    }

    private void InviteH_LeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        // An empty address box does nothing and leaves the window open.
        if(!string.IsNullOrEmpty(IpText.Text))
            InviteOpt();
    }

    // 复制h323终端地址
    private async void CopyOpt()
    {
        // Attendees are refused first and locked meetings second; only after both checks pass is
        // the address copied.
        if (GlobalMeetingInfo.IsAttendee())
        {
            InternalEvents.TriggerMainWindowTopTipChanged("操作失败，无权限");
        }
        else if (GlobalMeetingInfo.Meeting.IsLock)
        {
            InternalEvents.TriggerMainWindowTopTipChanged("操作失败，会议已锁定");
        }
        else if (GlobalMeetingInfo.Meeting != null)
        {
            try
            {
                Clipboard.SetDataObject(CpyText.Text);
                InternalEvents.TriggerMainWindowTopTipChanged("复制成功");
            }
            catch (Exception e)
            {
                Log.Info("打开剪切板异常" + e?.Message);
                InternalEvents.TriggerMainWindowTopTipChanged("复制失败");
            }
        }
        // The window closes after every outcome, refusals included.
        await Task.Delay(400);
        Close();
    }
    //h323邀请
    private async void InviteOpt()
    {
        // The pattern covers CJK symbols and punctuation (U+3000–U+303F) and halfwidth/fullwidth
        // forms (U+FF00–U+FFEF). It catches, for example, a fullwidth colon or period typed
        // through an input method.
        var pattern = @"[\u3000-\u303F\uFF00-\uFFEF]";
        var isExistChineseSigns = Regex.IsMatch(IpText.Text, pattern);
        if (isExistChineseSigns)
        {
            InternalEvents.TriggerMainWindowTopTipChanged("操作失败，地址含有中文符号");
            // This early return skips the delayed close, so the window stays open and the address
            // can be corrected.
            return;
        }

        if (GlobalMeetingInfo.IsAttendee())
        {
            InternalEvents.TriggerMainWindowTopTipChanged("操作失败，无权限");
        }
        else if (GlobalMeetingInfo.Meeting.IsLock)
        {
            InternalEvents.TriggerMainWindowTopTipChanged("操作失败，会议已锁定");
        }
        else
        {
            CommandController.SendCommand(new CommandArgs(){
                command = "CALL_H323", data= new { ip = IpText.Text }},true);
        }
        await Task.Delay(400);
        Close();
    }
    
}
