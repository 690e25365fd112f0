/*
 * Sends analytics events to a remote log collector. A lazily created single instance gathers
 * machine details once into static fields: model family, OS caption, the connected adapter's type
 * and MAC, and the product tag. A network-availability handler keeps the network type current.
 * SendMapEvent queues work on a dedicated pool. That work wraps one event in a header/body
 * message, serializes it to JSON, encrypts it with AesUtil and POSTs it with descriptive HTTP
 * headers. Callers get no result, and upload failures are only logged.
 */
using lansaTor.Controllers;
using lansaTor.IData;
using lansaTor.SystemMonitor;
using lansaTor.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;

namespace lansaTor.IData
{
    public class IDataController
    {
        /// <summary>
        /// Created by GetInstance, where the null check repeated inside lockObject makes concurrent
        /// first callers build only one instance.
        /// </summary>
        private static IDataController instance;
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(IDataController));
        private static readonly QueuedActionPool IDataUploadThreadPool = new QueuedActionPool("IDataUploadThreadPool");
        private static readonly object lockObject = new object();
        private const string Url = "https://logcollector.example/log";
        private const string Appid = "YOUR_APP_ID";

        /// <summary>
        /// Machine details shared by every upload. LoadBaseInfo fills them and queued uploads read
        /// them on pool threads; a detail stays null when its query fails or finds nothing.
        /// </summary>
        private static string _systemFamily;
        private static string _netType;
        private static string _osRelease;
        private static string _mac;
        /// <summary>
        /// Product tag sent in the upload URL; LoadBaseInfo replaces it with "salog" when the app's
        /// StartType is SALOG.
        /// </summary>
        private static string _product = "testsalog";

        /// <summary>
        /// Outside production every event body is also written to the log at Info level.
        /// </summary>
        private static bool _debugModel;


        private IDataController()
        {
            // Runs once for the single instance, so the network handler is attached only once.
            LoadBaseInfo();  // 加载基础信息
        }

        /// <summary>
        /// 初始化操作，直接new是私有化的，这里返回实例
        /// </summary>
        /// <returns></returns>
        public static IDataController GetInstance()
        {
            if (instance == null)
            {
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new IDataController();
                    }
                }
            }
            return instance;
        }

        /// <summary>
        /// Each queued upload reads the flag when it runs, so a change also affects events already
        /// queued but not yet serialized.
        /// </summary>
        public void SetDebugModel(bool debugModel)
        {
            _debugModel = debugModel;
        }

        /// <summary>
        /// 加载系统基础信息
        /// </summary>
        private static void LoadBaseInfo()
        {
            try
            {
                // Subscribed before the queries, so network-type updates still arrive even if a
                // later query throws.
                NetworkChange.NetworkAvailabilityChanged += NetworkAvailabilityChangedHandler;

                // A null result is turned into an exception so the catch below logs which query
                // failed. Fields set before the failure keep their values; later ones stay unset.
                var computerSystem = SystemMonitor.SystemMonitor.QueryComputerSystem() ?? throw new ArgumentNullException("SystemMonitor.SystemMonitor.QueryComputerSystem()");
                // Takes the first result row that has a SystemFamily key; if no row has one, the
                // field stays null.
                _systemFamily = (string)computerSystem.FirstOrDefault(os => os.ContainsKey("SystemFamily"))?["SystemFamily"];
                Log.Debug("_systemFamily:" + _systemFamily);

                var operatingSystem = SystemMonitor.SystemMonitor.QueryOperatingSystem() ?? throw new ArgumentNullException("SystemMonitor.SystemMonitor.QueryOperatingSystem()");
                _osRelease = (string)operatingSystem.FirstOrDefault(os => os.ContainsKey("Caption"))?["Caption"];
                Log.Debug("_osRelease:" + _osRelease);

                var listNetworkAdapter = SystemMonitor.SystemMonitor.QueryNetworkAdapter() ?? throw new ArgumentNullException("SystemMonitor.SystemMonitor.QueryNetworkAdapter()");
                // Picks the first adapter whose NetConnectionStatus reads "2" and stores its type
                // and MAC; if none matches, neither field is set here.
                foreach (var networkAdapter in listNetworkAdapter)
                {
                    if (networkAdapter["NetConnectionStatus"] != null && networkAdapter["NetConnectionStatus"].ToString() == 2.ToString())
                    {
                        _netType = networkAdapter["AdapterType"].ToString();
                        _mac = networkAdapter["MACAddress"].ToString();
                        break;
                    }
                }
                Log.Debug("_mac:" + _mac + ",_netType:" + _netType);

                // 单独打包的salog应用替换上报的产品标识
                var app = (App)System.Windows.Application.Current;
                if (app.StartType == (int)StartTypeEnum.SALOG)
                {
                    _product = "salog";
                }
            }
            catch (Exception ex)
            {
                Log.Error("LoadBaseInfo出错，错误内容: " + ex.Message, ex);
                if (ex.InnerException != null)
                {
                    Log.Error("LoadBaseInfo出错，InnerException： " + ex.InnerException.Message);
                }
            }
        }

        /// <summary>
        /// When the network returns, re-reads the first adapter with status "2" and updates only
        /// _netType, leaving _mac as loaded at start. When the network drops, _netType becomes
        /// null, so later uploads report no network type.
        /// </summary>
        private static void NetworkAvailabilityChangedHandler(object sender, NetworkAvailabilityEventArgs e)
        {
            Log.Info($"Network availability changed: {e.IsAvailable}");
            // 在这里处理网活
            if (e.IsAvailable)
            {
                var listNetworkAdapter = SystemMonitor.SystemMonitor.QueryNetworkAdapter() ?? throw new ArgumentNullException("SystemMonitor.SystemMonitor.QueryNetworkAdapter()");
                foreach (var networkAdapter in listNetworkAdapter)
                {
                    if (networkAdapter["NetConnectionStatus"] != null && networkAdapter["NetConnectionStatus"].ToString() == 2.ToString())
                    {
                        _netType = networkAdapter["AdapterType"].ToString();
                        break;
                    }
                }
            }
            else
            {
                _netType = null;
            }
        }

        /// <summary>
        /// http请求日志
        /// </summary>
        /// <param name="keyEvent"></param>
        /// <param name="map"></param>
        public void SendMapEvent(string keyEvent, Dictionary<string, string> map)
        {
            //开启通道
            IDataUploadThreadPool.QueueWorkItem(async () =>
            {
                // The body runs later on IDataUploadThreadPool, so SendMapEvent returns at once;
                // meeting and platform values are read at send time, not at call time.
                try
                {
                    //构建消息体
                    var platform = Platform.Instance;
                    // The message holds a one-element event array plus a header built from
                    // Platform and the cached machine fields.
                    IDataMsg iDataMsg = new IDataMsg();
                    var arry = new IDataEvent[1];

                    ///构建eventdata
                    IDataEvent dataEvent = new IDataEvent()
                    {
                        dur = 3000,
                        id = keyEvent,
                        mid = GlobalMeetingInfo.Meeting.MeetingId.ToString(),
                        sid = GlobalMeetingInfo.RpcParam != null ? GlobalMeetingInfo.RpcParam.sessionId : "",
                        ts = platform.client_ts,
                        udmap = (map == null ? new Dictionary<string, string>() : map),
                        uid = GlobalMeetingInfo.LocalAccountId.ToString()
                    };

                    // The event carries a fixed dur of 3000 and the session id, or an empty string
                    // when RpcParam is null. A null map becomes an empty udmap.
                    arry[0] = dataEvent;
                    IDataBody body = new IDataBody()
                    {
                        event_ = arry,
                    };

                    IDataHeader header = new IDataHeader()
                    {
                        app_ver = platform.AppVer,
                        appid = Appid,
                        client_ts = platform.client_ts,
                        duid = platform.duid,
                        net_type = _netType,
                        platform = platform.platform,
                        os_release = _osRelease,
                    };
                    iDataMsg.header = header;
                    iDataMsg.body = body;

                    // Serialized once; the same JSON feeds the logs and the encrypted request
                    // body.
                    string msg = JsonConvert.SerializeObject(iDataMsg);
                    Log.Debug("埋点日志上报,msg:" + msg);
                    if (_debugModel)
                    {
                        Log.Info("埋点日志上报(debug),msg:" + msg);
                    }

                    // Only the AES output is sent as the body; the plain JSON appears only in the
                    // logs.
                    string encryptedData = AesUtil.AesEncrypt(msg);

                    // 发送HTTP请求 
                    using (var httpClient = new HttpClient())
                    {
                        // A new HttpClient is made per upload and disposed when the block ends. OS
                        // caption, model and network type are URL-encoded before being added, so
                        // spaces and non-ASCII text travel escaped.
                        httpClient.DefaultRequestHeaders.Add("platform", header.platform);
                        httpClient.DefaultRequestHeaders.Add("app_ver", header.app_ver);
                        httpClient.DefaultRequestHeaders.Add("os_release", WebUtility.UrlEncode(header.os_release));
                        httpClient.DefaultRequestHeaders.Add("model", WebUtility.UrlEncode(_systemFamily));
                        httpClient.DefaultRequestHeaders.Add("net_type", WebUtility.UrlEncode(header.net_type));
                        httpClient.DefaultRequestHeaders.Add("duid", header.duid);
                        httpClient.DefaultRequestHeaders.Add("appid", header.appid);
                        httpClient.DefaultRequestHeaders.Add("client_ts", header.client_ts);
                        httpClient.DefaultRequestHeaders.Add("mac", _mac);
                        httpClient.DefaultRequestHeaders.Add("uuid", GlobalMeetingInfo.LocalAccountId.ToString());
                        // Looks up the local attendee in the current meeting for its tjUserId. If
                        // the lookup returns null, the resulting exception lands in the catch
                        // below and nothing is sent.
                        httpClient.DefaultRequestHeaders.Add("user_id", GlobalMeetingInfo.Meeting.GetAttendeeByAccountId(GlobalMeetingInfo.LocalAccountId).tjUserId);

                        // size is the ciphertext length in whole KiB by integer division: 2500
                        // characters gives 2, and anything under 1024 gives 0.
                        var logUrl = "https://logcollector.example/log" + "?&product=" + _product + "&appid=" + header.appid + "&platform=" + header.platform + "&source=daas" + "&pv=1.2" + "&size=" + (encryptedData.Length / 1024);
                        HttpContent content = new StringContent(encryptedData);
                        var execute = await httpClient.PostAsync(logUrl, content);
                        var responseStr = await execute.Content.ReadAsStringAsync();
                        Log.Info("idata日志上传地址:" + logUrl);
                        Log.Debug("idata日志上传参数,msg:" + msg);
                        Log.Info("idata日志上传结果:" + responseStr);
                        // Only HTTP 200 counts as success; any other status, including other 2xx
                        // codes, is logged as a warning and not retried.
                        if (execute.StatusCode == HttpStatusCode.OK)
                        {
                            Log.Info("idata日志上传成功");
                        }
                        else
                        {
                            Log.Warn("idata日志上传失败");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions from building, encrypting or sending end here and never reach the
                    // caller.
                    Log.Error("日志上报出错，错误内容: " + ex.Message, ex);
                    if (ex.InnerException != null)
                    {
                        Log.Error("日志上报出错，InnerException： " + ex.InnerException.Message);
                    }
                }
            }, true);


        }
    }
}
