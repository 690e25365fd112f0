/*
 * Hosts the shared ChatView in one tool window that belongs to the main window and is created
 * lazily through GetInstance. The constructor puts the view into GridChat and loads its data.
 * Closing or merging clears GridChat and hides the window instead of destroying it, so the same
 * instance is reused. Before it is shown again, InstallChatWidget must put the view back.
 */
using lansaTor.ChatModule;
using Newtonsoft.Json;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using lansaTor.PinTab;
using log4net;

namespace lansaTor.ChatModule
{
    /// <summary>
    /// ChatWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ChatWindow : Window
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(ChatWindow));
        private static ChatWindow instance;
        private static readonly object lockObject = new object(); // 用于同步的静态对象

        /// <summary>
        /// 实例化
        /// </summary>
        /// <returns></returns>
        public static ChatWindow GetInstance()
        {
            // Double-checked locking: the outer test avoids taking the lock once the instance
            // exists, and the inner test stops two racing callers from each building a window.
            if (instance == null)
            {
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        // MainWindow.Instance() becomes the Owner, so the main window must exist
                        // before the first call.
                        instance = new ChatWindow
                        {
                            Owner = MainWindow.Instance(),
                            WindowStartupLocation = WindowStartupLocation.CenterOwner,
                        };
                    }
                }
            }

            return instance;
        }
        /// <summary>
        /// 安装聊天
        /// </summary>
        public void InstallChatWidget()
        {
            // ChatView is itself shared, so this puts the same view back after RemoveChatWidget
            // emptied GridChat.
            GridChat.Content = ChatView.GetInstance();
            ChatView.GetInstance().Visibility = Visibility.Visible;
            _log.Debug("加载聊天页面");
        }
        /// <summary>
        /// 移除聊天
        /// </summary>
        public void RemoveChatWidget()
        {

            // Clearing the content frees the shared ChatView so another container can host it,
            // since a WPF element can have only one parent.
            this.GridChat.Content = null;
            _log.Debug("清空聊天窗口");
        }
        
        private ChatWindow()
        {
            InitializeComponent();
            // The window is owned by the main window, so it gets no taskbar button of its own.
            this.ShowInTaskbar = false;
            ChatView chatView = ChatView.GetInstance();
            GridChat.Content = chatView;
            chatView.LoadData();
            this.SourceInitialized += OnSourceInitialized;
            this.StateChanged += MainWindow_StateChanged; // 绑定 StateChanged 事件处理程序
            this.IsVisibleChanged += ChatVisibleChanged;
        }

        private void ChatVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            _log.Debug($"聊天窗口的可见性，{this.Visibility}");
            if (this.Visibility == Visibility.Visible)
            {
                // Brings the window to the front every time it becomes visible.
                this.Activate();
            }

        }

        /// <summary>
        /// 根据 WindowState 切换最大化/还原按钮的提示和图标
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainWindow_StateChanged(object sender, EventArgs e)
        {

            // Runs on every state change, including ones not caused by Btn_Max, so the tooltip and
            // icon always match WindowState.
            if (WindowState == WindowState.Maximized)
            {
                BorderMax.ToolTip = "还原";
                optSvg.Source = new Uri("/Resources/svg/form_restore.svg", UriKind.RelativeOrAbsolute);
            }
            else
            {
                BorderMax.ToolTip = "最大化";
                optSvg.Source = new Uri("/Resources/svg/form_max.svg", UriKind.RelativeOrAbsolute);

            }
        }

        private void OnSourceInitialized(object sender, EventArgs e)
        {
        }


        private void Btn_Max(object sender, RoutedEventArgs e)
        {
            if (this.WindowState == WindowState.Maximized)
            {
                this.WindowState = WindowState.Normal;
            }
            else
            {
                this.WindowState = WindowState.Maximized;
            }

        }
        private void Btn_Close(object sender, RoutedEventArgs e)
        {
            _log.Debug("点击了关闭聊天窗口");
            RemoveChatWidget();
            // Hiding instead of closing keeps the singleton usable, because a closed WPF window
            // cannot be shown again.
            GetInstance().Hide();
        }
        private void DragTitle(object sender, MouseButtonEventArgs e)
        {
            // DragMove only works while the left mouse button is held down.
            this.DragMove();
        }

        private void Btn_Merge(object sender, MouseButtonEventArgs e)
        {
            
            _log.Debug("点击了合并至小窗口");
            this.RemoveChatWidget();
            GetInstance().Hide();
            // After the chat is detached and hidden, the pin tab selection is changed using these
            // fixed arguments.
            PinTabEvent.SetSelectTab(2, 1, 0);
        }
    }
}
