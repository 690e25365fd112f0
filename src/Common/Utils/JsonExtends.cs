/*
 * Static extension helpers around Newtonsoft.Json. ToEntity turns a JSON string into an object and
 * logs and swallows any failure. ToJson and ToJsonToFx serialize an object, and ToJsonToFx also
 * uses a shared settings object that escapes non-ASCII characters. IsPropertyExist checks a
 * JObject for a key. The logger and the settings are static readonly fields shared by every call.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace lansaTor.Common.Utils;

/// <summary>
/// 利用Newtonsoft进行对象和JSON的相关操作
/// </summary>
public static class JsonExtends
{
    /// <summary>
    /// 把JSON格式的字符串转化为Entity对象
    /// </summary>
    /// <param name="val">JSON格式的字符串</param>
    /// <typeparam name="T">Entity类型</typeparam>
    public static T? ToEntity<T>(this string val)
    {
        try
        {
            return JsonConvert.DeserializeObject<T>(val);
        }
        catch (Exception ex)
        {
            Log.Warn($"({val}).ToEntity<{typeof(T)}> Error!", ex);
            // On any deserialization exception the caller gets default(T), which is null for
            // reference types, so a failed parse returns the same result as JSON that is literally
            // null.
            return default;
        }
    }

    /// <summary>
    /// 将Entity对象解析成Json格式的字符串
    /// </summary>
    /// <param name="entity">Entity对象</param>
    /// <typeparam name="T">Entity类型</typeparam>
    public static string ToJson<T>(this T? entity, Formatting formatting = Formatting.None)
    {
        return JsonConvert.SerializeObject(entity, formatting);
    }

    public static string ToJsonToFx<T>(this T? entity, Formatting formatting = Formatting.None)
    {
        return JsonConvert.SerializeObject(entity, formatting, Settings);
    }

    private static readonly ILog Log = LogManager.GetLogger(typeof(JsonExtends));

    private static readonly JsonSerializerSettings Settings = new()
    {
        StringEscapeHandling = StringEscapeHandling.EscapeNonAscii
    };

    public static bool IsPropertyExist(this JObject? jsonObj, string propertyName)
    {
        if (jsonObj == null)
        {
            return false;
        }

        try
        {
            // Converts the object to a dictionary and tests for the key. If the conversion throws,
            // the error is logged and control falls through to the reflection check below.
            return jsonObj.ToObject<IDictionary<string, object>>().ContainsKey(propertyName);
        }
        catch (Exception ex)
        {
            Log.Error("检测属性发生异常", ex);
        }

        // This check looks for a CLR property on the JObject type itself, not for a JSON key.
        return jsonObj.GetType().GetProperty(propertyName) != null;
    }
}
