using System.Collections.Generic;

namespace lansaTor.Common.Utils;

/// <summary>
/// 头像背景色：本地用户固定为默认色 #3959E2，其他用户按出现顺序轮流取色，同一用户始终同色。
/// </summary>
public static class HeadColorUtil
{
    public const string LocalColor = "#3959E2";

    /// <summary>
    /// 取自界面已有的颜色。
    /// </summary>
    internal static readonly string[] Colors = { "#3959E2", "#13C25F", "#FF7700", "#ff4754" };

    private static readonly Dictionary<string, string> UserColors = new();
    private static readonly object Lock = new();
    private static int _next;

    /// <summary>
    /// 本地用户返回默认色；否则返回下一个轮换色。
    /// </summary>
    public static string GetUserIconColor(bool isLocal)
    {
        if (isLocal)
        {
            return LocalColor;
        }

        lock (Lock)
        {
            return NextColor();
        }
    }

    /// <summary>
    /// 同一 userId 第一次取到的颜色会被记住。
    /// </summary>
    public static string GetUserIconColor(string userId)
    {
        lock (Lock)
        {
            if (!UserColors.TryGetValue(userId, out var color))
            {
                color = NextColor();
                UserColors[userId] = color;
            }

            return color;
        }
    }

    private static string NextColor()
    {
        var color = Colors[_next];
        _next = (_next + 1) % Colors.Length;
        return color;
    }
}
