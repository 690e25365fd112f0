// Stand-in for the meeting signalling server (the "meeting node") and the HTTP API on the same host: a plain
// stand-in on a loopback port. On connect it sends {"action":"started"} and NOTIFY_MEETING_INFO listing the
// connected users (from each URL's accountId and name); it answers PING with PONG and QUERY_MEETING_TIME with
// RSP_QUERY_MEETING_TIME, and the HTTP paths with the fields their callers read: createMeeting holds a new
// meeting (numbered from 100000001) that joinMeeting then finds (only with its password, if it has one),
// both handing out this stand-in's socket (on the TLS port when one is set). It answers as an unpaid account
// (no paid services, no transcription quota) unless a test sets otherwise. Every other frame is only recorded; a
// person or a test sends the server's side with SendToAllAsync.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace lansaTor.Servers;

public sealed class MeetingServer : StandInServer
{
    private static readonly object[] Langs = { new { key = "cn", value = "中文" }, new { key = "en", value = "English" } };

    private string _hostAccountId;

    /// <summary>The meetings createMeeting made, by their number (localPmi).</summary>
    private readonly ConcurrentDictionary<int, (long MeetingId, string Password)> _meetings = new();

    private int _meetingCount;

    /// <param name="port">Loopback port; 0 picks a free one (see Port).</param>
    public MeetingServer(int port = 8800) : base(port)
    {
    }

    /// <summary>The token the getToken calls hand out.</summary>
    public string Token { get; set; } = "stand-in-token";

    /// <summary>/user/app/user/service/meeting's enterpriseAllocate; empty (no paid service) unless a test sets it.</summary>
    public int[] EnterpriseAllocate { get; set; } = Array.Empty<int>();

    /// <summary>/user/app/user/service/meeting's effectiveMeetingRooms; empty unless a test sets it.</summary>
    public int[] EffectiveMeetingRooms { get; set; } = Array.Empty<int>();

    /// <summary>The transcription quota left (totalQutas); 0 unless a test sets it.</summary>
    public long TotalQutas { get; set; }

    /// <summary>NOTIFY_MEETING_INFO's title.</summary>
    public string Title { get; set; } = "Test meeting";

    /// <summary>Meeting start, ms since 1970; RSP_QUERY_MEETING_TIME answers the time since then.</summary>
    public long StartTime { get; } = DateTimeOffset.Now.ToUnixTimeMilliseconds();

    protected override async Task OnConnectedAsync(WebSocket ws, Request request)
    {
        // The first account that connects is the host (role 2), every other one an attendee (role 8).
        Interlocked.CompareExchange(ref _hostAccountId, request.Query["accountId"] ?? "", null);
        await SendAsync(ws, "{\"action\":\"started\"}");
        await SendToAllAsync(MeetingInfo());
    }

    protected override async Task OnFrameAsync(WebSocket ws, JsonObject frame)
    {
        switch (CommandOf(frame))
        {
            case "PING":
                await SendAsync(ws, "{\"command\":\"PONG\"}");
                break;
            case "QUERY_MEETING_TIME":
                await SendAsync(ws, Frame("RSP_QUERY_MEETING_TIME", new { time = DateTimeOffset.Now.ToUnixTimeMilliseconds() - StartTime }));
                break;
        }
    }

    /// <summary>NOTIFY_MEETING_INFO with every connected account (the latest connection of each) in attendeeList.</summary>
    public string MeetingInfo()
    {
        var attendees = ConnectedRequests.OrderBy(r => r.At).GroupBy(r => r.Query["accountId"] ?? "").Select(g =>
        {
            var q = g.Last().Query;
            var host = g.Key == _hostAccountId;
            return new
            {
                accountId = g.Key,
                name = q["name"] ?? g.Key,
                realName = q["name"] ?? g.Key,
                tjUserId = g.Key,
                role = host ? 2 : 8,
                initiator = host,
                meetingId = long.TryParse(q["meetingId"], out var meetingId) ? meetingId : 0,
                pmi = q["pmi"] ?? "",
                deviceType = int.TryParse(q["deviceType"], out var deviceType) ? deviceType : 8,
                deviceId = long.TryParse(q["deviceId"], out var deviceId) ? deviceId : 0,
                lang = q["lang"] ?? "cn",
                cameraForbid = q["cameraForbid"] == "True",
                soundForbid = q["soundForbid"] == "True",
                joinTime = g.Last().At.ToUnixTimeMilliseconds()
            };
        }).ToList();
        return Frame("NOTIFY_MEETING_INFO", new
        {
            title = Title,
            allSoundOff = false,
            allowSelfRelieve = true,
            allowTranscribe = false,
            chatRange = 1,
            globalPerspectiveUserIds = Array.Empty<long>(),
            specifyMemberUserIds = Array.Empty<long>(),
            videoScreenUserIds = Array.Empty<long>(),
            focusUserIds = Array.Empty<string>(),
            @lock = false,
            startTime = StartTime,
            initiator = _hostAccountId ?? "",
            shareRange = 1,
            creator = _hostAccountId ?? "",
            feeType = 0,
            meetingRemindTime = 0,
            meetingLimitTime = 0,
            waitingRoom = false,
            attendeeSubtitlesStatus = false,
            trialRemainingTime = 0,
            attendeeList = attendees
        });
    }

    protected override (int Status, object Body) AnswerHttp(Request request)
    {
        var path = request.RawUrl.Split('?')[0];
        var posted = ParseFrame(request.Body ?? "");
        var number = (int?)posted?["meetingId"] ?? 0;
        if (path == "/L1_mtp/app/joinMeeting" && !_meetings.ContainsKey(number))
        {
            return (200, new { retcode = "404", desc = "会议不存在" });
        }
        if (path == "/L1_mtp/app/joinMeeting" && !string.IsNullOrEmpty(_meetings[number].Password) && (string)posted?["password"] != _meetings[number].Password)
        {
            return (200, new { retcode = "403", desc = "会议密码错误" });
        }
        object biz = path switch
        {
            "/L1_mtp/app/createMeeting" => MeetingBiz(NewMeeting((string)posted?["password"]), "meetingId", "localPmi"),
            "/L1_mtp/app/joinMeeting" => MeetingBiz(number, "connectMeetingId", "onShowMeetingId"),
            "/L1_mtp/app/getToken" or "/L1_mtp/third-party/getToken" => new { token = Token },
            "/L1_mtp/app/remain/trans/duration" => new { totalQutas = TotalQutas },
            "/L1_mtp/app/subtitles/sysConfig" or "/L1_mtp/third-party/subtitles/sysConfig" =>
                new { subtitlesSysConfig = new { lang = Langs, translateLang = Langs } },
            "/user/app/user/service/meeting" => new { enterpriseAllocate = EnterpriseAllocate, effectiveMeetingRooms = EffectiveMeetingRooms },
            "/user/sys/getSysConfig" => request.Query["configKey"] switch
            {
                "FX_QRCODE_SWITCH" => "1",
                "FX_QRCODE_URLS" => new[] { new { picUrl = $"http://127.0.0.1:{Port}/", title = "客服" } },
                "FX_QRCODE_TIPS" or "FX_QRCODE_EXTERNAL_TIPS" => "扫码联系客服",
                _ => null
            },
            "/log/app/uploadLogZip" => "",
            _ => null
        };
        return biz == null ? base.AnswerHttp(request) : (200, new { retcode = "000000", desc = "success", biz });
    }

    /// <summary>Holds a new meeting with the posted password and returns its number.</summary>
    private int NewMeeting(string password)
    {
        var number = 100000000 + Interlocked.Increment(ref _meetingCount);
        _meetings[number] = (200000000000L + number, password);
        return number;
    }

    /// <summary>createMeeting's and joinMeeting's biz for a held meeting; the two name its id and number differently.</summary>
    private Dictionary<string, object> MeetingBiz(int number, string idName, string numberName) => new()
    {
        [idName] = _meetings[number].MeetingId,
        [numberName] = number,
        ["password"] = _meetings[number].Password,
        ["meeting_node_url"] = $"127.0.0.1:{(TlsPort != 0 ? TlsPort : Port)}/ws",
        ["token"] = Token,
        ["sdkRtcUrl"] = "127.0.0.1",
        ["sdkAppId"] = "1",
        ["fxRtcInfo"] = new[] { new { key = "host", value = "127.0.0.1" }, new { key = "date", value = "" }, new { key = "authorization", value = "" } },
        ["joinUrl"] = $"http://127.0.0.1:{Port}/j/{number}",
        ["fxUrl"] = new[] { "127.0.0.1" }
    };
}
