/*
 * Handles the reply to a request that sets the caption origin language, and applies that reply to
 * shared meeting state, the saved setting and the language-changed event. A rejected reply sends
 * the default language key back through CommandController. A reply that arrives before the caption
 * system language list can only apply the default language. Otherwise the reply's key is looked up
 * in that list and, if found, becomes the current origin language. A single shared instance is
 * created lazily.
 */
using System;
using static lansaTor.Common.Utils.LocalDatabase;
using lansaTor.Controllers;
using lansaTor.SubtitleModule;
using log4net;

namespace lansaTor.Handler;

class RspSetSubtitlesLang : IMessageHandler
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(RspSetSubtitlesLang));
    private static readonly object LockObject = new();

    private static RspSetSubtitlesLang _instance;

    private RspSetSubtitlesLang()
    {
    }

    public static RspSetSubtitlesLang GetInstance()
    {
        // Double-checked creation: the unlocked check skips the lock once the instance exists, and
        // the ??= inside the lock keeps racing threads from each building one.
        if (_instance != null) return _instance;
        lock (LockObject)
        {
            _instance ??= new RspSetSubtitlesLang();
        }

        return _instance;
    }

    public void ProcessMessage(EventArgs eventArgs)
    {
        Log.Debug("[CaptionSetting Debug]process set origin language response message");
        var eArgs = eventArgs as MessageEventArgs;
        // The payload is dynamic, so result and lang are resolved by name at run time, and a
        // missing member fails only when it is read.
        dynamic data = eArgs.data;
        if (data == null)
        {
            Log.Debug("[CaptionSetting Warnning]set origin language response message data is null");
            return;
        }

        bool result = (bool)data.result;
        if (data.result != null && !result)
        {
            Log.Debug(
                "[CaptionSetting Warnning]the origin language set to caption is not support,therefore set caption origin language to default origin language");
            // On rejection the default language key is sent instead, and no language from this
            // reply is applied.
            CommandController.SetCaptionOriginLanguageConfig(GlobalMeetingInfo.DefaultCaptionLangSupport.key, false);
            return;
        }

        if (GlobalMeetingInfo.CaptionSysConfig == null || GlobalMeetingInfo.CaptionSysConfig.lang == null)
        {
            Log.Debug(
                "[CaptionSetting Warning]caption sysem config not received,it may cause the user interface not update language infomation");
            if (data.lang != null)
            {
                // Without the language list only the default language can be turned into a
                // language object, so any other key is ignored.
                if (((string)data.lang).Equals(GlobalMeetingInfo.DefaultCaptionLangSupport.key))
                {
                    GlobalMeetingInfo.CurrentOriginLang = GlobalMeetingInfo.DefaultCaptionLangSupport;
                    Setting.Write(Setting.SettingKey.CAPTION_ORIGIN_LANG, GlobalMeetingInfo.CurrentOriginLang.key);
                    InternalEvents.TriggerOriginLanguageChanged(GlobalMeetingInfo.DefaultCaptionLangSupport);
                }
            }

            return;
        }

        if (!result || data.lang == null)
        {
            Log.Debug(
                "[CaptionSetting Warning]set origin language response result is true, but target language is null");
            return;
        }

        string lang = (string)data.lang;

        CaptionLanguageSupport targetLang = null;
        // Linear search by key; the first match wins, so a duplicate key resolves to its earliest
        // entry.
        foreach (var support in GlobalMeetingInfo.CaptionSysConfig.lang)
            if (support.key.Equals(lang))
            {
                targetLang = support;
                break;
            }

        if (targetLang == null)
        {
            Log.Debug(
                "[CaptionSetting Warning]can't find set origin language response target language in caption system config list,target language:" +
                lang);
            return;
        }

        // State is set before the setting is saved and the event fires, so handlers reading
        // CurrentOriginLang already see the new language.
        GlobalMeetingInfo.CurrentOriginLang = targetLang;
        Setting.Write(Setting.SettingKey.CAPTION_ORIGIN_LANG, GlobalMeetingInfo.CurrentOriginLang.key);
        InternalEvents.TriggerOriginLanguageChanged(targetLang);
    }
}
