using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using lansaTor.Controllers;
using lansaTor.Models;
using log4net;

namespace lansaTor.SubtitleModule
{
    /// <summary>
    /// 悬浮字幕窗口：每位发言人一条 CaptionItem，由转写结果驱动。
    /// 窗口由 ControlBar 在独立的 STA 线程上创建，对外的方法都切换到本窗口线程执行。
    /// </summary>
    public partial class CaptionWindow : Window
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(CaptionWindow));
        private static CaptionWindow _instance;
        private static readonly object LockObject = new object();

        /// <summary>
        /// 同时显示的发言人条数：只有一条时它占两行，多条时每条一行（见 CaptionItem.UpdateCaptionStyle）
        /// </summary>
        private const int MaxCaptionItems = 2;

        /// <summary>
        /// 第一次显示前放到默认位置，之后保留用户拖动后的位置
        /// </summary>
        private bool _located;

        public static CaptionWindow GetInstance()
        {
            if (_instance == null)
            {
                lock (LockObject)
                {
                    if (_instance == null)
                    {
                        _instance = new CaptionWindow();
                    }
                }
            }

            return _instance;
        }

        private CaptionWindow()
        {
            InitializeComponent();
            // 单例与程序同生命周期，事件不解除
            MessageEvents.OnTransResultMessageEvent += OnTransResultMessage;
            InternalEvents.RemoveCaptionItem += OnRemoveCaptionItem;
            InternalEvents.CaptionTrialTimeOut += OnCaptionTrialTimeOut;
            InternalEvents.SetTopMostEvent += SetTopMost;
        }

        public void ShowCaptionWindow()
        {
            RunOnWindowThread(() =>
            {
                if (!_located)
                {
                    SetLocation();
                }

                Show();
                Topmost = true;
                Log.Debug("显示字幕窗口");
            });
        }

        /// <summary>
        /// 隐藏窗口并移除所有字幕条，下次打开从空白开始
        /// </summary>
        public void HideCaptionWindow()
        {
            RunOnWindowThread(() =>
            {
                Hide();
                foreach (var item in CaptionItemPanel.Children.OfType<CaptionItem>().ToList())
                {
                    RemoveItem(item);
                }

                Log.Debug("隐藏字幕窗口");
            });
        }

        public void SetDefaultLocation()
        {
            RunOnWindowThread(SetLocation);
        }

        /// <summary>
        /// 重新置顶，例如开始共享屏幕之后
        /// </summary>
        public void SetTopMost()
        {
            RunOnWindowThread(() =>
            {
                Topmost = false;
                Topmost = true;
            });
        }

        /// <summary>
        /// 主屏工作区底部居中。窗口在自己的线程上，读不到主窗口所在的屏幕。
        /// </summary>
        private void SetLocation()
        {
            var area = SystemParameters.WorkArea;
            Left = area.Left + (area.Width - Width) / 2;
            Top = area.Bottom - 160;
            _located = true;
        }

        private void OnTransResultMessage(object sender, TransResultMessage message)
        {
            if (string.IsNullOrEmpty(message?.aid) || message.body?.trans_result?.original == null)
            {
                return;
            }

            Dispatcher.InvokeAsync(() =>
            {
                // 字幕关闭（窗口隐藏）时不显示
                if (!IsVisible) return;

                var item = CaptionItemPanel.Children.OfType<CaptionItem>().FirstOrDefault(i => i.AccountId == message.aid);
                if (item == null)
                {
                    // 新的发言人放在最下面，超过条数时移走最早的一条
                    while (CaptionItemPanel.Children.Count >= MaxCaptionItems)
                    {
                        RemoveItem((CaptionItem)CaptionItemPanel.Children[0]);
                    }

                    item = new CaptionItem(this);
                    var attendee = GlobalMeetingInfo.Meeting?.GetAttendeeByAccountId(message.aid);
                    if (attendee != null)
                    {
                        item.UpdateUser(attendee);
                    }
                    else
                    {
                        item.AccountId = message.aid;
                    }

                    CaptionItemPanel.Children.Add(item);
                }

                item.Update(message);
            });
        }

        /// <summary>
        /// 发言人 5 秒没有新的转写结果时由 CaptionItem 请求移除
        /// </summary>
        private void OnRemoveCaptionItem(string accountId)
        {
            Dispatcher.InvokeAsync(() =>
            {
                var item = CaptionItemPanel.Children.OfType<CaptionItem>().FirstOrDefault(i => i.AccountId == accountId);
                if (item != null)
                {
                    RemoveItem(item);
                }
            });
        }

        private void RemoveItem(CaptionItem item)
        {
            CaptionItemPanel.Children.Remove(item);
            item.Dispose();
        }

        /// <summary>
        /// 字幕试用结束：与 NtySwitchSubtitles 一样在本地关闭字幕（开关命令已由 NotifySubtitlesTrailEnd 发出）
        /// </summary>
        private void OnCaptionTrialTimeOut()
        {
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                if (GlobalMeetingInfo.IsOpenCaption)
                {
                    Log.Debug("[CaptionSwitch Debug]caption trial time out, close caption locally");
                    GlobalMeetingInfo.IsOpenCaption = false;
                    InternalEvents.TriggerControlCaption(false);
                }
            });
        }

        private void RunOnWindowThread(Action action)
        {
            if (Dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                Dispatcher.InvokeAsync(action);
            }
        }

        private void DragCaption(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DragMove();
            }
            catch (Exception exception)
            {
                Log.Info($"拖动字幕窗口出错：{exception.Message}");
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // 字幕由控制栏开关，窗口只隐藏不关闭，关闭后的窗口不能再显示
            e.Cancel = true;
            base.OnClosing(e);
        }
    }
}
