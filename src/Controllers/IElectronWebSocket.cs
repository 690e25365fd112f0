/*
 * Contract for a WebSocket link: connect asynchronously, send text with optional logging, check
 * whether it is connected, and disconnect.
 */
using System.Threading.Tasks;

namespace lansaTor.Controllers
{
    public interface IElectronWebSocket
    {
        Task ConnectWebSocket();
        void SendText(string message, bool enablePrintLog = true);
        bool IsWebSocketConnected();
        void Disconnect();
    }
}
