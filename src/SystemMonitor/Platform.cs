using System;
using System.Reflection;
using Microsoft.Win32;

namespace lansaTor.SystemMonitor
{
    /// <summary>
    /// 埋点上报用的客户端信息。
    /// </summary>
    public class Platform
    {
        public static Platform Instance { get; } = new Platform();

        private Platform()
        {
            AppVer = Assembly.GetEntryAssembly()?.GetName().Version?.ToString();
            using var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64)
                .OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");
            duid = key?.GetValue("MachineGuid") as string;
        }

        /// <summary>
        /// 当前时间，Unix 毫秒时间戳
        /// </summary>
        public string client_ts => DateTimeOffset.Now.ToUnixTimeMilliseconds().ToString();

        /// <summary>
        /// 程序版本（入口程序集版本）
        /// </summary>
        public string AppVer { get; }

        /// <summary>
        /// 设备唯一标识：Windows 的 MachineGuid
        /// </summary>
        public string duid { get; }

        public string platform => "windows";
    }
}
