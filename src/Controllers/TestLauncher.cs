/*
 * Drives a test login flow against a meeting server: a single shared instance holds the session
 * id, account id and user name, fetches account details over HTTP, then creates or joins a meeting
 * and hands the resulting connection parameters to the login window. CreateMeeting and JoinMeeting
 * first call getAccountInfo to fill Username and AccountId, then call DoCreateMeeting or
 * DoJoinMeeting, which post to the server and build an RtcUrlParam and an RpcParam from the reply.
 * Callers that invoke the Do methods directly rely on the setters having stored the session,
 * account and name beforehand. Server errors are logged and shown in a warning box instead of
 * being thrown.
 */
using lansaTor.Common.Utils;
using lansaTor.Models;
using lansaTor.TestLoginModule;
using lansaTor.Utils;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Windows;

namespace lansaTor.Controllers
{
    /// <summary>
    /// Only one instance is ever created, through GetInstance, so the stored session, account and
    /// name are shared by every caller.
    /// </summary>
    public class TestLauncher
    {
        /// <summary>
        /// Private so that GetInstance is the only way to obtain the shared object.
        /// </summary>
        private TestLauncher() { }

        public static TestLauncher GetInstance()
        {
            // Double-checked locking: the outer null test skips the lock once the instance exists,
            // and the inner test under LockObject stops two threads that both saw null from each
            // creating an instance.
            if (_instance == null)
            {
                lock (LockObject)
                {
                    if (_instance == null)
                    {
                        _instance = new TestLauncher();
                    }
                }
            }

            return _instance;
        }

        /// <summary>
        /// Stores the value sent as X-Session-Id by every request in this class and copied into
        /// RpcParam.sessionId, so it must be set before any meeting call.
        /// </summary>
        public void SetSessionId(string sessionId)
        {
            SessionId = sessionId;
        }

        public void SetUserName(string username)
        {
            Username = username;
        }

        public void SetAccountId(long accountId)
        {
            AccountId = accountId;
        }

        /// <summary>
        /// Fetches account details, then creates a meeting. A non-null username argument is kept as
        /// the display name, and only a null one is replaced by the server's realName. AccountId is
        /// replaced by the server's aid on success. On any other retcode the server's desc is
        /// logged and shown, and no meeting is created.
        /// </summary>
        public void CreateMeeting(string username, string password)
        {
            string getAccountInfoUrl = $"{ServerUrl}/L1_mtp/app/getAccountInfo";
            // The session id is read from this instance, so SetSessionId must run before this
            // request.
            Dictionary<string, string> headerMap = new Dictionary<string, string>()
            {
                {"X-Session-Id", SessionId },
                {"X-Biz-Id", RtcUrlParam.bizId},
                {"X-BIZ-VER", XBizVer},
            };

            string accountInfoRes = HttpHelper.HttpGet(getAccountInfoUrl, null, headerMap);
            Log.Info("GetAccountInfo result:" + accountInfoRes);

            ApiResponse accountInfoResponse = accountInfoRes.ToEntity<ApiResponse>();
            // "000000" is the only code treated as success; every other code takes the failure
            // branch.
            if (accountInfoResponse.retcode == "000000")
            {
                Username = username ?? accountInfoResponse.biz["realName"].Value<string>();
                AccountId = accountInfoResponse.biz["aid"].Value<long>();
            }
            else
            {
                //提示错误信息 
                string errorMsg = accountInfoResponse.desc;
                Log.Error("Failed to GetAccountInfo，errorMsg:" + errorMsg);
                // desc may be null, so an empty message is shown instead.
                MessageBox.Show(errorMsg ?? "", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            //创会
            DoCreateMeeting(password);
        }

        /// <summary>
        /// Posts a create request using the stored Username, SessionId and AccountId. On success it
        /// builds the connection parameters, caches them, passes them to the login window and, when
        /// enabled, starts the log upload loop. Returns true on success and false after showing the
        /// server error. The password argument is only sent; the password used afterwards is the
        /// one in the reply.
        /// </summary>
        public bool DoCreateMeeting(string password)
        {
            //创会
            Dictionary<string, string> headerMap = new Dictionary<string, string>()
            {
                {"X-Session-Id", SessionId },
                {"X-Biz-Id", RtcUrlParam.bizId},
                {"X-BIZ-VER", XBizVer},
            };

            //创会dto
            string title = DateTime.Now.ToString("yyyyMMdd_HHmm") + "远程会议";
            // Request body for creation: Username fills both realName and roleName, and the title
            // is the local time to the minute followed by a fixed suffix.
            Dictionary<string, object> createParam = new Dictionary<string, object>()
            {
                { "password", password},
                { "pd", "common"},
                { "realName", Username},
                { "roleName", Username},
                { "saveSummary", 1},
                { "screenWatermark", 0},
                { "switchTranscription", 0},
                { "title", title},
                { "type", 2},
                { "via","TJZS" },
                { "waitingRoom", true},
                { "useFxSdk", 1}
            };

            //dto 
            var rtcUrlParam = new RtcUrlParam();
            // 创会
            string createResultUrl = $"{ServerUrl}/L1_mtp/app/createMeeting?version=1.4.2&deviceType=8";
            var createMeetingRes = HttpHelper.HttpPost(createResultUrl, createParam.ToJson(), "application/json", 30, headerMap);

            // Only the length of the reply is logged here, whereas the account info reply is
            // logged in full.
            Log.Info("CreateMeeting result received, length:" + (createMeetingRes?.Length ?? 0));

            // 创会
            ApiResponse createMeetgingResponse = createMeetingRes.ToEntity<ApiResponse>();
            // The null-conditional check sends an empty or unparsable reply down the failure
            // branch, where desc is also read null-safely.
            if (createMeetgingResponse?.retcode == "000000")
            {
                rtcUrlParam.url = $"wss://{(string)createMeetgingResponse.biz["meeting_node_url"]}?X-BIZ-VER=1.9.0004";
                rtcUrlParam.meetingId = (long)createMeetgingResponse.biz["meetingId"];
                // localPmi is the meeting number users see, kept apart from meetingId; both are
                // turned into strings for RpcParam.
                rtcUrlParam.pmi = (int)createMeetgingResponse.biz["localPmi"];
                rtcUrlParam.password = (string)createMeetgingResponse.biz["password"];
                // The language comes from the config key lang and falls back to cn when that
                // lookup yields null.
                rtcUrlParam.lang = ConfigFileUtil.GetValueByKey("lang") ?? "cn";
                rtcUrlParam.name = Username;
                rtcUrlParam.accountId = AccountId;
                rtcUrlParam.deviceType = (int)DeviceTypeEnum.PelnorioPCLoginUser;
                rtcUrlParam.token = (string)createMeetgingResponse.biz["token"];
                rtcUrlParam.sid = SessionId;

                // 封装RpcParam
                var rpcParam = new RpcParam
                {
                    url = rtcUrlParam.url,
                    fxRtcInfo = createMeetgingResponse.biz["fxRtcInfo"] is JArray array ? array.ToObject<List<XRtcInfo>>() : null,
                    sdkRtcUrl = (string)createMeetgingResponse.biz["sdkRtcUrl"],
                    sdkAppId = (string)createMeetgingResponse.biz["sdkAppId"],
                    name = Username,
                    token = (string)createMeetgingResponse.biz["token"],
                    lang = rtcUrlParam.lang,
                    meetingId = rtcUrlParam.meetingId.ToString(),
                    pmi = rtcUrlParam.pmi.ToString(),
                    password = rtcUrlParam.password,
                    joinUrl = (string)createMeetgingResponse.biz["joinUrl"],
                    accountId = rtcUrlParam.accountId.ToString(),
                    sessionId = SessionId,
                    XBizId = "tjzs",
                    fxUrl = createMeetgingResponse.biz["fxUrl"] is JArray array1 ? array1.ToObject<List<string>>() : null,
                    cameraForbid = true,
                    soundForbid = true

                };

                //将accpuntId和meetingId放入ThreadContext中供log4net打印
                log4net.ThreadContext.Properties["AccountId"] = rpcParam.accountId;
                // log4net thread context properties belong to the current thread, so only log
                // lines written from this thread carry these two values.
                log4net.ThreadContext.Properties["MeetingId"] = rpcParam.meetingId;
                //缓存会议信息（日志上传地址取自缓存的 RpcParam）
                GlobalMeetingInfo.CacheMeetingInfo(rpcParam);
                //交给测试登录回调：App.OnStartup 设置启动方式、缓存会议信息并进入房间
                LoginWindow.Instance().Login(rpcParam);
                //启动日志上传任务
                if (App.IsNeedUploadLog)
                {
                    string uploadLogsPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\lansaTor\\uploadLogs";
                    // This must run after CacheMeetingInfo, because StartUploadLogTask builds its
                    // upload address from the cached RpcParam url.
                    UploadLogController.StartUploadLogTask(uploadLogsPath);
                }

            }
            else
            {
                //提示错误信息 
                string errorMsg = createMeetgingResponse?.desc;
                Log.Error("Failed to JoinMeeting，errorMsg:" + errorMsg);
                MessageBox.Show(errorMsg ?? "", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                // Failure returns before any meeting state is cached or handed to the login
                // window.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Uses the same account lookup as CreateMeeting, but Username is always overwritten with
        /// the server's realName. The pmi argument is passed to DoJoinMeeting as its meetingId.
        /// </summary>
        public void JoinMeeting(int pmi, string password)
        {
            string getAccountInfoUrl = $"{ServerUrl}/L1_mtp/app/getAccountInfo";
            Dictionary<string, string> headerMap = new Dictionary<string, string>()
            {
                {"X-Session-Id", SessionId },
                {"X-Biz-Id", RtcUrlParam.bizId},
                {"X-BIZ-VER", XBizVer},
            };

            string accountInfoRes = HttpHelper.HttpGet(getAccountInfoUrl, null, headerMap);
            Log.Info("GetAccountInfo result:" + accountInfoRes);

            ApiResponse accountInfoResponse = accountInfoRes.ToEntity<ApiResponse>();
            if (accountInfoResponse.retcode == "000000")
            {
                Username = accountInfoResponse.biz["realName"].Value<string>();
                AccountId = accountInfoResponse.biz["aid"].Value<long>();
            }
            else
            {
                //提示错误信息 
                string errorMsg = accountInfoResponse.desc;
                Log.Error("Failed to GetAccountInfo，errorMsg:" + errorMsg);
                MessageBox.Show(errorMsg ?? "", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            //加会
            DoJoinMeeting(pmi, password);
        }


        /// <summary>
        /// Posts a join request with the stored Username and the given number and password. On
        /// success it builds RtcUrlParam and RpcParam from the reply and passes them to the login
        /// window. Unlike DoCreateMeeting, it calls neither GlobalMeetingInfo.CacheMeetingInfo nor
        /// the log upload task. Returns false after showing the server error.
        /// </summary>
        public bool DoJoinMeeting(int meetingId, string password)
        {
            //加会
            Dictionary<string, string> headerMap = new Dictionary<string, string>()
            {
                {"X-Session-Id", SessionId },
                {"X-Biz-Id", RtcUrlParam.bizId},
                {"X-BIZ-VER", XBizVer},
            };

            //加会dto 
            Dictionary<string, object> joinParam = new Dictionary<string, object>()
            {
                { "username", Username},
                { "meetingId", meetingId},
                { "password", password},
            };
            //加会dto 
            var rtcUrlParam = new RtcUrlParam();

            //加会
            string joinUrl = $"{ServerUrl}/L1_mtp/app/joinMeeting?version=1.4.2&deviceType=8";
            var joinRes = HttpHelper.HttpPost(joinUrl, joinParam.ToJson(), "application/json", 30, headerMap);

            Log.Info("JoinMeeting result received, length:" + (joinRes?.Length ?? 0));

            //加会
            ApiResponse joinRresponse = joinRes.ToEntity<ApiResponse>();
            if (joinRresponse?.retcode == "000000")
            {
                // 封装RtcUrlParam
                rtcUrlParam.url = $"wss://{(string)joinRresponse.biz["meeting_node_url"]}?X-BIZ-VER=1.9.0004";
                // Both ids come from the reply: connectMeetingId becomes the internal meetingId
                // and onShowMeetingId the displayed pmi, so the number the user typed is not
                // reused.
                rtcUrlParam.meetingId = (long)joinRresponse.biz["connectMeetingId"];
                rtcUrlParam.pmi = (int)joinRresponse.biz["onShowMeetingId"];
                rtcUrlParam.password = (string)joinRresponse.biz["password"];
                rtcUrlParam.name = Username;
                rtcUrlParam.accountId = AccountId;
                rtcUrlParam.deviceType = (int)DeviceTypeEnum.PelnorioPCLoginUser;
                rtcUrlParam.token = (string)joinRresponse.biz["token"];
                rtcUrlParam.sid = SessionId;

                // 封装RpcParam
                var rpcParam = new RpcParam
                {
                    url = rtcUrlParam.url,
                    fxRtcInfo = joinRresponse.biz["fxRtcInfo"] is JArray array ? array.ToObject<List<XRtcInfo>>() : null,
                    sdkRtcUrl = (string)joinRresponse.biz["sdkRtcUrl"],
                    sdkAppId = (string)joinRresponse.biz["sdkAppId"],
                    token = (string)joinRresponse.biz["token"],
                    name = Username,
                    lang = rtcUrlParam.lang ?? "cn",
                    meetingId = rtcUrlParam.meetingId.ToString(),
                    pmi = rtcUrlParam.pmi.ToString(),
                    password = rtcUrlParam.password,
                    joinUrl = (string)joinRresponse.biz["joinUrl"],
                    accountId = rtcUrlParam.accountId.ToString(),
                    sessionId = SessionId,
                    XBizId = "tjzs",
                    fxUrl = joinRresponse.biz["fxUrl"] is JArray array1 ? array1.ToObject<List<string>>() : null,
                    cameraForbid = true,
                    soundForbid = true

                };
                //将accpuntId和meetingId放入ThreadContext中供log4net打印
                log4net.ThreadContext.Properties["AccountId"] = rpcParam.accountId;
                log4net.ThreadContext.Properties["MeetingId"] = rpcParam.meetingId;
                //交给测试登录回调：App.OnStartup 设置启动方式、缓存会议信息并进入房间
                LoginWindow.Instance().Login(rpcParam);

            }
            else
            {
                //提示错误信息 
                string errorMsg = joinRresponse?.desc;
                Log.Error("Failed to JoinMeeting，errorMsg:" + errorMsg);
                MessageBox.Show(errorMsg ?? "", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            return true;
        }

        /// <summary>
        /// One static logger serves all calls, so it exists before the instance does.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(TestLauncher));

        /// <summary>
        /// Written only inside the lock in GetInstance.
        /// </summary>
        private static TestLauncher _instance;

        private static readonly object LockObject = new object();
        // The config file's testServerUrl (e.g. the meeting-server stand-in) wins over the default server.
        private static string ServerUrl => ConfigFileUtil.GetValueByKey("testServerUrl") ?? "https://conf-stage.example";
        /// <summary>
        /// Sent in the X-BIZ-VER header; the websocket URLs append the same value as a literal.
        /// </summary>
        private const string XBizVer = "1.9.0004";
        /// <summary>
        /// Set only through SetSessionId, then read into request headers and RpcParam.
        /// </summary>
        private string SessionId { get; set; }
        private long AccountId { get; set; }
        /// <summary>
        /// Set by SetUserName or by the account lookup, and sent as the display name in both create
        /// and join requests.
        /// </summary>
        private string Username { get; set; }

    }

}
