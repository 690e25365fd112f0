/*
 * Contract for a WebSocket client that connects, sends text or binary data, reports its connection
 * state, and controls reconnecting.
 */
using WebSocket4Net;

namespace lansaTor.Controllers
{
    public interface IWebSocket
    {
        void ConnectWebSocket();
        void SendTextMessage(string message);
        void SendBinaryMessage(byte[] data);
        bool IsWebSocketConnected();
        void Disconnect();
        bool AllowReConnect { get; set; }

    }
}
