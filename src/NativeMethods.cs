using System;
using System.Runtime.InteropServices;

namespace lansaTor;

/// <summary>
/// 设置进程 DPI 感知的系统调用，须在创建任何窗口之前调用。
/// </summary>
internal static class NativeMethods
{
    public enum DPI_AWARENESS_CONTEXT
    {
        PER_MONITOR_AWARE_V2 = -4
    }

    public enum PROCESS_DPI_AWARENESS
    {
        Process_Per_Monitor_DPI_Aware = 2
    }

    /// <summary>
    /// Windows 10 1703 及以上
    /// </summary>
    public static bool SetProcessDpiAwarenessContext(DPI_AWARENESS_CONTEXT value)
    {
        // DPI_AWARENESS_CONTEXT 是句柄类型，按指针宽度传递
        return SetProcessDpiAwarenessContext((IntPtr)(int)value);
    }

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool SetProcessDpiAwarenessContext(IntPtr value);

    /// <summary>
    /// Windows 8.1 及以上，返回 HRESULT
    /// </summary>
    [DllImport("shcore.dll")]
    public static extern int SetProcessDpiAwareness(PROCESS_DPI_AWARENESS value);

    [DllImport("user32.dll", SetLastError = true)]
    public static extern bool SetProcessDPIAware();
}
