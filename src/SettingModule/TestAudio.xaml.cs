/*
 * Lets the user pick and test the microphone and speaker, and shows or sets each device's volume.
 * Device lists come from XRTCApi, with a "follow the system" entry first; the choice is saved in
 * the registry under device\ as default_mic or default_speaker. ContentLoaded attaches the XRTC
 * and popup handlers and starts a 15-second volume poll, and ContentUnLoaded removes them, stops
 * any running test and stops the poll. Volume is drawn as the width of grid column 0 against the
 * panel width minus the splitter, and the SizeChanged handlers turn a dragged width back into a
 * volume of 0-100. Test level callbacks set the width of the progress bars, and a running speaker
 * test is restarted every 7 seconds.
 */
using lansaTor.Common.Utils;
using lansaTor.Controllers;
using lansaTor.XrtcWrapper;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace lansaTor.SettingModule
{
    public sealed partial class TestAudio : IDisposable, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(TestAudio));
        /// <summary>
        /// Bound to List_speaker. After GetSpeakerList, index 0 is the follow-system entry and the
        /// rest are the devices XRTCApi reports.
        /// </summary>
        private readonly List<HardwareInfo> _speakerList = new List<HardwareInfo>();
        private readonly List<HardwareInfo> _micList = new List<HardwareInfo>();
        private bool _isTestingMic;
        private bool _isTestingSpeaker;
        /// <summary>
        /// DeviceId of the entry marked current in the last GetMicList; it is "" when the
        /// follow-system entry is marked. Selection handlers compare against it to skip re-picking
        /// the same entry.
        /// </summary>
        private string _selectMicId;
        private string _selectSpeakerId;
        /// <summary>
        /// One-second countdown timer for the speaker test. It is created on the first
        /// StartTestSpeaker and reused after that.
        /// </summary>
        private System.Timers.Timer _timer;
        /// <summary>
        /// Seconds left before the speaker test is restarted; it is set back to 7 after each
        /// restart and on stop.
        /// </summary>
        private int _countdown = 7;
        /// <summary>
        /// Makes the column limits in ContentLoaded apply only on the first load.
        /// </summary>
        private bool _firstIn = true;
        /// <summary>
        /// Time in milliseconds (Ticks / 10000) when the mic popup last closed. Button_select_mic
        /// uses it to ignore a click that comes within 200 ms of the close.
        /// </summary>
        private long _lastMicPopCloseTime = 0;
        private long _lastSpeakerPopCloseTime = 0;
        /// <summary>
        /// Repeating 15-second poll of device volumes. It is replaced by a new instance on every
        /// InitTimer call.
        /// </summary>
        private System.Timers.Timer _deviceTimer;
        /// <summary>
        /// Last known volumes (0-100). UpdateDeviceVolume compares against them so it only resizes
        /// a column when the value really changed.
        /// </summary>
        private int _currentMicVolume = 0;
        private int _currentSpeakerVolume = 0;
        /// <summary>
        /// The lists are filled at construction, so names and popups have data before the first
        /// load. Event handlers are attached only in ContentLoaded.
        /// </summary>
        public TestAudio()
        {
            this.InitializeComponent();
            this.Loaded += ContentLoaded;
            this.Unloaded += ContentUnLoaded;
            GetMicList();
            GetSpeakerList();
        }

        /// <summary>
        /// Only a change of the default speaker triggers a volume refresh; a default mic change is
        /// ignored here.
        /// </summary>
        private void OnSystemDefaultDeviceChanged(XRTCDeviceType deviceType, string deviceId)
        {
            if (deviceType == XRTCDeviceType.XMediaDeviceTypeSpeaker)
            {
                UpdateDeviceVolume();
            }
        }
        /// <summary>
        /// 设备状态变更回调
        /// </summary>
        private void OnDeviceChange(string deviceId, XRTCDeviceType deviceType, XRTCDeviceState state)
        {
            // Device callbacks touch popups, lists and text, so the work runs on the UI thread;
            // Invoke blocks the caller until it finishes.
            this.Dispatcher.Invoke(() =>
            {
                //麦克风

                if (deviceType == XRTCDeviceType.XMediaDeviceTypeMic)
                {
                    if (state == XRTCDeviceState.XRTCDeviceStateRemove)
                    {
                        // When the removed mic is the selected one, its test is stopped first, so
                        // the test does not keep running on a device that is gone.
                        if (deviceId == _selectMicId)
                        {
                            //如果当前设备被移除
                            Log.Debug($"当前正在使用的麦克风被移除了，isTestingMic：{_isTestingMic}");
                            if (_isTestingMic)
                            {
                                StopTestMic();
                            }
                        }

                        // The list is rebuilt if the popup is visible, or if the selected mic
                        // vanished so that the name falls back to the marked entry. Otherwise the
                        // next popup opening rebuilds it anyway.
                        if (Mic_pop.IsOpen || deviceId == _selectMicId)
                        {
                            GetMicList();
                        }
                    }
                    else if (state == XRTCDeviceState.XRTCDeviceStateAdd && Mic_pop.IsOpen)
                    {
                        GetMicList();
                    }
                }

                //扬声器
                if (deviceType == XRTCDeviceType.XMediaDeviceTypeSpeaker)
                {
                    if (state == XRTCDeviceState.XRTCDeviceStateRemove)
                    {
                        if (deviceId == _selectSpeakerId)
                        {
                            Log.Debug($"当前正在使用的扬声器被移除了，isTestingSpeaker：{_isTestingSpeaker}");
                            GetSpeakerList();
                            if (_isTestingSpeaker)
                            {
                                //如果正在检测
                                StopTestSpeaker();
                            }
                        }

                        // Same rule as the mic branch: refresh when the popup is visible or when
                        // the selected speaker was the one removed.
                        if (Speaker_pop.IsOpen || deviceId == _selectSpeakerId)
                        {
                            GetSpeakerList();
                        }
                    }
                    else if (state == XRTCDeviceState.XRTCDeviceStateAdd && Speaker_pop.IsOpen)
                    {
                        GetSpeakerList();
                    }
                }
            });

        }

        private void OnVoiceReceiptChanged(bool enable)
        {
            UpdateDeviceVolume();
        }

        /// <summary>
        /// Mirrors ContentLoaded so that no XRTC callback reaches a control that has been unloaded.
        /// It also stops any running test and the volume poll.
        /// </summary>
        private void ContentUnLoaded(object sender, RoutedEventArgs e)
        {
            XRTCCallbackEvents.OnSystemDefaultDeviceChange -= OnSystemDefaultDeviceChanged;
            XRTCCallbackEvents.OnDeviceChange -= OnDeviceChange;
            XRTCCallbackEvents.OnTestMicVolumeUpdate -= TestMiciVolume;
            XRTCCallbackEvents.OnTestSpeakerVolumeUpdate -= TestSpeakerVolume;
            InternalEvents.VoiceReceiptChanged -= OnVoiceReceiptChanged;
            Mic_pop.Closed -= MicPopClosed;
            Speaker_pop.Closed -= SpeakerPopClosed;
            MicValue.SizeChanged -= MicValueChanged;
            SpeakerValue.SizeChanged -= SpeakerValueChanged;

            //关闭正在检测的
            if (_isTestingMic)
            {
                StopTestMic();
            }
            if (_isTestingSpeaker)
            {
                StopTestSpeaker();
            }
            StopDeviceTimer();
        }

        private void ContentLoaded(object sender, RoutedEventArgs e)
        {
            XRTCCallbackEvents.OnSystemDefaultDeviceChange += OnSystemDefaultDeviceChanged;
            XRTCCallbackEvents.OnDeviceChange += OnDeviceChange;
            XRTCCallbackEvents.OnTestMicVolumeUpdate += TestMiciVolume;
            XRTCCallbackEvents.OnTestSpeakerVolumeUpdate += TestSpeakerVolume;
            InternalEvents.VoiceReceiptChanged += OnVoiceReceiptChanged;

            Mic_pop.Closed += MicPopClosed;
            Speaker_pop.Closed += SpeakerPopClosed;

            // Column 0 is the filled volume part. Capping it at panel width minus splitter width
            // means a volume of 100 exactly fills the track. It starts at 0 until
            // UpdateDeviceVolume sets the real value.
            if (_firstIn)
            {
                _firstIn = false;

                MicPanel.ColumnDefinitions[0].MaxWidth = MicPanel.ActualWidth - MicGridSplitter.ActualWidth;
                MicPanel.ColumnDefinitions[1].MaxWidth = MicPanel.ActualWidth;
                SpeakerPanel.ColumnDefinitions[0].MaxWidth = SpeakerPanel.ActualWidth - SpeakerGridSplitter.ActualWidth;
                SpeakerPanel.ColumnDefinitions[1].MaxWidth = SpeakerPanel.ActualWidth;

                MicPanel.ColumnDefinitions[0].Width = new GridLength(0);
                SpeakerPanel.ColumnDefinitions[0].Width = new GridLength(0);


                // Forces layout now, so the reset to width 0 is measured before the SizeChanged
                // handlers below are attached and is not written back to the device as a volume.
                this.UpdateLayout();
            }

            // A new poll timer is started on every load; ContentUnLoaded stops it through
            // StopDeviceTimer.
            InitTimer();

            MicValue.SizeChanged += MicValueChanged;
            SpeakerValue.SizeChanged += SpeakerValueChanged;

            // Runs after the SizeChanged handlers are attached, so the column width set from the
            // device volume passes through MicValueChanged and SpeakerValueChanged.
            UpdateDeviceVolume();
        }

        /// <summary>
        /// Rebuilds _micList from scratch. An empty registry value marks the follow-system entry as
        /// current. Otherwise the device XRTC reports as current is marked. Example: registry ""
        /// and device B current gives only entry 0 marked; registry non-empty and device B current
        /// gives only B marked.
        /// </summary>
        private void GetMicList()
        {
            // Only whether this is "" matters below; the stored id is never matched against device
            // ids.
            string MicDeviceId = RegistryHelper.ReadValue<string>("device\\", "default_mic", "");

            _micList.Clear();
            var micList = XRTCApi.GetDeviceList(XRTCDeviceType.XMediaDeviceTypeMic);
            _micList.Add(new HardwareInfo
            {
                Name = "与系统保持一致",
                DeviceId = "",
                CurrentDevice = MicDeviceId == "" ? (uint)1 : (uint)0,
                IsError = Visibility.Collapsed
            });

            micList.ForEach(xRtcDevice =>
            {
                uint isCurrentDevice = 0;
                if (xRtcDevice.isCurrentDevice == 1 && _micList[0].CurrentDevice != 1)
                {
                    isCurrentDevice = 1;
                }
                // A device is flagged when its lower-cased PID is in DeviceErrorList.ErrorList.
                Visibility isError = DeviceErrorList.ErrorList.Contains(xRtcDevice.devicePID.ToLower()) ? Visibility.Visible : Visibility.Collapsed;

                _micList.Add(new HardwareInfo
                {
                    Name = xRtcDevice.deviceName,
                    DeviceId = xRtcDevice.devicePID,
                    CurrentDevice = isCurrentDevice,
                    IsError = isError
                });
            });

            // Updates the name, error icon and _selectMicId for each marked entry. If no entry is
            // marked, these keep their previous values.
            _micList.Where(item => item.CurrentDevice == 1).ToList().ForEach(hardware =>
            {
                Mic_name.Text = hardware.Name;
                MicIsError.Visibility = DeviceErrorList.ErrorList.Contains(hardware.DeviceId.ToLower()) ? Visibility.Visible : Visibility.Collapsed;

                _selectMicId = hardware.DeviceId;
                Log.Debug($"选中的麦克风：{hardware.Name}，{hardware.DeviceId}");
            });

            // List<T> raises no change notifications, so the source is cleared and set again to
            // make the list re-read the same instance.
            List_mic.ItemsSource = null;
            List_mic.ItemsSource = _micList;

            // The count includes the follow-system entry, so it is at least 1 here.
            TestMicBorder.IsEnabled = _micList.Count > 0;
        }

        /// <summary>
        /// 获取扬声器设备列表
        /// </summary>
        private void GetSpeakerList()
        {
            _speakerList.Clear();
            string speakerDeviceId = RegistryHelper.ReadValue<string>("device\\", "default_speaker", "");
            // Unlike the mic list, speaker entries carry no IsError flag.
            _speakerList.Add(new HardwareInfo
            {
                Name = "与系统保持一致",
                DeviceId = "",
                CurrentDevice = speakerDeviceId == "" ? (uint)1 : (uint)0
            });
            var speakerList = XRTCApi.GetDeviceList(XRTCDeviceType.XMediaDeviceTypeSpeaker);

            speakerList.ForEach(xRtcDevice =>
            {
                uint isCurrentDevice = 0;
                if (xRtcDevice.isCurrentDevice == 1 && _speakerList[0].CurrentDevice != 1)
                {
                    isCurrentDevice = 1;
                }

                _speakerList.Add(new HardwareInfo
                {
                    Name = xRtcDevice.deviceName,
                    DeviceId = xRtcDevice.devicePID,
                    CurrentDevice = isCurrentDevice
                });
            });

            _speakerList.Where(item => item.CurrentDevice == 1).ToList().ForEach(hardware =>
            {
                Speaker_name.Text = hardware.Name;
                _selectSpeakerId = hardware.DeviceId;
                Log.Debug($"选中的扬声器：{hardware.Name}，{hardware.DeviceId}");
            });

            List_speaker.ItemsSource = null;
            List_speaker.ItemsSource = _speakerList;

            TestSpeakerBorder.IsEnabled = _speakerList.Count > 0;
        }

        /// <summary>
        /// 初始化计时器
        /// </summary>
        private void InitTimer()
        {
            //初始化设备音量定时器
            _deviceTimer = new System.Timers.Timer();
            // 15000 ms with AutoReset, so Elapsed repeats on a thread-pool thread. That is why
            // UpdateDeviceVolume marshals to the Dispatcher.
            _deviceTimer.Interval = 15000;
            _deviceTimer.AutoReset = true;
            _deviceTimer.Elapsed += Timer_Elapsed;
            _deviceTimer.Start();
        }

        private void StopDeviceTimer()
        {
            if (_deviceTimer != null)
            {
                _deviceTimer.Stop();
                _deviceTimer.Dispose();
            }
        }

        private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            Log.Debug("10s定时检测设备音量时间到");
            UpdateDeviceVolume();
        }

        private void UpdateDeviceVolume()
        {
            // Reads the device volumes and moves the column widths to match, on the UI thread,
            // because the timer and the XRTC callbacks call this from other threads.
            this.Dispatcher.Invoke(() =>
            {
                //更新麦克风音量
                if (XRTCRoomInfos.LocalAudioStarted)
                {
                    //只有在加入会议时，才能获取到声音大小
                    int micVolume = (int)XRTCApi.getCurrentDeviceVolume(XRTCDeviceType.XMediaDeviceTypeMic);
                    Log.Debug($"当前麦克风音量：{micVolume}，原来的音量：{_currentMicVolume}");
                    if (_currentMicVolume != micVolume)
                    {
                        _currentMicVolume = micVolume;
                        double percent = _currentMicVolume / 100.0;
                        // Example: volume 40, panel 300 and splitter 10 give 0.4 × 290 = 116.
                        // MicValueChanged maps 116 / 290 × 100 back to the same 40.
                        MicPanel.ColumnDefinitions[0].Width = new GridLength(percent * (MicPanel.ActualWidth - MicGridSplitter.ActualWidth));
                    }
                }

                //更新扬声器音量
                int speakerVolume = (int)XRTCApi.getCurrentDeviceVolume(XRTCDeviceType.XMediaDeviceTypeSpeaker);
                Log.Debug($"当前扬声器音量：{speakerVolume}，原来的音量：{_currentSpeakerVolume}");
                if (_currentSpeakerVolume != speakerVolume)
                {
                    _currentSpeakerVolume = speakerVolume;
                    double percent11 = _currentSpeakerVolume / 100.0;
                    SpeakerPanel.ColumnDefinitions[0].Width = new GridLength(percent11 * (SpeakerPanel.ActualWidth - SpeakerGridSplitter.ActualWidth));
                }
            });
            
           
        }


        /// <summary>
        /// The popup is closed before anything else, so it closes even when the click changes
        /// nothing.
        /// </summary>
        private void SpeakerPopItem_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.Speaker_pop.IsOpen = false;
            if (this.List_speaker.SelectedItem is HardwareInfo hardware)
            {
                // Picking the follow-system entry again while it is already marked matches "" ==
                // "" and also returns here.
                if (hardware.DeviceId == _selectSpeakerId)
                {
                    Log.Debug($"选的还是之前的扬声器：{_selectSpeakerId}，不切换");
                    return;
                }

                this.Speaker_name.Text = hardware.Name;
                int ret = -1;
                // For the follow-system entry, the system default speaker is resolved and switched
                // to. If none is found, ret stays -1 and no device is switched.
                if (hardware.DeviceId == "")
                {
                    var deviceId = XRTCApi.GetDefaultAudioDevice(XRTCDeviceType.XMediaDeviceTypeSpeaker);
                    Log.Info($"切换speaker，deviceId：{deviceId}");
                    if (!string.IsNullOrEmpty(deviceId))
                    {
                        ret = XRTCApi.setCurrentDevice(XRTCDeviceType.XMediaDeviceTypeSpeaker, deviceId, true);
                        _selectSpeakerId = deviceId;
                    }
                }
                else if (this.List_speaker.SelectedItem is HardwareInfo hardwareInfo)
                {
                    Log.Info($"切换speaker，名称：{hardwareInfo.Name}，deviceId：{hardwareInfo.DeviceId}");
                    ret = XRTCApi.setCurrentDevice(XRTCDeviceType.XMediaDeviceTypeSpeaker, hardwareInfo.DeviceId, true);
                    _selectSpeakerId = hardwareInfo.DeviceId;
                }

                // The registry and the follow-system flag are written whatever ret is, so the
                // saved choice follows the user's pick even if the switch failed.
                RegistryHelper.WriteValue("device\\", "default_speaker", hardware.DeviceId);
                XRTCApi.SpeakerConsistentWithSystem = string.IsNullOrEmpty(hardware.DeviceId);

                Log.Debug($"切换扬声器名称 ：{hardware.Name} ，切换结果 ：{ret}");

                //如果正在检测，就先停止
                if (_isTestingSpeaker)
                {
                    StopTestSpeaker();

                    StartTestSpeaker();
                }


                //重新获取扬声器列表
                GetSpeakerList();
            }
        }

        private void MicPopItem_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.Mic_pop.IsOpen = false;
            if (this.List_mic.SelectedItem is HardwareInfo hardware)
            {
                if (hardware.DeviceId == _selectMicId)
                {
                    Log.Debug($"选的还是之前的麦克风：{_selectMicId}，不切换");
                    return;
                }

                this.Mic_name.Text = hardware.Name;
                // The error icon is taken from the picked entry's PID; for the follow-system entry
                // the empty id is looked up.
                this.MicIsError.Visibility = DeviceErrorList.ErrorList.Contains(hardware.DeviceId.ToLower()) ? Visibility.Visible : Visibility.Collapsed;

                int ret = -1;
                // Same flow as the speaker picker: an empty id means resolving the system default
                // mic, and an empty result leaves ret at -1.
                if (hardware.DeviceId == "")
                {
                    var deviceId = XRTCApi.GetDefaultAudioDevice(XRTCDeviceType.XMediaDeviceTypeMic);
                    Log.Info($"切换mic，deviceId：{deviceId}");
                    if (!string.IsNullOrEmpty(deviceId))
                    {
                        ret = XRTCApi.setCurrentDevice(XRTCDeviceType.XMediaDeviceTypeMic, deviceId, true);
                        _selectMicId = deviceId;
                    }
                }
                else if (this.List_mic.SelectedItem is HardwareInfo hardwareInfo)
                {
                    Log.Info($"切换mic，名称：{hardwareInfo.Name}，deviceId：{hardwareInfo.DeviceId}");
                    ret = XRTCApi.setCurrentDevice(XRTCDeviceType.XMediaDeviceTypeMic, hardwareInfo.DeviceId, true);
                    _selectMicId = hardwareInfo.DeviceId;
                }

                RegistryHelper.WriteValue("device\\", "default_mic", hardware.DeviceId);
                XRTCApi.MicConsistentWithSystem = string.IsNullOrEmpty(hardware.DeviceId);

                Log.Debug($"切换麦克风名称 ：{hardware.Name} ，切换结果 ：{ret}");

                //如果正在检测，就先停止
                if (_isTestingMic)
                {
                    StopTestMic();

                    StartTestMic();
                }

                MainWindow.Instance().MeetingRoom.MeetingControlBar.ReSetAudioTimer();
                //重新获取麦克风列表
                GetMicList();
            }
        }

        private void Button_Test_Speaker(object sender, RoutedEventArgs e)
        {
            if (_isTestingSpeaker)
            {
                StopTestSpeaker();
            }
            else
            {
                StartTestSpeaker();
            }
        }

        /// <summary>
        /// Stops the device test, resets the button text and level bar, and stops the countdown so
        /// a later start begins again from 7.
        /// </summary>
        private void StopTestSpeaker()
        {
            int ret = XRTCApi.stopSpeakerDeviceTest();
            Log.Debug($"停止检测麦克风，result：{ret}");
            _isTestingSpeaker = false;
            BtnTestSpeaker.Text = "检测扬声器";
            ProgressLevelOut.Width = 0;
            if (_timer != null)
            {
                _timer.Stop();
                _countdown = 7;
            }
        }

        /// <summary>
        /// The countdown handler runs on a thread-pool thread every second. When it reaches 0 it
        /// restarts the test on the UI thread. Example: starting from 7, the test is restarted
        /// after about 7 ticks, and this repeats until StopTestSpeaker runs.
        /// </summary>
        private void StartTestSpeaker()
        {
            _isTestingSpeaker = true;
            XRTCApi.StartSpeakerDeviceTest();
            BtnTestSpeaker.Text = "停止检测";
            if (_timer == null)
            {
                _timer = new System.Timers.Timer(1000);
                _timer.Elapsed += new System.Timers.ElapsedEventHandler((object sender, System.Timers.ElapsedEventArgs e) =>
                {
                    _countdown--;
                    if (_countdown <= 0)
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            XRTCApi.stopSpeakerDeviceTest();
                            XRTCApi.StartSpeakerDeviceTest();
                            _countdown = 7;
                            _timer.Start();
                        });
                    }
                });
            }
            _timer.Start();
        }

        /// <summary>
        /// Maps a level of 0-100 onto the bar's parent width; a NaN width is treated as 0. Example:
        /// volume 25 on a 200-wide parent gives a width of 50.
        /// </summary>
        private void TestSpeakerVolume(uint volume)
        {
            Log.Debug("扬声器检测回调---- " + volume);
            // InvokeAsync queues the UI update, so the XRTC callback thread does not wait for the
            // UI.
            Application.Current.Dispatcher.InvokeAsync(() =>
            {

                var width = double.IsNaN(((Panel)ProgressLevelOut.Parent).ActualWidth) ? 0 : ((Panel)ProgressLevelOut.Parent).ActualWidth;
                ProgressLevelOut.Width = volume / 100.0 * width;
            });
        }

        private void Button_Test_Mic(object sender, RoutedEventArgs e)
        {
            if (_isTestingMic)
            {
                StopTestMic();
            }
            else
            {
                StartTestMic();
            }
        }

        /// <summary>
        /// Unlike the speaker test, the mic test has no restart timer and runs until StopTestMic.
        /// </summary>
        private void StartTestMic()
        {
            _isTestingMic = true;
            XRTCApi.StartMicDeviceTest();
            BtnTestMic.Text = "停止检测";
        }

        private void StopTestMic()
        {
            _isTestingMic = false;
            int ret = XRTCApi.stopMicDeviceTest();
            Log.Debug($"停止检测麦克风，result：{ret}");
            BtnTestMic.Text = "检测麦克风";
            ProgressLevelIn.Width = 0;
        }

        private void TestMiciVolume(uint volume)
        {
            Log.Debug("麦克风检测回调---- " + volume);
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                var width = double.IsNaN(((Panel)ProgressLevelIn.Parent).ActualWidth) ? 0 : ((Panel)ProgressLevelIn.Parent).ActualWidth;
                ProgressLevelIn.Width = volume / 100.0 * width;
            });
        }

        #region 下拉选择 - 麦克风
        private void Button_select_mic(object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled stops the mouse event from travelling further up the tree.
            e.Handled = true;
            // Ticks / 10000 is milliseconds. A click within 200 ms of the popup closing is
            // ignored, so the click that dismissed the popup does not open it again.
            if (DateTime.Now.Ticks / 10000 - _lastMicPopCloseTime < 200)
            {
                Log.Info("麦克风选项弹框刚刚才关闭");
                return;
            }

            Mic_pop.IsOpen = true;

            // The list is rebuilt on every opening, which picks up devices added while the popup
            // was closed.
            GetMicList();
        }

        private void MicPopClosed(object sender, EventArgs e)
        {
            _lastMicPopCloseTime = DateTime.Now.Ticks / 10000;
            Log.Debug($"micPop is open : {Mic_pop.IsOpen}");
        }
        #endregion

        #region 下拉选择 - 扬声器
        private void Button_select_speaker(object sender, MouseButtonEventArgs e)
        {
            // Same 200 ms guard as the mic selector, but this handler leaves the event unhandled.
            if (DateTime.Now.Ticks / 10000 - _lastSpeakerPopCloseTime < 200)
            {
                Log.Info("扬声器选项弹框刚刚才关闭");
                return;
            }

            Speaker_pop.IsOpen = true;
            GetSpeakerList();
        }

        private void SpeakerPopClosed(object sender, EventArgs e)
        {
            _lastSpeakerPopCloseTime = DateTime.Now.Ticks / 10000;
            Log.Debug($"speakerPop is open : {Speaker_pop.IsOpen}");
        }
        #endregion

        /// <summary>
        /// 麦克风音量可编辑区域宽度变化
        /// </summary>
        private void MicValueChanged(object sender, SizeChangedEventArgs e)
        {
            // Restarting the poll around the write pushes the next timed read a full 15 s away
            // from the user's change.
            StopDeviceTimer();
            // Width is converted to a percentage of the track and truncated. Example: width 145 on
            // a 290-wide track gives 50, and 144 gives 49.
            int volume = (int)((e.NewSize.Width / (MicPanel.ActualWidth - MicGridSplitter.ActualWidth)) * 100);
            int ret = XRTCApi.setCurrentDeviceVolume(XRTCDeviceType.XMediaDeviceTypeMic, (uint)volume);
            _currentMicVolume = volume;
            InitTimer();
            Log.Debug($"设置麦克风音量-- {volume}, result:{ret}");
        }

        private void SpeakerValueChanged(object sender, SizeChangedEventArgs e)
        {
            StopDeviceTimer();
            // Same conversion as the mic: the new width divided by panel width minus splitter
            // width, times 100, truncated.
            int volume = (int)((e.NewSize.Width / (SpeakerPanel.ActualWidth - SpeakerGridSplitter.ActualWidth)) * 100);
            int ret = XRTCApi.setCurrentDeviceVolume(XRTCDeviceType.XMediaDeviceTypeSpeaker, (uint)volume);
            _currentSpeakerVolume = volume;
            InitTimer();
            Log.Debug($"设置扬声器音量-- {volume}, result:{ret}");
        }

        #region Disposable
        public void Dispose()
        {
            Log.Debug("Dispose");
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// When called from Dispose, this removes the device and test-level callbacks and disposes
        /// both timers.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                XRTCCallbackEvents.OnDeviceChange -= OnDeviceChange;
                XRTCCallbackEvents.OnTestMicVolumeUpdate -= TestMiciVolume;
                XRTCCallbackEvents.OnTestSpeakerVolumeUpdate -= TestSpeakerVolume;
                if (_timer != null)
                {
                    _timer.Stop();
                    _timer.Dispose();
                }
                StopDeviceTimer();
            }
        }
        #endregion

        private void UserControl_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            //滚动鼠标关闭弹框
            this.Speaker_pop.IsOpen = false;
            this.Mic_pop.IsOpen = false;
        }
    }
}
