/*
 * Holds the process-wide meeting state as static members. CacheMeetingInfo fills in the meeting,
 * the local user and the session data from an RpcParam, and it must run before the role checks and
 * the HTTP helpers, because they dereference Meeting and RpcParam. The two HTTP calls derive an
 * http(s) base address from the session's websocket URL and fill CaptionSysConfig and Account when
 * their responses arrive. ApplyLocalCaptionLangConfig then picks caption languages from stored
 * settings, the system culture and that config. Chat messages live in a list keyed by rowid and
 * guarded by ChatLockObject, and GlobalSettings opens LiteDB files on its own.
 */
using lansaTor.Common.Utils;
using lansaTor.Models;
using lansaTor.SubtitleModule;
using log4net;
using Newtonsoft.Json.Bson;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using static lansaTor.Common.Utils.LocalDatabase.Setting;

namespace lansaTor.Controllers
{
    /// <summary>
    /// 会议信息描述
    /// 用于程序运行过程中，保存本地会议，账户与会议的数据
    /// </summary>
    public static class GlobalMeetingInfo
    {
        public const string DefaultDsn = "https://SENTRY_PUBLIC_KEY@sentry-host.example/6";
        /// <summary>
        /// Sent as the X-BIZ-VER header on both HTTP requests below.
        /// </summary>
        public const string XBizVer = "1.9.0009";

        private static readonly ILog Log = LogManager.GetLogger(typeof(GlobalMeetingInfo));
        /// <summary>
        /// Guards ChatMessages. Every read and write of the list after construction goes through
        /// this lock.
        /// </summary>
        private static readonly object ChatLockObject = new object();

        public static RpcParam RpcParam { get; private set; }
        public static bool RtcConnectionStatus { get; private set; }
        public static Meeting Meeting { get; private set; }
        public static String LocalAccountId { get; private set; }
        public static String LocalAttendeeName { get; private set; }
        /// <summary>
        /// The list is sorted by rowid only after a batch add. Single adds append at the end.
        /// </summary>
        private static List<ChatMessage> ChatMessages { get; set; }
        public static List<SubtitleModel> TransResultMessages { get; private set; }
        public static Account Account { get; private set; }
        public static bool FirstItem = true;//自动滚动

        /// <summary>
        /// Guards TransResultMessages while SubtitleController parses results into it.
        /// </summary>
        private static readonly object TransResultLockObject = new object();
        public static bool IsThirdParty = false;
        public static bool IsCreateMeeting = false;

        public static bool IsShowingEndMeetingDialog = false;//标记是否有结束会议的确认框
        public static bool IsShowingSwitchTransDialog = false;//标记是否展示中英文切换确认框
        public static int IsShowFxConnectTips = 0;
        public static int MirrorState { get; set;} = 1;

        public static bool IsShowCaptionTranslate { get; set; } = true;

        public static int CurrentSharingWindowScale = 100;
        public static bool ShowWaitingRoomTips = true;
        public static int CacheLocalAudio = 0;
        public static int gridLayoutSwitch = 0;

        private static bool _isOpenCaption = false;
        public static bool IsOpenCaption
        {
            get { return _isOpenCaption; }
            set
            {
                // Equal values return early, so the setting is written to LocalDatabase only when
                // it changes.
                if (_isOpenCaption == value)
                {
                    return;
                }
                _isOpenCaption = value;
                LocalDatabase.Setting.Write(SettingKey.SHOW_CAPTION, _isOpenCaption);
            }
        }
        public static CaptionLanguageSupport CurrentOriginLang { get; set; }
        public static CaptionLanguageSupport CurrentTranslateLang { get; set; }
        public static CaptionSystemConfig CaptionSysConfig { get; set; }

        public static CaptionLanguageSupport DefaultCaptionLangSupport { get; }
        public static CaptionLanguageSupport NoTranslateLangSupport { get; }
        public static CaptionItemTextSize CaptionTextSize = new CaptionItemTextSize()
        {
            HeadTextSize = 8.25,
            HeadBorderSize = 22,
            CaptionTextSize = 14,
        };

        /// <summary>
        /// The origin and translate languages start at the same default. The no-translate entry
        /// uses the key "none", which ApplyLocalCaptionLangConfig compares against.
        /// </summary>
        static GlobalMeetingInfo()
        {
            ChatMessages = new List<ChatMessage>();
            TransResultMessages = new List<SubtitleModel>();
            CurrentOriginLang = new CaptionLanguageSupport("cn", "中文");
            CurrentTranslateLang = new CaptionLanguageSupport("cn", "中文");
            DefaultCaptionLangSupport = new CaptionLanguageSupport("cn", "中文");
            NoTranslateLangSupport = new CaptionLanguageSupport("none", "不翻译");
        }

        public static void InitCaptionLangSupport()
        {
            // Sends the session id, biz id and client version as request headers. RpcParam must
            // already have been set by CacheMeetingInfo.
            var dic = new Dictionary<string, string>()
            {
                { "X-Session-Id", RpcParam.sessionId },
                { "X-Biz-Id", RtcUrlParam.bizId },
                { "X-BIZ-VER", XBizVer },
            };
            UriBuilder uriBuilder = new UriBuilder(RpcParam.url);
            if (uriBuilder.Scheme == "wss")
            {
                uriBuilder.Scheme = "https";
            }
            else if (uriBuilder.Scheme == "ws")
            {
                uriBuilder.Scheme = "http";
            }
            var baseUrl = $"{uriBuilder.Scheme}://{uriBuilder.Host}:{uriBuilder.Port}";
            // Third-party sessions use the third-party endpoint. A session is third party when
            // CacheMeetingInfo received a non-empty jwtToken.
            string path = IsThirdParty ? "/L1_mtp/third-party/subtitles/sysConfig" : "/L1_mtp/app/subtitles/sysConfig";
            HttpHelper.HttpGetAsync(baseUrl + path, "application/json", dic).ContinueWith(t =>
            {
                Log.Debug($"[CaptionSetting Debug]received caption system configuration");
                try
                {
                    // t.Result rethrows a failed request as an exception, which the catch below
                    // logs at debug level. In that case CaptionSysConfig keeps its previous value.
                    var response = JsonExtends.ToEntity<CaptionSystemConfigResponse>(t.Result);
                    if (response != null)
                    {
                        // The config is accepted only when retcode is "000000" and both biz and
                        // subtitlesSysConfig are non-null. Anything else is logged and ignored.
                        if (response.biz != null && response.biz.subtitlesSysConfig != null && response.retcode.Equals("000000"))
                        {
                            CaptionSysConfig = response.biz.subtitlesSysConfig;
                            if (CaptionSysConfig != null && CaptionSysConfig.translateLang != null)
                            {
                                // Puts the "none" entry first in the translate list. Each success
                                // replaces the whole config object, so the entry goes into a
                                // freshly parsed list every time.
                                CaptionSysConfig.translateLang.Insert(0, NoTranslateLangSupport);
                            }
                            Log.Debug($"[CaptionSetting Debug]fetch caption system configuration success");
                            // Raised only on success and after CaptionSysConfig is assigned, so
                            // listeners can read the new config.
                            InternalEvents.TriggerGetCaptionSysConfigSuccess();
                        }
                        else
                        {
                            Log.Debug($"[CaptionSetting Warning]fetch caption system configuration error,code:{response.retcode} cause:{response.desc}");
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Debug($"[CaptionSetting Warning]fetch caption system configuration error,cause:{ex.Message}");
                }
            });
        }

        public static void UpdateAccountInfo()
        {
            // Third-party sessions skip the account lookup and leave Account unchanged.
            if (IsThirdParty)
            {
                return;
            }
            var dic = new Dictionary<string, string>() { { "X-Session-Id", RpcParam.sessionId }, { "X-Biz-Id", RtcUrlParam.bizId }, { "X-BIZ-VER", XBizVer } };
            UriBuilder uriBuilder = new UriBuilder(RpcParam.url);
            if (uriBuilder.Scheme == "wss")
            {
                uriBuilder.Scheme = "https";
            }
            else if (uriBuilder.Scheme == "ws")
            {
                uriBuilder.Scheme = "http";
            }
            var baseUrl = $"{uriBuilder.Scheme}://{uriBuilder.Host}:{uriBuilder.Port}";
            var task = HttpHelper.HttpGetAsync(baseUrl + "/user/app/user/service/meeting", "application/json", dic);
            Log.Debug($"[AccountInfo Debug]sending request for user account infomation");
            task.ContinueWith(t =>
            {
                Log.Debug($"[AccountInfo Debug]received user account infomation");
                try
                {
                    var response = JsonExtends.ToEntity<ApiResponse<Account>>(t.Result);
                    if (response != null)
                    {
                        // Account is replaced only when retcode is "000000". Failures and
                        // exceptions keep the previous value, which is null until the first
                        // success.
                        if (response.retcode.Equals("000000"))
                        {
                            Account = response.biz;
                        }
                        else
                        {
                            Log.Debug($"[AccountInfo Debug]fetch account infomation failed:retcode:{response.retcode},desc{response.desc}");
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Debug($"[AccountInfo Debug]fetch user account infomation error,cause:{ex.Message}");
                }
            });
        }

        public static void ApplyLocalCaptionLangConfig()
        {
            Log.Debug($"[CaptionSetting Debug]apply local caption language configuration");
            // A stored origin language takes priority. The system language is consulted only when
            // nothing is stored.
            var originLang = LocalDatabase.Setting.Read<string>(SettingKey.CAPTION_ORIGIN_LANG);
            string translateLang;
            if (originLang == null)
            {
                Log.Debug($"[CaptionSetting Debug]origin language configuration is null, using system language");
                // Uses the two-letter culture code, for example "en" on an English system, which
                // is compared with the keys in CaptionSysConfig.lang.
                originLang = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
                bool isSystemLangSupport = false;
                // If the system config has not loaded yet, the system language is applied without
                // checking whether it is supported.
                if (CaptionSysConfig?.lang != null)
                {
                    foreach (var item in CaptionSysConfig.lang)
                    {
                        if (item.key.Equals(originLang))
                        {
                            isSystemLangSupport = true;
                            Log.Debug($"[CaptionSetting Debug]system language is support, using system language");
                            CommandController.SetCaptionOriginLanguageConfig(originLang, false);
                            break;
                        }
                    }
                    if (!isSystemLangSupport)
                    {
                        Log.Debug($"[CaptionSetting Debug]system language not support, using default language");
                        // An unsupported system language falls back to the default key.
                        CommandController.SetCaptionOriginLanguageConfig(DefaultCaptionLangSupport.key, false);
                    }
                }
                else
                {
                    Log.Debug($"[CaptionSetting Debug]language suppor is null,try to using system language");
                    CommandController.SetCaptionOriginLanguageConfig(originLang, false);
                }
            }
            else
            {
                Log.Debug($"[CaptionSetting Debug]origin language configuration is not empty, using configuration language:{originLang}");
                CommandController.SetCaptionOriginLanguageConfig(originLang, false);
            }

            translateLang = LocalDatabase.Setting.Read<string>(SettingKey.CAPTION_TREANSLATE_LANG);
            // With no stored translate language, originLang is used as the translate target.
            if (translateLang == null)
            {
                Log.Debug($"[CaptionSetting Debug]translate language configuration is null, using origin language as translate language");
                translateLang = originLang;
                CommandController.SetCaptionTranslateLanguageConfig(true, originLang, false);
            }
            else
            {
                // The "none" key turns translation off and returns before the final call below,
                // which would enable it.
                if (translateLang.Equals(NoTranslateLangSupport.key))
                {
                    Log.Debug($"[CaptionSetting Debug]translate language configuration is not translate");
                    CommandController.SetCaptionTranslateLanguageConfig(false, null, false);
                    return;
                }
                Log.Debug($"[CaptionSetting Debug]translate language configuration not empty, set configuration language as translate language:{translateLang}");
            }

            // Reached both for a stored key other than "none" and for the null fallback.
            CommandController.SetCaptionTranslateLanguageConfig(true, translateLang, false);
        }

        public static void ApplyLocalCaptionSettingConfig()
        {
            // Read as an object so that a missing setting (null) can be told apart from a stored
            // false. A missing setting means translations are shown.
            var showTranslate = LocalDatabase.Setting.Read<object>(SettingKey.CAPTION_SHOW_TRANSLATE, null);
            if (showTranslate == null)
            {
                IsShowCaptionTranslate = true;
                Log.Debug($"[CaptionSetting Debug]show translate configuration is empty, show translate");
            }
            else
            {
                IsShowCaptionTranslate = (bool)showTranslate;
                Log.Debug($"[CaptionSetting Debug]show translate configuration is not empty, using configuration:{IsShowCaptionTranslate}");
            }
            // Raised in both branches, so listeners learn the resulting state either way.
            InternalEvents.TriggerAllowTranslateShowStateChanged(IsShowCaptionTranslate);
        }

        /// <summary>
        /// A null endRowId means up to the highest rowid stored. An empty list gives an empty
        /// result in that case. Messages with an empty msg are never returned.
        /// </summary>
        public static List<ChatMessage> GetChatMessages(int startRowId, int? endRowId)
        {
            lock (ChatLockObject)
            {
                // With no end given, the upper bound becomes the largest stored rowid. The empty
                // check comes first because Max throws on an empty sequence.
                if (!endRowId.HasValue)
                {
                    if (ChatMessages.Count == 0)
                    {
                        return new List<ChatMessage>();
                    }
                    endRowId = ChatMessages.Max(c => c.rowid);
                }

                // Both bounds are inclusive. For example, with rowids 1 to 5 stored, startRowId 2
                // and a null end give rows 2 to 5, minus any with an empty msg. ToList copies the
                // matches, so callers can use the result outside the lock.
                return ChatMessages
                    .Where(c => c.rowid >= startRowId && c.rowid <= endRowId && !string.IsNullOrEmpty(c.msg))
                    .ToList();
            }
        }

        public static void AddToChatMessages(ChatMessage chatMessage)
        {
            lock (ChatLockObject)
            {
                // A message is skipped only when its rowid is already stored and its own msg is
                // non-empty. An incoming message with an empty msg is appended even if its rowid
                // exists, and no re-sort follows.
                if (!ChatMessages.Any(c => c.rowid == chatMessage.rowid && !string.IsNullOrEmpty(chatMessage.msg)))
                {
                    ChatMessages.Add(chatMessage);
                }
            }
        }

        public static void AddToChatMessages(List<ChatMessage> messages)
        {
            lock (ChatLockObject)
            {
                foreach (var message in messages)
                {
                    // The check runs against the growing list, so duplicates within the same batch
                    // are caught as well.
                    if (!ChatMessages.Any(c => c.rowid == message.rowid && !string.IsNullOrEmpty(message.msg)))
                    {
                        ChatMessages.Add(message);
                    }
                }

                // Sorts the whole list by rowid and replaces it, which also puts entries from
                // earlier single adds in order. OrderBy is stable, so equal rowids keep their
                // insertion order.
                ChatMessages = ChatMessages.OrderBy(c => c.rowid).ToList();
            }
        }

        public static void AddToTransResultMessages(TransResultMessage transResultMessage)
        {
            lock (TransResultLockObject)
            {
                // Parsing and any changes to TransResultMessages happen inside the lock.
                SubtitleController.GetInstance().ParseOneTransResultMessage(transResultMessage, TransResultMessages);
            }
        }

        private static void SetMeeting(Meeting meeting)
        {
            Meeting = meeting;
        }

        internal static void SetRtcConnectionStatus(bool rtcConnectionStatus)
        {
            RtcConnectionStatus = rtcConnectionStatus;
        }

        public static void CacheMeetingInfo(RpcParam param)
        {
            // An existing Meeting object is reused and overwritten field by field, so references
            // held elsewhere see the new values.
            if (Meeting == null)
            {
                Meeting = new Meeting();
            }
            // long.Parse and int.Parse throw FormatException on a non-numeric meetingId or pmi.
            // Fields set before the throw stay changed, and RpcParam, which is assigned last,
            // keeps its old value.
            Meeting.MeetingId = long.Parse(param.meetingId);
            Meeting.MeetingType = (int)MeetingEnum.Online;
            Meeting.Lang = param.lang;
            Meeting.Pmi = int.Parse(param.pmi);
            Meeting.Password = param.password;
            Meeting.JoinUrl = param.joinUrl;
            Meeting.Title = param.topic;
            Meeting.SoundForbid = param.soundForbid;
            Meeting.CameraForbid = param.cameraForbid;
            // The start time is stored as the tick count of the local time.
            Meeting.StartUpTime = DateTime.Now.Ticks;

            // A non-empty jwtToken marks the session as third party. That switches the caption
            // endpoint and skips the account lookup.
            IsThirdParty = !string.IsNullOrEmpty(param.jwtToken);
            LocalAccountId = param.accountId;
            LocalAttendeeName = param.name;

            IsCreateMeeting = param.isCreateMeeting;
            SetMeeting(Meeting);
            RpcParam = param;
        }

        public static bool IsHost()
        {
            // Needs Meeting to be set by CacheMeetingInfo. A local user who is not found among the
            // attendees counts as not a host.
            var attendee = Meeting.GetAttendeeByAccountId(LocalAccountId);
            if (attendee != null && RoleEnumHelper.IsHost(attendee.role))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 当前角色是否为联席主持人
        /// </summary>
        /// <returns></returns>
        public static bool IsLianXiHost()
        {
            // Same lookup as IsHost, so it also needs Meeting to be set and returns false when the
            // local user is not found.
            var attendee = Meeting.GetAttendeeByAccountId(LocalAccountId);
            if (attendee != null && RoleEnumHelper.IsLianXiHost(attendee.role))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 当前角色是否为成员
        /// </summary>
        /// <returns></returns>
        public static bool IsAttendee()
        {
            // Same lookup again, and a missing local attendee returns false.
            var attendee = Meeting.GetAttendeeByAccountId(LocalAccountId);
            if (attendee != null && RoleEnumHelper.IsAttendee(attendee.role))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 是否为主持人角色，主持人角色与联席主持人角色都需要限制的地方，可以使用该方法
        /// </summary>
        /// <returns></returns>
        public static bool IsHostOrCoHost()
        {
            return IsHost() || IsLianXiHost();
        }
    }

    /// <summary>
    /// Record type for a LiteDB collection named GlobalSettings. The two methods below run the same
    /// seeding steps against Globals.db and Account.db.
    /// </summary>
    public class GlobalSettings
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int Age { get; set; }
        public string[] Phones { get; set; }
        public bool IsActive { get; set; }

        public void OpenGlobalSysDB()
        {
            // The using block disposes the database at the end of the method, which closes the
            // file.
            using (var db = new LiteDB.LiteDatabase(@"Globals.db"))
            {
                // New records get ObjectId values as their automatic ids.
                var col = db.GetCollection<GlobalSettings>("GlobalSettings", LiteDB.BsonAutoId.ObjectId);

                var host = new GlobalSettings
                {
                    Name = "John Doe",
                    Phones = new string[] { "8000-0000", "9000-0000" },
                    Age = 39,
                    IsActive = true
                };

                // Creates a unique index on Name, so inserting a second record with an existing
                // Name throws.
                col.EnsureIndex(x => x.Name, true);

                // The seed record is inserted and then renamed through Update. Because the check
                // covers both names, later calls insert nothing.
                if (!col.Exists(x => x.Name == "John Doe" || x.Name == "Joana Doe"))
                {
                    col.Insert(host);

                    host.Name = "Joana Doe";

                    col.Update(host);
                }

                var results = col.Find(x => x.Age > 20);
            }
        }

        public void OpenCurrentAccountDB()
        {
            // Runs the same steps as OpenGlobalSysDB, but against Account.db.
            using (var db = new LiteDB.LiteDatabase(@"Account.db"))
            {
                var col = db.GetCollection<GlobalSettings>("GlobalSettings", LiteDB.BsonAutoId.ObjectId);

                var host = new GlobalSettings
                {
                    Name = "John Doe",
                    Phones = new string[] { "8000-0000", "9000-0000" },
                    Age = 39,
                    IsActive = true
                };

                col.EnsureIndex(x => x.Name, true);

                if (!col.Exists(x => x.Name == "John Doe" || x.Name == "Joana Doe"))
                {
                    col.Insert(host);

                    host.Name = "Joana Doe";

                    col.Update(host);
                }

                var results = col.Find(x => x.Age > 20);
            }
        }
    }
}
