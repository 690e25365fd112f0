using System;
using lansaTor.Controllers;
using lansaTor.Models;

namespace lansaTor.Handler;

//转写会议中间结果处理器
public class TransResultMessageHandler : IMessageHandler
{
    private static TransResultMessageHandler _instance;
    private static readonly object LockObject = new();

    private TransResultMessageHandler()
    {
    }

    public static TransResultMessageHandler GetInstance()
    {
        if (_instance is not null) return _instance;
        lock (LockObject)
        {
            if (_instance is null) _instance = new TransResultMessageHandler();
        }

        return _instance;
    }

    public void ProcessMessage(EventArgs eventArgs)
    {
        // Intermediate results are only stored; eventArgs must be a TransResultMessage or the cast
        // throws InvalidCastException.
        GlobalMeetingInfo.AddToTransResultMessages((TransResultMessage)eventArgs);
    }
}
