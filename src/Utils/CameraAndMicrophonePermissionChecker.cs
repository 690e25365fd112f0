/*
 * Reads the per-user Windows privacy consent values for webcam and microphone from the registry.
 * For each blocked device it raises a denial event, then shows one shared DeviceErrorDialog naming
 * the missing permissions. CheckDevicPermission queues its work on the application dispatcher and
 * returns at once; the two granted checks can also be called on their own. The dialog is created
 * once, with the main window as owner, and reused for every check.
 */
using lansaTor.Models;
using lansaTor.TipsModule;
using log4net;
using log4net.Repository.Hierarchy;
using Microsoft.Win32;
using System;
using System.Windows;
using lansaTor.XrtcWrapper;

namespace lansaTor.Common.Utils
{
    class CameraAndMicrophonePermissionChecker
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(CameraAndMicrophonePermissionChecker));
        private static DeviceErrorDialog permissionDialog = new DeviceErrorDialog
        {
            Owner = MainWindow.Instance()
        };

        /// <summary>
        /// 检查摄像头和麦克风权限
        /// </summary>
        /// <param name="checkMode">0:全部检查 1:不检查摄像头 2:不检查麦克风</param>
        public static void CheckDevicPermission(int checkMode = 0)
        {
            // InvokeAsync queues the checks and the dialog on the UI thread. The returned
            // operation is discarded, so the call returns before they run.
            _ = Application.Current.Dispatcher.InvokeAsync(() =>
            {              
                DeviceErrorDialog.PERMISSON_TYPE permissionResult = DeviceErrorDialog.PERMISSON_TYPE.HasPermission;
                //检查摄像头
                if(checkMode != 1 && !IsCameraPermissionGranted()){
                    XRTCCallbackEvents.OnDevicePermissionDeniedEvent(XRTCDeviceType.XMediaDeviceTypeCamera, true);
                    // Each denial adds its own flag, so the result can name the camera, the
                    // microphone or both.
                    permissionResult |= DeviceErrorDialog.PERMISSON_TYPE.NoCameraPermissson;
                }
                //检查麦克风               
                if(checkMode != 2 && !IsMicrophonePermissionGranted()){
                    XRTCCallbackEvents.OnDevicePermissionDeniedEvent(XRTCDeviceType.XMediaDeviceTypeMic, true);
                    permissionResult |= DeviceErrorDialog.PERMISSON_TYPE.NoMicrophonePermisson;
                }
                //弹框
                if (permissionResult <= DeviceErrorDialog.PERMISSON_TYPE.HasPermission) return; //权限全部通过
                // Centers on the main window while it is visible, otherwise on the screen.
                permissionDialog.WindowStartupLocation = MainWindow.Instance().IsVisible ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
                // The flags are passed in first. ShowDialog is then called only if the dialog is
                // not already visible, and any exception from it is logged and dropped.
                permissionDialog.CustomShowDialog(permissionResult);
                try
                {
                    if (!permissionDialog.IsVisible) {
                        permissionDialog.ShowDialog();
                    }
                }
                catch (Exception e)
                {
                    Log.Warn("调用显示弹窗出错"+e.Message);
                }
            });
        }

        /// <summary>
        /// 检查摄像头权限
        /// </summary>
        public static bool IsCameraPermissionGranted()
        {
            try
            {
                // Only a value whose text is exactly "Deny" counts as refused. A missing key, a
                // missing value, any other text or a registry error all return true.
                RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\CapabilityAccessManager\ConsentStore\webcam");
                if (registryKey == null)
                {
                    Log.Warn("找不到键值对");
                    return true;
                }
                object valueObj = registryKey.GetValue("Value");
                string value = valueObj?.ToString();
                if (value == null)
                {
                    Log.Warn("找不到键值对");
                    return true;
                }
                if (value == "Deny")
                {
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                Log.Warn("读注册表异常:" + e.Message);
                return true;
            }            
        }

        /// <summary>
        /// 检查麦克风权限
        /// </summary>
        public static bool IsMicrophonePermissionGranted()
        {
            try
            {
                // Same rules as the camera check, read from the microphone consent key.
                RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\CapabilityAccessManager\ConsentStore\microphone");
                if (registryKey == null)
                {
                    Log.Warn("找不到键值对");
                    return true;
                }
                object valueObj = registryKey.GetValue("Value");
                string value = valueObj?.ToString();
                if (value == null)
                {
                    Log.Warn("找不到键值对");
                    return true;
                }
                if (value == "Deny")
                {
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                Log.Warn("读注册表异常:" + e.Message);
                return true;
            }  
        }
    }
}
