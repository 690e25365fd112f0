namespace lansaTor.Common.Utils;

/// <summary>
/// 等候室成员的头像背景色：按加入顺序轮流取色，Clear 后从头开始。
/// </summary>
public static class WaitingRoomHeadColorUtil
{
    private static readonly object Lock = new();
    private static int _next;

    public static void Clear()
    {
        lock (Lock)
        {
            _next = 0;
        }
    }

    public static string GetUserIconColor(bool isLocal)
    {
        if (isLocal)
        {
            return HeadColorUtil.LocalColor;
        }

        lock (Lock)
        {
            var color = HeadColorUtil.Colors[_next];
            _next = (_next + 1) % HeadColorUtil.Colors.Length;
            return color;
        }
    }
}
