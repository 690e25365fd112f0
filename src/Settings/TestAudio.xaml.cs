/*
 * Drives an audio settings panel where the user picks a microphone and a speaker, runs level
 * tests, and sets each device's volume by dragging a grid splitter. The constructor registers the
 * native level callbacks and a device-update handler, then builds both device lists. Each list
 * starts with an entry whose empty DeviceId means following the system default, and the chosen id
 * is stored in the registry. Loading reads saved volumes from the config file and sizes each bar
 * column from them, then subscribes to size changes so later widths are turned back into volumes
 * and saved. Unloading stops any running test, and a shared one-second timer restarts the speaker
 * test every seven ticks.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using lansaTor.SettingModule;
using lansaTor.Utils;
using lansaTor.XrtcWrapper;
using ListBox = System.Windows.Controls.ListBox;
using Point = System.Windows.Point;
using System.Timers;
using System.Windows.Threading;
using Timer = System.Timers.Timer;

namespace lansaTor.Settings
{
    /// <summary>
    /// TestAudio.xaml 的交互逻辑
    /// </summary>
    public partial class TestAudio : UserControl
    {
        /// <summary>
        /// Rebuilt on every GetSpeakerList/GetMicList call and bound as the ListBox ItemsSource;
        /// index 0 is always the follow-system entry.
        /// </summary>
        readonly List<HardwareInfo> _speakerList = new List<HardwareInfo>();
        readonly List<HardwareInfo> _micList = new List<HardwareInfo>();
        /// <summary>
        /// Index of the entry marked current in the last rebuild, or -1 if none was marked yet; the
        /// popup item handlers compare the ListBox selection with it to skip re-selecting the same
        /// device.
        /// </summary>
        private int _defaultMicIndex = -1;
        private int _defaultSpeakerIndex = -1;
        /// <summary>
        /// True between Start and Stop of a test; read by the toggle buttons, by unload, and by the
        /// device switch handlers, which restart a running test.
        /// </summary>
        private bool _isTestingMic;
        private bool _isTestingSpeaker;
        
        /// <summary>
        /// Kept in fields so the delegate instances handed to the native callback setters stay
        /// referenced for the lifetime of this control.
        /// </summary>
        private  XRTCCallbackEvents.OnTestSpeakerVolumeEventHandler OnTestSpeakerVolume; 
        private  XRTCCallbackEvents.OnTestMicVolumeEventHandler OnTestMicVolume; 
        
        public TestAudio()
        {
            InitializeComponent();
            this.Loaded += ContentLoaded;
            this.Unloaded += ContentUnLoaded;
            OnTestSpeakerVolume = new XRTCCallbackEvents.OnTestSpeakerVolumeEventHandler(TestSpeakerVolume);
            XRTCCallbackEvents.SetOnTestSpeakerVolumeFunc(OnTestSpeakerVolume);
            OnTestMicVolume = new XRTCCallbackEvents.OnTestMicVolumeEventHandler(TestMiciVolume);
            XRTCCallbackEvents.SetOnTestMicVolumeFunc(OnTestMicVolume);
            // Device updates only close the matching open popup; the list itself is rebuilt the
            // next time the user opens it, because Button_select_mic and Button_select_speaker
            // call GetMicList and GetSpeakerList.
            XRTCCallbackEvents.OnDeviceUpdate += OnDeviceChanged;
            Mic_pop.Closed += MicPopClosed;
            Speaker_pop.Closed += SpeakerPopClosed;
            GetMicList();
            GetSpeakerList();
        }

        private void OnDeviceChanged(XRTCDeviceType deviceType, int count)
        {
            // Popup state is changed through this control's Dispatcher, so the handler can be
            // raised from any thread.
            this.Dispatcher.InvokeAsync(() =>
            {
                if (deviceType == XRTCDeviceType.XMediaDeviceTypeSpeaker)
                {
                    if (Speaker_pop.IsOpen)
                    {
                        Speaker_pop.IsOpen = false;
                    }
                }
                else if(deviceType == XRTCDeviceType.XMediaDeviceTypeMic)
                {
                    if (Mic_pop.IsOpen)
                    {
                        Mic_pop.IsOpen = false;
                    }
                }
            });
        }

        /// <summary>
        /// Stops both native tests when the control leaves the visual tree, so they do not keep
        /// running with no UI showing them.
        /// </summary>
        private void ContentUnLoaded(object sender, RoutedEventArgs e)
        {
            if (_isTestingMic)
            {
                StopTestMic();
            }

            if (_isTestingSpeaker)
            {
                StopTestSpeaker();
            }
        }

        private void ContentLoaded(object sender, RoutedEventArgs e)
        {
            // ActualWidth is only known once the control is laid out, hence this runs in Loaded.
            // Column 0 is the level bar and is capped at the panel width minus the splitter, so
            // the splitter cannot be pushed out of view.
            MicPanel.ColumnDefinitions[0].MaxWidth = MicPanel.ActualWidth - MicGridSplitter.ActualWidth;
            MicPanel.ColumnDefinitions[1].MaxWidth = MicPanel.ActualWidth;
            
            SpeakerPanel.ColumnDefinitions[0].MaxWidth = SpeakerPanel.ActualWidth - SpeakerGridSplitter.ActualWidth;
            SpeakerPanel.ColumnDefinitions[1].MaxWidth = SpeakerPanel.ActualWidth;

            // A missing or empty config value counts as 0; a non-numeric value makes int.Parse
            // throw.
            var micCurrentValueStr = ConfigFileUtil.GetValueByKey("micVolume");
            var micCurrentValue = 0;
            if (!string.IsNullOrEmpty(micCurrentValueStr))
            {
                micCurrentValue = int.Parse(micCurrentValueStr);
            }

            // A stored 0 is treated the same as a missing value: the config and the native volume
            // are reset to 100, and the column keeps its XAML width.
            if (micCurrentValue == 0)
            {
                ConfigFileUtil.WriteConfigFile(new Dictionary<string,string>(){{ "micVolume", 100.ToString()}});
                XRTCApi.setCurrentDeviceVolume(XRTCDeviceType.XMediaDeviceTypeMic, 100);
            }
            else
            {
                // This is the inverse of the drag mapping. A saved 75 gives 75 / 150 = 0.5, and on
                // a 312 wide panel with a 12 wide splitter the bar starts at 150 wide. The MaxWidth
                // set above still caps the column.
                var defaultWidth = micCurrentValue / 150.0 ;
                MicPanel.ColumnDefinitions[0].Width = new GridLength(defaultWidth * (MicPanel.ActualWidth - MicGridSplitter.ActualWidth));
            }
            
            var speakerCurrentValueStr = ConfigFileUtil.GetValueByKey("speakerVolume");
            var speakerCurrentValue = 0;
            if (!string.IsNullOrEmpty(speakerCurrentValueStr))
            {
                speakerCurrentValue = int.Parse(speakerCurrentValueStr);
            }
            if (speakerCurrentValue == 0)
            {
                ConfigFileUtil.WriteConfigFile(new Dictionary<string,string>(){{ "speakerVolume", 100.ToString()}});
                XRTCApi.setCurrentDeviceVolume(XRTCDeviceType.XMediaDeviceTypeSpeaker, 100);
            }
            else
            {
                // Same mapping as the microphone; for example, a saved 150 gives 1.0, which is the
                // full width left beside the splitter.
                var defaultWidthForSpeaker = speakerCurrentValue / 150.0 ;
                SpeakerPanel.ColumnDefinitions[0].Width = new GridLength(defaultWidthForSpeaker * (SpeakerPanel.ActualWidth - SpeakerGridSplitter.ActualWidth));
            }
            Log.Debug($"ContentLoaded micVolume:{micCurrentValue},speakerVolume:{speakerCurrentValue}");
            
            // Subscribed only after the initial widths are set. From here on, each new width of
            // the value element is mapped back to a volume and applied.
            MicValue.SizeChanged += MicValueChanged;
            SpeakerValue.SizeChanged += SpeakerValueChanged;
        }

        private void GetMicList()
        {
            // An empty registry value means follow-system, so the first entry is then marked
            // current.
            var micId = RegistryHelper.ReadValue("device\\", "default_mic", "");
            _micList.Clear();
            var micListInfo = XRTCApi.GetDeviceList(XRTCDeviceType.XMediaDeviceTypeMic);
            _micList.Add(new HardwareInfo { Name = "与系统保持一致", DeviceId = "", CurrentDevice = micId == "" ? 1u : 0 ,IsError = Visibility.Hidden});
            for (int i = 0; i < micListInfo.Count; i++)
            {
                var info = micListInfo[i];
                uint currentDevice = 0;
                // A device the native layer reports as current is marked only when the
                // follow-system entry is not marked, so with follow-system chosen only entry 0 is
                // marked.
                if (info.isCurrentDevice == 1)
                {
                    if (_micList[0].CurrentDevice != 1)
                    {
                        currentDevice = 1;
                    }
                }

                // The error marker shows when the lower-cased device id appears in
                // DeviceErrorList.ErrorList.
                Visibility visibility = DeviceErrorList.ErrorList.Contains(info.devicePID.ToLower()) ? Visibility.Visible : Visibility.Hidden;

                _micList.Add(new HardwareInfo { Name = info.deviceName, DeviceId = info.devicePID, CurrentDevice = currentDevice ,IsError = visibility});
            }

            // If several entries are marked, the last one wins for the shown name, the error
            // marker and _defaultMicIndex. For example, with an empty registry value, index 0 is
            // chosen.
            for (int i = 0; i < _micList.Count; i++)
            {
                var device = _micList[i];
                if (device.CurrentDevice == 1)
                {
                    Mic_name.Text = device.Name;
                    MicIsError.Visibility = DeviceErrorList.ErrorList.Contains(device.DeviceId.ToLower()) ? Visibility.Visible : Visibility.Hidden;  
                    _defaultMicIndex = i;
                    Log.Debug("选中的麦克风--" + _defaultMicIndex);
                }
            }
            // Clearing and then re-assigning the same List instance forces the ListBox to re-read
            // it, because List<T> raises no change notifications.
            List_mic.ItemsSource = null;
            List_mic.ItemsSource = _micList;
            this.TestMicBorder.IsEnabled = _micList.Count > 0;
        }

        private void GetSpeakerList()
        {
            _speakerList.Clear();
            var speakerId = RegistryHelper.ReadValue("device\\", "default_speaker", "");
            // Speaker entries set no IsError, and the loop below does not check the device error
            // list.
            _speakerList.Add(new HardwareInfo { Name = "与系统保持一致", DeviceId = "", CurrentDevice = speakerId == "" ? 1u : 0 });
            var speakerListInfo = XRTCApi.GetDeviceList(XRTCDeviceType.XMediaDeviceTypeSpeaker);
            for (int i = 0; i < speakerListInfo.Count; i++)
            {
                var info = speakerListInfo[i];
                uint currentDevice = 0;
                if (info.isCurrentDevice == 1)
                {
                    if (_speakerList[0].CurrentDevice != 1)
                    {
                        currentDevice = 1;
                    }
                }
                    
                _speakerList.Add(new HardwareInfo { Name = info.deviceName, DeviceId = info.devicePID, CurrentDevice = currentDevice });
            }

            for (int i = 0; i < _speakerList.Count; i++)
            {
                var device = _speakerList[i];
                if(device.CurrentDevice ==1 )
                {
                    Speaker_name.Text = device.Name;
                    _defaultSpeakerIndex = i;
                    Log.Debug("选中的扬声器--" + _defaultSpeakerIndex);
                }
            }
            List_speaker.ItemsSource = null;
            List_speaker.ItemsSource = _speakerList;
            this.TestSpeakerBorder.IsEnabled = _speakerList.Count > 0;
        }

        private void SpeakerPopItem_PreviewMouseLeftButtonUp(Object sender, MouseButtonEventArgs e)
        {
            // The popup is closed before the selection is handled, including when the selection
            // turns out to be unchanged.
            Speaker_pop.IsOpen = false;
            
            ListBox listbox = List_speaker;
            
            var currentSelectIndex = listbox.SelectedIndex;//新的index 
             // Selecting the entry that is already current does nothing, and the list is not
             // rebuilt either.
             if (currentSelectIndex == _defaultSpeakerIndex)
             {
                 Log.Debug("不切换，还是上次选中的speaker");
                 return;
             }
            HardwareInfo selectedSpeaker = listbox.SelectedItem as HardwareInfo;
            if (listbox.SelectedItem is HardwareInfo)
            {
                Speaker_name.Text = selectedSpeaker.Name;
                var setDeviceResult = -1;
                // For follow-system, the current system default id is looked up and applied. If it
                // comes back empty, setDeviceResult stays -1, but the registry is still written
                // below.
                if (selectedSpeaker.DeviceId == "") //与系统保持一致
                {
                    var deviceId = XRTCApi.GetDefaultAudioDevice(XRTCDeviceType.XMediaDeviceTypeSpeaker);
                    Log.Info("切换speaker，deviceId：" + deviceId);
                    if (!string.IsNullOrEmpty(deviceId))
                    {
                        setDeviceResult = XRTCApi.setCurrentDevice(XRTCDeviceType.XMediaDeviceTypeSpeaker, deviceId, true);
                    }
                }
                else if (listbox.SelectedItem is HardwareInfo item)
                {
                    Log.Info("切换speaker，名称：" + item.Name + "，deviceId：" + item.DeviceId);
                    setDeviceResult = XRTCApi.setCurrentDevice(XRTCDeviceType.XMediaDeviceTypeSpeaker, item.DeviceId, true);
                }
                // Stores the list entry's own id, which is empty for follow-system; GetSpeakerList
                // reads this value to decide whether entry 0 is marked.
                RegistryHelper.WriteValue("device\\", "default_speaker", selectedSpeaker.DeviceId);
                XRTCApi.SpeakerConsistentWithSystem = string.IsNullOrEmpty(selectedSpeaker.DeviceId);
                Log.Debug($"切换扬声器名称 ：{selectedSpeaker.Name} ，切换结果 ：{setDeviceResult}");
                
                // A running test is stopped and started again so that it runs on the newly chosen
                // device.
                if (_isTestingSpeaker)
                {
                    StopTestSpeaker();
                    StartTestSpeaker();
                }
            }
            // The rebuild refreshes the current marks and _defaultSpeakerIndex to match the new
            // choice.
            GetSpeakerList();
        }

        private void MicPopItem_PreviewMouseLeftButtonUp(Object sender, MouseButtonEventArgs e)
        {
            Mic_pop.IsOpen = false;
            ListBox listbox = List_mic;
            var currentSelectIndex = listbox.SelectedIndex;//新的index 
            if (currentSelectIndex == _defaultMicIndex)
            {
                Log.Debug("不切换，还是上次选中的mic");
                return;
            }
            HardwareInfo selectedMic = listbox.SelectedItem as HardwareInfo;
            // Same flow as the speaker handler, except that the error marker for the chosen
            // microphone is also refreshed right away.
            if (listbox.SelectedItem is HardwareInfo)
            {
                Mic_name.Text = selectedMic.Name;
                MicIsError.Visibility = DeviceErrorList.ErrorList.Contains(selectedMic.DeviceId.ToLower()) ? Visibility.Visible : Visibility.Hidden;
                var setDeviceResult = -1;
                if (selectedMic.DeviceId == "") //与系统保持一致
                {
                    var deviceId = XRTCApi.GetDefaultAudioDevice(XRTCDeviceType.XMediaDeviceTypeMic);
                    Log.Info("切换mic，deviceId：" + deviceId);
                    if (!string.IsNullOrEmpty(deviceId))
                    {
                        setDeviceResult = XRTCApi.setCurrentDevice(XRTCDeviceType.XMediaDeviceTypeMic, deviceId, true);
                    }
                }
                else if(listbox.SelectedItem is HardwareInfo item)
                {
                    Log.Info("切换mic，名称：" + item.Name + "，deviceId：" + item.DeviceId);

                    setDeviceResult = XRTCApi.setCurrentDevice(XRTCDeviceType.XMediaDeviceTypeMic, item.DeviceId, true);
                }
                RegistryHelper.WriteValue("device\\", "default_mic", selectedMic.DeviceId);
                XRTCApi.MicConsistentWithSystem = string.IsNullOrEmpty(selectedMic.DeviceId);
                Log.Debug($"切换麦克风名称 ：{selectedMic.Name} ，切换结果 ：{setDeviceResult}");
                
                if (_isTestingMic)
                {
                    StopTestMic();
                    StartTestMic();
                }
            }
            GetMicList();
        }
        
        /// <summary>
        /// Toggles between starting and stopping, based on _isTestingSpeaker.
        /// </summary>
        private void Button_Test_Speaker(Object sender, RoutedEventArgs e)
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
        
        //停止扬声器检测
        private void StopTestSpeaker()
        {
            XRTCApi.stopSpeakerDeviceTest();
            _isTestingSpeaker = false;
            BtnTestSpeaker.Text = "检测扬声器";
            Progress_level_out.Value = 0;// 把进度条置于0
            // The timer exists only after the first start. Stopping it and resetting the countdown
            // makes the next start count the full seven ticks.
            if (_timer != null)
            {
                _timer.Stop();
                _countdown = 7;
            }
        }

        //开始扬声器检测
        private void StartTestSpeaker()
        {
            _isTestingSpeaker = true;
            XRTCApi.StartSpeakerDeviceTest();
            BtnTestSpeaker.Text = "停止检测";
            // The timer is created once and reused for every later start.
            if (_timer == null)
            {
                _timer = new Timer(1000);
                // Elapsed runs on a pool thread and counts down there. Started at 7, the seventh
                // one-second tick reaches 0, and then the native test is restarted on the UI
                // thread and the countdown is reset.
                _timer.Elapsed += delegate(object sender, ElapsedEventArgs e)
                {
                    _countdown--;
                    if (_countdown <= 0)
                    {
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            XRTCApi.stopSpeakerDeviceTest();
                            XRTCApi.StartSpeakerDeviceTest();
                            _countdown = 7;
                            _timer.Start();
                        });
                    }
                };
            }
            _timer.Start();
        }

        /// <summary>
        /// Native level callback; the bar value is set through the application Dispatcher, since
        /// the call can come from any thread.
        /// </summary>
        private void TestSpeakerVolume(uint volume)
        {
            Log.Debug("扬声器检测回调---- " + volume);
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                Progress_level_out.Value = volume;
            });
        }

        // 麦克风检测
        private void Button_Test_Mic(Object sender, RoutedEventArgs e)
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
        /// Unlike the speaker test, the microphone test has no timer and runs until it is stopped.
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
            XRTCApi.stopMicDeviceTest();
            BtnTestMic.Text = "检测麦克风";
            Progress_level_in.Value = 0; // 把进度条置于0
        }

        private void TestMiciVolume(uint volume)
        {
            Log.Debug("麦克风检测回调---- " + volume);
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                Progress_level_in.Value = volume;
            });
        }

        //选择麦克风
        private void Button_select_mic(Object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled stops it from routing any further.
            e.Handled = true;
            // Ticks / 10000 converts the time to milliseconds. A click within 200 ms of the popup
            // closing is ignored, so a click that lands as the popup closes does not reopen it at
            // once.
            if (DateTime.Now.Ticks / 10000 - _lastMicPopCloseTime < 200)
            {
                Log.Info("麦克风选项弹框刚刚才关闭");
                return;
            }
            Mic_pop.IsOpen = true;
            GetMicList();
        }
        private void MicPopClosed(Object sender, EventArgs e)
        {
            // Stored in the same millisecond units that Button_select_mic compares against.
            _lastMicPopCloseTime = DateTime.Now.Ticks / 10000;
            Log.Debug($"micPop is open : {Mic_pop.IsOpen}");
        }
        /// <summary>
        /// Both start at 0, so the first click always passes the 200 ms check.
        /// </summary>
        private long _lastMicPopCloseTime;
        private long _lastSpeakerPopCloseTime;
        /// <summary>
        /// Shared by StartTestSpeaker, StopTestSpeaker and the Elapsed handler.
        /// </summary>
        private Timer _timer;
        private int _countdown = 7;
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(TestAudio));

        //选择扬声器
        private void Button_select_speaker(Object sender, MouseButtonEventArgs e)
        {
            // Same 200 ms check as the microphone button, but this event is not marked handled.
            if (DateTime.Now.Ticks / 10000 - _lastSpeakerPopCloseTime < 200)
            {
                Log.Info("扬声器选项弹框刚刚才关闭");
                return;
            }
            Speaker_pop.IsOpen = true;
            GetSpeakerList();
        }
        private void SpeakerPopClosed(Object sender, EventArgs e)
        {
            _lastSpeakerPopCloseTime = DateTime.Now.Ticks / 10000;
            Log.Debug($"speakerPop is open : {Speaker_pop.IsOpen}");
        }

        private void MicValueChanged(object sender, SizeChangedEventArgs e)
        {
            // The bar width relative to the space beside the splitter is scaled to 0–150 and
            // truncated. For example, 150 out of 300 gives 75.
            var volume  = (int)(e.NewSize.Width/ (MicPanel.ActualWidth - MicGridSplitter.ActualWidth) * 150.0);
            var result = XRTCApi.setCurrentDeviceVolume(XRTCDeviceType.XMediaDeviceTypeMic, (uint)volume);
            // The capture volume is applied whatever setCurrentDeviceVolume returns, but the
            // config is written only when that result is 0.
            XRTCApi.setAudioCaptureVolume(volume);
            Log.Debug($"设置麦克风音量-- {volume}, result:{result}");
            if (result == 0)
            {
                ConfigFileUtil.WriteConfigFile(new Dictionary<string,string>(){{ "micVolume", volume.ToString()}});
            }
        }
        
        private void SpeakerValueChanged(object sender, SizeChangedEventArgs e)
        {
            // Same mapping as the microphone: width / (panel − splitter) * 150, truncated to an
            // int.
            var volume  = (int)(e.NewSize.Width/ (SpeakerPanel.ActualWidth - SpeakerGridSplitter.ActualWidth) * 150.0);
            var result = XRTCApi.setCurrentDeviceVolume(XRTCDeviceType.XMediaDeviceTypeSpeaker, (uint)volume);
            XRTCApi.setAudioPlayoutVolume(volume);
            Log.Debug($"设置扬声器音量-- {volume}, result:{result}");
            // A non-zero result leaves the saved speaker volume unchanged, so the next load
            // restores the old value.
            if (result == 0)
            {
                ConfigFileUtil.WriteConfigFile(new Dictionary<string,string>(){{ "speakerVolume", volume.ToString()}});
            }
        }
    }
}
