/*
 * Starts or enters an online meeting through one shared controller. Each public entry point first
 * fetches the signed-in account over HTTP using session and business headers, then keeps the
 * account's name and id, then posts a create or join request. When the return code is "000000",
 * fields from the response fill an RtcUrlParam and an RpcParam, the ids go into log4net's thread
 * context, the parameters are cached, and the App is told to connect. On any other code the error
 * is logged and shown in a message box, and the flow stops. setSessionId must be called before
 * either entry point, because every request header carries the session id.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Web;
using lansaTor.Utils;
using Newtonsoft.Json;
using System.Net.WebSockets;
using Newtonsoft.Json.Linq;


using lansaTor.Models;

namespace lansaTor.Controllers
{
    /// <summary>
    /// Lazily created singleton that holds the session, account id and user name across the account
    /// lookup and the meeting call that follows it.
    /// </summary>
    public class TestLancher
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(TestLancher));
        /// <summary>
        /// Stays null until the first GetInstance call.
        /// </summary>
        private static TestLancher instance;
        private const string serverUrl = "https://meeting-test.example";

        /// <summary>
        /// Serializes first-time construction so concurrent callers get a single instance.
        /// </summary>
        private static readonly object lockObject = new object();
        /// <summary>
        /// Sent both as the X-BIZ-VER header and as a query parameter on the websocket URL built
        /// after a successful create or join.
        /// </summary>
        private const string xBizVer = "1.9.0001";
        /// <summary>
        /// Goes into every request header, so it must be set before any meeting call.
        /// </summary>
        private string sessionId { get; set; }
        /// <summary>
        /// Taken from the account lookup's "aid" field and passed on as a string in
        /// RpcParam.accountId.
        /// </summary>
        private long accountId { get; set; }
        /// <summary>
        /// CreateMeeting keeps a caller-supplied name, but JoinMeeting always replaces it with the
        /// account's realName.
        /// </summary>
        private string username { get; set; }


        /// <summary>
        /// Private so that GetInstance is the only way to get an instance.
        /// </summary>
        private TestLancher()
        {
        }

        /// <summary>
        /// Double-checked: the unlocked test skips the lock once the instance exists, and the test
        /// inside the lock stops two threads that both saw null from building two instances.
        /// </summary>
        public static TestLancher GetInstance()
        {
            if (instance == null)
            {
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new TestLancher();
                    }
                }
            }

            return instance;
        }

        public void setSessionId(string _sessionId)
        {
            sessionId = _sessionId;
        }

        public void setUserName(string _username)
        {
            username = _username;
        }

        public void setAccountId(long _accountId)
        {
            accountId = _accountId;
        }

        /// <summary>
        /// Looks up the account, fixes the display name and account id, then creates a meeting with
        /// the given password. It returns early, without creating anything, when the lookup code is
        /// not "000000"; the bool from doCreateMeeting is dropped.
        /// </summary>
        public void CreateMeeting(string _username, string _password)
        {
            string apiUrl = serverUrl + string.Format("/L1_mtp/app/getAccountInfo");

            var headers = new Dictionary<string, string>
                {
                    { "X-Session-Id", sessionId },
                    { "X-Biz-Id", RtcUrlParam.bizId },
                    { "X-BIZ-VER", xBizVer }
                };

            string response = HttpHelper.HttpGet(apiUrl, null, headers);
            _log.Info("GetAccountInfo result:" + response);
            var apiResponse = response.ToEntity<ApiResponse>();
            // Only the "000000" code counts as success; any other code takes the error branch.
            if (apiResponse.retcode == "000000")
            {
                // A null _username falls back to the account's realName, so a caller can override
                // the name shown in the meeting.
                username = _username ?? apiResponse.biz["realName"].Value<string>();
                accountId = apiResponse.biz["aid"].Value<long>();
            }
            else
            {
                // desc may be null; the else branch then shows an empty message instead of passing
                // null.
                var errorMsg = apiResponse.desc;
                _log.Error("Failed to GetAccountInfo，errorMsg:" + errorMsg);
                if (errorMsg != null)
                {
                    MessageBox.Show(errorMsg, "提示", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    MessageBox.Show("", "提示", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                return;
            }
            // Runs only after username and accountId are filled, because the request body and the
            // connection parameters read them.
            doCreateMeeting(_password);
        }

        /// <summary>
        /// Posts a create request and, on success, turns the reply into connection parameters and
        /// hands them to the App. It returns true on success and false after showing the server's
        /// message.
        /// </summary>
        public bool doCreateMeeting(string _password)
        {
            var headers = new Dictionary<string, string>
                {
                    { "X-Session-Id", sessionId },
                    { "X-Biz-Id", RtcUrlParam.bizId },
                    { "X-BIZ-VER", xBizVer }
                };

            // The title is the local time in yyyyMMdd_HHmm form followed by a fixed suffix, so two
            // meetings created in the same minute get the same title.
            DateTime timeTmp = DateTime.Now;
            string timerFormat = "yyyyMMdd_HHmm";
            string strTimeString = timeTmp.ToString(timerFormat);
            string title = strTimeString + "远程会议";
            //创建会议
            var param = new Dictionary<string, object>
                {
                    { "password", _password },
                    { "pd", "common" },
                    { "realName", username },
                    { "roleName", username },
                    { "saveSummary", 1 },
                    { "screenWatermark", 0 },
                    { "switchTranscription", 0 },
                    { "title", title },
                    { "type", 2 },
                    { "via", "TJZS" },
                    { "waitingRoom", true },
                    { "useFxSdk", 1 }
                };
            // Filled only in the success branch; its values are copied into rpcParam below.
            RtcUrlParam rtcUrl = new RtcUrlParam();

            string createApi = serverUrl + "/L1_mtp/app/createMeeting?version=1.4.2&deviceType=8";
            // The body is the dictionary above serialized to JSON, with a timeout argument of 30.
            string result = HttpHelper.HttpPost(createApi, param.ToJson(), "application/json", 30, headers);

            var createResponse = result.ToEntity<ApiResponse>();
            _log.Info("JoinMeeting result:" + createResponse?.retcode);
            // The null-conditional treats an unparseable or empty reply as a failure instead of
            // throwing.
            if (createResponse?.retcode == "000000")
            {
                rtcUrl.url = "wss://" + (string)createResponse.biz["meeting_node_url"] + "?X-BIZ-VER=" + xBizVer;
                rtcUrl.meetingId = (long)createResponse.biz["meetingId"];
                rtcUrl.pmi = (int)createResponse.biz["localPmi"];
                rtcUrl.password = (string)createResponse.biz["password"];
                // The configured "lang" value wins, and "cn" is used when it is absent.
                rtcUrl.lang = ConfigFileUtil.GetValueByKey("lang") ?? "cn";
                rtcUrl.name = username;
                rtcUrl.accountId = accountId;
                rtcUrl.deviceType = DeviceTypeEnum.PelnorioPCLoginUser.GetHashCode();
                rtcUrl.token = (string)createResponse.biz["token"];
                rtcUrl.sid = sessionId;
                App app = (App)Application.Current;
                app.startType = 2;

                RpcParam rpcParam = new RpcParam();
                rpcParam.url = rtcUrl.url;
                // If fxRtcInfo is missing or is not an array, the "as" cast yields null and the
                // list stays null.
                rpcParam.fxRtcInfo = (createResponse.biz["fxRtcInfo"] as JArray)?.ToObject<List<XRtcInfo>>();
                rpcParam.sdkRtcUrl = (string)createResponse.biz["sdkRtcUrl"];
                rpcParam.sdkAppId = (string)createResponse.biz["sdkAppId"];
                rpcParam.name = username;
                rpcParam.token = (string)createResponse.biz["token"];
                rpcParam.lang = rtcUrl.lang;
                // The numeric ids are turned into strings by concatenating them with an empty
                // string, for example meetingId 12345 becomes "12345".
                rpcParam.meetingId = rtcUrl.meetingId + "";
                rpcParam.pmi = rtcUrl.pmi + "";
                rpcParam.password = rtcUrl.password + "";
                rpcParam.joinUrl = (string)createResponse.biz["joinUrl"];
                rpcParam.accountId = rtcUrl.accountId + "";
                rpcParam.sessionId = sessionId;
                // log4net thread context properties, so later log lines on this thread carry the
                // account and meeting ids.
                ThreadContext.Properties["AccountId"] = rpcParam.accountId;
                ThreadContext.Properties["MeetingId"] = rpcParam.meetingId;
                // Caching happens before ConnectXRtc, so the stored meeting details exist by the
                // time the connection starts.
                GlobalMeetingInfo.CacheMeetingInfo(rpcParam);

                GlobalMeetingController meetingController = GlobalMeetingController.instance;
                app.ConnectXRtc(rpcParam, rtcUrl.pmi, rtcUrl.accountId + "", username);
            }
            else
            {
                // createResponse may be null here, so desc is read null-conditionally.
                var errorMsg = createResponse?.desc;
                _log.Error("Failed to JoinMeeting，errorMsg:" + errorMsg);
                if (errorMsg != null)
                {
                    MessageBox.Show(errorMsg, "提示", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    MessageBox.Show("", "提示", MessageBoxButton.OK, MessageBoxImage.Information);
                }

                return false;
            }
            return true;
        }

        /// <summary>
        /// Same account lookup as CreateMeeting, but the display name always comes from realName,
        /// and the value passed in as _pmi is sent as the meetingId of the join request.
        /// </summary>
        public void JoinMeeting(int _pmi, string _password)
        {
            var pmi = _pmi;
            var password = _password;

            string apiUrl = serverUrl + string.Format("/L1_mtp/app/getAccountInfo");

            var headers = new Dictionary<string, string>
                {
                    { "X-Session-Id", sessionId },
                    { "X-Biz-Id", RtcUrlParam.bizId },
                    { "X-BIZ-VER", xBizVer }
                };

            string response = HttpHelper.HttpGet(apiUrl, null, headers);
            _log.Info("GetAccountInfo result:" + response);
            var apiResponse = response.ToEntity<ApiResponse>();
            // Reading retcode directly means a null parse result throws here instead of reaching
            // the error branch.
            if (apiResponse.retcode == "000000")
            {
                username = apiResponse.biz["realName"].Value<string>(); 
                accountId = apiResponse.biz["aid"].Value<long>();
            }
            else {
                var errorMsg = apiResponse.desc;
                _log.Error("Failed to GetAccountInfo，errorMsg:" + errorMsg);
                if (errorMsg != null)
                {
                    MessageBox.Show(errorMsg, "提示", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else {
                    MessageBox.Show("", "提示", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                return;
            }
            // The result of doJoinMeeting is not checked; failures have already been shown to the
            // user.
            doJoinMeeting(pmi,password);
        }

        /// <summary>
        /// Posts a join request with username, meeting number and password, and on success connects
        /// with the ids the server returns.
        /// </summary>
        public bool doJoinMeeting(int meetingId, string password)
        {
            var headers = new Dictionary<string, string>
                {
                    { "X-Session-Id", sessionId },
                    { "X-Biz-Id", RtcUrlParam.bizId },
                    { "X-BIZ-VER", xBizVer }
            };

            //加入会议（创建连接url）
            var param = new Dictionary<string, object>
                {
                    { "username", username },
                    { "meetingId", meetingId },
                    { "password", password }
            };
            RtcUrlParam rtcUrl = new RtcUrlParam();
            string createApi = serverUrl + "/L1_mtp/app/joinMeeting?version=1.4.2&deviceType=8";
            // Same endpoint parameters and timeout as the create request.
            string result = HttpHelper.HttpPost(createApi, param.ToJson(), "application/json", 30, headers);
            var createResponse = result.ToEntity<ApiResponse>();
            _log.Info("JoinMeeting result:" + createResponse?.retcode);
            if (createResponse?.retcode == "000000")
            {
                rtcUrl.url = "wss://" + (string)createResponse.biz["meeting_node_url"] + "?X-BIZ-VER=" + xBizVer;
                // The connection uses the server's connectMeetingId, while pmi takes
                // onShowMeetingId, so these two ids can differ from the number the caller entered.
                rtcUrl.meetingId = (long)createResponse.biz["connectMeetingId"];
                rtcUrl.pmi = (int)createResponse.biz["onShowMeetingId"];
                rtcUrl.password = (string)createResponse.biz["password"];
                rtcUrl.name = username;
                rtcUrl.accountId = accountId;
                rtcUrl.deviceType = DeviceTypeEnum.PelnorioPCLoginUser.GetHashCode();
                rtcUrl.token = (string)createResponse.biz["token"];
                rtcUrl.sid = sessionId;
                App app = (App)Application.Current;
                app.startType = 2;

                RpcParam rpcParam = new RpcParam();
                rpcParam.url = rtcUrl.url;
                rpcParam.fxRtcInfo = (createResponse.biz["fxRtcInfo"] as JArray)?.ToObject<List<XRtcInfo>>();
                rpcParam.sdkRtcUrl = (string)createResponse.biz["sdkRtcUrl"];
                rpcParam.sdkAppId = (string)createResponse.biz["sdkAppId"];
                rpcParam.token = (string)createResponse.biz["token"];
                rpcParam.name = username;
                // rtcUrl.lang is not assigned in this method, so the "cn" fallback covers the case
                // where it is null.
                rpcParam.lang = rtcUrl.lang??"cn";
                rpcParam.meetingId = rtcUrl.meetingId + "";
                rpcParam.pmi = rtcUrl.pmi + "";
                rpcParam.password = rtcUrl.password + "";
                rpcParam.joinUrl = (string)createResponse.biz["joinUrl"];
                rpcParam.accountId = rtcUrl.accountId + "";
                rpcParam.sessionId = sessionId;
                ThreadContext.Properties["AccountId"] = rpcParam.accountId;
                ThreadContext.Properties["MeetingId"] = rpcParam.meetingId;
                GlobalMeetingInfo.CacheMeetingInfo(rpcParam);

                GlobalMeetingController meetingController = GlobalMeetingController.instance;
                // Receives the same rpcParam that was cached just above, along with the display
                // pmi and account id.
                app.ConnectXRtc(rpcParam, rtcUrl.pmi, rtcUrl.accountId + "", username);
            }
            else
            {
                var errorMsg = createResponse?.desc;
                _log.Error("Failed to JoinMeeting，errorMsg:" + errorMsg);
                if (errorMsg != null)
                {
                    MessageBox.Show(errorMsg, "提示", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else {
                    MessageBox.Show("", "提示", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                // Returning false tells a caller of doJoinMeeting that no connection was
                // attempted.
                return false;
            }
            return true;
        }
    }
}
