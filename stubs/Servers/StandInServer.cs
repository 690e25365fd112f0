// Shared part of the two server stand-ins (MeetingServer, LauncherServer): a loopback HTTP and WebSocket
// listener that records what it receives and can send any text frame to its clients.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace lansaTor.Servers;

/// <summary>
/// One received request: a WebSocket connection (IsWebSocket) or a plain HTTP call (with its Body).
/// </summary>
public record Request(string Method, string RawUrl, NameValueCollection Query, NameValueCollection Headers, bool IsWebSocket, DateTimeOffset At, string Body = null);

public abstract class StandInServer : IDisposable
{
    protected static readonly JsonSerializerOptions JsonOptions = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    private readonly HttpListener _listener = new();
    private readonly ConcurrentDictionary<WebSocket, (Request Request, SemaphoreSlim Gate)> _clients = new();
    private readonly object _lock = new();
    private readonly List<string> _frames = new();
    private readonly List<Request> _requests = new();
    private TaskCompletionSource _recorded = new(TaskCreationOptions.RunContinuationsAsynchronously);

    /// <param name="port">Loopback port; 0 picks a free one (see Port).</param>
    protected StandInServer(int port)
    {
        if (port == 0)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
        }
        Port = port;
    }

    public int Port { get; }

    /// <summary>
    /// A second port served with TLS (https, wss) when not 0; set before Start. HttpListener serves it
    /// once a certificate is bound to the port (Windows: netsh http add sslcert).
    /// </summary>
    public int TlsPort { get; set; }

    /// <summary>Where received frames and events are written (the console entry sets it); null writes nothing.</summary>
    public Action<string> Output { get; set; }

    /// <summary>Text frames received from clients, oldest first.</summary>
    public IReadOnlyList<string> Frames { get { lock (_lock) return _frames.ToList(); } }

    /// <summary>WebSocket connections and HTTP calls received, oldest first.</summary>
    public IReadOnlyList<Request> Requests { get { lock (_lock) return _requests.ToList(); } }

    public int ClientCount => _clients.Count;

    /// <summary>
    /// While set, a WebSocket upgrade is recorded and then waits for this task before it is
    /// accepted, so a caller can act between the client's request and the open.
    /// </summary>
    public Task AcceptGate { get; set; }

    public void Start()
    {
        _listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
        _listener.Prefixes.Add($"http://localhost:{Port}/");
        if (TlsPort != 0)
        {
            _listener.Prefixes.Add($"https://127.0.0.1:{TlsPort}/");
        }
        _listener.Start();
        Task.Run(AcceptLoop);
    }

    public void Dispose()
    {
        foreach (var ws in _clients.Keys)
        {
            ws.Abort();
        }
        _listener.Close();
    }

    /// <summary>Sends one text frame to every connected client.</summary>
    public async Task SendToAllAsync(string frame)
    {
        foreach (var ws in _clients.Keys)
        {
            await SendAsync(ws, frame);
        }
    }

    /// <summary>Waits until a text frame matching the predicate has been recorded (also one recorded before the call).</summary>
    public Task<string> WaitForFrameAsync(Func<string, bool> match, TimeSpan? timeout = null) => WaitAsync(_frames, match, timeout);

    /// <summary>Waits until a frame whose "command" is the given one has been recorded, and returns it parsed.</summary>
    public async Task<JsonObject> WaitForCommandAsync(string command, TimeSpan? timeout = null)
    {
        return ParseFrame(await WaitForFrameAsync(f => CommandOf(ParseFrame(f)) == command, timeout));
    }

    /// <summary>Waits until a WebSocket connection or HTTP call matching the predicate has been recorded.</summary>
    public Task<Request> WaitForRequestAsync(Func<Request, bool> match, TimeSpan? timeout = null) => WaitAsync(_requests, match, timeout);

    protected static JsonObject ParseFrame(string frame)
    {
        try
        {
            return JsonNode.Parse(frame) as JsonObject;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    protected static string CommandOf(JsonObject frame) =>
        frame?["command"] is JsonValue value && value.TryGetValue(out string command) ? command : null;

    protected static string Frame(string command, object data) => JsonSerializer.Serialize(new { command, data }, JsonOptions);

    protected void Write(string line) => Output?.Invoke($"{GetType().Name}: {line}");

    protected async Task SendAsync(WebSocket ws, string frame)
    {
        if (!_clients.TryGetValue(ws, out var client))
        {
            return;
        }
        await client.Gate.WaitAsync();
        try
        {
            if (ws.State == WebSocketState.Open)
            {
                await ws.SendAsync(Encoding.UTF8.GetBytes(frame), WebSocketMessageType.Text, true, CancellationToken.None);
                if (!frame.Contains("\"PONG\""))
                {
                    Write("-> " + frame);
                }
            }
        }
        catch (Exception e)
        {
            Write("send failed: " + e.Message);
        }
        finally
        {
            client.Gate.Release();
        }
    }

    /// <summary>The requests of the clients connected now.</summary>
    protected IEnumerable<Request> ConnectedRequests => _clients.Values.Select(c => c.Request);

    protected virtual Task OnConnectedAsync(WebSocket ws, Request request) => Task.CompletedTask;

    protected virtual Task OnFrameAsync(WebSocket ws, JsonObject frame) => Task.CompletedTask;

    /// <summary>Answer to a plain HTTP call: status and the object written as JSON.</summary>
    protected virtual (int Status, object Body) AnswerHttp(Request request) => (404, new { retcode = "404", desc = "not found" });

    private async Task AcceptLoop()
    {
        while (true)
        {
            HttpListenerContext context;
            try
            {
                context = await _listener.GetContextAsync();
            }
            catch (Exception) when (!_listener.IsListening)
            {
                return;
            }
            _ = Task.Run(() => Handle(context));
        }
    }

    private async Task Handle(HttpListenerContext context)
    {
        var req = context.Request;
        var request = new Request(req.HttpMethod, req.RawUrl, new NameValueCollection(req.QueryString),
            new NameValueCollection(req.Headers), req.IsWebSocketRequest, DateTimeOffset.Now);
        WebSocket ws = null;
        try
        {
            if (!req.IsWebSocketRequest)
            {
                request = request with { Body = await new StreamReader(req.InputStream).ReadToEndAsync() };
                Record(_requests, request);
                Write($"{req.HttpMethod} {req.RawUrl}");
                var (status, body) = AnswerHttp(request);
                var bytes = JsonSerializer.SerializeToUtf8Bytes(body, JsonOptions);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                await context.Response.OutputStream.WriteAsync(bytes);
                context.Response.Close();
                return;
            }

            Record(_requests, request);
            if (AcceptGate != null)
            {
                await AcceptGate;
            }
            ws = (await context.AcceptWebSocketAsync(null)).WebSocket;
            _clients[ws] = (request, new SemaphoreSlim(1, 1));
            Write("connected " + req.RawUrl);
            await OnConnectedAsync(ws, request);
            await ReceiveLoop(ws);
        }
        catch (Exception e)
        {
            Write($"{req.RawUrl}: {e.Message}");
        }
        finally
        {
            if (ws != null && _clients.TryRemove(ws, out _))
            {
                Write("disconnected " + req.RawUrl.Split('?')[0]);
            }
        }
    }

    private async Task ReceiveLoop(WebSocket ws)
    {
        var buffer = new byte[8192];
        using var message = new MemoryStream();
        while (ws.State == WebSocketState.Open)
        {
            var result = await ws.ReceiveAsync(buffer, CancellationToken.None);
            if (result.MessageType == WebSocketMessageType.Close)
            {
                await ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
                return;
            }
            message.Write(buffer, 0, result.Count);
            if (!result.EndOfMessage)
            {
                continue;
            }
            // Binary frames (the caption audio) are neither recorded nor answered.
            if (result.MessageType == WebSocketMessageType.Text)
            {
                var text = Encoding.UTF8.GetString(message.GetBuffer(), 0, (int)message.Length);
                Record(_frames, text);
                if (!text.Contains("\"PING\""))
                {
                    Write("<- " + text);
                }
                var frame = ParseFrame(text);
                if (frame != null)
                {
                    await OnFrameAsync(ws, frame);
                }
            }
            message.SetLength(0);
        }
    }

    private void Record<T>(List<T> list, T item)
    {
        TaskCompletionSource recorded;
        lock (_lock)
        {
            list.Add(item);
            recorded = _recorded;
            _recorded = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        }
        recorded.SetResult();
    }

    private async Task<T> WaitAsync<T>(List<T> list, Func<T, bool> match, TimeSpan? timeout) where T : class
    {
        var limit = timeout ?? TimeSpan.FromSeconds(10);
        using var cts = new CancellationTokenSource(limit);
        while (true)
        {
            Task recorded;
            lock (_lock)
            {
                var hit = list.FirstOrDefault(match);
                if (hit != null)
                {
                    return hit;
                }
                recorded = _recorded.Task;
            }
            try
            {
                await recorded.WaitAsync(cts.Token);
            }
            catch (OperationCanceledException)
            {
                throw new TimeoutException($"{GetType().Name}: nothing matching was recorded within {limit}");
            }
        }
    }
}
