/*
 * Singleton container that stacks top tip banners and tracks their texts in a list kept in the
 * same order as the panel's children. Tip events are handled on the dispatcher, and an already
 * shown text is ignored. A service-error text is skipped while the network-error text is shown,
 * and an older device tip of the same kind is replaced. The new banner is removed after the given
 * number of seconds, unless its text is one of four that stay until removed elsewhere.
 */
using System.Windows;
using System.Windows.Controls;
using System.Threading.Tasks;
using log4net;
using System.Linq;
using lansaTor.Controllers;
using System.Collections.Generic;
using System;

namespace lansaTor.TipsModule;

public partial class TopTipsDialog
{
    private static readonly object LockObject = new object();
    private readonly ILog _log = LogManager.GetLogger(typeof(TopTipsDialog));
    private static TopTipsDialog _instance;

    public static TopTipsDialog GetInstance()
    {
        if (_instance != null)
        {
            return _instance;
        }
        lock (LockObject)
        {
            if (_instance == null)
            {
                _instance = new TopTipsDialog();
            }
        }
        return _instance;
    }

    private readonly List<string> _messageList = new List<string>();

    private TopTipsDialog()
    {
        InitializeComponent();
        InternalEvents.OnMainWindowTopTipChanged += InternalEvents_OnMainWindowTopTipChanged;
    }

    private void InternalEvents_OnMainWindowTopTipChanged(string message, int duration, int type)
    {
        Dispatcher.InvokeAsync(async () =>
        {
            if (!Contains(message))
            {
                if (message == "服务异常，正在连接…" && Contains("网络异常，正在连接…"))
                {
                    _log.Debug("已经显示了网络异常，不再显示服务异常");
                    return;
                }
                RemoveSimpleTips(message, "当前扬声器设备为");
                RemoveSimpleTips(message, "当前摄像头设备为");
                RemoveSimpleTips(message, "当前麦克风设备为");
                // This muted-system-volume tip waits a further 5 seconds before it appears.
                if(message == "检测到操作系统已静音，建议调高系统扬声器音量") {
                    await Task.Delay(5000);
                }
                SetMessage(message, type);
                await Task.Delay(TimeSpan.FromSeconds(duration));
                if (message != "测试测试" && message != "服务异常，正在连接…" && message != "网络异常，正在连接…" && message != "当前您的网络状态不佳")
                {
                    RemoveTips(message);
                }
            }
        });
    }

    private void RemoveSimpleTips(string message, string simpleParty)
    {
        // Only the first listed message containing the prefix is removed. For example, a new
        // speaker-device tip replaces the previous speaker tip but not camera or microphone tips.
        if (message.Contains(simpleParty) && PartyContains(simpleParty))
        {
            foreach (var messageParty in _messageList)
            {
                if (messageParty.Contains(simpleParty))
                {
                    RemoveTips(messageParty);
                    return;
                }
            }
        }
    }

    private void SetMessage(string message, int type)
    {
        var topTips = new TopTips();
        topTips.SetMessage(message, type);
        if (MessageStackPanel.Children.Count > 0)
        {
            // Every banner after the first gets a 4-pixel top margin to separate it from the one
            // above.
            topTips.Margin = new Thickness(0, 4, 0, 0);
        }
        MessageStackPanel.Children.Add(topTips);
        _messageList.Add(message);
    }

    public bool Contains(string message)
    {
        return _messageList.Contains(message);
    }
    private bool PartyContains(string message)
    {
        foreach (var meg in _messageList)
        {
            if (meg.Contains(message))
            {
                return true;
            }
        }
        return false;
    }

    public void RemoveTips(string message)
    {
        if (MessageStackPanel.Children.Count > 0)
        {
            // The list index is also used as the panel index, so _messageList and the panel
            // children must always be changed together, as SetMessage does.
            var index = _messageList.IndexOf(message);
            if (index >= 0)
            {
                MessageStackPanel.Children.OfType<TopTips>().Where(item => item.showMessage == message).ToList().ForEach(item =>
                {
                    item.Dispose();
                });
                _messageList.RemoveAt(index);
                MessageStackPanel.Children.RemoveAt(index);
            }
        }
    }
}
