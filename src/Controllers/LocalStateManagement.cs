/*
 * Holds the local client's microphone, camera and screen-sharing state in one process-wide
 * instance reached through GetInstance. Other code reads and writes its properties directly;
 * TriggerSwitchLocalCamera in InternalEvents, for example, checks CameraStatus before starting or
 * stopping local video. Only the IsCameraOpen setter takes a lock.
 */
using lansaTor.XrtcWrapper;

namespace lansaTor.Controllers
{
    public class LocalStateManagement
    {   
        // 忽略静态字段初始化器，因为我们打算只在app. xaml中初始化Log4Net日志管理器
#pragma warning disable CA1810
        static LocalStateManagement()
#pragma warning restore CA1810
        { 
        }

        public enum CameraStatusEnum
        {
            /// <summary>
            /// 可用状态
            /// </summary>
            Enable = 0,

            /// <summary>
            /// 无可用设备
            /// </summary>
            Disable = 1
        }

        public enum MicStatusEnum
        {
            /// <summary>
            /// 可用状态
            /// </summary>
            Enable = 0,

            /// <summary>
            /// 无可用设备
            /// </summary>
            Disable = 1
        }

        public enum SharingScreenStatusEnum
        {
            Idle = 0,
            Started = 1,
            Paused = 2,
            Stopped = 3,
        }

        /// <summary>
        /// As a struct returned by the SharingWindow property, it comes back as a copy, so changing
        /// the stored target means assigning a whole new value.
        /// </summary>
        public struct SharingTarget
        {
            public System.IntPtr Handle;
            public XRTCScreenCaptureSourceType Type;
        }


        private static LocalStateManagement instance;
        private static readonly object lockObject = new();
        /// <summary>
        /// Separate from lockObject; it guards only the IsCameraOpen setter, and the getter reads
        /// without it.
        /// </summary>
        private static readonly object Lock = new();

        /// <summary>
        /// Double-checked creation: the outer null test skips the lock once the instance exists,
        /// and the inner test under lockObject stops two threads that both saw null from each
        /// building one.
        /// </summary>
        public static LocalStateManagement GetInstance()
        {
            if (instance == null)
            {
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new LocalStateManagement();
                    }
                }
            }

            return instance;
        }

        /// <summary>
        /// Private, so the shared object comes only from GetInstance.
        /// </summary>
        private LocalStateManagement() { }

        public MicStatusEnum MicStatus { get; set; }

        private bool _isMicOpen = false;
        /// <summary>
        /// 获取本地经过的预识别打开的最终状态
        /// 
        /// ----> _isMicOpen = false     // 关闭状态
        /// 
        /// ----> _isMicOpen = true      // 打开状态
        /// 
        /// </summary>
        public bool IsMicOpen
        {
            get => this._isMicOpen;
            set => this._isMicOpen = value;
        }

        /// <summary>
        /// Holds Enable, the zero value, until assigned.
        /// </summary>
        public CameraStatusEnum CameraStatus { get; set; }

        /// <summary>
        /// 摄像头打开状态
        /// 
        ///                                ----> CameraStatus = 0,   // 可用状态
        /// ----> _isCameraOpen = true  -->|
        ///                                ----> CameraStatus = 1    // 无可用状态
        /// 
        ///                                ----> CameraStatus = 0;   // 可用状态
        /// ----> _isCameraOpen = false -->|
        ///                                ----> CameraStatus = 1    // 无可用状态
        /// 
        /// </summary>
        private bool _isCameraOpen = false;
        public bool IsCameraOpen
        {
            get => this._isCameraOpen;
            set
            {   
                lock(Lock)
                {
                    this._isCameraOpen = value;
                }   
            }
        }

        public SharingScreenStatusEnum LocalSharingScreenStatus { get; set; }

        public SharingTarget SharingWindow { get; set; }
        public bool FullScreen { get; set; }
    }

}
