/*
 * Builds the microphone and speaker rows for the settings ListViews from the XRTC device list and
 * the registry defaults. It also keeps the client-side audio processing state in step with the
 * native XrtcWrapper.dll and the local settings store: denoise type and level, voice enhance,
 * voice gain and voice receipt. LoadCachedAudioProcessingConfig reads the stored values, sends all
 * of them to the native layer in one struct and fills the static state. After that, each Apply
 * method changes one setting by updating the static value, calling the native setter and
 * persisting the new value. UnLoadCachedAudioProcessingConfig releases the native configuration,
 * and all state here is static and shared by every caller.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using lansaTor.Common.Utils;
using static lansaTor.Common.Utils.LocalDatabase;
using lansaTor.XrtcWrapper;
using log4net;

namespace lansaTor.Controllers
{
    public static class AudioControl
    {
        /// <summary>
        /// 音频处理模块日志句柄
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(AudioControl));
        /// <summary>
        /// Rebuilt in place by SetSpeakerList and bound directly as the ListView's ItemsSource, so
        /// anything holding this list sees its rows change on each refresh.
        /// </summary>
        public static List<lansaTor.SettingModule.HardwareInfo> speakerList = new List<lansaTor.SettingModule.HardwareInfo>();

        /// <summary>
        /// Rebuilt in place by SetMicList and bound directly as the ListView's ItemsSource.
        /// </summary>
        public static List<lansaTor.SettingModule.HardwareInfo> micList = new List<lansaTor.SettingModule.HardwareInfo>();

        public static void SetMicList(ListView listView)
        {
            List<XRTCDeviceInfo> deviceList = XRTCApi.GetDeviceList(XRTCDeviceType.XMediaDeviceTypeMic);
            // An empty stored value selects the follow-system row; the read passes an empty
            // default.
            string defaultMic = RegistryHelper.ReadValue("device\\", "default_mic", "");
            micList.Clear();
            // Row 0 is always the follow-system entry with an empty DeviceId, so device rows start
            // at index 1 and deviceList[i] lands at micList[i + 1].
            micList.Add(new SettingModule.HardwareInfo()
            {
                Name = "与系统保持一致",
                DeviceId = "",
                CurrentDevice = defaultMic == "" ? 1u : 0u,
                IsError = Visibility.Collapsed
            });
            for (int i = 0; i < deviceList.Count; i++)
            {
                XRTCDeviceInfo device = deviceList[i];
                uint current = 0u;
                // A device row is marked current only when the SDK reports it as current and the
                // follow-system row is not selected; e.g. with default_mic empty, row 0 gets
                // CurrentDevice 1 and every device row gets 0.
                if (device.isCurrentDevice == 1u && micList[0].CurrentDevice != 1u)
                {
                    current = 1u;
                }
                // A device whose lowercased PID appears in DeviceErrorList.ErrorList gets a
                // visible error marker; others stay collapsed.
                Visibility visibility = DeviceErrorList.ErrorList.Contains(device.devicePID.ToLower()) ? Visibility.Visible : Visibility.Collapsed;
                micList.Add(new SettingModule.HardwareInfo()
                {
                    Name = device.deviceName,
                    DeviceId = device.devicePID,
                    CurrentDevice = current,
                    IsError = visibility
                });
            }
            // ItemsSource is cleared first to force WPF to rebind, because assigning the same list
            // instance again is not seen as a change and the view would keep stale rows.
            listView.ItemsSource = null;
            listView.ItemsSource = micList;
        }

        public static void SetSpeakerList(ListView listView)
        {
            // Same layout as SetMicList: row 0 follows the system and device rows follow it, and
            // the SDK's current device is only marked when row 0 is not selected.
            speakerList.Clear();
            List<XRTCDeviceInfo> deviceList = XRTCApi.GetDeviceList(XRTCDeviceType.XMediaDeviceTypeSpeaker);
            string defaultSpeaker = RegistryHelper.ReadValue("device\\", "default_speaker", "");
            speakerList.Add(new SettingModule.HardwareInfo()
            {
                Name = "与系统保持一致",
                DeviceId = "",
                CurrentDevice = defaultSpeaker == "" ? 1u : 0u
            });
            for (int i = 0; i < deviceList.Count; i++)
            {
                XRTCDeviceInfo device = deviceList[i];
                uint current = 0u;
                if (device.isCurrentDevice == 1u && speakerList[0].CurrentDevice != 1u)
                {
                    current = 1u;
                }
                speakerList.Add(new SettingModule.HardwareInfo()
                {
                    Name = device.deviceName,
                    DeviceId = device.devicePID,
                    CurrentDevice = current
                });
            }
            listView.ItemsSource = null;
            listView.ItemsSource = speakerList;
        }

        #region 降噪模式

        /// <summary>
        /// These numeric values are cast to int, sent to the native layer and stored in settings,
        /// so they must stay in line with what XrtcWrapper.dll expects.
        /// </summary>
        public enum DenoiseType
        {
            eMusic = 0,
            eDenoise = 1
        }

        /// <summary>
        /// Holds eMusic, the zero value, until LoadCachedAudioProcessingConfig or
        /// ApplyDenoiseConfiguration sets it.
        /// </summary>
        public static DenoiseType CurrentDenoiseType
        {
            get { return curDenoiseType; }
        }

        public enum DenoiseLevel
        {
            eLow = 0,
            eHigh = 1
        }

        public static DenoiseLevel CurrentDenoiseModeType
        {
            get { return curDenoiseModeType; }
        }

        private static List<DenoiseLevelItem> supportDenoiseMode;
        private static readonly object supportDenoiseModeLock = new object();

        public class DenoiseLevelItem
        {
            public DenoiseLevelItem(DenoiseLevel id, string name, Visibility visibility)
            {
                this.Id = id;
                this.Name = name;
                this.State = visibility;
            }

            public DenoiseLevel Id { get; }

            public string Name { get; }

            public Visibility State { get; set; }
        }



        /// <summary>
        /// The list is built lazily once with double-checked locking, so concurrent first readers
        /// share one list; the low entry starts Visible and the high entry Hidden, and State is
        /// settable on these shared items.
        /// </summary>
        public static List<DenoiseLevelItem> SupportDenoiseLevel
        {
            get
            {
                if (supportDenoiseMode == null)
                {
                    lock (supportDenoiseModeLock)
                    {
                        if (supportDenoiseMode == null)
                        {
                            supportDenoiseMode = new List<DenoiseLevelItem>();
                            supportDenoiseMode.Add(new DenoiseLevelItem(DenoiseLevel.eLow, "低 (有微弱背景噪音时使用)", Visibility.Visible));
                            supportDenoiseMode.Add(new DenoiseLevelItem(DenoiseLevel.eHigh, "高 (有明显背景噪音时使用)", Visibility.Hidden));
                        }
                    }
                }
                return supportDenoiseMode;
            }
        }

        private static DenoiseType curDenoiseType;

        private static DenoiseLevel curDenoiseModeType;
        #endregion

        #region 客户端音频处理配置
        //音频处理配置结构体
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct AudioProcessingConfig4IFM
        {
            /// <summary>
            /// Field order and int sizes must match the native struct, because it is marshalled by
            /// value with sequential layout.
            /// </summary>
            public int denoiseType;
            public int denoiseLevel;
            public int voiceEnhance;
            public int voiceGain;
            public int voiceReceipt;
        }

        [DllImport("XrtcWrapper.dll")]
        static extern void EnableMusicAndProfessionalMode();

        [DllImport("XrtcWrapper.dll")]
        static extern void EnableDenoise(int level);

        [DllImport("XrtcWrapper.dll")]
        static extern void SetVoiceEnhance(int enable);

        [DllImport("XrtcWrapper.dll")]
        static extern void SetVoiceGain(int enable);

        [DllImport("XrtcWrapper.dll")]
        static extern void SetVoiceReceipt(int enable);

        [DllImport("XrtcWrapper.dll", CallingConvention = CallingConvention.StdCall)]
        static extern void ConfigureCurrentAudioProcessConfig(AudioProcessingConfig4IFM configuration);

        [DllImport("XrtcWrapper.dll")]
        static extern void ReleaseCurrentAudioProcessConfig();

        public static int EnableVoiceEnhance { get; private set; }

        public static int EnableVoiceGain { get; private set; }

        public static int EnableVoiceReceipt { get; private set; }

        /// <summary>
        /// 将本地缓存的音频处理配置加载到rtc底层
        /// </summary>
        public static void LoadCachedAudioProcessingConfig()
        {
            DateTime timestamp = DateTime.Now;
            Log.Debug($"[AudioSetting Debug]Start load cached audio processsing config");
            //提前读取降噪配置
            object tempDenoiseType = LocalDatabase.Setting.Read<object>(LocalDatabase.Setting.SettingKey.DENOISE_TYPE, null);
            // A missing setting falls back to 1 (eDenoise); the stored object is unboxed as int,
            // which matches how ApplyDenoiseConfiguration writes it.
            int denoiseType = (tempDenoiseType == null ? 1 : (int)tempDenoiseType);
            object tempDenoiseLevel = LocalDatabase.Setting.Read<object>(LocalDatabase.Setting.SettingKey.DENOISE_LEVEL, null);
            // A missing level falls back to 1, which is eHigh.
            int denoiseLevel = (tempDenoiseLevel == null ? 1 : (int)tempDenoiseLevel);
            // The cached enums come from the same ints sent to native below, so CurrentDenoiseType
            // and CurrentDenoiseModeType reflect what was configured.
            curDenoiseType = (DenoiseType)denoiseType;
            curDenoiseModeType = (DenoiseLevel)denoiseLevel;
            //提前读取声音增强配置
            AudioProcessingConfig4IFM audioProcessConfig = new AudioProcessingConfig4IFM();
            //降噪模式
            audioProcessConfig.denoiseType = denoiseType;
            audioProcessConfig.denoiseLevel = denoiseLevel;

            object tempEnhance = LocalDatabase.Setting.Read<object>(LocalDatabase.Setting.SettingKey.VOICE_ENHANCE_SWITCH_I, null);
            // Defaults when nothing is stored: enhance off (0), gain on (1), receipt on (1).
            int voiceEnhance = (tempEnhance == null ? 0 : (int)tempEnhance);
            object tempGain = LocalDatabase.Setting.Read<object>(LocalDatabase.Setting.SettingKey.VOICE_GAIN_SWITCH_I, null);
            int voiceGain = tempGain == null ? 1 : (int)tempGain;
            object tempReceipt = LocalDatabase.Setting.Read<object>(LocalDatabase.Setting.SettingKey.VOICE_RECEIPT_SWITCH_I, null);
            int voiceReceipt = tempReceipt == null ? 1 : (int)tempReceipt;
            //声音增强
            audioProcessConfig.voiceEnhance = voiceEnhance;
            //音量增益
            audioProcessConfig.voiceGain = voiceGain;
            //音量回执
            audioProcessConfig.voiceReceipt = voiceReceipt;
            // All five values go to native in one call before the public properties are updated.
            ConfigureCurrentAudioProcessConfig(audioProcessConfig);
            
            EnableVoiceEnhance = voiceEnhance;
            EnableVoiceGain = voiceGain;
            EnableVoiceReceipt = voiceReceipt;
            TimeSpan span = DateTime.Now - timestamp;
            Log.Debug($"[AudioSetting Debug]Finish load cached audio processsing config");
            // Prints the elapsed time as seconds and milliseconds; e.g. 1234 ms gives 1.234.
            Log.Debug($"[AudioSetting Debug]Load processing config file time:{(int)span.TotalMilliseconds / 1000}.{(int)span.TotalMilliseconds % 1000}");
        }

        public static void UnLoadCachedAudioProcessingConfig()
        {
            // Releases what ConfigureCurrentAudioProcessConfig set up; the cached properties and
            // stored settings stay as they are.
            ReleaseCurrentAudioProcessConfig();
        }

        /// <summary>
        /// 开启/关闭声音增强
        /// </summary>
        /// <param name="enable"></param>
        public static void ApplyVoiceEnhanceConfiguration(int enable)
        {
            // Keeps three places in step: the static property read by callers, the native setting,
            // and the persisted value read back by the next LoadCachedAudioProcessingConfig.
            EnableVoiceEnhance = enable;
            SetVoiceEnhance(enable);
            Setting.Write(LocalDatabase.Setting.SettingKey.VOICE_ENHANCE_SWITCH_I,
                EnableVoiceEnhance);
        }

        /// <summary>
        /// 开启/关闭音量增益
        /// </summary>
        /// <param name="enable"></param>
        public static void ApplyVoiceGainConfiguration(int enable)
        {
            EnableVoiceGain = enable;
            SetVoiceGain(enable);
            Setting.Write(LocalDatabase.Setting.SettingKey.VOICE_GAIN_SWITCH_I,
                EnableVoiceGain);
        }

        /// <summary>
        /// 设置音量回执，是否允许接收其他音量回执
        /// </summary>
        /// <param name="enable"></param>
        public static void ApplyVoiceReceiptConfiguration(int enable)
        {
            EnableVoiceReceipt = enable;
            SetVoiceReceipt(enable);
            // Subscribers get a bool, and any non-zero enable counts as on.
            InternalEvents.TriggerVoiceReceiptChanged(enable != 0);
            Setting.Write(LocalDatabase.Setting.SettingKey.VOICE_RECEIPT_SWITCH_I,
                EnableVoiceReceipt);
        }

        /// <summary>
        /// 设置降噪配置
        /// </summary>
        /// <param name="denoiseType"></param>
        /// <param name="denoiseLevel"></param>
        public static void ApplyDenoiseConfiguration(DenoiseType denoiseType, DenoiseLevel denoiseLevel)
        {
            // Music mode takes no level, so the level reaches native only for eDenoise; it is
            // still cached and stored below for both types.
            switch (denoiseType)
            {
                case DenoiseType.eMusic:
                    EnableMusicAndProfessionalMode();
                    break;
                case DenoiseType.eDenoise:
                    EnableDenoise((int)denoiseLevel);
                    break;
                // A value outside the enum makes no native call but is still cached and persisted.
                default:
                    break;
            }
            curDenoiseType = denoiseType;
            curDenoiseModeType = denoiseLevel;

            // Stored as ints so LoadCachedAudioProcessingConfig can unbox them on the next start.
            LocalDatabase.Setting.Write(LocalDatabase.Setting.SettingKey.DENOISE_TYPE, (int)denoiseType);
            LocalDatabase.Setting.Write(LocalDatabase.Setting.SettingKey.DENOISE_LEVEL, (int)denoiseLevel);
        }
        #endregion
    }
}
