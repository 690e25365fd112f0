/*
 * Keeps one shared members window that hosts the members-list widget and tracks how many members
 * that widget holds. GetInstance creates the window on first use, owned by the main window, and
 * later calls return that same window. The member count follows the widget's MemberInfos
 * collection and raises PropertyChanged, so bindings against the window show it.
 * InstallMemberWidget puts the shared widget into the window and RemoveMemberWidget takes it out.
 * The merge and close buttons remove the widget and then hide the window instead of closing it, so
 * the shared window stays usable.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using lansaTor.PinTab;

namespace lansaTor.Members
{
    /// <summary>
    /// 成员管理窗口
    /// </summary>
    /// <date>2023/9/19 14:55:34</date>
    public partial class MembersWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// 日志
        /// </summary>
        private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(typeof(MembersWindow));

        /// <summary>
        /// 成员总数
        /// </summary>
        private int _memberCount;

        /// <summary>
        /// 单例对象
        /// </summary>
        public static MembersWindow? Instance;

        /// <summary>
        /// 单例锁对象
        /// </summary>
        private static readonly object LockObject = new();

        /// <summary>
        /// 属性变更事件
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// 属性变更事件触发方法
        /// </summary>
        /// <param name="propertyName">属性名称</param>
        /// <date>2023/9/19 14:55:34</date>
        public void OnPropertyChanged(string propertyName)
        {
            // The null-conditional call means nothing happens when no binding has subscribed yet.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// 成员总数
        /// </summary>
        /// <date>2023/9/19 14:55:34</date>
        public int MemberCount
        {
            get => _memberCount;
            set
            {
                // The setter raises the change notification on every assignment, even when the new
                // count equals the old one.
                _memberCount = value;
                this.OnPropertyChanged(nameof(MemberCount));
            }
        }
        
        /// <summary>
        /// 获取单例
        /// </summary>
        /// <date>2023/9/19 14:55:34</date>
        public static MembersWindow GetInstance()
        {
            // This is double-checked locking: the outer test skips the lock once the window
            // exists, and the inner test stops a second thread that was waiting on the lock from
            // building another window.
            if (Instance == null)
            {
                lock (LockObject)
                {
                    if (Instance == null)
                    {
                        Instance = new MembersWindow();
                        // Because the main window is the owner, this window stays above it and
                        // minimises with it.
                        Instance.Owner = MainWindow.Instance();
                        Instance.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                }
            }

            return Instance;
        }

        /// <summary>
        /// 安装成员管理列表控件
        /// </summary>
        /// <date>2023/9/19 14:55:34</date>
        public void InstallMemberWidget()
        {
            // The widget is itself a shared instance, and a WPF element can have only one logical
            // parent at a time, so it must be removed here with RemoveMemberWidget before it is
            // hosted anywhere else.
            this.MemberControl.Content = MembersWidget.GetInstance();
            // The widget is made visible whatever visibility it had before it was moved in.
            MembersWidget.GetInstance().Visibility = Visibility.Visible;
            _log.Debug("加载成员管理弹框");
        }

        /// <summary>
        /// 卸载成员管理列表控件
        /// </summary>
        /// <date>2023/9/19 14:55:34</date>
        public void RemoveMemberWidget()
        {
            // Clearing the content detaches the shared widget so another container can host it.
            this.MemberControl.Content = null;
            _log.Debug("卸载成员管理列表页面");
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <date>2023/9/19 14:55:34</date>
        private MembersWindow()
        {
            // DataContext is the window itself, so XAML bindings to MemberCount resolve against
            // this instance.
            InitializeComponent();
            DataContext = this;
            SourceInitialized += OnSourceInitialized;
            StateChanged += this.MainWindow_StateChanged;
            // The count is first read when the window is built and then updated on every change to
            // the collection. An add takes the count from 3 to 4 and a removal brings it back to
            // 3.
            MemberCount = MembersWidget.GetInstance().MemberInfos.Count;
            MembersWidget.GetInstance().MemberInfos.CollectionChanged += (s, e) =>
            {
                MemberCount = MembersWidget.GetInstance().MemberInfos.Count;
            };
            ContentRendered += OnContentRendered;
        }

        /// <summary>
        /// 重新渲染 参会人列表
        /// </summary>
        /// <param name="sender">发送方</param>
        /// <param name="e">参数</param>
        /// <date>2023/9/19 14:55:34</date>
        private void OnContentRendered(object? sender, EventArgs e)
        {
            // Each Visible or Collapsed child of MainGrid is briefly set to Hidden and then back,
            // which forces a new layout and render pass once the content has first rendered. A
            // child that starts Collapsed goes Hidden and then Collapsed again. Children that are
            // already Hidden, or that are not UIElements, are skipped.
            this.InvalidateVisual();
            int childrenCount = VisualTreeHelper.GetChildrenCount(MainGrid);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(MainGrid, i) as UIElement;
                if (child is { Visibility: Visibility.Visible or Visibility.Collapsed })
                {
                    var visibility = child.Visibility;
                    child.Visibility = Visibility.Hidden;
                    child.Visibility = visibility;
                }
            }
        }

        /// <summary>
        /// 窗口还原最大化响应
        /// </summary>
        /// <param name="sender">发送方</param>
        /// <param name="e">参数</param>
        /// <date>2023/9/19 14:55:34</date>
        private void MainWindow_StateChanged(object? sender, EventArgs e)
        {
            _log.Debug($"成员管理弹框页面状态：{WindowState}");
            // When maximised, the button offers "restore" with the restore icon. Normal and
            // minimised states both offer "maximise".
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

        /// <summary>
        /// 监听初始化事件
        /// </summary>
        /// <param name="sender">发送方</param>
        /// <param name="e">参数</param>
        /// <date>2023/9/19 14:55:34</date>
        private void OnSourceInitialized(object? sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// 合并成员列表
        /// </summary>
        /// <date>2023/9/19 14:55:34</date>
        private void Btn_Merge(object sender, MouseButtonEventArgs e)
        {
            // The order is: detach the widget, select a tab in the pinned tab area, then hide the
            // shared window.
            _log.Debug($"点击了合并成员管理窗口");

            //移除成员列表控件
            this.RemoveMemberWidget();

            //切换到会议聊天页面
            PinTabEvent.SetSelectTab(1, 1);
            
            GetInstance().Hide();
        }

        /// <summary>
        /// 最大化窗口
        /// </summary>
        /// <param name="sender">发送方</param>
        /// <param name="e">参数</param>
        /// <date>2023/9/19 14:55:34</date>
        private void Btn_Max(object? sender, MouseButtonEventArgs e)
        {
            // The state toggles only between Maximized and Normal. A minimised window would go
            // straight to Maximized.
            WindowState = WindowState == WindowState.Maximized ? 
                WindowState.Normal : WindowState.Maximized;
        }

        /// <summary>
        /// 关闭成员管理
        /// </summary>
        /// <param name="sender">发送方</param>
        /// <param name="e">参数</param>
        /// <date>2023/9/19 14:55:34</date>
        private void Btn_Close(object sender, MouseButtonEventArgs e)
        {
            // Closing also detaches the widget first, so the widget can be hosted elsewhere after
            // the window is hidden.
            _log.Debug($"点击了关闭成员管理窗口");
            
            //移除成员列表控件
            this.RemoveMemberWidget();

            // The window is hidden rather than closed, so the instance GetInstance holds stays
            // valid for later use.
            GetInstance().Hide();
        }

        /// <summary>
        /// 拖动窗口
        /// </summary>
        /// <param name="sender">发送方</param>
        /// <param name="e">参数</param>
        /// <date>2023/9/19 14:55:34</date>
        private void DragTitle(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws when the left mouse button is not pressed. That exception is logged
            // at Info level and swallowed, so the window simply does not move.
            try
            {
                DragMove();
            }
            catch (Exception exception)
            {
                _log.Info($"拖动出错了：{exception}");
            }
        }
    }
}
