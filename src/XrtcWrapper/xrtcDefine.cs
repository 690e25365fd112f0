using System;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Windows.Interop;
using System.Windows;

namespace lansaTor.XrtcWrapper
{
    /// <summary>
    /// 视频编码的质量控制
    /// </summary>
    public enum IEM_VideoEncQuality
    {
        /// <summary>
        /// 480P
        /// </summary>
        VideoResolution_480P,
        /// <summary>
        /// 720p
        /// </summary>
        VideoResolution_720P,
        /// <summary>
        /// 1080P
        /// </summary>
        VideoResolution_1080P
    };
    /// <summary>
    /// 图像缓冲区
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct XRTCImageBuffer
    {
        /// <summary>
        /// Buffer to hold the image.
        /// </summary>
        public IntPtr buffer;
        /// <summary>
        /// Length of the buffer.
        /// </summary>
        public uint length;
        /// <summary>
        /// Width in pixels
        /// </summary>
        public uint width;
        /// <summary>
        /// Height in pixels 
        /// </summary>
        public uint height;
    }

    /// <summary>
    /// 设备类型
    /// </summary>
    public enum XRTCDeviceType
    {
        /// <summary>
        /// 未知类型
        /// </summary>
        XMediaDeviceTypeUnknown = -1,
        /// <summary>
        /// 麦克风
        /// </summary>
        XMediaDeviceTypeMic = 0,
        /// <summary>
        /// 扬声器
        /// </summary>
        XMediaDeviceTypeSpeaker = 1,
        /// <summary>
        /// 摄像头
        /// </summary>
        XMediaDeviceTypeCamera = 2
    }


    /// <summary>
    /// 设备变化通知
    /// </summary>
    public enum XRTCDeviceState
    {
        /// <summary>
        /// 未知类型
        /// </summary>
        XRTCDeviceUnknown = -1,
        /// <summary>
        /// 作为支持的新设备。
        /// </summary>
        XRTCDeviceStateAdd = 0,
        /// <summary>
        /// 作为不再支持的设备。
        /// </summary>
        XRTCDeviceStateRemove = 1,
        /// <summary>
        /// 作为当前活动的设备。
        /// </summary>
        XRTCDeviceStateActive = 2
    }


    /// <summary>
    /// 视频编码码率控制方式
    /// </summary>
    public enum XRTCEncodeBitrateControlType
    {
        /// <summary>
        /// 质量优先模式，不推荐
        /// </summary>
        XRTCEncodeBitrateControlTypeQuality,
        /// <summary>
        /// 码率优先模式，推荐
        /// </summary>
        XRTCEncodeBitrateControlTypeBitrate
    }

    /// <summary>
    /// 视频美颜风格
    /// </summary>
    public enum XRTCBeautyStyle
    {
        /// <summary>
        /// 光滑美颜
        /// </summary>
        XRTCBeautyStyleSmooth,
        /// <summary>
        /// 自然美颜
        /// </summary>
        XRTCBeautyStyleNature
    }
    /// <summary>
    /// 音频帧
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct XRTCAudioFrame
    {
        /// <summary>
        /// 音频帧格式
        /// </summary>
        public XRTCAudioFrameFormat audioFormat;
        /// <summary>
        /// 音频数据
        /// </summary>
        public IntPtr data;
        /// <summary>
        /// 音频数据长度
        /// </summary>
        public uint length;
        /// <summary>
        /// 采样率
        /// </summary>
        public uint sampleRate;
        /// <summary>
        /// 声道数
        /// </summary>
        public uint channel;
        /// <summary>
        /// 时间戳，单位：10^(-7)秒
        /// </summary>
        public UInt64 timestamp;
    }

    /// <summary>
    /// 音频帧格式
    /// </summary>
    public enum XRTCAudioFrameFormat
    {
        /// <summary>
        /// 未知的音频帧格式
        /// </summary>
        XRTCAudioFrameFormatNone,
        /// <summary>
        /// 格式为裸PCM
        /// </summary>
        XRTCAudioFrameFormatPCM
    }

    /// <summary>
    /// 音频采集方式
    /// </summary>
    public enum XRTCAudioType
    {
        /// <summary>
        /// 无效的音源
        /// </summary>
        XRTCAudioType_Invalid,
        /// <summary>
        /// 音频源为麦克风
        /// </summary>
        XRTCAudioType_Micro,
        /// <summary>
        /// 音频源为音乐
        /// </summary>
        XRTCAudioType_Music,
        /// <summary>
        /// 音频源为屏幕
        /// </summary>
        XRTCAudioType_Screen
    }

    /// <summary>
    /// 每一路音频数据能够处理的上下文
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct XRTCAudioFrameCallbackParam
    {
        /// <summary>
        /// 音频帧格式
        /// </summary>
        public XRTCAudioFrameFormat audioFormat;
        /// <summary>
        /// 采样率
        /// </summary>
        public UInt32 sampleRate;

        /// <summary>
        /// 声道数
        /// </summary>
        public UInt32 channel;
        /// <summary>
        /// 采样位数
        /// </summary>
        public UInt32 bitDepth;
    }



    /// <summary>
    /// 音频质量等级
    /// </summary>
    public enum XRTCAudioQuality
    {
        /// <summary>
        /// 语音等级
        /// </summary>
        XRTCAudioQualitySpeech = 1,
        /// <summary>
        /// 默认等级
        /// </summary>
        XRTCAudioQualityDefault = 2,
        /// <summary>
        ///  音乐等级
        /// </summary>
        XRTCAudioQualityMusic = 3
    }

    /// <summary>
    /// 编码音频码率控制类型设置
    /// </summary>
    public enum XRTCAudioCodecType
    {
        /// <summary>
        /// OPUS格式
        /// </summary>
        XRTCAudioCodecType_OPUS = 0,
        /// <summary>
        /// AMR-NB格式
        /// </summary>
        XRTCAudioCodecType_AMR_NB = 1,
        /// <summary>
        /// AMR-WB格式
        /// </summary>
        XRTCAudioCodecType_AMR_WB = 2,
        /// <summary>
        /// ULAW格式
        /// </summary>
        XRTCAudioCodecType_PCMU = 3,
        /// <summary>
        /// ALAW格式
        /// </summary>
        XRTCAudioCodecType_PCMA = 4,
        /// <summary>
        /// 不适用Private API接口支持。
        /// </summary>
        XRTCAudioCodecType_Max = 99
    }

    /// <summary>
    /// 编码音频的码率的信息
    /// </summary>
    public struct XRTCAudioEncParam

    {
        /// <summary>
        /// 编码码率的信息
        /// </summary>
        public XRTCAudioCodecType codec;
        /// <summary>
        /// 音频参数配置
        /// </summary>
        public String fmtp;
    }


    /// <summary>
    /// xrtc应用场景配置。
    /// </summary>
    enum XRTCAppScene
    {
        /// <summary>
        /// 视频通话场景，暂不生效，前端请配置 {@link lorriRoXRTCEngine.setAutoSubscribeAudio(bool)} 与 {@link lorriRoXRTCEngine.setAutoSubscribeVideo(bool)} 自动订阅“发言人”设置。
        /// </summary>
        XRTCAppSceneVideoCall,
        /// <summary>
        /// 直播场景，主播与观众连麦或切换角色时，前端需要配置 {@link XRTCLocalStream.setRole(XRTCRole)} 设置主播角色与观众角色。
        /// </summary>
        XRTCAppSceneLIVE
    };

    /// <summary>
    /// 视频布局模板类型
    /// </summary>
    enum XRTCLayoutTemplateType
    {
        /// <summary>
        /// 画中画布局（新接口不再支持）
        /// </summary>
        XRTCLayoutTemplateTypeOverLaps,

        /// <summary>
        /// 平铺布局
        /// </summary>
        XRTCLayoutTemplateTypeTile,

        /// <summary>
        /// 主屏共享布局
        /// </summary>
        XRTCLayoutTemplateTypeScreenShare,

        /// <summary>
        /// 没有布局模板
        /// </summary>
        XRTCLayoutTemplateTypeNone = 100
    }
    /// <summary>
    /// 画中画渲染图对齐方式
    /// </summary>
    enum XRTCAlignType
    {
        /// <summary>
        /// 渲染图的上边缘和主屏的上边缘对齐
        /// </summary>
        XRTCAlignTypeTop,
        /// <summary>
        /// 渲染图的下边缘和主屏的下边缘对齐
        /// </summary>
        XRTCAlignTypeBottom,
        /// <summary>
        /// 渲染图的左边缘和主屏的左边缘对齐
        /// </summary>
        XRTCAlignTypeLeft,
        /// <summary>
        /// 渲染图的右边缘和主屏的右边缘对齐
        /// </summary>
        XRTCAlignTypeRight
    };

    /// <summary>
    /// 用户自定义的鉴权模式
    /// </summary>
    public enum XRTCCustomSignAuthType
    {
        /// <summary>
        /// 为用户自定义的鉴权模式设置未知
        /// </summary>
        XRTCCustomSignAuthTypeUnknown = -1,
        /// <summary>
        /// 采用Http头包含Authorization的方式
        /// </summary>
        XRTCCustomSignAuthTypeHeader = 0,
        /// <summary>
        /// 采用Url中携带鉴权信息的方式鉴权
        /// </summary>
        XRTCCustomSignAuthTypeQuery = 1,
    };

    /// <summary>
    /// 传入第三方签名需要的实际参数
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct XRTCCustomSignConfig
    {
        /// <summary>
        /// 默认鉴权(用户自定义)方式为请求头鉴权
        /// </summary>
        public XRTCCustomSignAuthType auth_type_;
        /// <summary>
        /// 鉴权的信息（默认请求头中key为Authorization）
        /// </summary>
        public string auth_config_;
        /// <summary>
        /// 鉴权信息的长度 
        /// </summary>
        public uint config_length_;
    };


    /// <summary>
    /// 设备信息结构体
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct XRTCDeviceInfo
    {
        /// <summary>
        /// 新添加设备的索引。
        /// </summary>
        public int index;
        /// <summary>
        /// 设备ID，仅包含数字与字母
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public string devicePID;
        /// <summary>
        /// 设备名称，仅包含数字与字母
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public string deviceName;
        /// <summary>
        /// 当前正在使用的是否是新添加的设备
        /// </summary>
        public uint isCurrentDevice;
    }

    /// <summary>
    /// There is no StructLayout attribute, but C# structs default to sequential layout, so fields
    /// keep declaration order when marshalled.
    /// </summary>
    public struct SIZE
    {
        /// <summary>
        /// C# long is 64 bits, so width and height take 8 bytes each and the struct is 16 bytes.
        /// </summary>
        public long width;
        public long height;
    }
    /// <summary>
    /// Four 32-bit ints in declaration order make 16 bytes, with left at offset 0 and bottom at
    /// offset 12. Reordering the fields changes which value sits at which offset.
    /// </summary>
    public struct RECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }

    /// <summary>
    /// 音频录制的文件参数
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    struct XRTCAudioRecordingParams
    {
        /// <summary>
        /// 录制文件路径
        /// </summary>
        String filePath;
    };
    /// <summary>
    /// 音效与效果配置参数
    /// </summary>

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct XRTCAudioEffectParam
    {

        /// <summary>
        /// 特效ID
        /// </summary>
        [MarshalAs(UnmanagedType.I4)]
        Int32 effectId;
        /// <summary>
        /// 音效路径
        /// </summary>
        String path;

        /// <summary>
        /// 循环次数
        /// </summary>
        [MarshalAs(UnmanagedType.I4)]
        Int32 loopCount;

        /// <summary>
        /// 是否上行发布，true：播放本地音效与远端音效会进行混音上行远端，false：只播放本地音效，不上行发布
        /// </summary>
        [MarshalAs(UnmanagedType.I1)]
        bool publish;

        /// <summary>
        /// 音量信息
        /// </summary>
        [MarshalAs(UnmanagedType.I4)]
        Int32 volume;

    };
    /// <summary>
    /// 屏幕信息结构
    /// </summary>
    public struct ScreenCaptureSourceInfo

    {


        /// <summary>
        /// thumbImage and iconImage are WPF ImageSource objects, so this struct cannot be passed to
        /// native code as it stands. Unless frozen, those images can only be used on the thread
        /// that created them.
        /// </summary>
        public XRTCScreenCaptureSourceType sourceType;

        /// <summary>
        /// 屏幕ID
        /// </summary>
        public System.IntPtr sourceId;
        /// <summary>
        /// 屏幕名
        /// </summary>

        public string sourceName;
        /// <summary>
        /// 缩略图
        /// </summary>
        public ImageSource thumbImage;
        /// <summary>
        /// 图标
        /// </summary>
        public ImageSource iconImage;

    }

}
