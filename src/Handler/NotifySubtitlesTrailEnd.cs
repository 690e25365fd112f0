/*
 * Reacts to the end of the caption trial, in this order: it marks the meeting as told of the
 * timeout, turns captions and caption translation off, raises the trial-timeout event and
 * refreshes account info.
 */
using System;
using lansaTor.Controllers;
using lansaTor.Models;

namespace lansaTor.Handler;

internal class NotifySubtitlesTrailEnd : IMessageHandler
{
    private static NotifySubtitlesTrailEnd _instance;
    private static readonly object LockObject = new();

    public static NotifySubtitlesTrailEnd GetInstance()
    {
        if (_instance != null) return _instance;
        lock (LockObject)
        {
            if (_instance == null) _instance = new NotifySubtitlesTrailEnd();
        }

        return _instance;
    }

    public void ProcessMessage(EventArgs eventArgs)
    {
        GlobalMeetingInfo.Meeting.InformTrialTimeout = true;
        CommandController.ControlCaption(false, true);
        // Reads the key of the current translate language, so CurrentTranslateLang must not be
        // null here.
        CommandController.SetCaptionTranslateLanguageConfig(false, GlobalMeetingInfo.CurrentTranslateLang.key, false);
        InternalEvents.TriggerCaptionTrialTimeOut();
        GlobalMeetingInfo.UpdateAccountInfo();
    }
}
