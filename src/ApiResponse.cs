/*
 * Models a service reply: a return code, a description, and a business payload that is either raw
 * JSON or typed as T.
 */
using Newtonsoft.Json.Linq;

namespace lansaTor
{
    public class ApiResponse
    {
        public string? retcode { get; set; }
        public string? desc { get; set; }
        public JObject? biz { get; set; }
    }

    public class ApiResponse<T>
    {
        public string? retcode { get; set; }
        public string? desc { get; set; }
        public T? biz { get; set; }
    }
}
