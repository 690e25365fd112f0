/*
 * Settings for one client kind, holding a single dsn string.
 */
using Newtonsoft.Json;

namespace lansaTor.Models
{
    public class ClientConfig
    {
        /// <summary>
        /// 客户端异常捕获dsn
        /// </summary>
        public string dsn { set; get; }
    }
}
