using System;
using Microsoft.Win32;

namespace lansaTor.Common.Utils;

/// <summary>
/// 读写当前用户下本程序的注册表值：HKCU\Software\lansaTor\{subKey}。
/// </summary>
public static class RegistryHelper
{
    private const string RootKey = @"Software\lansaTor\";

    public static string ReadValue(string subKey, string name, string defaultValue)
    {
        return ReadValue<string>(subKey, name, defaultValue);
    }

    /// <summary>
    /// 键或值不存在时返回 defaultValue。
    /// </summary>
    public static T ReadValue<T>(string subKey, string name, T defaultValue)
    {
        using var key = Registry.CurrentUser.OpenSubKey(RootKey + subKey.TrimEnd('\\'));
        var value = key?.GetValue(name);
        if (value == null)
        {
            return defaultValue;
        }

        return value is T typed ? typed : (T)Convert.ChangeType(value, typeof(T));
    }

    /// <summary>
    /// int 存为 DWORD，string 存为 REG_SZ。
    /// </summary>
    public static void WriteValue<T>(string subKey, string name, T value)
    {
        using var key = Registry.CurrentUser.CreateSubKey(RootKey + subKey.TrimEnd('\\'));
        key.SetValue(name, value);
    }
}
