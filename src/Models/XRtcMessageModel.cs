using System;
using System.Collections.Generic;

namespace lansaTor.Models
{
    /// <summary>
    /// A transcription event for one user. Property names match the JSON keys of the incoming
    /// message.
    /// </summary>
    public class TransResultMessage : EventArgs
    {
        /// <summary>
        /// 用户id
        /// </summary>
        public string aid { get; set; }

        /// <summary>
        /// 转写数据
        /// </summary>
        public Body body { get; set; }

        /// <summary>
        /// 事件名
        /// </summary>
        public string name { get; set; }
    }

    public class Body
    {
        /// <summary>
        /// 转写数据
        /// </summary>
        public TransResult trans_result { get; set; }
    }

    /// <summary>
    /// In the example, startTime 18 and nextSegment 29 mark one segment running from 18 up to where
    /// the next one starts.
    /// </summary>
    public class TransResult
    {
        /// <summary>
        /// 开始时间
        /// </summary>
        /// <example>18</example>
        public int startTime { get; set; }

        /// <summary>
        /// 下个字幕片段开始时间
        /// </summary>
        /// <example>29</example>
        public int nextSegment { get; set; }

        /// <summary>
        /// 原文
        /// </summary>
        /// <example>你好 吃了吗</example>
        public string original { get; set; }

        /// <summary>
        /// 翻译文本
        /// </summary>
        /// <example>
        /// [
        /// {
        /// "content": "こんにちは、食べましたか。",
        /// "lang": "JAPANESE"
        /// },
        /// {
        /// "content": "Hello, have you eaten yet?",
        /// "lang": "ENGLISH"
        /// }
        /// ]
        /// </example>
        public List<Translation> translation { get; set; }

        /// <summary>
        /// 通知类型
        /// </summary>
        /// <example>sentence</example>
        public string type { get; set; }
    }

    public class Translation
    {
        /// <summary>
        /// 翻译内容
        /// </summary>
        /// <example>こんにちは、食べましたか。</example>
        public string content { get; set; }

        /// <summary>
        /// 翻译语言
        /// 支持以下语种：CHINESE（中文）ENGLISH（英语）UYGUR（维吾尔语）TIBETAN（藏语）JAPANESE（日本）CHINESE_TRADITIONAL（繁体中文）RUSSIAN（俄语）SPANISH（西班牙语）GERMAN（德语）FRENCH（法语）ITALIAN（意大利），VIETNAMESE（越南语）
        /// </summary>
        /// <example>JAPANESE</example>
        public string lang { get; set; }
    }

    /// <summary>
    /// AllowMultiple is true, so one class or method can carry several name and version pairs.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
    public class XRtcMetadataAttribute : Attribute
    {
        public string Name { get; }

        public int Version { get; }

        public XRtcMetadataAttribute(string name, int version)
        {
            Name = name;
            Version = version;
        }
    }
}
