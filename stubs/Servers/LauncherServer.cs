// Stand-in for the desktop launcher shell that starts this program: a plain stand-in for its WebSocket server
// on ws://127.0.0.1:4673, the fixed address the program connects to. It records what the program sends
// (Notify_Enter_Meeting, Notify_Quit_Meeting, Notify_Show_Client_Service, PING) and sends the launcher's
// commands: Quit_Meeting, Active_Meeting, Request_Get_Token and CHANGELANG.
using System.Threading.Tasks;

namespace lansaTor.Servers;

public sealed class LauncherServer : StandInServer
{
    /// <summary>The port the program's launcher client names (ElectronAppMessageController).</summary>
    public const int FixedPort = 4673;

    public LauncherServer() : base(FixedPort)
    {
    }

    public Task QuitMeetingAsync() => SendToAllAsync(Frame("Quit_Meeting", new { }));

    public Task ActiveMeetingAsync() => SendToAllAsync(Frame("Active_Meeting", new { }));

    /// <summary>A new signalling token, used by the program on its next reconnect.</summary>
    public Task RequestGetTokenAsync(string token) => SendToAllAsync(Frame("Request_Get_Token", new { token }));

    /// <summary>The interface language, "cn" or "en".</summary>
    public Task ChangeLangAsync(string lang) => SendToAllAsync(Frame("CHANGELANG", new { lang }));
}
