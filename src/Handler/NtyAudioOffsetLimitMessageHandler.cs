/*
 * Handles the server's notice that audio length has drifted too far from real time. It logs a
 * warning. Then, on the UI thread, it asks for the RTC connection to be closed because of audio,
 * but only if the control bar's showAudioError flag is set.
 */
using System;
using System.Windows;
using lansaTor.Controllers;
using lansaTor.TipsModule;

namespace lansaTor.Handler;

public class NtyAudioOffsetLimitMessageHandler : IMessageHandler
{
    private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(NtyAudioOffsetLimitMessageHandler));

    private static NtyAudioOffsetLimitMessageHandler _instance;
    private static readonly object LockObject = new();

    private NtyAudioOffsetLimitMessageHandler()
    {
    }

    public static NtyAudioOffsetLimitMessageHandler GetInstance()
    {
        if (_instance != null)
        {
            return _instance;
        }

        lock (LockObject)
        {
            if (_instance == null)
            {
                _instance = new NtyAudioOffsetLimitMessageHandler();
            }
        }

        return _instance;
    }

    public void ProcessMessage(EventArgs eventArgs)
    {
        Log.Warn("The deviation between the audio length and the actual time exceeds 5s，Websocket will be disconnected");
        // Invoke blocks until the UI thread has read the flag and raised any event.
        Application.Current.Dispatcher.Invoke(() =>
        {
            if (MainWindow.Instance().MeetingRoom.MeetingControlBar.showAudioError)
            {
                InternalEvents.TriggerRtcCloseByAudio(true);
            }
        });
    }
}
