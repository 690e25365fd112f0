/*
 * Pins this floating window to the top-right corner of the work area of the monitor it opens on,
 * once it has loaded. The Loaded handler takes the Win32 handle, asks user32 for that monitor's
 * work area, and converts the window's size from WPF units to pixels. It then places the window
 * with SetWindowPos. The structs and DllImports at the end exist only to support that one call
 * sequence.
 */
using System;
using System.Windows;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using lansaTor.Controllers;
using lansaTor.XrtcWrapper;
using log4net;


namespace lansaTor.ScreenShare
{
    /// <summary>
    /// ShareFloatingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ShareFloatingWindow
    {
        /// <summary>
        /// Win32 handle of this window; it stays IntPtr.Zero until MainWindow_Loaded runs, because
        /// the handle is only read there.
        /// </summary>
        private IntPtr _hwnd;

        public ShareFloatingWindow()
        {
            this.InitializeComponent();
            Loaded += MainWindow_Loaded;
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            _hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;

            IntPtr monitor = MonitorFromWindow(_hwnd, 2);
            MONITORINFO monInfo = new MONITORINFO();
            // GetMonitorInfo reads Size to know which struct layout it was given, so it must be
            // set before the call.
            monInfo.Size = Marshal.SizeOf(monInfo);
            GetMonitorInfo(monitor, ref monInfo);

            // The work area leaves out the taskbar, so the window's right edge sits next to it
            // rather than under it; the value is in pixels.
            var monitorRight =  monInfo.WorkArea.Right;
            // M11 and M22 are the horizontal and vertical DPI scale factors; at 150% scaling a
            // Width of 160 becomes 240 pixels.
            var toDevice = PresentationSource.FromVisual(this).CompositionTarget.TransformToDevice;
            var width = Width * toDevice.M11;
            var height = Height * toDevice.M22;

            base.Top = 0;
            base.Left = monitorRight - width - 10;

            // Runs after the WPF Left/Top assignment, so this position wins, without the 10-unit
            // gap. Its coordinates are pixels, so Width/Height are first scaled from device-independent
            // units to pixels. Example: right edge 1920, width 160 gives x = 1760.
            SetWindowPos(_hwnd,IntPtr.Zero,(int)(monitorRight-width),0, (int)width ,(int)height, 0);
        }

        private void Btn_close_Click(object sender, RoutedEventArgs e)
        {
           this.Close();
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct POINT
        {
            public int X;
            public int Y;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        /// <summary>
        /// Field order and sizes must match the native MONITORINFO for marshalling by reference to
        /// work.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct MONITORINFO
        {
            public int Size;
            public RECT Monitor;
            public RECT WorkArea;
            public uint Flags;
        }

        [DllImport("user32.dll")]
        private static extern IntPtr MonitorFromWindow(IntPtr hwnd, uint dwFlags);

        [DllImport("user32.dll")]
        private static extern bool GetMonitorInfo(IntPtr hMonitor, ref MONITORINFO lpmi);
        /// <summary>
        /// 调整位置
        /// </summary>
        [DllImport ( "user32.dll" )]
        private static extern bool SetWindowPos ( IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);
    }
}
