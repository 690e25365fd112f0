using lansaTor.Controllers;
using log4net;

namespace lansaTor.Common.Utils;

/// <summary>
/// 本地屏幕共享状态的更新入口。
/// </summary>
public static class ShareScreenEvent
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(ShareScreenEvent));

    /// <summary>
    /// status: 0 共享中，1 共享已结束（与 ShareAudio 配置相同的 0 开 / 1 关约定）。
    /// 结束时本地共享状态回到 Idle，之后才允许发起新的共享。
    /// </summary>
    public static void UpdateShareStatus(int status)
    {
        Log.Info($"更新本地共享状态：{status}");
        LocalStateManagement.GetInstance().LocalSharingScreenStatus = status == 0
            ? LocalStateManagement.SharingScreenStatusEnum.Started
            : LocalStateManagement.SharingScreenStatusEnum.Idle;
    }
}
