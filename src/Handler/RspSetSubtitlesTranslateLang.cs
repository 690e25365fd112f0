/*
 * Handles the server's reply to a request that sets the caption translation language, read from a
 * dynamic payload with `result` and `lang`. When the reply reports an explicit failure, it sends a
 * fresh request with a fallback key through CommandController and changes no local state. On
 * success it finds `lang` in the system config's translate list, stores the match in
 * GlobalMeetingInfo.CurrentTranslateLang, persists the key with Setting.Write and raises the
 * language-changed event. GetInstance hands out one shared instance.
 */
using static lansaTor.Common.Utils.LocalDatabase;
using lansaTor.Controllers;
using lansaTor.SubtitleModule;
using log4net;
using System;

namespace lansaTor.Handler
{
    class RspSetSubtitlesTranslateLang : IMessageHandler
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(RspSetSubtitlesTranslateLang));
        static readonly object LockObject = new object();
        private static RspSetSubtitlesTranslateLang _instance;

        private RspSetSubtitlesTranslateLang()
        {
        }

        /// <summary>
        /// Double-checked locking: the unlocked read returns quickly once the instance exists, and
        /// the second check inside the lock stops two threads that both passed the first check from
        /// each building an instance.
        /// </summary>
        public static RspSetSubtitlesTranslateLang GetInstance()
        {
            if (_instance != null)
            {
                return _instance;
            }

            lock (LockObject)
            {
                if (_instance == null)
                {
                    _instance = new RspSetSubtitlesTranslateLang();
                }
            }

            return _instance;
        }

        public void ProcessMessage(EventArgs eventArgs)
        {
            Log.Debug("[CaptionSetting Debug]process set translate language response message");

            dynamic data = (eventArgs as MessageEventArgs).data;
            // 数据无效则不做处理
            if (data == null)
            {
                Log.Debug("[CaptionSetting Warnning]set translate language response message data is null");
                return;
            }

            // `result` is false both when the field is missing and when it is explicitly false.
            // Only the explicit false enters the retry branch below, so a payload without `result`
            // falls through the config check and then changes nothing.
            bool result = data.result != null ? (bool)data.result : false;
            if (data.result != null && result == false)
            {
                //由于源语言只会影响字幕语言配置列表，因此理论上只要信令有返回成功，不会导致翻译语言无效
                if (data.lang != null
                    && ((string)data.lang).Equals(GlobalMeetingInfo.CurrentOriginLang.key))
                {
                    Log.Debug("[CaptionSetting Debug]current origin language not support translate");
                    CommandController.SetCaptionTranslateLanguageConfig(true, GlobalMeetingInfo.DefaultCaptionLangSupport.key);
                }
                else if (data.lang == null)
                {
                    Log.Debug("[CaptionSetting Warning]unknown cuases lead to data.lang == null,try to set orgin language for translate language");
                    CommandController.SetCaptionTranslateLanguageConfig(true, GlobalMeetingInfo.CurrentOriginLang.key);
                }
                else
                {
                    Log.Debug("[CaptionSetting Debug]current translate language not support,try to set orgin language for translate language");
                    CommandController.SetCaptionTranslateLanguageConfig(true, GlobalMeetingInfo.CurrentOriginLang.key);
                }
                return;
            }

            Log.Debug("[CaptionSetting Debug]set translate language response message were normal");
            // Without the system config there is no list to check against, so only a reply naming
            // the default entry's key is applied. Any other `lang` is dropped, even when `result`
            // is true.
            if (GlobalMeetingInfo.CaptionSysConfig == null || GlobalMeetingInfo.CaptionSysConfig.lang == null)
            {
                Log.Debug("[CaptionSetting Warning]caption sysem config not received,it may cause the user interface not update language infomation");

                //源字幕语言不为空,当前字幕翻译语言设置为不支持
                if (data.lang != null && ((string)data.lang).Equals(GlobalMeetingInfo.DefaultCaptionLangSupport.key) == true)
                {
                    GlobalMeetingInfo.CurrentTranslateLang = GlobalMeetingInfo.DefaultCaptionLangSupport;
                    Setting.Write(Setting.SettingKey.CAPTION_TREANSLATE_LANG, GlobalMeetingInfo.CurrentTranslateLang.key);
                    InternalEvents.TriggerTranlsateLanguageChanged(GlobalMeetingInfo.DefaultCaptionLangSupport);
                }
                return;
            }

            // Reaching here with `result` false means the field was absent, and nothing is done.
            if (result == true)
            {
                if (data.lang != null)
                {
                    // An empty key means translation is switched off. It maps to the
                    // NoTranslateLangSupport entry and is handled before the list lookup.
                    if (((string)data.lang).Length == 0)
                    {
                        GlobalMeetingInfo.CurrentTranslateLang = GlobalMeetingInfo.NoTranslateLangSupport;
                        Setting.Write(Setting.SettingKey.CAPTION_TREANSLATE_LANG, GlobalMeetingInfo.NoTranslateLangSupport.key);
                        Log.Debug("[CaptionSetting Debug]translate language is set no translate");
                        InternalEvents.TriggerTranlsateLanguageChanged(GlobalMeetingInfo.NoTranslateLangSupport);
                        return;
                    }

                    string key = (string)data.lang;
                    CaptionLanguageSupport target = null;
                    // 字幕语言参数有效性验证
                    foreach (CaptionLanguageSupport support in GlobalMeetingInfo.CaptionSysConfig.translateLang)
                    {
                        if (support.key.Equals(key))
                        {
                            target = support;
                            break;
                        }
                    }

                    //配置的字幕语言根据信令的参数无法从已知语言配置列表里找到
                    if (target == null)
                    {
                        Log.Debug("[CaptionSetting Warning]can't find set translate language response target language in caption system config list,target language:" + key);
                        return;
                    }

                    // State is set first, then persisted, then the event fires, so listeners that
                    // read CurrentTranslateLang see the new value.
                    GlobalMeetingInfo.CurrentTranslateLang = target;
                    Setting.Write(Setting.SettingKey.CAPTION_TREANSLATE_LANG, GlobalMeetingInfo.CurrentTranslateLang.key);
                    Log.Debug("[CaptionSetting Debug]translate language is successfully set:" + target.key + " " + target.value);
                    InternalEvents.TriggerTranlsateLanguageChanged(target);
                }
                else
                {
                    Log.Debug("[CaptionSetting Warning]set translate language response result is true, but target language is null");
                }
            }
        }
    }
}
