// Console entry for the two server stand-ins (the meeting signalling server and the desktop launcher), run
// beside the program on loopback:
//   dotnet run --project stubs/Servers -- [--port N] [--tls-port N]
// (--tls-port also serves the meeting server with TLS there, once a certificate is bound to that port)
// Lines typed at the console:
//   {json}            sent to the meeting server's clients
//   launcher {json}   sent to the launcher's clients
//   quit | active | token TOKEN | lang cn|en   the launcher's commands
//   exit              stops both (so does Ctrl+C)
using System;
using System.Threading;
using System.Threading.Tasks;

namespace lansaTor.Servers;

public static class Program
{
    public static async Task<int> Main(string[] args)
    {
        var port = 8800;
        var tlsPort = 0;
        for (var i = 0; i < args.Length; i++)
        {
            if (args[i] == "--port" && i + 1 < args.Length && int.TryParse(args[i + 1], out port)
                || args[i] == "--tls-port" && i + 1 < args.Length && int.TryParse(args[i + 1], out tlsPort))
            {
                i++;
                continue;
            }
            Console.Error.WriteLine("usage: dotnet run --project stubs/Servers -- [--port N] [--tls-port N]   (meeting server port, default 8800; TLS port, default none)");
            return 2;
        }

        using var meeting = new MeetingServer(port) { Output = Console.WriteLine, TlsPort = tlsPort };
        using var launcher = new LauncherServer { Output = Console.WriteLine };
        meeting.Start();
        launcher.Start();
        Console.WriteLine($"meeting server: ws://127.0.0.1:{meeting.Port}/ws?X-BIZ-VER=1.9.0004 (HTTP on http://127.0.0.1:{meeting.Port})");
        if (tlsPort != 0)
        {
            Console.WriteLine($"                wss://127.0.0.1:{tlsPort}/ws (https://127.0.0.1:{tlsPort})");
        }
        Console.WriteLine($"launcher:       ws://127.0.0.1:{LauncherServer.FixedPort}");

        using var stop = new CancellationTokenSource();
        Console.CancelKeyPress += (_, e) =>
        {
            e.Cancel = true;
            stop.Cancel();
        };
        _ = Task.Run(async () =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                var word = line.Split(' ', 2);
                var rest = word.Length > 1 ? word[1].Trim() : "";
                switch (word[0])
                {
                    case "":
                        break;
                    case "exit":
                        stop.Cancel();
                        return;
                    case "launcher":
                        await launcher.SendToAllAsync(rest);
                        break;
                    case "quit":
                        await launcher.QuitMeetingAsync();
                        break;
                    case "active":
                        await launcher.ActiveMeetingAsync();
                        break;
                    case "token":
                        await launcher.RequestGetTokenAsync(rest);
                        break;
                    case "lang":
                        await launcher.ChangeLangAsync(rest);
                        break;
                    default:
                        if (line.StartsWith('{'))
                        {
                            await meeting.SendToAllAsync(line);
                        }
                        else
                        {
                            Console.WriteLine("? {json} | launcher {json} | quit | active | token TOKEN | lang cn|en | exit");
                        }
                        break;
                }
            }
        });
        // With no console input (end of input) both keep running until Ctrl+C.
        try
        {
            await Task.Delay(Timeout.Infinite, stop.Token);
        }
        catch (OperationCanceledException)
        {
        }
        return 0;
    }
}
