using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using log4net;

namespace lansaTor.Controllers
{
    /// <summary>
    /// 基于一个共享 HttpClient 的 GET/POST 请求，返回响应正文。
    /// 网络错误和超时以异常抛出；非 2xx 状态只记日志，正文照常返回。
    /// </summary>
    public static class HttpHelper
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(HttpHelper));
        private static readonly HttpClient Client = new HttpClient();

        public static string HttpGet(string url, string contentType = null, Dictionary<string, string> customHeaders = null)
        {
            return HttpGetAsync(url, contentType, customHeaders).GetAwaiter().GetResult();
        }

        public static Task<string> HttpGetAsync(string url, string contentType, Dictionary<string, string> headers)
        {
            return SendAsync(HttpMethod.Get, url, null, contentType, 0, headers);
        }

        public static string HttpPost(string url, string body, string contentType, int timeoutSeconds, Dictionary<string, string> headers)
        {
            return SendAsync(HttpMethod.Post, url, body, contentType, timeoutSeconds, headers).GetAwaiter().GetResult();
        }

        /// <summary>
        /// timeoutSeconds 不大于 0 时使用 HttpClient 默认超时（100 秒）。
        /// </summary>
        private static async Task<string> SendAsync(HttpMethod method, string url, string body, string contentType,
            int timeoutSeconds, Dictionary<string, string> headers)
        {
            using var request = new HttpRequestMessage(method, url);
            if (body != null || contentType != null)
            {
                request.Content = new StringContent(body ?? "", Encoding.UTF8);
                if (contentType != null)
                {
                    request.Content.Headers.ContentType = new MediaTypeHeaderValue(contentType) { CharSet = "utf-8" };
                }
            }

            if (headers != null)
            {
                foreach (var header in headers)
                {
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }

            using var cts = timeoutSeconds > 0
                ? new CancellationTokenSource(TimeSpan.FromSeconds(timeoutSeconds))
                : new CancellationTokenSource();
            using var response = await Client.SendAsync(request, cts.Token).ConfigureAwait(false);
            var result = await response.Content.ReadAsStringAsync(cts.Token).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                Log.Warn($"{method} {url} 返回状态码 {(int)response.StatusCode}");
            }

            return result;
        }
    }
}
