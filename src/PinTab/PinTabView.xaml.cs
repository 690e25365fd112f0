using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using lansaTor.ChatModule;
using lansaTor.Members;
using lansaTor.SubtitleModule;
using log4net;

namespace lansaTor.PinTab
{
    /// <summary>
    /// 会议室右侧的侧边栏，由 PinTabEvent 控制。0 字幕（SubtitleWidget）、1 成员（MembersWidget）、
    /// 2 聊天（ChatView），几栏可同时打开。三个控件都是单例，也会被各自的独立窗口承载，
    /// 放进侧边栏前先从原来的父级取下。
    /// </summary>
    public partial class PinTabView : UserControl
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(PinTabView));

        public PinTabView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 打开某一栏；聊天栏带账号时切换为与其私聊
        /// </summary>
        public void SetCurrentTab(int tab, string accountId)
        {
            Log.Debug($"SetCurrentTab，tab:{tab}，accountId:{accountId}");
            SetTabVisibility(tab, Visibility.Visible);
            if (tab == 2 && !string.IsNullOrEmpty(accountId))
            {
                SetPrivateChatAid(accountId);
            }
        }

        /// <summary>
        /// 关闭某一栏；最后一栏关闭后收起侧边栏并还原主窗口宽度
        /// </summary>
        public void CloseTab(int tab)
        {
            Log.Debug($"CloseTab，tab:{tab}");
            SetTabVisibility(tab, Visibility.Collapsed);
            if (Visibility == Visibility.Visible && !IsSubTitleVisible() && !IsAttendeeVisible() && !IsChatVisible())
            {
                PinTabEvent.SetSelectTab(-1);
            }
        }

        /// <summary>
        /// 关闭所有栏并取下其中的控件，侧边栏本身的显示由 PinTabEvent 处理
        /// </summary>
        public void ClearContent()
        {
            Log.Debug("ClearContent");
            SetTabVisibility(0, Visibility.Collapsed);
            SetTabVisibility(1, Visibility.Collapsed);
            SetTabVisibility(2, Visibility.Collapsed);
        }

        public bool IsSubTitleVisible()
        {
            return SubtitlePanel.Visibility == Visibility.Visible;
        }

        public bool IsAttendeeVisible()
        {
            return AttendeePanel.Visibility == Visibility.Visible;
        }

        public bool IsChatVisible()
        {
            return ChatPanel.Visibility == Visibility.Visible;
        }

        public void SetSubtitleVisibility(Visibility visibility)
        {
            SetTabVisibility(0, visibility);
        }

        public void SetAttendeeVisibility(Visibility visibility)
        {
            SetTabVisibility(1, visibility);
        }

        public void SetChatVisibility(Visibility visibility)
        {
            SetTabVisibility(2, visibility);
        }

        public void SetPrivateChatAid(string accountId)
        {
            ChatView.GetInstance().SetPrivateChatAid(accountId);
        }

        private void SetTabVisibility(int tab, Visibility visibility)
        {
            switch (tab)
            {
                case 0:
                    SetPanel(SubtitlePanel, SubtitleControl, SubtitleWidget.GetInstance(), visibility);
                    break;
                case 1:
                    SetPanel(AttendeePanel, AttendeeControl, MembersWidget.GetInstance(), visibility);
                    break;
                case 2:
                    var hosted = ChatControl.Content != null;
                    SetPanel(ChatPanel, ChatControl, ChatView.GetInstance(), visibility);
                    if (!hosted && visibility == Visibility.Visible)
                    {
                        ChatView.GetInstance().LoadData();
                    }
                    break;
            }
        }

        /// <summary>
        /// 显示时把控件放进这一栏（先从独立窗口等原父级取下），隐藏时把控件取下，以便别处承载
        /// </summary>
        private static void SetPanel(UIElement panel, ContentControl host, FrameworkElement widget, Visibility visibility)
        {
            if (visibility == Visibility.Visible)
            {
                if (!ReferenceEquals(host.Content, widget))
                {
                    Detach(widget);
                    host.Content = widget;
                }

                widget.Visibility = Visibility.Visible;
            }
            else if (ReferenceEquals(host.Content, widget))
            {
                host.Content = null;
            }

            panel.Visibility = visibility;
        }

        private static void Detach(FrameworkElement widget)
        {
            switch (widget.Parent)
            {
                case ContentControl contentControl:
                    contentControl.Content = null;
                    break;
                case Panel parentPanel:
                    parentPanel.Children.Remove(widget);
                    break;
                case Decorator decorator:
                    decorator.Child = null;
                    break;
            }
        }

        private void Btn_CloseTab(object sender, MouseButtonEventArgs e)
        {
            if (sender is FrameworkElement element && int.TryParse(element.Tag?.ToString(), out var tab))
            {
                CloseTab(tab);
            }
        }
    }
}
