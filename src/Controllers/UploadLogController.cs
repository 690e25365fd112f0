/*
 * Runs a background loop that bundles old log files into a zip, posts it to the meeting server's
 * log endpoint and deletes what was sent. StartUploadLogTask derives the endpoint from the cached
 * meeting node URL and stores it in a static field, then queues an endless loop. Each round picks
 * at most three files whose eight-digit name stamp falls before the start day, zips them, and
 * uploads them through UploadFileAsync with headers from the cached RpcParam. Files are deleted
 * only after a successful upload; otherwise they stay for the next round.
 */
using lansaTor;
using lansaTor.Models;
using lansaTor.Utils;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace lansaTor.Controllers
{
    public class UploadLogController
    {

        private static readonly ILog _log = LogManager.GetLogger(typeof(UploadLogController));
        private static readonly QueuedActionPool MessageSendThreadPool = new QueuedActionPool("MessageSendThreadPool");

        /// <summary>
        /// Written by StartUploadLogTask before its loop starts and read by UploadFileAsync;
        /// because it is static, a later call replaces it for every running loop.
        /// </summary>
        private static string url;

        /// <summary>
        /// Requires GlobalMeetingInfo.RpcParam to be set, since its url is read to build the
        /// endpoint. Each call queues another independent loop over the same folder.
        /// </summary>
        public static void StartUploadLogTask(string logsPath)
        {
            _log.Info("启动日志上传任务，日志路径:" + logsPath);
            // 获取当前日期
            DateTime currentDate = DateTime.Now;
            //获取当前日期零点
            currentDate = new DateTime(currentDate.Year, currentDate.Month, currentDate.Day, 0, 0, 0);
            // 设置正则表达式模式匹配.log后面的8位数字
            string pattern = @"\d{8}";
            //定义压缩文件的路径
            string zipFilePath = Path.Combine(logsPath, "uploadLogs.zip");

            //根据会议节点地址生成上传地址
            UriBuilder uriBuilder = new UriBuilder(GlobalMeetingInfo.RpcParam.url);
            if (uriBuilder.Scheme == "wss")
            {
                uriBuilder.Scheme = "https";
            }
            else if (uriBuilder.Scheme == "ws")
            {
                uriBuilder.Scheme = "http";
            }
            url = uriBuilder.Scheme + "://" + uriBuilder.Host + ":" + uriBuilder.Port.ToString() + "/log/app/uploadLogZip";

            MessageSendThreadPool.QueueWorkItem(async () =>
            {
                // The loop never ends. It waits 10 seconds after a round that found files, 10
                // minutes when the folder is missing or empty, and 10 seconds after an error.
                while (true)
                {
                    //压缩每天的日志文件并上传到服务器
                    try
                    {
                        // This check counts only top-level files, while GetFilesInDirectory below
                        // also walks subfolders.
                        if (Directory.Exists(logsPath) && Directory.GetFiles(logsPath).Length > 0)
                        {
                            // 创建一个ZipFile实例
                            using (var zip = new Ionic.Zip.ZipFile())
                            {
                                //存储已上传的文件路径
                                ArrayList list = new ArrayList();
                                // 获取当前目录下所有按时间排序的文件路径
                                string[] files = GetFilesInDirectory(logsPath);
                                // 遍历所有文件
                                for (int i = 0; i < files.Length; i++)
                                {
                                    // file is a full path, so the pattern takes the first run of
                                    // eight digits anywhere in it, including folder names.
                                    string file = files[i];
                                    // 使用正则表达式匹配文件名中的时间戳
                                    Match match = Regex.Match(file, pattern);
                                    // Files without eight digits are skipped. A match that is not
                                    // a valid yyyyMMdd date makes ParseExact throw, which ends the
                                    // round in the catch block.
                                    if (match.Success)
                                    {
                                        //获取文件名中时间戳
                                        DateTime logDate = DateTime.ParseExact(match.Value, "yyyyMMdd", null);
                                        //如果文件日志早于当前日期则添加到压缩文件中
                                        if (logDate < currentDate)
                                        {
                                            // The cutoff is the midnight computed once when the
                                            // task started, and it stays fixed for the life of the
                                            // loop; only files stamped before that day are added.
                                            _log.Info("待压缩的文件名称:" + file);
                                            zip.AddFile(file, Path.GetFileName(file));
                                            list.Add(file);
                                            //压缩完指定数量直接推出
                                            if (list.Count == 3)
                                            {
                                                // Stopping at three keeps each zip to at most three
                                                // files. Because files are sorted oldest first, the
                                                // oldest eligible logs go first and the rest wait
                                                // for later rounds.
                                                break;
                                            }
                                        }
                                    }
                                }
                                //压缩列表大于0则进行压缩上传
                                if (list.Count > 0)
                                {
                                    // 保存压缩文件
                                    zip.Save(zipFilePath);
                                    // 上传压缩文件
                                    var isSuccess = await UploadFileAsync(zipFilePath);
                                    //如果上传成功则删除已压缩的日志文件以及压缩文件
                                    if (isSuccess)
                                    {
                                        // Each zipped file is deleted only after the server
                                        // accepted the zip. On failure the files and the zip
                                        // remain and are picked up again in the next round.
                                        foreach (string file in list)
                                        {
                                            //删除压缩的文件
                                            DeleteFile(file);
                                        }
                                        //删除压缩包
                                        DeleteFile(zipFilePath);
                                    }
                                    //重置集合
                                    list = null;
                                }
                                list = null;
                                files = null;
                            }
                            _log.Info("等待10秒后再上传");
                            await Task.Delay(TimeSpan.FromSeconds(10));
                        }
                        else
                        {
                            //每隔十分钟进行压缩上传
                            _log.Info("等待10分钟后再上传");
                            await Task.Delay(TimeSpan.FromMinutes(10));
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors are logged and the next round follows after 10 seconds.
                        _log.Error("上传失败: " + ex.Message, ex);
                        if (ex.InnerException != null)
                        {
                            _log.Error("上传失败 InnerException： " + ex.InnerException.Message);
                        }
                        await Task.Delay(TimeSpan.FromSeconds(10));
                    }
                }
            });
        }

        /// <summary>
        /// Returns every file in the folder tree, ordered by last write time with the oldest first.
        /// The zip itself sits in the same folder and is listed too, but it is added only if its
        /// path holds an eight-digit run.
        /// </summary>
        private static string[] GetFilesInDirectory(string directoryPath)
        {
            return Directory.GetFiles(directoryPath, "*", SearchOption.AllDirectories)
                .OrderBy(file => File.GetLastWriteTime(file)) // 按修改时间排序
                .ToArray();
        }

        /// <summary>
        /// 上传文件到服务器
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns>上传成功返回true,失败返回false</returns>
        private static async Task<bool> UploadFileAsync(string filePath)
        {
            // Without a cached meeting there are no header values, so the upload is reported as
            // failed without sending a request.
            if (GlobalMeetingInfo.RpcParam == null)
            {
                return false;
            }
            // A new client is made for each call and disposed, along with the content, when the
            // method returns.
            using (var client = new HttpClient())
            {
                using (var content = new MultipartFormDataContent())
                {
                    // 添加文件到内容中
                    content.Add(new StreamContent(File.OpenRead(filePath)), "file", Path.GetFileName(filePath));
                    //设置请求头
                    client.DefaultRequestHeaders.Add("x-session-id", GlobalMeetingInfo.RpcParam.sessionId);
                    client.DefaultRequestHeaders.Add("x-biz-id", GlobalMeetingInfo.RpcParam.XBizId);
                    client.DefaultRequestHeaders.Add("x-biz-ver", "1.9.0004");
                    // 发送 POST 请求
                    var isSuccess = false;
                    // Allows up to three attempts and returns true at the first success status.
                    // Each failed status is followed by a 10-second wait, so three failures take
                    // about 30 seconds before false is returned. Exceptions from PostAsync are not
                    // caught here and reach the loop's catch block.
                    var retryCount = 0;
                    //失败重试兜底
                    while (!isSuccess && retryCount < 3)
                    {
                        var response = await client.PostAsync(url, content);
                        // 检查响应
                        if (response.IsSuccessStatusCode)
                        {
                            _log.Info("上传成功,filePath:" + filePath);
                            isSuccess = true;
                            return true;
                        }
                        else
                        {
                            _log.Error("上传失败,filePath:" + filePath);
                            retryCount++;
                            //每次重试等待10秒
                            await Task.Delay(TimeSpan.FromSeconds(10));
                        }
                    }

                }
            }
            return false;
        }
        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="file"></param>
        public static void DeleteFile(string file)
        {
            // Delete failures are logged and swallowed, so one file that cannot be deleted does
            // not stop the remaining deletions.
            try
            {
                File.Delete(file);
                _log.Info("删除文件成功,filePath:" + file);
            }
            catch (Exception ex)
            {
                _log.Error("删除文件失败,filePath:" + file + ",ex:" + ex.Message, ex);
            }
        }
    }
}
