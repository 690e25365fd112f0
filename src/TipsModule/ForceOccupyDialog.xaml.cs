/*
 * Shows a single shared notice window that centres itself over the main window when it loads and
 * keeps itself on top and out of the taskbar. Its close button hides it rather than closing it, so
 * GetInstance can return it again. Creation uses the same double-checked lock as
 * ExtendMeetingDialog. Here the constructor is public, so other code can also create separate
 * windows.
 */
using lansaTor.Controllers;
using System;
using System.Windows;
using System.Windows.Input;
using System.Linq;
namespace lansaTor.TipsModule
{
    /// <summary>
    /// ForceOccupyDialog.xaml 的交互逻辑
    /// </summary>
    public partial class ForceOccupyDialog : Window
    {
        private static ForceOccupyDialog instance;

        private static readonly Object lockObject = new Object();

        public ForceOccupyDialog()
        {
            InitializeComponent();
            Loaded += NormalTips_Loaded;
        }

        /// <summary>
        /// The lock is taken only while instance is null. The inner test stops two racing callers
        /// from each creating a window.
        /// </summary>
        public static ForceOccupyDialog GetInstance()
        {
            if (instance == null)
            {
                lock (lockObject)
                {
                    if (instance == null) instance = new ForceOccupyDialog();
                }
            }
            return instance;
        }

        private void NormalTips_Loaded(object sender, RoutedEventArgs e)
        {
            SetWindowLocation();
            ShowInTaskbar = false;
            Topmost = true;
        }

        /// <summary>
        /// 设置窗口位置
        /// </summary>
        private void SetWindowLocation()
        {
            var mainWindow = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            if (mainWindow != null)
            {
                // Uses the measured ActualWidth and ActualHeight, which exist only after layout;
                // that is why this runs from Loaded. Without a MainWindow, the position is
                // unchanged.
                var x = mainWindow.Left + mainWindow.ActualWidth / 2 - ActualWidth / 2;
                var y = mainWindow.Top + mainWindow.ActualHeight / 2 - ActualHeight / 2;
                Left = x;
                Top = y;
            }
        }

        /// <summary>
        /// Hides instead of closing, so the shared window can be shown again later.
        /// </summary>
        private void Btn_Close(object sender, MouseButtonEventArgs e)
        {
            Hide();
        }
    }
}
