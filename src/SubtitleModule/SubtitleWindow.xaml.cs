/*
 * Provides a single shared window that hosts the subtitle widget outside the main window.
 * GetInstance creates the window lazily under a lock, owned by the main window and centred on
 * screen. Install and Remove attach and detach the shared SubtitleWidget. The merge and close
 * buttons detach it and hide the window rather than closing it, so the same instance can be shown
 * again.
 */
using System.Windows;
using System.Windows.Input;
using lansaTor.PinTab;

namespace lansaTor.SubtitleModule
{
    public partial class SubtitleWindow : Window
    {
        private static readonly object lockObject = new object();
        private static SubtitleWindow instance;

        public static SubtitleWindow GetInstance()
        {
            // Double-checked lock: the outer test skips locking once the window exists, and the
            // inner test stops two threads that both saw null from creating two windows.
            if (instance == null)
            {
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new SubtitleWindow
                        {
                            Owner = MainWindow.Instance(),
                            WindowStartupLocation = WindowStartupLocation.CenterScreen
                        };
                    }
                }
            }

            return instance;
        }

        public void InstallSubtitleWidget()
        {
            this.SubtitleControl.Content = SubtitleWidget.GetInstance();
            SubtitleWidget.GetInstance().Visibility = Visibility.Visible;
        }

        public void RemoveSubtitleWidget()
        {
            // Detaching matters because a WPF element can have only one parent, so the widget must
            // leave this host before it is placed elsewhere.
            this.SubtitleControl.Content = null;
        }
        public SubtitleWindow()
        {
            this.InitializeComponent();
        }


        private void Btn_Merge(object sender, MouseButtonEventArgs e)
        {
            RemoveSubtitleWidget();
            PinTabEvent.SetSelectTab(0, 1, 0);
            SubtitleWindow.GetInstance().Hide();
            // Handled keeps the press from reaching the title's DragTitle on a hidden window.
            e.Handled = true;
        }

        private void Btn_Max(object sender, MouseButtonEventArgs e)
        {
            if (WindowState == WindowState.Maximized)
            {
                WindowState = WindowState.Normal;
            }
            else
            {
                WindowState = WindowState.Maximized;
            }
        }

        private void Btn_Close(object sender, MouseButtonEventArgs e)
        {
            RemoveSubtitleWidget();
            SubtitleWindow.GetInstance().Hide();
            // Handled keeps the press from reaching the title's DragTitle on a hidden window.
            e.Handled = true;
        }

        private void DragTitle(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
