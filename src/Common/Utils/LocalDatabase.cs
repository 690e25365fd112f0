/*
 * Keeps one lazily opened LiteDB database file under the user's application-data folder and stores
 * application settings in it as key/value documents. Instance creates the LiteDatabase on first
 * access inside a lock and returns the same object afterwards. The nested Setting type is both the
 * document shape and the access point. Read and Write use the "settings" collection and take the
 * enum member's name as the document id. Write inserts a new document or updates the existing one.
 */
using System;
using System.IO;
using LiteDB;
using log4net;

namespace lansaTor.Common.Utils;

public class LocalDatabase
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(LocalDatabase));

    /// <summary>
    /// Resolves to local.db inside a lansaTor subfolder of the roaming application-data directory.
    /// LiteDB opens the file at this path or creates it if it is missing.
    /// </summary>
    private static readonly string DbLocation =
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "lansaTor/local.db");

    private static readonly object Padlock = new();

    /// <summary>
    /// 单例模式，线程锁
    /// </summary>
    private static LiteDatabase? _instance;

    /// <summary>
    /// 获取默认的数据库连接
    /// </summary>
    public static LiteDatabase Instance
    {
        get
        {
            // The lock makes the null check and the creation one atomic step, so concurrent first
            // callers share one LiteDatabase instead of each opening the file.
            lock (Padlock)
            {
                if (_instance is not null)
                {
                    return _instance;
                }


                _instance = new LiteDatabase(DbLocation);
                return _instance;
            }
        }
    }

    public class Setting
    {
        #region KEY

        public enum SettingKey
        {
            /// <summary>
            /// 进入应用自动设置并启用全屏字幕/观影模式
            /// </summary>
            AUTO_FULL_SCREEN,

            /// <summary>
            /// 会议窗口状态
            /// </summary>
            MEETING_STATE,

            /// <summary>
            /// 痰盂转写源语言
            /// </summary>
            CAPTION_ORIGIN_LANG,

            /// <summary>
            /// 痰盂转写目标语言
            /// </summary>
            CAPTION_TREANSLATE_LANG,

            /// <summary>
            /// 痰盂是否翻译
            /// </summary>
            CAPTION_SHOW_TRANSLATE,

            /// <summary>
            /// 降噪模式
            /// </summary>
            DENOISE_TYPE,

            /// <summary>
            /// 降噪级别
            /// </summary>
            DENOISE_LEVEL,

            /// <summary>
            /// 语音增强开关
            /// </summary>
            VOICE_ENHANCE_SWITCH_I,

            /// <summary>
            /// 自然拾音开关
            /// </summary>
            VOICE_GAIN_SWITCH_I,

            /// <summary>
            /// 回执音效开关
            /// </summary>
            VOICE_RECEIPT_SWITCH_I,

            /// <summary>
            /// 会议字幕开关
            /// </summary>
            SHOW_CAPTION,

            /// <summary>
            /// 会议号
            /// </summary>
            MEETING_ID,
        }

        #endregion


        public SettingKey Key { get; set; }

        public object? Value { get; set; }

        public static T? Read<T>(SettingKey key, T? value = default)
        {
            // The id is the enum member's name, so SettingKey.MEETING_ID is stored under
            // "MEETING_ID". When no document exists, ?. yields null.
            object? val = Instance.GetCollection<Setting>("settings", BsonAutoId.ObjectId)
                .FindById(new BsonValue(Enum.GetName(key)))?.Value;
            // A stored value is returned only if its runtime type is T. Anything else, including a
            // missing document, falls through to the fallback.
            if (val is T entity)
            {
                return entity;
            }

            // Returns the caller's fallback. When value is null, this is default(T) anyway.
            return value != null ? value : default;
        }

        public static void Write<T>(SettingKey key, T value)
        {
            try
            {
                var collection = Instance.GetCollection<Setting>("settings", BsonAutoId.ObjectId);
                // The lookup decides between Update and Insert, because each write for a key
                // reuses the same id.
                object? read = collection.FindById(new BsonValue(Enum.GetName(key)));

                var setting = new Setting
                {
                    Key = key,
                    Value = value
                };
                if (read != null)
                {
                    collection.Update(new BsonValue(Enum.GetName(key)), setting);
                }
                else
                {
                    collection.Insert(new BsonValue(Enum.GetName(key)), setting);
                }
            }
            catch (Exception exception)
            {
                // Failures are only logged, so callers get no signal that a setting was not saved.
                Log.Warn($"写入数据出错：{exception}");
            }
        }
    }
}
