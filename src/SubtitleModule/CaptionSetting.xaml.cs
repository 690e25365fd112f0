/*
 * Drives the caption settings panel: hover popups for choosing the recognition and translation
 * languages, a switch for showing translations, and a host-only switch that lets attendees open
 * captions. On Loaded it subscribes to InternalEvents and MessageEvents, then either requests the
 * language config or replays the current GlobalMeetingInfo state into the labels; Unloaded removes
 * the same handlers. Clicks don't change the labels themselves: they send CommandController
 * requests or raise InternalEvents, and the labels change when the matching event comes back
 * through a handler here. Each language popup closes through a 100 ms timer unless the pointer has
 * moved into it first.
 */
using System;
using log4net;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using lansaTor.Common.Utils;
using lansaTor.Controllers;
using lansaTor.Models;
using static lansaTor.Common.Utils.LocalDatabase;
using System.Net.Http;
using System.Windows;
using Newtonsoft.Json;

namespace lansaTor.SubtitleModule
{
    /// <summary>
    /// CaptionSetting.xaml 的交互逻辑
    /// </summary>
    public partial class CaptionSetting : UserControl
    {
        /// <summary>
        /// 0 marks that the panel was opened from the bottom control bar; any other value hides the
        /// host-only switch. Set by UpdateBorderAllowVisibility and read again in ContentLoaded.
        /// </summary>
        private int _fromType = 0;
        /// <summary>
        /// Set when the pointer enters a language popup and cleared when it enters the matching
        /// trigger area; the leave timers read them to decide whether to close.
        /// </summary>
        private bool _enteredOriginSelectPopup;
        private bool _enteredTranslateSelectPopup;
        /// <summary>
        /// One-shot delays started when the pointer leaves a trigger area, giving it 100 ms to
        /// reach the popup before it closes.
        /// </summary>
        private readonly DispatcherTimer _leaveOriginSelectAreaTimer = new DispatcherTimer();
        private readonly DispatcherTimer _leaveTranslateSelectAreaTimer = new DispatcherTimer();
        private static readonly ILog Log = LogManager.GetLogger(typeof(RtcMessageController));


        public CaptionSetting()
        {
            InitializeComponent();

            Loaded += ContentLoaded;
            Unloaded += ContentUnLoaded;

            // Sets the attendee-allowed indicator once before the control is loaded; ContentLoaded
            // refreshes it again.
            UpdateAllowAttendeeOpen();

            _leaveOriginSelectAreaTimer.Interval = TimeSpan.FromMilliseconds(100);
            // Example: the pointer leaves the origin trigger at 0 ms and enters the popup at 40
            // ms, so at 100 ms the flag is true and the popup stays open; if it went elsewhere,
            // the flag stays false and the popup closes. Stopping makes each Start give a single
            // tick.
            _leaveOriginSelectAreaTimer.Tick += (sender, e) =>
            {
                if (!_enteredOriginSelectPopup)
                {
                    OriginLangSelectPopup.IsOpen = false;
                }

                _leaveOriginSelectAreaTimer.Stop();
            };

            _leaveTranslateSelectAreaTimer.Interval = TimeSpan.FromMilliseconds(100);
            _leaveTranslateSelectAreaTimer.Tick += (sender, e) =>
            {
                if (!_enteredTranslateSelectPopup)
                {
                    TranslateLangSelectPopup.IsOpen = false;
                }

                _leaveTranslateSelectAreaTimer.Stop();
            };
        }

        /// <summary>
        /// Decides whether the host-only switch and its hint are shown. Every fromType is stored in
        /// _fromType, so a later 0 replaces an earlier nonzero value.
        /// </summary>
        public void UpdateBorderAllowVisibility(int fromType)
        {
            _fromType = fromType;
            if (fromType == 0)
            {
                Log.Debug("[CaptionSettingPrevilege Debug]access caption setting via control bar");
                //来自底部控制台，检查当前是否为主席，来决定显示还是隐藏 主持人允许参会者开启字幕开关（包含上方一段提示）
                Log.Debug($"[CaptionSettingPrevilege Debug]updating border allow visibility, current user is host:{GlobalMeetingInfo.IsHost()}");
                BorderAllow.Visibility = GlobalMeetingInfo.IsHost() ? Visibility.Visible : Visibility.Collapsed;
                BorderAboveAllowAttendeeOpen.Visibility = GlobalMeetingInfo.IsHost() ? Visibility.Visible : Visibility.Collapsed;

            }
            else
            {
                Log.Debug("[CaptionSettingPrevilege Debug]access caption setting via other place such as caption window");
                //来自任意参会者
                BorderAllow.Visibility = Visibility.Collapsed;
                BorderAboveAllowAttendeeOpen.Visibility = Visibility.Collapsed;
            }

        }

        private void ContentLoaded(object sender, RoutedEventArgs e)
        {
            // Handlers are added before InitCaptionLangSupport runs, so a
            // GetCaptionSysConfigSuccess raised as a result reaches this control.
            MessageEvents.OnNotifyMeetingInfoEvent += NotifyMeetingInfo;
            InternalEvents.AllowAttendeeOpen += OnAllowAttendeeOpen;
            InternalEvents.TranslateLanguageChanged += OnTranslateLanguageChanged;
            InternalEvents.OriginLanguageChanged += OnOriginLanguageChanged;
            InternalEvents.AllowTranslateShowStateChanged += OnAllowTranslateShowStateChanged;
            InternalEvents.CloseCaptionSetting += OnCloseCaptionSetting;
            InternalEvents.GetCaptionSysConfigSuccess += OnGetCaptionSysConfigSuccess;
            InternalEvents.UserRoleChanged += OnUserRoleChanged;

            // With any part of the language config missing, the lists stay unbound until the
            // config arrives; otherwise the stored config and current selections are pushed into
            // the UI right away through the same handlers the events use.
            if (GlobalMeetingInfo.CaptionSysConfig == null ||
                GlobalMeetingInfo.CaptionSysConfig.lang == null ||
                GlobalMeetingInfo.CaptionSysConfig.translateLang == null)
            {
                GlobalMeetingInfo.InitCaptionLangSupport();
            }
            else
            {
                OnGetCaptionSysConfigSuccess();
                OnOriginLanguageChanged(GlobalMeetingInfo.CurrentOriginLang);
                OnTranslateLanguageChanged(GlobalMeetingInfo.CurrentTranslateLang);
                OnAllowTranslateShowStateChanged(GlobalMeetingInfo.IsShowCaptionTranslate);
                // The passed flag is only logged; the handler reads AttendeeSubtitlesStatus
                // itself.
                OnAllowAttendeeOpenChanged(GlobalMeetingInfo.Meeting.AttendeeSubtitlesStatus);
            }


            // Repeats the host check with the stored _fromType, because
            // UpdateBorderAllowVisibility may have been called before the control was loaded.
            BorderAllow.Visibility = GlobalMeetingInfo.IsHost() && _fromType == 0 ? Visibility.Visible : Visibility.Collapsed;
            BorderAboveAllowAttendeeOpen.Visibility = GlobalMeetingInfo.IsHost() && _fromType == 0 ? Visibility.Visible : Visibility.Collapsed;

            UpdateAllowAttendeeOpen();
        }

        private void OnUserRoleChanged(Attendee attendee)
        {
            // Events may arrive off the UI thread, so each handler marshals its work onto the
            // dispatcher.
            Dispatcher.InvokeAsync(() =>
            {
                Log.Debug("[CaptionSettingPrevilege Debug]because of user role changed, so need to update border allow visibility");
                // Passing 0 also overwrites _fromType, so after a role change the host switch
                // follows host status even if the panel was opened from elsewhere.
                UpdateBorderAllowVisibility(0);
            });
        }

        private void OnAllowAttendeeOpenChanged(bool allow)
        {
            Dispatcher.InvokeAsync(() =>
            {
                Log.Debug("allow attendee open changed:" + (allow ? "true" : "false"));
                AllowAttendeeOpen.Visibility = GlobalMeetingInfo.Meeting.AttendeeSubtitlesStatus ? Visibility.Visible : Visibility.Collapsed;
            });
        }

        private void OnTranslateLanguageChanged(CaptionLanguageSupport lang)
        {
            Dispatcher.InvokeAsync(() =>
            {
                if (lang == null)
                {
                    Log.Debug("translate language changed:null");
                }
                else
                {
                    Log.Debug("translate language changed:" + lang.key);
                }

                // Shows GlobalMeetingInfo.CurrentTranslateLang rather than the event argument, so
                // the label reflects the stored selection even when lang is null.
                CurrentTranslateLang.Text = GlobalMeetingInfo.CurrentTranslateLang.value;

                // Asks caption items to redraw so they pick up the new translation language.
                InternalEvents.TriggerUpdateCaptionItem();
            });
        }

        private void OnOriginLanguageChanged(CaptionLanguageSupport lang)
        {
            Dispatcher.InvokeAsync(() =>
            {
                Log.Debug("origin language changed:" + lang.key);
                CurrentOriginLang.Text = lang.value;
            });
        }

        private void OnAllowTranslateShowStateChanged(bool allow)
        {
            Dispatcher.InvokeAsync(() =>
            {
                Log.Debug("allow translate show changed:" + (allow ? "true" : "false"));

                // The flag is stored and persisted here; ClickShowTranslate only raises the event,
                // so the toggle takes effect only while a subscriber such as this one is attached.
                // Hidden keeps the indicator's layout space, unlike Collapsed.
                GlobalMeetingInfo.IsShowCaptionTranslate = allow;
                ShowTranslate.Visibility = allow ? Visibility.Visible : Visibility.Hidden;
                Setting.Write(Setting.SettingKey.CAPTION_SHOW_TRANSLATE, GlobalMeetingInfo.IsShowCaptionTranslate);//缓存

                InternalEvents.TriggerUpdateCaptionItem();
            });
        }

        private void OnCloseCaptionSetting()
        {
            Dispatcher.InvokeAsync(() =>
            {
                OriginLangSelectPopup.IsOpen = false;
                TranslateLangSelectPopup.IsOpen = false;
            });
        }

        private void OnGetCaptionSysConfigSuccess()
        {
            // Invoke runs synchronously, so the raiser waits until both lists are bound to the
            // config's lists.
            Dispatcher.Invoke(() =>
            {
                OriginLangList.ItemsSource = GlobalMeetingInfo.CaptionSysConfig.lang;
                TranslateLangList.ItemsSource = GlobalMeetingInfo.CaptionSysConfig.translateLang;
            });
        }

        private void OnAllowAttendeeOpen(bool obj)
        {
             Dispatcher.InvokeAsync(UpdateAllowAttendeeOpen);
        }

        private void ContentUnLoaded(object sender, RoutedEventArgs e)
        {
            // Must remove exactly the handlers added in ContentLoaded; the event holders keep
            // references to this control until removed, and a reload would otherwise add
            // duplicates.
            MessageEvents.OnNotifyMeetingInfoEvent -= NotifyMeetingInfo;
            InternalEvents.AllowAttendeeOpen -= OnAllowAttendeeOpen;
            InternalEvents.TranslateLanguageChanged -= OnTranslateLanguageChanged;
            InternalEvents.OriginLanguageChanged -= OnOriginLanguageChanged;
            InternalEvents.AllowTranslateShowStateChanged -= OnAllowTranslateShowStateChanged;
            InternalEvents.CloseCaptionSetting -= OnCloseCaptionSetting;
            InternalEvents.GetCaptionSysConfigSuccess -= OnGetCaptionSysConfigSuccess;
            InternalEvents.UserRoleChanged -= OnUserRoleChanged;
        }

        /// <summary>
        /// 刷新主席允许中文字幕频道开启样式
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>

        private void NotifyMeetingInfo(object sender, MessageEventArgs e)
        {
            Dispatcher.InvokeAsync(UpdateAllowAttendeeOpen);
        }

        /// <summary>
        /// 观察者模式下，将主席行为同步
        /// </summary>
        private void UpdateAllowAttendeeOpen()
        {
            AllowAttendeeOpen.Visibility = GlobalMeetingInfo.Meeting.AttendeeSubtitlesStatus ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// 允许参会者开关切换
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ClickAllow(object sender, MouseButtonEventArgs e)
        {
            // Requests the opposite of the current status; the indicator changes only when the
            // resulting AllowAttendeeOpen or meeting-info event arrives.
            CommandController.AllowAttendeeOpen(!GlobalMeetingInfo.Meeting.AttendeeSubtitlesStatus);
            InternalEvents.TriggerCloseCaptionSetting();
        }

        /// <summary>
        /// 显示翻译切换
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ClickShowTranslate(object sender, MouseButtonEventArgs e)
        {
            InternalEvents.TriggerAllowTranslateShowStateChanged(!GlobalMeetingInfo.IsShowCaptionTranslate);
            InternalEvents.TriggerCloseCaptionSetting();
        }

        /// <summary>
        /// 翻译语言列表被选择事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TranslateLangSelected(object sender, MouseButtonEventArgs e)
        {
            ListViewItem? listViewItem = sender as ListViewItem;
            CaptionLanguageSupport captionLang = listViewItem?.DataContext as CaptionLanguageSupport;

            // The entry whose key matches NoTranslateLangSupport turns translation off with no
            // language; any other entry turns it on with its key.
            if (captionLang.key.Equals(GlobalMeetingInfo.NoTranslateLangSupport.key))//切回无翻译
            {
                CommandController.SetCaptionTranslateLanguageConfig(false, null, true);
            }
            else
            {
                CommandController.SetCaptionTranslateLanguageConfig(true, captionLang.key, true);
            }

            TranslateLangSelectPopup.IsOpen = false;
        }

        /// <summary>
        /// 识别语言列表被选择事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OriginLangSelected(object sender, MouseButtonEventArgs e)
        {
            ListViewItem listViewItem = (sender as ListViewItem);
            CaptionLanguageSupport captionLang = listViewItem.DataContext as CaptionLanguageSupport;

            // Choosing a recognition language also sends a translate config with the same key and
            // translation enabled, with false as the last argument where TranslateLangSelected
            // passes true.
            CommandController.SetCaptionOriginLanguageConfig(captionLang.key, true);
            CommandController.SetCaptionTranslateLanguageConfig(true, captionLang.key, false);

            OriginLangSelectPopup.IsOpen = false;
        }

        /// <summary>
        /// 鼠标进入语言选择区域
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnEnterOriginSelect(object sender, MouseEventArgs e)
        {
            OriginLangSelectPopup.IsOpen = true;
            // Re-entering the trigger clears the flag, so the next leave closes the popup unless
            // the pointer reaches it again within 100 ms.
            _enteredOriginSelectPopup = false;
            //回显
            OriginLangList.Items.Refresh();
        }

        /// <summary>
        /// 鼠标移出语言选择区域
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnLeaveOriginSelect(object sender, MouseEventArgs e)
        {
            // Closing is deferred to the timer so the pointer can cross the gap into the popup.
            _leaveOriginSelectAreaTimer.Start();
        }

        private void OnEnterSelectOriginPopup(object sender, MouseEventArgs e)
        {
            _enteredOriginSelectPopup = true;
        }

        private void OnLeaveSelectOriginPopup(object sender, MouseEventArgs e)
        {
            // Leaving the popup itself closes it at once, with no delay.
            OriginLangSelectPopup.IsOpen = false;
        }


        private void OnEnterTranslateSelect(object sender, MouseEventArgs e)
        {
            TranslateLangSelectPopup.IsOpen = true;
            _enteredTranslateSelectPopup = false;
            //回显
            TranslateLangList.Items.Refresh();
        }

        private void OnLeaveTranslateSelect(object sender, MouseEventArgs e)
        {
            _leaveTranslateSelectAreaTimer.Start();
        }

        private void TranslateLangSelectPopupMouseEnter(object sender, MouseEventArgs e)
        {
            _enteredTranslateSelectPopup = true;
        }

        private void TranslateLangSelectPopupMouseLeave(object sender, MouseEventArgs e)
        {
            TranslateLangSelectPopup.IsOpen = false;
        }
    }
}
