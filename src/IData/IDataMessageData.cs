/*
 * JSON shapes for the analytics upload, written with Json.NET. Each JsonProperty attribute fixes
 * the wire name, so event_ goes out as "event". IDataController fills the header and the event
 * array; boot, close, index and udp belong to the shape but are not set by that sender.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

namespace lansaTor.IData
{
    public class IDataMsg
    {
        [JsonProperty("body")]
        public IDataBody body { get; set; }
        [JsonProperty("header")]
        public IDataHeader header { get; set; }
    }

    public class IDataBody
    {
        [JsonProperty("boot")]
        public IDataBoot[] boot { get; set; }
        [JsonProperty("close")]
        public IDataClose[] close { get; set; }
        [JsonProperty("event")]
        public IDataEvent[] event_ { get; set; }

    }

    public class IDataBoot
    {
        [JsonProperty("sid")]
        public string sid { get; set; }
        [JsonProperty("ts")]
        public string ts { get; set; }
        [JsonProperty("uid")]
        public string uid { get; set; }
    }

    public class IDataClose
    {
        [JsonProperty("dur")]
        public long dur { get; set; }
        [JsonProperty("sid")]
        public string sid { get; set; }
        [JsonProperty("ts")]
        public string ts { get; set; }
    }

    public class IDataEvent
    {
        /// <summary>
        /// SendMapEvent sets this to 3000.
        /// </summary>
        [JsonProperty("dur")]
        public long dur { get; set; }
        [JsonProperty("id")]
        public string id { get; set; }
        [JsonProperty("index")]
        public int index { get; set; }
        [JsonProperty("mid")]
        public string mid { get; set; }
        [JsonProperty("sid")]
        public string sid { get; set; }
        [JsonProperty("ts")]
        public string ts { get; set; }
        /// <summary>
        /// Caller-supplied key/value pairs; SendMapEvent substitutes an empty dictionary for null,
        /// so this serializes as {} rather than null.
        /// </summary>
        [JsonProperty("udmap")]
        public Dictionary<string, string> udmap { get; set; }
        [JsonProperty("uid")]
        public string uid { get; set; }
    }

    public class IDataHeader
    {
        [JsonProperty("app_ver")]
        public string app_ver { get; set; }
        [JsonProperty("appid")]
        public string appid { get; set; }
        [JsonProperty("client_ts")]
        public string client_ts { get; set; }
        [JsonProperty("duid")]
        public string duid { get; set; }
        /// <summary>
        /// Copied from the controller's cached network type, which becomes null while the network
        /// is unavailable.
        /// </summary>
        [JsonProperty("net_type")]
        public string net_type { get; set; }
        [JsonProperty("os_release")]
        public string os_release { get; set; }
        [JsonProperty("platform")]
        public string platform { get; set; }
        [JsonProperty("udp")]
        public Dictionary<string, string> udp { get; set; }
    }
}
