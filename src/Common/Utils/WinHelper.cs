using System.Diagnostics;
using log4net;

namespace lansaTor.Common.Utils;

public static class WinHelper
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(WinHelper));

    /// <summary>
    /// 通过 cmd.exe 执行命令（如 "start ms-settings:privacy-webcam"），不显示窗口，不等待结束。
    /// </summary>
    public static void StartCMDCommand(string command)
    {
        Log.Info("执行命令：" + command);
        var startInfo = new ProcessStartInfo("cmd.exe", "/c " + command)
        {
            UseShellExecute = false,
            CreateNoWindow = true,
            WindowStyle = ProcessWindowStyle.Hidden
        };
        Process.Start(startInfo)?.Dispose();
    }
}
