/*
 * Drives a settings panel that previews the local camera through XRTCApi and lets the user toggle
 * beauty and mirroring, pick a camera and pick one of three encoder qualities. The constructor
 * sets the toggles from engine state and fills both lists. Loaded sizes the preview to 16:9 and
 * starts the camera test, and Unloaded stops it. After each selection its list is rebuilt from
 * what the engine reports, so the label and stored index follow the engine rather than the click.
 * Camera device events close the camera popup, and the popup's close time is kept so a click just
 * after closing does not reopen it.
 */
using lansaTor.XrtcWrapper;
using log4net;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace lansaTor.Settings
{
    /// <summary>
    /// TestVideo.xaml 的交互逻辑
    /// </summary>
    public partial class TestVideo : UserControl
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(TestVideo));
        private readonly List<SettingModule.HardwareInfo> _cameraList = new List<SettingModule.HardwareInfo>();

        private List<SettingModule.HardwareInfo> _qualityList = null;
        /// <summary>
        /// Index of the engine's current camera within _cameraList, or -1 until one is reported.
        /// Selecting the item at this index is treated as no change. A refresh that reports no
        /// current device keeps the previous value.
        /// </summary>
        private int _defaultCameraIndex = -1;
        /// <summary>
        /// 0, 1 or 2 for 1080P, 720P and 480P, matching the fixed order built in GetQualityList. It
        /// stays -1 until the engine reports one of those three.
        /// </summary>
        private int _defaultQualityIndex = -1;
        /// <summary>
        /// Time in milliseconds (Ticks / 10000) at which the camera popup last closed.
        /// Button_Select_Camera reads it to ignore a click within 200 ms of the close.
        /// </summary>
        private long _lastCameraPopCloseTime = 0;
        public TestVideo()
        {
            InitializeComponent();
            Loaded += ContentLoaded;
            Unloaded += ContentUnloaded;

            // The toggles start from the engine's current beauty and mirror state instead of
            // assuming they are off.
            bool isBeautyOpen = XRTCApi.GetBeautyState();
            bool isMirrorOpen = XRTCApi.GetLocalRenderMirror();
            Log.Debug("isBeautyOpen -- " + isBeautyOpen + "  isMirrorOpen -- " + isMirrorOpen);

            Toggle_Beauty.IsChecked = isBeautyOpen;
            Toggle_Mirror.IsChecked = isMirrorOpen;

            XRTCCallbackEvents.OnDeviceUpdate += OnDeviceChanged;
            Camera_Pop.Closed += CameraPopClosed;

            // Both lists are filled before Loaded, so the name labels already show the current
            // camera and quality when the panel appears.
            GetCameraList();
            GetQualityList();
        }

        private void OnDeviceChanged(XRTCDeviceType deviceType, int count)
        {
            // BeginInvoke queues the check onto this control's dispatcher thread, where the Popup
            // may be read and changed, and returns without waiting.
            Dispatcher.BeginInvoke(() =>
            {
                // A camera change closes the popup, so its list is re-read on the next open
                // instead of still offering a device that is gone.
                if (deviceType == XRTCDeviceType.XMediaDeviceTypeCamera)
                { 
                    if (Camera_Pop.IsOpen)
                    {
                        Camera_Pop.IsOpen = false;
                    }
                }
            });
        }

        private void ContentUnloaded(object sender, RoutedEventArgs e)
        {
            StopPreview();
        }

        private void ContentLoaded(object sender, RoutedEventArgs e)
        {
            videoRender.SizeChanged += VideoRender_SizeChanged;
            Log.Debug($"预览尺寸  宽：{videoRender.ActualWidth}，高：{videoRender.ActualHeight}");
            // The preview is kept at 16:9 of its width; for example, an ActualWidth of 640 needs a
            // Height of 360. If the height has to change, the method returns, and the SizeChanged
            // that follows starts the preview once the final size is in place.
            if (videoRender.Height != (videoRender.ActualWidth * 9.0d / 16.0d))
            {
                videoRender.Height = (videoRender.ActualWidth * 9.0d / 16.0d);
                return;
            }
            Log.Debug("预览尺寸已经是16：9");
            StartPreview();
        }

        private void VideoRender_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Log.Debug($"预览尺寸(修改后) 宽：{videoRender.ActualWidth}，高：{videoRender.ActualHeight}");
            // Every size change calls StartPreview again with the render's current handle.
            StartPreview();
        }

        /// <summary>
        /// 开启本地摄像头预览
        /// </summary>
        private void StartPreview()
        {
            // The engine draws the camera test into videoRender's native handle; StopPreview ends
            // the same test.
            XRTCApi.StartCameraDeviceTest(videoRender.GetRenderHandle());
        }

        /// <summary>
        /// 获取摄像头列表
        /// </summary>
        private void GetCameraList()
        {
            _cameraList.Clear();
            List<XRTCDeviceInfo> cameraList = XRTCApi.GetDeviceList(XRTCDeviceType.XMediaDeviceTypeCamera);
            for (var index = 0; index < cameraList.Count; index++)
            {
                var cameraInfo = cameraList[index];
                Log.Debug("摄像头--" + cameraInfo.deviceName);
                _cameraList.Add(new SettingModule.HardwareInfo
                {
                    Name = cameraInfo.deviceName,
                    DeviceId = cameraInfo.devicePID,
                    CurrentDevice = cameraInfo.isCurrentDevice
                });

                // The engine marks its active camera with isCurrentDevice == 1, and that entry
                // sets the label and default index. If several are marked, the last one wins. If
                // none is marked, both keep their previous values.
                if (cameraInfo.isCurrentDevice == 1)
                {
                    Camera_Name.Text = cameraInfo.deviceName;
                    _defaultCameraIndex = index;
                    Log.Debug("默认摄像头--" + _defaultCameraIndex);
                }
            }

            // Nulling ItemsSource first makes the list control rebind. Assigning the same List
            // instance again, which raises no change notifications, would not refresh the shown
            // items.
            List_Camera.ItemsSource = null;
            List_Camera.ItemsSource = _cameraList;
        }


        /// <summary>
        /// 获取视频质量列表(没有从引擎获取列表，只返回当前的视频质量)
        /// </summary>
        private void GetQualityList()
        {
            _qualityList = null;
            SettingModule.HardwareInfo qualityItem = null;

            // 写死3项
            _qualityList = new List<SettingModule.HardwareInfo>
            {
                new SettingModule.HardwareInfo{ Name = "超清（1080P）"},
                new SettingModule.HardwareInfo{ Name = "高清（720P）"},
                new SettingModule.HardwareInfo{ Name = "标清（480P）"}
            };

            // The engine's current quality picks which fixed entry is marked current: 1080P gives
            // index 0, 720P gives 1, 480P gives 2. Any other value marks none and leaves
            // qualityItem null, so the label is cleared and the previous _defaultQualityIndex is
            // kept.
            IEM_VideoEncQuality videoEncType = XRTCApi.getVideoEncQuality();
            if (videoEncType == IEM_VideoEncQuality.VideoResolution_1080P)
            {
                _defaultQualityIndex = 0;
                _qualityList[0].CurrentDevice = 1;
                qualityItem = _qualityList[0];
            }
            else if (videoEncType == IEM_VideoEncQuality.VideoResolution_720P)
            {
                _defaultQualityIndex = 1;
                _qualityList[1].CurrentDevice = 1;
                qualityItem = _qualityList[1];
            }
            else if (videoEncType == IEM_VideoEncQuality.VideoResolution_480P)
            {
                _defaultQualityIndex = 2;
                _qualityList[2].CurrentDevice = 1;
                qualityItem = _qualityList[2];
            }

            Quality_Name.Text = qualityItem?.Name;
            List_Quality.ItemsSource = null;
            List_Quality.ItemsSource = _qualityList;
        }

        /// <summary>
        /// 退出本地摄像头预览
        /// </summary>
        private void StopPreview()
        {
            XRTCApi.stopCameraDeviceTest();
        }

        private void Mirror_Checked(object sender, RoutedEventArgs e)
        {
            Log.Debug("镜像开");
            XRTCApi.SetLocalRenderMirror(true);
            XRTCApi.SetVideoEncoderMirror(true);
        }

        private void Mirror_UnChecked(object sender, RoutedEventArgs e)
        {
            Log.Debug("镜像关");
            XRTCApi.SetLocalRenderMirror(false);
            XRTCApi.SetVideoEncoderMirror(false);
        }

        private void Beauty_Checked(object sender, RoutedEventArgs e)
        {
            Log.Debug("美颜开");
            XRTCApi.SetBeautyState(true);
        }

        private void Beauty_UnChecked(object sender, RoutedEventArgs e)
        {
            Log.Debug("美颜关");
            XRTCApi.SetBeautyState(false);
        }

        private void Button_Select_Camera(object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled stops it from routing further up the element tree.
            e.Handled = true;
            // Ticks are 100 ns units, so dividing by 10000 gives milliseconds. For example, a
            // popup closed at 5000 ms and a click at 5150 ms differ by 150, which is under 200, so
            // the click is ignored.
            if (DateTime.Now.Ticks / 10000 - _lastCameraPopCloseTime < 200) { 
                // 如果刚刚才关闭的弹框，就不触发打开弹框了
                Log.Info("摄像头选项弹框刚刚才关闭");
                return;
            }
            Camera_Pop.IsOpen = true;
            // The list is re-read on every open so it shows devices added since the last refresh.
            GetCameraList();
        }

        private void CameraPopClosed(object sender, EventArgs e)
        {
            // Stored in the same millisecond unit that Button_Select_Camera compares against.
            _lastCameraPopCloseTime = (DateTime.Now.Ticks / 10000);
            Log.Debug($"cameraPop is open : {Camera_Pop.IsOpen}");
        }

        private void CameraPopItem_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Camera_Pop.IsOpen = false;
            // Choosing the current camera again does nothing. With no selection, SelectedIndex is
            // -1, which equals the default index only when no current camera was reported.
            // Otherwise the type check below fails and only the refresh runs.
            int selectIndex = List_Camera.SelectedIndex;
            if (selectIndex == _defaultCameraIndex)
            { 
                Log.Debug("不切换，还是上次选中的camera");
                return;
            }
            if (List_Camera.SelectedItem is SettingModule.HardwareInfo item)
            {
                Camera_Name.Text = item.Name;
                // The switch uses the entry's DeviceId, which GetCameraList filled from devicePID.
                // The engine's return code is only logged.
                int ret = XRTCApi.setCurrentDevice(XRTCDeviceType.XMediaDeviceTypeCamera, item.DeviceId, true);
                Log.Debug($"切换摄像头名称 ：{item.Name} ，切换结果 ：{ret}");
            }
            
            // Refreshing re-reads which camera the engine now reports as current, which may
            // overwrite the label set just above and updates _defaultCameraIndex.
            GetCameraList();
        }

        private void QualityPopItem_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Quality_Pop.IsOpen = false;
            int selectIndex = List_Quality.SelectedIndex;
            if (selectIndex == _defaultQualityIndex)
            {
                Log.Debug("不切换，还是上次选中的quality");
                return;
            }
            if (List_Quality.SelectedItem is SettingModule.HardwareInfo item)
            {
                Quality_Name.Text = item.Name;
                // The chosen name is mapped back to an encoder setting by exact string match, so
                // these strings must stay identical to those built in GetQualityList. A name
                // matching none of them sets nothing.
                if ("超清（1080P）".Equals(item.Name))
                {
                    XRTCApi.setVideoEncQuality(IEM_VideoEncQuality.VideoResolution_1080P);
                }
                else if ("高清（720P）".Equals(item.Name))
                {
                    XRTCApi.setVideoEncQuality(IEM_VideoEncQuality.VideoResolution_720P);
                }
                else if ("标清（480P）".Equals(item.Name))
                {
                    XRTCApi.setVideoEncQuality(IEM_VideoEncQuality.VideoResolution_480P);
                }
            }

            // Rebuilding reads the quality back from the engine, which updates the label, the
            // marked item and _defaultQualityIndex.
            GetQualityList();
        }
        private void Button_Select_Quality(object sender, MouseButtonEventArgs e)
        {
            // This only opens the popup. Unlike the camera button, it has no close-time check and
            // does not mark the event handled.
            if (Quality_Pop.IsOpen == false)
            {
                Quality_Pop.IsOpen = true;
            }
        }
    }
}
