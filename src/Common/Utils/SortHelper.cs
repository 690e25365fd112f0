using System;

namespace lansaTor.Common.Utils;

/// <summary>
/// 成员列表排序键，按降序排列时与 Members/MemberComparer 的顺序一致：
/// 本人、主持人、共享者、焦点视频、联席主持人，然后按设备状态分组：
/// 麦克风和摄像头都开、仅麦克风、仅摄像头、都未开。前三组内设备操作时间新的在前，
/// 最后一组入会时间早的在前。
/// 位 62..58 依次为上述五个标志，位 57..56 为设备分组，低 56 位为组内时间。
/// </summary>
public class SortHelper
{
    private const int TimeBits = 56;
    private const long TimeMax = (1L << TimeBits) - 1;
    private const long TimeOffset = 1L << (TimeBits - 1);

    private long _joinTime;
    private long _deviceOperateTime;
    private bool _isCameraEnable;
    private bool _isMicEnable;
    private bool _isSharing;
    private bool _isFocus;
    private bool _isInitiator;
    private bool _isCollaborator;
    private bool _isMe;

    public static SortHelper New()
    {
        return new SortHelper();
    }

    public SortHelper SetJoinTime(long joinTime)
    {
        _joinTime = joinTime;
        return this;
    }

    public SortHelper SetDeviceOperateTime(long deviceOperateTime)
    {
        _deviceOperateTime = deviceOperateTime;
        return this;
    }

    public SortHelper SetIsCameraEnable(bool isCameraEnable)
    {
        _isCameraEnable = isCameraEnable;
        return this;
    }

    public SortHelper SetIsMicEnable(bool isMicEnable)
    {
        _isMicEnable = isMicEnable;
        return this;
    }

    public SortHelper SetIsSharing(bool isSharing)
    {
        _isSharing = isSharing;
        return this;
    }

    public SortHelper SetIsFocus(bool isFocus)
    {
        _isFocus = isFocus;
        return this;
    }

    public SortHelper SetIsInitiator(bool isInitiator)
    {
        _isInitiator = isInitiator;
        return this;
    }

    public SortHelper SetIsCollaborator(bool isCollaborator)
    {
        _isCollaborator = isCollaborator;
        return this;
    }

    public SortHelper SetIsMe(bool isMe)
    {
        _isMe = isMe;
        return this;
    }

    /// <summary>
    /// 值越大越靠前。时间超出 ±2^55 的部分被截断（以 Ticks 计约 ±114 年）。
    /// </summary>
    public long GetValue()
    {
        long value = 0;
        value |= (_isMe ? 1L : 0) << 62;
        value |= (_isInitiator ? 1L : 0) << 61;
        value |= (_isSharing ? 1L : 0) << 60;
        value |= (_isFocus ? 1L : 0) << 59;
        value |= (_isCollaborator ? 1L : 0) << 58;

        long group = _isMicEnable && _isCameraEnable ? 3 : _isMicEnable ? 2 : _isCameraEnable ? 1 : 0;
        value |= group << TimeBits;

        // 前三组：操作时间越新值越大；最后一组：入会越早值越大
        value |= group > 0 ? ToTimeField(_deviceOperateTime) : TimeMax - ToTimeField(_joinTime);
        return value;
    }

    private static long ToTimeField(long time)
    {
        return Math.Clamp(time, -TimeOffset, TimeOffset - 1) + TimeOffset;
    }
}
