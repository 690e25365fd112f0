/*
 * Plain data shapes for captions: a key/value language entry, a config response that nests two
 * language lists under biz.subtitlesSysConfig beside retcode and desc, and a text-size preset.
 */
using System.Collections.Generic;
using System.Windows;

namespace lansaTor.SubtitleModule
{
    /// <summary>
    /// 字幕语言显示结构体
    /// </summary>
    public class CaptionLanguageSupport
    {
        /// <summary>
        /// key is what commands and the no-translation comparison use, while value is the text
        /// shown in the language labels.
        /// </summary>
        public string key { get; set; }
        public string value { get; set; }

        public CaptionLanguageSupport(string key, string value)
        {
            this.key = key;
            this.value = value;
        }
    }

    public class CaptionSystemConfig
    {
        public List<CaptionLanguageSupport> translateLang;//目前被允许的语言
        public List<CaptionLanguageSupport> lang;//配置中支持的全部语言

    }

    public class CaptionSystemConfigBiz
    {
        public CaptionSystemConfig subtitlesSysConfig;
    }


    public class CaptionSystemConfigResponse
    {
        public string retcode;
        public string desc;
        public CaptionSystemConfigBiz biz;
    }


    /// <summary>
    /// One preset; CaptionTextSize is also the number shown as the current size.
    /// </summary>
    public class CaptionItemTextSize
    {
        public double HeadTextSize { get; set; }
        public int HeadBorderSize { get; set; }
        public int CaptionTextSize { get; set; }
    }
}
