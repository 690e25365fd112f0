/*
 * Fills settings ListViews with the camera devices and with three fixed video encode quality
 * choices, marking the active entry as reported by the XRTC SDK. Both methods rebuild a static
 * list and rebind it by clearing ItemsSource first, so the view refreshes even though the same
 * list type is reused.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using lansaTor.XrtcWrapper;

namespace lansaTor.Controllers
{
    public class CameraControl
    {
        /// <summary>
        /// Shared list that SetCameraList clears and refills on each call, then binds to the view.
        /// </summary>
        private static List<lansaTor.SettingModule.HardwareInfo> _cameraList = new List<lansaTor.SettingModule.HardwareInfo>();
        private static List<lansaTor.SettingModule.HardwareInfo> _qualityList;

        public static void SetCameraList(ListView listView)
        {
            _cameraList.Clear();
            List<XRTCDeviceInfo> deviceList = XRTCApi.GetDeviceList(XRTCDeviceType.XMediaDeviceTypeCamera);
            for (int i = 0; i < deviceList.Count; i++)
            {
                XRTCDeviceInfo device = deviceList[i];
                // Unlike the audio lists there is no follow-system row, and CurrentDevice is
                // copied straight from the SDK's isCurrentDevice flag.
                _cameraList.Add(new SettingModule.HardwareInfo()
                {
                    Name = device.deviceName,
                    DeviceId = device.devicePID,
                    CurrentDevice = device.isCurrentDevice
                });
            }
            listView.ItemsSource = null;
            listView.ItemsSource = _cameraList;
        }

        public static void SetQualityList(ListView listView)
        {
            _qualityList = null;
            // Rows come in the fixed order 1080P, 720P, 480P, and the indexes set below depend on
            // that order; no row carries a DeviceId.
            _qualityList = new List<lansaTor.SettingModule.HardwareInfo>()
            {
                new SettingModule.HardwareInfo()
                {
                    Name= "超清（1080P）",
                },
                new SettingModule.HardwareInfo()
                {
                    Name = "高清（720P）",
                },
                new SettingModule.HardwareInfo()
                {
                    Name = "标清（480P）",
                }
            };
            // One row is marked when the encoder reports 1080P, 720P or 480P; e.g. 720P sets row
            // 1. Any other value leaves every row unmarked.
            IEM_VideoEncQuality quality = XRTCApi.getVideoEncQuality();
            if (quality == IEM_VideoEncQuality.VideoResolution_1080P)
            {
                _qualityList[0].CurrentDevice = 1;
            }
            else if (quality == IEM_VideoEncQuality.VideoResolution_720P)
            {
                _qualityList[1].CurrentDevice = 1;
            }
            else if (quality == IEM_VideoEncQuality.VideoResolution_480P)
            {
                _qualityList[2].CurrentDevice = 1;
            }
            listView.ItemsSource = null;
            listView.ItemsSource = _qualityList;
        }
    }
}
