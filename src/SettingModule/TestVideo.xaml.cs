/*
 * Runs the camera settings panel: a live camera test preview, camera and quality pickers, and
 * beauty and mirror toggles, all backed by XRTCApi. The preview runs while the control is loaded.
 * It starts on Loaded, stops on Unloaded and restarts whenever VideoRender changes size. Picking
 * an item in a popup applies it to the engine and then rebuilds that list, so the stored "current"
 * index always follows the engine's state. Subscriptions to the static XRTCCallbackEvents keep
 * this instance reachable until Dispose removes them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using lansaTor.Controllers;
using lansaTor.XrtcWrapper;
using log4net;
using Sentry;

namespace lansaTor.SettingModule
{
    /// <summary>
    /// TestVideo.xaml 的交互逻辑
    /// </summary>
    public partial class TestVideo : UserControl, IDisposable
    {
        /// <summary>
        /// Refilled in place by GetCameraList and bound to List_Camera; it is never replaced, so
        /// the binding must be reset to see changes.
        /// </summary>
        private readonly List<HardwareInfo> _cameraList = new ();
        private List<HardwareInfo> _qualityList;
        /// <summary>
        /// Index of the engine's current camera or quality in its list, with -1 meaning none found
        /// yet. The popup handlers compare it with SelectedIndex so that re-picking the current
        /// item does nothing.
        /// </summary>
        private int _defaultCameraIndex = -1;
        private int _defaultQualityIndex = -1;
        /// <summary>
        /// Milliseconds of the last camera popup close, computed as Ticks / 10000, since a tick is
        /// 100 ns.
        /// </summary>
        private long _lastCameraPopCloseTime = 0L;

        private static readonly ILog Log = LogManager.GetLogger(typeof(TestVideo));

        public TestVideo()
        {
            this.InitializeComponent();

            this.Loaded += (this.ContentLoaded);
            this.Unloaded += (this.ContentUnloaded);

            var beautyFlag = XRTCApi.GetBeautyState();
            var mirrorFlag = XRTCApi.GetLocalRenderMirror();
            Log.Debug($"isBeautyOpen -- {beautyFlag}  isMirrorOpen -- {mirrorFlag}");

            Toggle_Beauty.IsChecked = beautyFlag;
            Toggle_Mirror.IsChecked = mirrorFlag;

            // Static event: this handler keeps the control alive until Dispose unsubscribes it.
            XRTCCallbackEvents.OnDeviceUpdate += OnDeviceChanged;
            this.Camera_Pop.Closed += CameraPopClosed;

            GetCameraList();
            GetQualityList();
        }

        private void OnDeviceChanged(XRTCDeviceType deviceType, int count)
        {
            // BeginInvoke queues the work on this control's dispatcher, so the popup is only
            // touched on the UI thread. That holds whatever thread raises the device event.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Closing the popup on a camera change makes the user reopen it, and opening it
                // calls GetCameraList, so the stale list is never shown.
                if (deviceType == XRTCDeviceType.XMediaDeviceTypeCamera && Camera_Pop.IsOpen)
                {
                    Camera_Pop.IsOpen = false;
                }
            }));
        }

        private void ContentUnloaded(object sender, RoutedEventArgs e)
        {
            StopPreview();
            this.VideoRender.SizeChanged -= VideoRender_SizeChanged;
        }

        private void ContentLoaded(object sender, RoutedEventArgs e)
        {
            // Subscribed here and removed in ContentUnloaded, so each load/unload cycle leaves
            // exactly one handler attached.
            this.VideoRender.SizeChanged += VideoRender_SizeChanged;
            Log.Debug($"预览尺寸  宽：{this.VideoRender.ActualWidth}，高：{this.VideoRender.ActualHeight}");
            StartPreview();
        }

        private void VideoRender_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Log.Debug($"预览尺寸(修改后) 宽：{this.VideoRender.ActualWidth}，高：{this.VideoRender.ActualHeight}");
            // Stopping and restarting the preview lets the renderer start again at the new size.
            StopPreview();
            StartPreview();
        }

        private void OnTestVideoFrame(XRTCVideoStreamType streamType, IntPtr data, int width, int height)
        {
            VideoRender.RenderAsync(data, width, height);
        }

        private void StartPreview()
        {
            XRTCCallbackEvents.InvokeVideoSync(() =>
            {
                XRTCApi.StartCameraDeviceTest();
                // Frames arrive via OnTestVideoFrame only after this subscription; StopPreview
                // removes it, so no frames reach a paused renderer.
                XRTCCallbackEvents.OnTestVideoFrame += OnTestVideoFrame;
                VideoRender.Start();
            });
        }

        private void GetCameraList()
        {
            _cameraList.Clear();
            var deviceList = XRTCApi.GetDeviceList(XRTCDeviceType.XMediaDeviceTypeCamera);
            for (int i = 0; i < deviceList.Count; i++)
            {
                var cameraDevice = deviceList[i];
                Log.Debug("摄像头--" + cameraDevice.deviceName);
                _cameraList.Add(new HardwareInfo { Name = cameraDevice.deviceName, DeviceId = cameraDevice.devicePID, CurrentDevice = cameraDevice.isCurrentDevice });
                // isCurrentDevice == 1 marks the engine's active camera; if none is marked,
                // _defaultCameraIndex and Camera_Name keep their previous values.
                if (cameraDevice.isCurrentDevice == 1)
                {
                    this.Camera_Name.Text = cameraDevice.deviceName;
                    _defaultCameraIndex = i;
                    Log.Debug("默认摄像头--" + _defaultCameraIndex);
                }
            }
            // The same list instance is reassigned, so ItemsSource is cleared first; setting the
            // identical reference again would not refresh the list.
            this.List_Camera.ItemsSource = null;
            this.List_Camera.ItemsSource = _cameraList;
        }

        private void GetQualityList()
        {
            _qualityList = null;
            HardwareInfo defaultQuality = null;
            // The order here fixes the indices 0, 1 and 2 that the branches below assign, and
            // QualityPopItem_PreviewMouseLeftButtonUp matches these exact names.
            _qualityList = new List<HardwareInfo>() { new HardwareInfo { Name = "超清（1080P）" }, new HardwareInfo { Name = "高清（720P）" }, new HardwareInfo { Name = "标清（480P）" } };
            var currentQuality = XRTCApi.getVideoEncQuality();
            if (currentQuality == IEM_VideoEncQuality.VideoResolution_1080P)
            {
                _defaultQualityIndex = 0;
                _qualityList[0].CurrentDevice = 1;
                defaultQuality = _qualityList[0];
            }
            else if (currentQuality == IEM_VideoEncQuality.VideoResolution_720P)
            {
                _defaultQualityIndex = 1;
                _qualityList[1].CurrentDevice = 1;
                defaultQuality = _qualityList[1];
            }
            else if (currentQuality == IEM_VideoEncQuality.VideoResolution_480P)
            {
                _defaultQualityIndex = 2;
                _qualityList[2].CurrentDevice = 1;
                defaultQuality = _qualityList[2];
            }
            // Stays null, and the label blank, when the engine reports a quality outside these
            // three.
            this.Quality_Name.Text = defaultQuality?.Name;

            this.List_Quality.ItemsSource = null;
            this.List_Quality.ItemsSource = _qualityList;
        }

        private void StopPreview()
        {
            XRTCCallbackEvents.InvokeVideoSync(() =>
            {
                XRTCApi.stopCameraDeviceTest();
                XRTCCallbackEvents.OnTestVideoFrame -= OnTestVideoFrame;
                // Pause rather than Dispose, so StartPreview can restart the same renderer.
                VideoRender.Pause();
            });
        }

        private void Mirror_Checked(object sender, RoutedEventArgs e)
        {
            Log.Debug("镜像开");
            XRTCApi.SetLocalRenderMirror(true);

            // Stores the mirror state as 1 or 0 in GlobalMeetingInfo, alongside the engine
            // setting; the beauty toggle only updates the engine.
            GlobalMeetingInfo.MirrorState = 1;
            
        }

        private void Mirror_UnChecked(object sender, RoutedEventArgs e)
        {
            Log.Debug("镜像关");
            XRTCApi.SetLocalRenderMirror(false);
            GlobalMeetingInfo.MirrorState = 0;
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
            //阻断传递，popup没关闭，关闭点击不会关闭popup，http://stackoverflow.com/q/19005250/
            e.Handled = true;
            // If the popup closed less than 200 ms ago, this is the same click that closed it by
            // taking focus away. For example, a close at 5000 ms and a click at 5150 ms give 150 <
            // 200, so the popup is not reopened.
            if (DateTime.Now.Ticks / 10000L - _lastCameraPopCloseTime < 200L)
            {
                Log.Info("摄像头选项弹框刚刚才关闭");
                return;
            }
            Camera_Pop.IsOpen = true;
            // The list is reloaded on every open, so newly attached cameras appear.
            GetCameraList();
        }

        private void RefreshCamera_Click(object sender, RoutedEventArgs e)
        {
            GetCameraList();
        }

        private void CameraPopClosed(object sender, EventArgs e)
        {
            _lastCameraPopCloseTime = DateTime.Now.Ticks / 10000L;
            Log.Debug($"cameraPop is open : {this.Camera_Pop.IsOpen}");
        }

        [SuppressMessage("ReSharper", "InconsistentNaming")]
        private void CameraPopItem_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The popup closes even when nothing changes, and the early return skips the engine
            // call for the already-current camera.
            Camera_Pop.IsOpen = false;
            if (List_Camera.SelectedIndex == _defaultCameraIndex)
            {
                Log.Debug("不切换，还是上次选中的camera");
                return;
            }

            var hardwareInfo = this.List_Camera.SelectedItem as HardwareInfo;
            if (this.List_Camera.SelectedItem is HardwareInfo)
            {
                this.Camera_Name.Text = hardwareInfo.Name;

                // The result is only logged; the rebuilt list below shows what the engine actually
                // selected.
                var setResult = XRTCApi.setCurrentDevice(XRTCDeviceType.XMediaDeviceTypeCamera, hardwareInfo.DeviceId, true);
                Log.Debug($"切换摄像头名称 ：{hardwareInfo.Name} ，切换结果 ：{setResult}");
            }
            // Rebuilding updates _defaultCameraIndex to the new current camera, so picking it
            // again is ignored.
            GetCameraList();
        }

        [SuppressMessage("ReSharper", "InconsistentNaming")]
        private void QualityPopItem_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Quality_Pop.IsOpen = false;
            if (List_Quality.SelectedIndex == _defaultQualityIndex)
            {
                Log.Debug("不切换，还是上次选中的quality");
                return;
            }

            // Quality is chosen by matching display text, so these strings must stay identical to
            // those built in GetQualityList.
            if (this.List_Quality.SelectedItem is HardwareInfo hardwareInfo)
            {
                this.Quality_Name.Text = hardwareInfo.Name;
                if ("超清（1080P）".Equals(hardwareInfo.Name))
                {
                    XRTCApi.setVideoEncQuality(IEM_VideoEncQuality.VideoResolution_1080P);
                }
                else if ("高清（720P）".Equals(hardwareInfo.Name))
                {
                    XRTCApi.setVideoEncQuality(IEM_VideoEncQuality.VideoResolution_720P);
                }
                else if ("标清（480P）".Equals(hardwareInfo.Name))
                {
                    XRTCApi.setVideoEncQuality(IEM_VideoEncQuality.VideoResolution_480P);
                }
            }
            // Re-reads the engine's quality, so the label and index reflect what the engine
            // accepted.
            GetQualityList();
        }

        private void Button_Select_Quality(object sender, MouseButtonEventArgs e)
        {
            // This only opens the popup; closing is left to the popup and to the item handler.
            if (!Quality_Pop.IsOpen)
            {
                Quality_Pop.IsOpen = true;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        #region Implementation of IDisposable

        /// <summary>
        /// When flag is false it does nothing. Otherwise it detaches every handler added to shared
        /// events, then disposes VideoRender, so the control cannot preview again afterwards.
        /// </summary>
        protected virtual void Dispose(bool flag)
        {
            if (!flag)
            {
                return;
            }
            XRTCCallbackEvents.OnTestVideoFrame -= OnTestVideoFrame;
            XRTCCallbackEvents.OnDeviceUpdate -= OnDeviceChanged;
            this.Camera_Pop.Closed -= CameraPopClosed;
            VideoRender.Dispose();
        }

        #endregion
    }
}
