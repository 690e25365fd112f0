using System.Collections.Generic;

namespace lansaTor.Common.Utils;

/// <summary>
/// 出错设备的记录：ErrorList 存放出错设备的小写 PID，两个标志表示摄像头/麦克风出错（如无权限）。
/// </summary>
public static class DeviceErrorList
{
    public static ICollection<string> ErrorList { get; } = new HashSet<string>();

    public static bool CameraError { get; set; }

    public static bool MicroPhoneError { get; set; }
}
