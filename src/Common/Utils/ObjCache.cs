/*
 * Static dictionary cache in which each closed ObjCache<TKey, TValue> has its own dictionary.
 * SetCache keeps the first value stored for a key, GetCache returns default for a missing key, and
 * Clear empties the dictionary.
 */
using System.Collections.Generic;
using log4net;

namespace lansaTor.Common.Utils;

/// <summary>
/// 应用创建Api时的缓存服务
/// </summary>
public static class ObjCache<TKey, TValue>
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(ObjCache<TKey, TValue>));
    private static readonly Dictionary<TKey, TValue> cache = new();

    public static void SetCache(TKey key, TValue value)
    {
        // TryAdd ignores a key that is already present, so later values never replace the first
        // one.
        cache.TryAdd(key, value);
        // Logs the whole cache as JSON after every add.
        Log.Debug("启动时间：" + cache.ToJson());
    }

    public static TValue? GetCache(TKey key)
    {
        return cache.TryGetValue(key, out var val) ? val : default;
    }

    /// <summary>
    /// 清空缓存数据
    /// </summary>
    public static void Clear()
    {
        cache.Clear();
    }
}
