using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace lansaTor.Common.Utils;

public static class ScreenHelper
{
    /// <summary>
    /// 每个 WPF 单位对应的物理像素数（125% 缩放为 1.25）：取主窗口所在显示器的 DPI，没有主窗口时取系统 DPI。
    /// </summary>
    public static double GetScale()
    {
        var window = Application.Current?.MainWindow;
        if (window != null)
        {
            return VisualTreeHelper.GetDpi(window).DpiScaleX;
        }

        using var graphics = System.Drawing.Graphics.FromHwnd(IntPtr.Zero);
        return graphics.DpiX / 96.0;
    }

    /// <summary>
    /// 窗口所在（与之相交最多）的显示器，Bounds 为物理像素。
    /// </summary>
    public static System.Windows.Forms.Screen CurrentScreen(Window window)
    {
        return System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(window).Handle);
    }
}
