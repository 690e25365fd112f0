/*
 * Handles the server's notice that it has stopped receiving audio. After a warning log it switches
 * to the UI thread. There it raises the close-by-audio event, but only when the control bar's
 * showAudioError flag is set.
 */
using System;
using System.Windows;
using lansaTor.Controllers;
using lansaTor.TipsModule;

namespace lansaTor.Handler;

public class NtyAudioWaitTimeoutMessageHandler : IMessageHandler
{
    private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(NtyAudioWaitTimeoutMessageHandler));

    private static NtyAudioWaitTimeoutMessageHandler _instance;
    private static readonly object LockObject = new();

    private NtyAudioWaitTimeoutMessageHandler()
    {
    }

    public static NtyAudioWaitTimeoutMessageHandler GetInstance()
    {
        if (_instance != null)
        {
            return _instance;
        }

        lock (LockObject)
        {
            if (_instance == null)
            {
                _instance = new NtyAudioWaitTimeoutMessageHandler();
            }
        }

        return _instance;
    }

    public void ProcessMessage(EventArgs eventArgs)
    {
        Log.Warn("The server did not receive audio for more than 5 seconds，Websocket will be disconnected");
        // Dispatcher.Invoke is synchronous, so the handler returns only after the UI thread has
        // checked the flag and raised any event.
        Application.Current.Dispatcher.Invoke(() =>
        {
            if (MainWindow.Instance().MeetingRoom.MeetingControlBar.showAudioError)
            {
                InternalEvents.TriggerRtcCloseByAudio(true);
            }
        });
    }
}
