using System;
using lansaTor.Controllers;

namespace lansaTor.Handler;

/**
 * 欺诈预警消息处理
 */
public class WarnFraudMessageHandler : IMessageHandler
{
    private static WarnFraudMessageHandler _instance;
    private static readonly object LockObject = new();

    private WarnFraudMessageHandler()
    {
    }

    public static WarnFraudMessageHandler GetInstance()
    {
        if (_instance is not null) return _instance;
        lock (LockObject)
        {
            if (_instance is null) _instance = new WarnFraudMessageHandler();
        }

        return _instance;
    }

    public void ProcessMessage(EventArgs eventArgs)
    {
        var args = (MessageEventArgs)eventArgs;
        string warnMessage = args.data["warnMessage"];

        // Unlike the other handlers this is not marshalled to the dispatcher, so it runs on
        // whichever thread delivered the message.
        InternalEvents.TriggerMainWindowTopTipChanged(warnMessage);
    }
}
