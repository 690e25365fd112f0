/*
 * Declares the enums and structs that mirror a native library's data types, so values can cross
 * the managed/native boundary with the same numbers and memory layout. Enums carry explicit
 * numbers wherever the native side expects fixed codes. Structs use C#'s default sequential
 * layout, so field order, field types and MarshalAs attributes together fix the native layout.
 * Strings marshal as UTF-16 pointers where LPWStr is given and as ANSI pointers otherwise. Bools
 * take one byte with I1 and four bytes without it. No methods are declared; these types only carry
 * data.
 */
namespace lansaTor.XrtcWrapper;
/// <summary>
/// The reason passed to the exit-room callback. The numbers are those of the stand-in library
/// (stubs/XrtcWrapper), which reports SELF_EXIT (0) when the local user leaves.
/// </summary>
public enum XRTCExitReason
{
    SELF_EXIT = 0,
    /// <summary>
    /// The four reasons run 0 to 3 with no gaps; a number outside that range still casts to the
    /// enum and prints as its digits.
    /// </summary>
    BE_KICKED = 1,
    ROOM_DISBANDED = 2,
    REPEAT_LOGIN = 3
}
/// <summary>
/// Every member except ERR_NULL is negative, so an error code is a negative int. A code that
/// matches no member still casts without error; Enum.IsDefined then returns false and ToString
/// returns the plain number. Declaration order does not follow numeric order, so related numbers
/// must be looked up by value, not by position.
/// </summary>
public enum XRTCLiteAVError
{
    /// <summary>
    /// As the zero member, this is the value of default(XRTCLiteAVError) and of any uninitialised
    /// field of this type.
    /// </summary>
    ERR_NULL = 0,
    ERR_UNPROCESSED_SERVER_ERROR = -1001,
    ERR_ROOM_ENTER_FAIL = -3301,
    ERR_ENTER_ROOM_PARAM_NULL = -3316,
    ERR_SDK_APPID_INVALID = -3317,
    ERR_ROOM_ID_INVALID = -3318,
    ERR_USER_ID_INVALID = -3319,
    ERR_USER_SIG_INVALID = -3320,
    ERR_SERVER_ADDRESS_INVALID = -3001,
    ERR_ROOM_REQUEST_ENTER_ROOM_TIMEOUT = -3308,
    /// <summary>
    /// This -100013 belongs to the -100000 to -100018 run declared further down; that run skips
    /// -100013 because the value is declared here.
    /// </summary>
    ERR_SERVER_INFO_SERVICE_SUSPENDED = -100013,
    ERR_RQU_ROOM_CONFIG = -3391,
    ERR_RQU_DIS_SERVER = -3392,
    ERR_ENTER_ROOM_EXTRA_INVALID = -3393,
    ERR_NO_ADVANCE_PERMISSION_CREATE_ROOM = -3294,
    ERR_NO_ADVANCE_PERMISSION_ENTER_ROOM = -3295,
    ERR_RESOLVE_DNS_FAIL = -3296,
    ERR_NO_PUBLISH_PERMISSION = -3401,
    ERR_NO_PUBLISH_AUDIO_ADVANCE_PERMISSION = -3410,
    ERR_NO_PUBLISH_VIDEO_ADVANCE_PERMISSION = -3411,
    ERR_NO_PUBLISH_SCREEN_ADVANCE_PERMISSION = -3412,
    ERR_NO_SUBSCRIBE_AUDIO_ADVANCE_PERMISSION = -3420,
    ERR_NO_SUBSCRIBE_VIDEO_ADVANCE_PERMISSION = -3421,
    ERR_NO_SUBSCRIBE_SCREEN_ADVANCE_PERMISSION = -3422,
    ERR_ROOM_REQUEST_QUIT_ROOM_TIMEOUT = -3325,
    ERR_CAMERA_START_FAIL = -1301,
    ERR_CAMERA_NOT_AUTHORIZED = -1314,
    ERR_CAMERA_SET_PARAM_FAIL = -1315,
    ERR_CAMERA_OCCUPY = -1316,
    ERR_CAMERA_SWITCH_FAST_FAIL = -1381,
    ERR_CAMERA_DISCONNECTED = -1382,
    ERR_CAMERA_DISABLED = -1383,
    ERR_CAMERA_SWITCH_FAIL = -1384,
    ERR_CAMERA_NOT_FOUND = -1385,
    ERR_MIC_START_FAIL = -1302,
    ERR_MIC_NOT_AUTHORIZED = -1317,
    ERR_MIC_SET_PARAM_FAIL = -1318,
    ERR_MIC_OCCUPY = -1319,
    ERR_MIC_STOP_FAIL = -1320,
    ERR_SPEAKER_START_FAIL = -1321,
    ERR_SPEAKER_SET_PARAM_FAIL = -1322,
    ERR_SPEAKER_STOP_FAIL = -1323,
    ERR_MIC_SWITCH_FAIL = -1324,
    ERR_MIC_NOT_FOUND = -1325,
    ERR_SPEAKER_SWITCH_FAIL = -1326,
    ERR_SPEAKER_NOT_FOUND = -1327,
    ERR_SPEAKER_MUTED = -1328,
    ERR_SCREEN_CAPTURE_START_FAIL = -1308,
    ERR_SCREEN_CAPTURE_UNSURPORT = -1309,
    /// <summary>
    /// The -102xxx codes are split over three places: these two, the run starting at
    /// ERR_SERVER_CENTER_CONN_ROOM_NOT_SUPPORT, and the run starting at
    /// ERR_SERVER_CENTER_SYSTEM_ERROR. A search for one of these numbers has to cover all three.
    /// </summary>
    ERR_SERVER_CENTER_NO_PRIVILEDGE_PUSH_SUB_VIDEO = -102015,
    ERR_SERVER_CENTER_ANOTHER_USER_PUSH_SUB_VIDEO = -102016,
    ERR_SCREEN_CAPTURE_STOPPED = -7001,
    ERR_LOCAL_CAMERA_VIDEO_RENDER_OPERATION_FAILED = -1500,
    ERR_VIDEO_ENCODE_FAIL = -1303,
    ERR_UNSUPPORTED_RESOLUTION = -1305,
    ERR_AUDIO_ENCODE_FAIL = -1304,
    ERR_UNSUPPORTED_SAMPLERATE = -1306,
    ERR_PIXEL_FORMAT_UNSUPPORTED = -1337,
    ERR_BUFFER_TYPE_UNSUPPORTED = -1338,
    ERR_PUBLISH_CDN_STREAM_REQUEST_TIME_OUT = -3321,
    ERR_CLOUD_MIX_TRANSCODING_REQUEST_TIME_OUT = -3322,
    ERR_PUBLISH_CDN_STREAM_SERVER_FAILED = -3323,
    ERR_CLOUD_MIX_TRANSCODING_SERVER_FAILED = -3324,
    ERR_ROOM_REQUEST_START_PUBLISHING_TIMEOUT = -3333,
    ERR_ROOM_REQUEST_START_PUBLISHING_ERROR = -3334,
    ERR_ROOM_REQUEST_STOP_PUBLISHING_TIMEOUT = -3335,
    ERR_ROOM_REQUEST_STOP_PUBLISHING_ERROR = -3336,
    ERR_ROOM_REQUEST_CONN_ROOM_TIMEOUT = -3326,
    ERR_ROOM_REQUEST_DISCONN_ROOM_TIMEOUT = -3327,
    ERR_ROOM_REQUEST_CONN_ROOM_INVALID_PARAM = -3328,
    ERR_CONNECT_OTHER_ROOM_AS_AUDIENCE = -3330,
    ERR_SERVER_CENTER_CONN_ROOM_NOT_SUPPORT = -102031,
    ERR_SERVER_CENTER_CONN_ROOM_REACH_MAX_NUM = -102032,
    ERR_SERVER_CENTER_CONN_ROOM_REACH_MAX_RETRY_TIMES = -102033,
    ERR_SERVER_CENTER_CONN_ROOM_REQ_TIMEOUT = -102034,
    ERR_SERVER_CENTER_CONN_ROOM_REQ = -102035,
    ERR_SERVER_CENTER_CONN_ROOM_NO_SIG = -102036,
    ERR_SERVER_CENTER_CONN_ROOM_DECRYPT_SIG = -102037,
    ERR_SERVER_CENTER_CONN_ROOM_NO_KEY = -102038,
    ERR_SERVER_CENTER_CONN_ROOM_PARSE_SIG = -102039,
    ERR_SERVER_CENTER_CONN_ROOM_INVALID_SIG_TIME = -102040,
    ERR_SERVER_CENTER_CONN_ROOM_SIG_GROUPID = -102041,
    ERR_SERVER_CENTER_CONN_ROOM_NOT_CONNED = -102042,
    ERR_SERVER_CENTER_CONN_ROOM_USER_NOT_CONNED = -102043,
    ERR_SERVER_CENTER_CONN_ROOM_FAILED = -102044,
    ERR_SERVER_CENTER_CONN_ROOM_CANCEL_FAILED = -102045,
    ERR_SERVER_CENTER_CONN_ROOM_CONNED_ROOM_NOT_EXIST = -102046,
    ERR_SERVER_CENTER_CONN_ROOM_CONNED_REACH_MAX_ROOM = -102047,
    ERR_SERVER_CENTER_CONN_ROOM_CONNED_USER_NOT_EXIST = -102048,
    ERR_SERVER_CENTER_CONN_ROOM_CONNED_USER_DELETED = -102049,
    ERR_SERVER_CENTER_CONN_ROOM_CONNED_USER_FULL = -102050,
    ERR_SERVER_CENTER_CONN_ROOM_INVALID_SEQ = -102051,
    ERR_RTMP_PUSH_NET_DISCONNECT = -1307,
    ERR_RTMP_PUSH_INVALID_ADDRESS = -1313,
    ERR_RTMP_PUSH_NET_ALLADDRESS_FAIL = -1414,
    ERR_RTMP_PUSH_NO_NETWORK = -1415,
    ERR_RTMP_PUSH_SERVER_REFUSE = -1416,
    ERR_PLAY_LIVE_STREAM_NET_DISCONNECT = -2301,
    ERR_GET_RTMP_ACC_URL_FAIL = -2302,
    ERR_FILE_NOT_FOUND = -2303,
    ERR_HEVC_DECODE_FAIL = -2304,
    ERR_VOD_DECRYPT_FAIL = -2305,
    ERR_GET_VODFILE_MEDIAINFO_FAIL = -2306,
    ERR_PLAY_LIVE_STREAM_SWITCH_FAIL = -2307,
    ERR_PLAY_LIVE_STREAM_SERVER_REFUSE = -2308,
    ERR_RTMP_ACC_FETCH_STREAM_FAIL = -2309,
    ERR_ROOM_HEARTBEAT_FAIL = -3302,
    ERR_ROOM_REQUEST_IP_FAIL = -3303,
    ERR_ROOM_CONNECT_FAIL = -3304,
    ERR_ROOM_REQUEST_AVSEAT_FAIL = -3305,
    ERR_ROOM_REQUEST_TOKEN_HTTPS_TIMEOUT = -3306,
    ERR_ROOM_REQUEST_IP_TIMEOUT = -3307,
    ERR_ROOM_REQUEST_VIDEO_FLAG_TIMEOUT = -3309,
    ERR_ROOM_REQUEST_VIDEO_DATA_ROOM_TIMEOUT = -3310,
    ERR_ROOM_REQUEST_CHANGE_ABILITY_TIMEOUT = -3311,
    ERR_ROOM_REQUEST_STATUS_REPORT_TIMEOUT = -3312,
    ERR_ROOM_REQUEST_CLOSE_VIDEO_TIMEOUT = -3313,
    ERR_ROOM_REQUEST_SET_RECEIVE_TIMEOUT = -3314,
    ERR_ROOM_REQUEST_TOKEN_INVALID_PARAMETER = -3315,
    ERR_ROOM_REQUEST_AES_TOKEN_RETURN_ERROR = -3329,
    ERR_ACCIP_LIST_EMPTY = -3331,
    ERR_ROOM_REQUEST_SEND_JSON_CMD_TIMEOUT = -3332,
    ERR_SERVER_INFO_UNPACKING_ERROR = -100000,
    ERR_SERVER_INFO_TOKEN_ERROR = -100001,
    ERR_SERVER_INFO_ALLOCATE_ACCESS_FAILED = -100002,
    ERR_SERVER_INFO_GENERATE_SIGN_FAILED = -100003,
    ERR_SERVER_INFO_TOKEN_TIMEOUT = -100004,
    ERR_SERVER_INFO_INVALID_COMMAND = -100005,
    ERR_SERVER_INFO_PRIVILEGE_FLAG_ERROR = -100006,
    ERR_SERVER_INFO_GENERATE_KEN_ERROR = -100007,
    ERR_SERVER_INFO_GENERATE_TOKEN_ERROR = -100008,
    ERR_SERVER_INFO_DATABASE = -100009,
    ERR_SERVER_INFO_BAD_ROOMID = -100010,
    ERR_SERVER_INFO_BAD_SCENE_OR_ROLE = -100011,
    ERR_SERVER_INFO_ROOMID_EXCHANGE_FAILED = -100012,
    ERR_SERVER_INFO_STRGROUP_HAS_INVALID_CHARS = -100014,
    ERR_SERVER_INFO_LACK_SDKAPPID = -100015,
    ERR_SERVER_INFO_INVALID = -100016,
    ERR_SERVER_INFO_ECDH_GET_KEY = -100017,
    ERR_SERVER_INFO_ECDH_GET_TINYID = -100018,
    ERR_SERVER_ACC_TOKEN_TIMEOUT = -101000,
    ERR_SERVER_ACC_SIGN_ERROR = -101001,
    ERR_SERVER_ACC_SIGN_TIMEOUT = -101002,
    ERR_SERVER_ACC_ROOM_NOT_EXIST = -101003,
    ERR_SERVER_ACC_ROOMID = -101004,
    ERR_SERVER_ACC_LOCATIONID = -101005,
    ERR_SERVER_ACC_TOKEN_EORROR = -101006,
    ERR_SERVER_CENTER_SYSTEM_ERROR = -102000,
    ERR_SERVER_CENTER_INVALID_ROOMID = -102001,
    ERR_SERVER_CENTER_CREATE_ROOM_FAILED = -102002,
    ERR_SERVER_CENTER_SIGN_ERROR = -102003,
    ERR_SERVER_CENTER_SIGN_TIMEOUT = -102004,
    ERR_SERVER_CENTER_ROOM_NOT_EXIST = -102005,
    ERR_SERVER_CENTER_ADD_USER_FAILED = -102006,
    ERR_SERVER_CENTER_FIND_USER_FAILED = -102007,
    ERR_SERVER_CENTER_SWITCH_TERMINATION_FREQUENTLY = -102008,
    ERR_SERVER_CENTER_LOCATION_NOT_EXIST = -102009,
    ERR_SERVER_CENTER_NO_PRIVILEDGE_CREATE_ROOM = -102010,
    ERR_SERVER_CENTER_NO_PRIVILEDGE_ENTER_ROOM = -102011,
    ERR_SERVER_CENTER_INVALID_PARAMETER_SUB_VIDEO = -102012,
    ERR_SERVER_CENTER_NO_PRIVILEDGE_PUSH_VIDEO = -102013,
    ERR_SERVER_CENTER_ROUTE_TABLE_ERROR = -102014,
    ERR_SERVER_CENTER_NOT_PUSH_SUB_VIDEO = -102017,
    ERR_SERVER_CENTER_USER_WAS_DELETED = -102018,
    ERR_SERVER_CENTER_NO_PRIVILEDGE_REQUEST_VIDEO = -102019,
    ERR_SERVER_CENTER_INVALID_PARAMETER = -102023,
    ERR_SERVER_CENTER_I_FRAME_UNKNOW_TYPE = -102024,
    ERR_SERVER_CENTER_I_FRAME_INVALID_PACKET = -102025,
    ERR_SERVER_CENTER_I_FRAME_DEST_USER_NOT_EXIST = -102026,
    ERR_SERVER_CENTER_I_FRAME_ROOM_TOO_BIG = -102027,
    ERR_SERVER_CENTER_I_FRAME_RPS_INVALID_PARAMETER = -102028,
    ERR_SERVER_CENTER_INVALID_ROOM_ID = -102029,
    ERR_SERVER_CENTER_ROOM_ID_TOO_LONG = -102030,
    ERR_SERVER_CENTER_ROOM_FULL = -102052,
    ERR_SERVER_CENTER_DECODE_JSON_FAIL = -102053,
    ERR_SERVER_CENTER_UNKNOWN_SUB_CMD = -102054,
    ERR_SERVER_CENTER_INVALID_ROLE = -102055,
    ERR_SERVER_CENTER_REACH_PROXY_MAX = -102056,
    ERR_SERVER_CENTER_RECORDID_STORE = -102057,
    ERR_SERVER_CENTER_PB_SERIALIZE = -102058,
    /// <summary>
    /// The -70xxx codes are not consecutive (for example -70010 is followed by -70013), so no
    /// arithmetic on the range can list them.
    /// </summary>
    ERR_SERVER_SSO_SIG_EXPIRED = -70001,
    ERR_SERVER_SSO_SIG_VERIFICATION_FAILED_1 = -70003,
    ERR_SERVER_SSO_SIG_VERIFICATION_FAILED_2 = -70004,
    ERR_SERVER_SSO_SIG_VERIFICATION_FAILED_3 = -70005,
    ERR_SERVER_SSO_SIG_VERIFICATION_FAILED_4 = -70006,
    ERR_SERVER_SSO_SIG_VERIFICATION_FAILED_5 = -70007,
    ERR_SERVER_SSO_SIG_VERIFICATION_FAILED_6 = -70008,
    ERR_SERVER_SSO_SIG_VERIFICATION_FAILED_7 = -70009,
    ERR_SERVER_SSO_SIG_VERIFICATION_FAILED_8 = -70010,
    ERR_SERVER_SSO_SIG_VERIFICATION_ID_NOT_MATCH = -70013,
    ERR_SERVER_SSO_APPID_NOT_MATCH = -70014,
    ERR_SERVER_SSO_VERIFICATION_EXPIRED = -70017,
    ERR_SERVER_SSO_VERIFICATION_FAILED = -70018,
    ERR_SERVER_SSO_APPID_NOT_FOUND = -70020,
    ERR_SERVER_SSO_ACCOUNT_IN_BLACKLIST = -70051,
    ERR_SERVER_SSO_SIG_INVALID = -70052,
    ERR_SERVER_SSO_LIMITED_BY_SECURITY = -70114,
    ERR_SERVER_SSO_INVALID_LOGIN_STATUS = -70221,
    ERR_SERVER_SSO_APPID_ERROR = -70252,
    ERR_SERVER_SSO_TICKET_VERIFICATION_FAILED = -70346,
    ERR_SERVER_SSO_TICKET_EXPIRED = -70347,
    ERR_SERVER_SSO_ACCOUNT_EXCEED_PURCHASES = -70398,
    ERR_SERVER_SSO_INTERNAL_ERROR = -70500,
    ERR_REQUEST_QUERY_CONFIG_TIMEOUT = -4001,
    ERR_CUSTOM_STREAM_INVALID = -4002,
    ERR_USER_DEFINE_RECORD_ID_INVALID = -4003,
    ERR_MIX_PARAM_INVALID = -4004,
    ERR_REQUEST_ACC_BY_HOST_IP = -4005,
    ERR_MEDIA_SOURCE_STATUS_ERROR = -8000,
    ERR_CAMERA_INIT_ERROR = -8001,
    ERR_CAMERA_GUID_ERROR = -8002,
    ERR_CAMERA_RANGE_ERROR = -8003,
    ERR_CAMERA_ENVIRONMENT_ERROR = -8004,
    /// <summary>
    /// -8888, -8889 and -8890 are consecutive; -8900 and -8901 start a separate run.
    /// </summary>
    ERR_CREATE_THREAD_ERROR = -8888,
    ERR_CREATE_EVENT_ERROR = -8889,
    ERR_AUDIO_OPERATION_ERROR = -8890,
    ERR_SINK_STATUS_ERROR = -8900,
    ERR_SDL_OPERATION_ERROR = -8901,
    ERR_CAPTURER_INIT_ERROR = -9000,
    ERR_CAPTURER_THREAD_ERROR = -9100,
    ERR_CAPTURER_EVENT_ERROR = -9101,
    ERR_CAPTURER_EVENT_STOP_ERROR = -9102,
    /// <summary>
    /// -5000 to -5006 are consecutive; -5099 sits apart from them, and -5200/-5201 form another
    /// run.
    /// </summary>
    ERR_JNIENV_GET_ERROR = -5000,
    ERR_JNI_NEW_OBJECT_ERROR = -5001,
    ERR_JNI_NEW_GLOBAL_REF_ERROR = -5002,
    ERR_JNI_GET_METHOD_ID_ERROR = -5003,
    ERR_JNI_INIT_FAILED_ERROR = -5004,
    ERR_JNI_FIND_CLASS_ERROR = -5005,
    ERR_JNI_NEW_BYTE_ARRAY_ERROR = -5006,
    ERR_JNI_OTHER_ERROR = -5099,
    ERR_GET_SURFACE_ERROR = -5200,
    ERR_SET_PARAM_ERROR = -5201,
    /// <summary>
    /// Enter-room codes whose native numbers are not known; these are the stand-in library's
    /// numbers, kept apart from every code above.
    /// </summary>
    ERR_USER_PASSWORD_INVALID = -3340,
    ERR_USER_IS_FULL = -3341,
    ERR_USER_KEY_INVALID = -3342,
    ERR_USER_INVALID = -3343,
    ERR_ROOM_REQUEST_TOKEN_TIMEOUT = -3344,
    ERR_ROOM_ALREADY_EXIST = -3345,
    ERR_ROOM_INVALID = -3346
}
/// <summary>
/// Warning codes of the onWarning callback. No code is named by this program; a code arrives as
/// its number and is only logged.
/// </summary>
public enum XRTCLiteAVWarning
{
}
/// <summary>
/// Internal struct whose fields are all private. Under sequential layout it is six 4-byte uints
/// followed by an int-sized enum, 28 bytes in all.
/// </summary>
struct XRTCLocalStatistics
{
    uint width;
    uint height;
    uint frameRate;
    uint videoBitrate;
    uint audioSampleRate;
    uint audioBitrate;
    XRTCVideoStreamType streamType;
}
/// <summary>
/// The levels are consecutive from 0 to 6, so a level can be compared numerically with a threshold;
/// XRTCLogLevelNone has the highest number.
/// </summary>
public enum XRTCLogLevel
{
    XRTCLogLevelVerbose = 0,
    XRTCLogLevelDebug = 1,
    XRTCLogLevelInfo = 2,
    XRTCLogLevelWarn = 3,
    XRTCLogLevelError = 4,
    XRTCLogLevelFatal = 5,
    XRTCLogLevelNone = 6
}
/// <summary>
/// Both strings have no MarshalAs, so each marshals as a pointer to an ANSI string.
/// </summary>
struct XRTCNetStreamParam
{
    private string stream_url;
    private string extra_data;
}
/// <summary>
/// Two int-sized enums, 8 bytes. In default(XRTCNetworkQosParam), controlMode is
/// XRTCQosControlModeClient (0), while preference is 0, a number no member of
/// XRTCVideoQosPreference uses.
/// </summary>
public struct XRTCNetworkQosParam
{
    public XRTCVideoQosPreference preference;
    public XRTCQosControlMode controlMode;
}
/// <summary>
/// Room and app identities appear in both numeric and string form. Every string here marshals as
/// ANSI. pfncb is pointer-sized: 8 bytes in a 64-bit process and 4 in a 32-bit one, so the struct's
/// size depends on the process bitness.
/// </summary>
struct XRTCParams
{
    private uint sdkAppId;
    private string strSdkAppId;
    private string serverAddress;
    private string userId;
    private string userSig;
    private uint roomId;
    private string strRoomId;
    private XRTCRoleType role;
    private string streamId;
    private string userDefineRecordId;
    private string privateMapKey;
    private string businessInfo;
    private int enableApm;
    private string extra;
    private nint pfncb;
}
/// <summary>
/// Two uints and one ANSI string pointer, in that order.
/// </summary>
struct XRTCPublishCDNParam
{
    private uint appId;
    private uint bizId;
    private string url;
}
public enum XRTCQosControlMode
{
    XRTCQosControlModeClient = 0,
    XRTCQosControlModeServer = 1
}
/// <summary>
/// Seven consecutive values from 0 to 6; XRTCQuality_Unknown is the default of any field of this
/// type.
/// </summary>
public enum XRTCQuality
{
    XRTCQuality_Unknown = 0,
    XRTCQuality_Excellent = 1,
    XRTCQuality_Good = 2,
    XRTCQuality_Poor = 3,
    XRTCQuality_Bad = 4,
    XRTCQuality_Vbad = 5,
    XRTCQuality_Down = 6
}
/// <summary>
/// userId has no MarshalAs, so it is read as an ANSI string. A default instance has a null userId
/// and quality XRTCQuality_Unknown.
/// </summary>
public struct XRTCQualityInfo
{
    public string userId;
    public XRTCQuality quality;
}
/// <summary>
/// Unlike most structs here, both strings marshal as UTF-16. enable_filter has no MarshalAs, so it
/// marshals as a 4-byte BOOL rather than one byte.
/// </summary>
public struct XRTCRecordConfig
{
    [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)]
    private string room_id;
    [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)]
    private string record_path;
    private uint width;
    private uint height;
    private uint bitrate;
    private XRTCEncodeBitrateControlType encode_type;
    private bool enable_filter;
}
/// <summary>
/// users_info holds a single XRTCUserVideoInfo inline, not a pointer, and users_info_length follows
/// it. The third field shares its name with its type, which C# allows.
/// </summary>
public struct XRTCRecordTemplateConfig
{
    private XRTCUserVideoInfo users_info;
    private uint users_info_length;
    XRTCLayoutTemplateType XRTCLayoutTemplateType;
    private XRTCAlignType align;
}
/// <summary>
/// The userId string has no MarshalAs, so it marshals as ANSI. Twelve 4-byte uints follow it, then
/// the int-sized stream type.
/// </summary>
struct XRTCRemoteStatistics
{
    private string userId;
    private uint finalLoss;
    private uint width;
    private uint height;
    private uint frameRate;
    private uint videoBitrate;
    private uint audioSampleRate;
    private uint audioBitrate;
    private uint jitterBufferDelay;
    private uint audioTotalBlockTime;
    private uint audioBlockRate;
    private uint videoTotalBlockTime;
    private uint videoBlockRate;
    private XRTCVideoStreamType streamType;
}
/// <summary>
/// default(XRTCRenderParams) gives XRTCVideoRotation0 and XRTCVideoFillMode_Fill, both 0.
/// mirrorType is also 0, which no XRTCVideoMirrorType member uses: Enable is 1 and Disable is 2.
/// </summary>
public struct XRTCRenderParams
{
    public XRTCVideoRotation rotation;
    public XRTCVideoFillMode fillMode;
    public XRTCVideoMirrorType mirrorType;
}
/// <summary>
/// The numbering starts at 20, so a zero role, such as an uninitialised field, matches neither
/// member.
/// </summary>
public enum XRTCRoleType
{
    XRTCRoleAnchor = 20,
    XRTCRoleAudience = 21
}
/// <summary>
/// The I1 bools take one byte each and the I4 ints four bytes. With natural alignment the three
/// leading bools sit at offsets 0 to 2, with one padding byte. highLightColor is at 4 and
/// highLightWidth at 8, and the last two bools sit at 12 and 13. Padding rounds the struct to 16
/// bytes, so adding or reordering fields shifts every later offset.
/// </summary>
public struct XRTCScreenCaptureProperty
{
    [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I1)]
    public bool enableCaptureMouse;
    [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I1)]
    public bool enableHighLight;
    [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I1)]
    public bool enableHighPerformance;
    [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I4)]
    public int highLightColor;
    [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I4)]
    public int highLightWidth;
    [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I1)]
    public bool enableCaptureChildWindow;
    [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I1)]
    public bool enablesendborder;
}
/// <summary>
/// sourceId is pointer-sized and sourceName marshals as UTF-16. The two image buffers are embedded
/// by value, so their size adds directly to this struct's size.
/// </summary>
public struct XRTCScreenCaptureSourceInfo
{
    public XRTCScreenCaptureSourceType sourceType;
    public nint sourceId;
    [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)]
    public string sourceName;
    public XRTCImageBuffer thumbBGRA;
    public XRTCImageBuffer iconBGRA;
}
/// <summary>
/// Only the first value is explicit. Window, Screen and Custom then take 0, 1 and 2 by implicit
/// increment, so a zeroed field reads as Window, not Unknown.
/// </summary>
public enum XRTCScreenCaptureSourceType
{
    XRTCScreenCaptureSourceTypeUnknown = -1,
    XRTCScreenCaptureSourceTypeWindow,
    XRTCScreenCaptureSourceTypeScreen,
    XRTCScreenCaptureSourceTypeCustom,
    /// <summary>
    /// The name the share window uses for a window source: the same value as Window.
    /// </summary>
    XRTCScreenCaptureSourceTypeApplication = XRTCScreenCaptureSourceTypeWindow
}
/// <summary>
/// Two explicit values, 0 and 1; a zeroed field reads as XRTCSnapshotSourceTypeStream.
/// </summary>
public enum XRTCSnapshotSourceType
{
    XRTCSnapshotSourceTypeStream = 0,
    XRTCSnapshotSourceTypeView = 1
}
/// <summary>
/// bits_per_sample_ and frame_interval_ are single bytes, so values above 255 cannot be stored.
/// Both strings marshal as ANSI.
/// </summary>
struct XRTCSocketStreamParam
{
    private string stream_host_;
    private uint stream_port_;
    private XRTCAudioFrameFormat audio_format_;
    private uint sample_rate_;
    private uint channel_;
    private byte bits_per_sample_;
    private byte frame_interval_;
    private string extra_data_;
}
/// <summary>
/// The loss rates are 4-byte floats and rtt is a signed int, unlike the uint rtt in XRTCStatistics.
/// </summary>
struct XRTCSpeedTestResult
{
    private string ip;
    private XRTCQuality quality;
    private float upLostRate;
    private float downLostRate;
    private int rtt;
}
/// <summary>
/// Each nint holds only an array address, and the uint after it is that array's element count.
/// Marshaling the struct copies the addresses, not the elements, so reading them means walking from
/// the pointer for exactly that many entries.
/// </summary>
public struct XRTCStatistics
{
    public uint upLoss;
    public uint downLoss;
    public uint appCpu;
    public uint systemCpu;
    public uint rtt;
    public uint receivedBytes;
    public uint sentBytes;
    public nint localStatisticsArray;
    public uint localStatisticsArraySize;
    public nint remoteStatisticsArray;
    public uint remoteStatisticsArraySize;
}
/// <summary>
/// The room is given both as a uint and as an ANSI string; all three strings marshal as ANSI.
/// </summary>
struct XRTCSwitchRoomConfig
{
    private uint roomId;
    private string strRoomId;
    private string userSig;
    private string privateMapKey;
}
/// <summary>
/// Both strings marshal as UTF-16. is_screen has no MarshalAs, so it takes four bytes as a BOOL.
/// </summary>
public struct XRTCUserVideoInfo
{
    [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)]
    private string user_id;
    [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)]
    private string user_name;
    private bool is_screen;
}
/// <summary>
/// The number 2 is skipped. Casting 2 to this enum gives a value that no member names.
/// </summary>
public enum XRTCVideoBufferType
{
    XRTCVideoBufferType_Unknown = 0,
    XRTCVideoBufferType_Buffer = 1,
    XRTCVideoBufferType_Texture = 3
}
struct XRTCVideoCallbackParam
{
    private XRTCVideoPixelFormat pixelFormat;
    private XRTCVideoBufferType bufferType;
    private uint fps;
}
/// <summary>
/// VP9, H264 and H265 take 1, 2 and 3 implicitly; XRTCVideoCodecMainType_Max jumps to 99.
/// </summary>
public enum XRTCVideoCodecMainType
{
    XRTCVideoCodecMainType_VP8 = 0,
    XRTCVideoCodecMainType_VP9,
    XRTCVideoCodecMainType_H264,
    XRTCVideoCodecMainType_H265,
    XRTCVideoCodecMainType_Max = 99
}
/// <summary>
/// The implicit values run from 0 for OpenH264 to 6 for H265_HW; DEFAULT (98) and Max (99) are set
/// apart from that run.
/// </summary>
public enum XRTCVideoCodecSubType
{
    XRTCVideoCodecSubType_H264_OpenH264 = 0,
    XRTCVideoCodecSubType_H264_FFmpeg,
    XRTCVideoCodecSubType_H264_Fake,
    XRTCVideoCodecSubType_H264_HW,
    XRTCVideoCodecSubType_H265_FFmpeg,
    XRTCVideoCodecSubType_H265_Fake,
    XRTCVideoCodecSubType_H265_HW,
    XRTCVideoCodecSubType_DEFAULT = 98,
    XRTCVideoCodecSubType_Max = 99
}
/// <summary>
/// Two int-sized enums, 8 bytes. Because both fields are private and the struct declares no members
/// that set them, an instance holds 0 in each, which reads as VP8 and OpenH264.
/// </summary>
public struct XRTCVideoCodecType
{
    private XRTCVideoCodecMainType mainType;
    private XRTCVideoCodecSubType subType;
}
/// <summary>
/// Private fields are marshaled like public ones and keep their place in the layout. No member of
/// the struct assigns gopSize or fmtp, so an instance built through the public fields marshals them
/// as 0 and a null string pointer. codec likewise stays at VP8/OpenH264 unless the whole struct
/// value is replaced.
/// </summary>
public struct XRTCVideoEncParam
{
    public XRTCVideoResolution videoResolution;
    public XRTCVideoResolutionMode resMode;
    public uint videoFps;
    public uint videoBitrate;
    public uint minVideoBitrate;
    [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I1)]
    public bool enableAdjustRes;
    [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I1)]
    public bool enableAlpha;
    public XRTCVideoCodecType codec;
    private uint gopSize;
    private string fmtp;
}
/// <summary>
/// Fill is 0, and Fit takes 1 by implicit increment.
/// </summary>
public enum XRTCVideoFillMode
{
    XRTCVideoFillMode_Fill = 0,
    XRTCVideoFillMode_Fit
}
/// <summary>
/// data is a native address, and length is the byte count at that address. The 8-byte timestamp
/// after six 4-byte fields lands on offset 32 under natural alignment.
/// </summary>
public struct XRTCVideoFrame
{
    public XRTCVideoPixelFormat videoFormat;
    public XRTCVideoBufferType bufferType;
    public nint data;
    public int textureId;
    public uint length;
    public uint width;
    public uint height;
    public ulong timestamp;
    public XRTCVideoRotation rotation;
    public uint deviceFrameRate;
    public uint userFrameRate;
}
/// <summary>
/// Enable is 1, and Disable takes 2 implicitly; 0 is not named.
/// </summary>
public enum XRTCVideoMirrorType
{
    XRTCVideoMirrorType_Enable = 1,
    XRTCVideoMirrorType_Disable
}
/// <summary>
/// Values 0 to 12 are consecutive; the numbering then jumps to 99 through 102 for the last four
/// formats.
/// </summary>
public enum XRTCVideoPixelFormat
{
    XRTCVideoPixelFormat_Unknown = 0,
    XRTCVideoPixelFormat_I420 = 1,
    XRTCVideoPixelFormat_Texture_2D = 2,
    XRTCVideoPixelFormat_BGRA32 = 3,
    XRTCVideoPixelFormat_NV12 = 4,
    XRTCVideoPixelFormat_MJPG = 5,
    XRTCVideoPixelFormat_YUY2 = 6,
    XRTCVideoPixelFormat_NV21 = 7,
    XRTCVideoPixelFormat_RGBA32 = 8,
    XRTCVideoPixelFormat_BGR24 = 9,
    XRTCVideoPixelFormat_ARGB32 = 10,
    XRTCVideoPixelFormat_ARGB32_DropA = 11,
    XRTCVideoPixelFormat_RGB24 = 12,
    XRTCVideoPixelFormat_H264 = 99,
    XRTCVideoPixelFormat_H265 = 100,
    XRTCVideoPixelFormat_VP8 = 101,
    XRTCVideoPixelFormat_VP9 = 102
}
/// <summary>
/// Smooth is 1, and Clear takes 2 implicitly; 0 is not named.
/// </summary>
public enum XRTCVideoQosPreference
{
    XRTCVideoQosPreferenceSmooth = 1,
    XRTCVideoQosPreferenceClear
}
/// <summary>
/// Encoder resolutions; the numbers are those of the stand-in library (stubs/XrtcWrapper).
/// </summary>
public enum XRTCVideoResolution
{
    XRTCVideoResolution_960_540 = 0,
    XRTCVideoResolution_1280_720 = 1,
    XRTCVideoResolution_1920_1080 = 2
}
/// <summary>
/// The only member is 0, so a zeroed field already holds XRTCVideoResolutionModeLandscape.
/// </summary>
public enum XRTCVideoResolutionMode
{
    XRTCVideoResolutionModeLandscape = 0
}
/// <summary>
/// The only member is 0; any other rotation number casts to an unnamed value.
/// </summary>
public enum XRTCVideoRotation
{
    XRTCVideoRotation0 = 0
}
/// <summary>
/// Large is the main camera stream, Small its low-resolution copy and Sub the screen-share stream.
/// </summary>
public enum XRTCVideoStreamType
{
    /// <summary>
    /// Large is 0, so a zeroed stream-type field refers to the main camera stream.
    /// </summary>
    XRTCVideoStreamTypeLarge = 0,
    XRTCVideoStreamTypeSmall = 1,
    XRTCVideoStreamTypeSub = 2
}
/// <summary>
/// One element of the native array the user-voice-volume callback passes. userId has no MarshalAs,
/// so it is read as an ANSI string like the userId of XRTCQualityInfo.
/// </summary>
public struct XRTCVolumeInfo
{
    public string userId;
    /// <summary>
    /// volume is unsigned, so it cannot carry a negative value.
    /// </summary>
    public uint volume;
}
