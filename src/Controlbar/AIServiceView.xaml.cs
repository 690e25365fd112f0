/*
 * Backs the popup panel for the meeting's AI services: a transcription toggle, a translation
 * toggle, a subtitle toggle and a source/target language display. Checkbox clicks are checked
 * against the remaining transcription quota from RtcMessageController, then sent as
 * SWITCH_TRANSCRIBE or SWITCH_TRANSLATE commands through CommandController. Static MessageEvents
 * handlers write the resulting meeting state back into the checkboxes and labels; they are
 * attached while the control is loaded and marshalled to the UI dispatcher. The host gets every
 * toggle, while other roles only see the language row. Init must run each time the popup opens,
 * and Attach must supply the popup before transcription can be switched off.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using log4net;
using System.Windows.Controls.Primitives;
using lansaTor.TipsModule;
using lansaTor.Common.Utils;
using Newtonsoft.Json.Linq;
using lansaTor.Models;
using lansaTor.Controllers;
using lansaTor.SubtitleModule;
using lansaTor.PinTab;
using System.Windows.Input;
using System.Text.Json.Nodes;

namespace lansaTor.Controlbar
{
    /// <summary>
    /// Interaction logic for AIServiceView.xaml
    /// </summary>
    public partial class AIServiceView : UserControl
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(AIServiceView));
        private int _fromType = 0;//用于区分调用AIserviceView界面的来源，0为控制栏
        private Popup _aiServiceMenu;

        public AIServiceView()
        {
            // Labels are set from the saved config here, before any language event can arrive, so
            // the panel never shows empty labels.
            InitializeComponent();
            this.Loaded += ContentLoaded;
            this.Unloaded += ContentUnLoaded;
           
            SetChangeLang();
        }

        /// <summary>
        /// MessageEvents are static, so they would keep this control alive and keep invoking it
        /// after it leaves the tree; every subscription made in ContentLoaded is undone here.
        /// </summary>
        private void ContentUnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            MessageEvents.OnChangeLangEvent -= MessageEvents_OnChangeLangEvent;
            MessageEvents.OnNtyTranscribeChangedEvent -= MessageEvents_OnNtyTranscribeChangedEvent;
            MessageEvents.OnNtyTranslateChangedEvent -= MessageEvents_OnNtyTranslateChangedEvent;
            MessageEvents.OnHasTransDurationEvent -= MessageEvents_OnHasTransDurationEvent;
        }

        /// <summary>
        /// Loaded can fire again after an Unloaded, so subscribing here rather than in the
        /// constructor keeps exactly one handler per event.
        /// </summary>
        private void ContentLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            MessageEvents.OnChangeLangEvent += MessageEvents_OnChangeLangEvent;
            MessageEvents.OnNtyTranscribeChangedEvent += MessageEvents_OnNtyTranscribeChangedEvent;
            MessageEvents.OnNtyTranslateChangedEvent += MessageEvents_OnNtyTranslateChangedEvent;
            MessageEvents.OnHasTransDurationEvent += MessageEvents_OnHasTransDurationEvent;
        }

        /// <summary>
        /// With a jwtToken the quota lookup is skipped and only the transcribe flag decides.
        /// Without one, transcription starts only if the flag is 1 and the remaining quota is above
        /// zero. A failed lookup leaves the checkboxes unchanged.
        /// </summary>
        internal void InternalEvents_OnIsFirstEstablishingConnectionEvent()
        {
            if(GlobalMeetingInfo.RpcParam.jwtToken != null)
            {
                if(GlobalMeetingInfo.RpcParam.transcribe == 1) 
                { 
                    // The caller may be off the UI thread; the command is sent through the
                    // dispatcher so it runs on the UI thread.
                    Application.Current.Dispatcher.Invoke(() => 
                    {
                        CommandController.SendCommand(new CommandArgs
                        {
                            command = "SWITCH_TRANSCRIBE",
                            data = new { act = "on" }
                        });
                    });
                    return;
                }
                else
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        TranServiceCheckBox.IsChecked = false;
                        TranslateCheckBox.IsChecked = false;
                    });
                    return;
                }
            }

            ApiResponse ret = RtcMessageController.GetRemainTransDurationAsync();
            if (ret != null && ret.retcode == "000000")
            {
                // A missing totalQutas counts as 0, so a reply without the field unchecks both
                // toggles, the same as an exhausted quota.
                long totalQutas = (long)(ret.biz["totalQutas"] ?? 0);
                if (GlobalMeetingInfo.RpcParam.transcribe == 1 && totalQutas > 0)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        CommandController.SendCommand(new CommandArgs
                        {
                            command = "SWITCH_TRANSCRIBE",
                            data = new { act = "on" }
                        });
                    });
                }
                else
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        TranServiceCheckBox.IsChecked = false;
                        TranslateCheckBox.IsChecked = false;
                    });
                }
            }
        }

        private void MessageEvents_OnHasTransDurationEvent(object sender, MessageEventArgs e)
        {
            // Only events with from equal to 1 are handled; any other source is ignored.
            if ((int)e.data["from"] == 1)
            {
                if ((bool)e.data["hasTransDuration"] == false)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        TranServiceCheckBox.IsChecked = false;
                        TranslateCheckBox.IsChecked = false;
                    });
                }
            }
        }

        private void MessageEvents_OnNtyTranslateChangedEvent(object sender, MessageEventArgs e)
        {
            // Non-hosts have the toggle rows collapsed by Init, so for them the change is not
            // written into the checkbox.
            if (!RoleEnumHelper.IsHost(GlobalMeetingInfo.Meeting.GetAttendeeByAccountId(GlobalMeetingInfo.LocalAccountId).role))
            {
                return;
            }

            Application.Current.Dispatcher.Invoke(() =>
            {
                TranslateCheckBox.IsChecked = GlobalMeetingInfo.Meeting.Translate;
            });
        }

        private void MessageEvents_OnNtyTranscribeChangedEvent(object sender, MessageEventArgs e)
        {
            if (!RoleEnumHelper.IsHost(GlobalMeetingInfo.Meeting.GetAttendeeByAccountId(GlobalMeetingInfo.LocalAccountId).role))
            {
                return;
            }

            Application.Current.Dispatcher.Invoke(() =>
            {
                TranServiceCheckBox.IsChecked = GlobalMeetingInfo.Meeting.AllowTranscribe;
                // Turning transcription off also clears the subtitle checkbox; only the checkbox
                // is changed here, not the subtitle window or panel.
                if (TranServiceCheckBox.IsChecked == false)
                {
                    ShowSubtitleCheckBox.IsChecked = false;
                }
                // A Lang other than "cn" or "en" leaves both labels as they were.
                if (GlobalMeetingInfo.Meeting.Lang == "cn")
                {
                    SourceLangLabel.Content = "中文";
                    TargetLangLabel.Content = "英文";
                }
                else if (GlobalMeetingInfo.Meeting.Lang == "en")
                {
                    SourceLangLabel.Content = "英文";
                    TargetLangLabel.Content = "中文";
                }
            });

        }

        private void SetChangeLang()
        {
            // A missing config key defaults to "cn"; any value other than "en" shows Chinese as
            // the source language.
            string lang = ConfigFileUtil.GetValueByKey("lang") ?? "cn";
            if (lang == "en")
            {
                SourceLangLabel.Content = "英文";
                TargetLangLabel.Content = "中文";
            }
            else
            {
                SourceLangLabel.Content = "中文";
                TargetLangLabel.Content = "英文";
            }
        }

        private void MessageEvents_OnChangeLangEvent(object sender, String message)
        {
            // The message is parsed as JSON and only its "lang" field is read. The labels are
            // swapped only when they disagree with the new value, so a repeated event changes
            // nothing.
            JObject jsonObj = message.ToEntity<JObject>();
            string lang = (string)jsonObj["lang"];
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (SourceLangLabel.Content.Equals("中文") && lang.Equals("en"))
                {
                    SourceLangLabel.Content = "英文";
                    TargetLangLabel.Content = "中文";
                }
                if (SourceLangLabel.Content.Equals("英文") && lang.Equals("cn"))
                {
                    SourceLangLabel.Content = "中文";
                    TargetLangLabel.Content = "英文";
                }
            });
        }

        /// <summary>
        /// The popup is kept so TranService_Click can close it before showing the switch-off tip.
        /// </summary>
        internal void Attach(Popup popup)
        {
            _aiServiceMenu = popup;
        }

        /// <summary>
        /// The from value is stored for ShowSubtitle_Click. The subtitle checkbox is on when either
        /// the floating SubtitleWindow or the pinned subtitle panel is visible.
        /// </summary>
        internal void Init(int from)
        {
            _fromType = from;
            bool isHost = RoleEnumHelper.IsHost(GlobalMeetingInfo.Meeting.GetAttendeeByAccountId(GlobalMeetingInfo.LocalAccountId).role);
            if (isHost)
            {
                TranServiceStack.Visibility = System.Windows.Visibility.Visible;
                TanslateStack.Visibility = System.Windows.Visibility.Visible;
                ChangeLanguageStack.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                TranServiceStack.Visibility = System.Windows.Visibility.Collapsed;
                TanslateStack.Visibility = System.Windows.Visibility.Collapsed;
                ChangeLanguageStack.Visibility = System.Windows.Visibility.Visible;
            }
            TranServiceCheckBox.IsChecked = GlobalMeetingInfo.Meeting.AllowTranscribe;
            TranslateCheckBox.IsChecked = GlobalMeetingInfo.Meeting.Translate;

            if (SubtitleWindow.GetInstance().IsVisible || MainWindow.Instance().MeetingRoom.PinTab.SubtitlePanel.IsVisible)
            {
                ShowSubtitleCheckBox.IsChecked = true;
            }
            else
            {
                ShowSubtitleCheckBox.IsChecked = false;
            }
        }

        /// <summary>
        /// Returns true only when the lookup succeeds and totalQutas is positive. A quota of 0 or
        /// below also unchecks TranServiceCheckBox and shows the exhausted-quota tip, even when
        /// called from Translate_Click. A null reply or any retcode other than "000000" shows the
        /// service-error tip.
        /// </summary>
        private bool checkTransDuration()
        {
            ApiResponse ret = RtcMessageController.GetRemainTransDurationAsync();
            if (ret != null && ret.retcode == "000000")
            {
                long totalQutas = (long)(ret.biz["totalQutas"] ?? 0);
                if (totalQutas <= 0)
                {
                    TranServiceCheckBox.IsChecked = false;
                    InternalEvents.TriggerMainWindowTopTipChanged("您的转写时长已用完，请登录至官网购买！");
                    return false;
                }
                return true;
            }
            else
            {
                InternalEvents.TriggerMainWindowTopTipChanged("服务异常，请稍后重试");
                return false;
            }            
        }

        private void TranService_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // IsChecked already holds the state after the click: false means the user is switching
            // off, and true or null counts as on.
            string act = TranServiceCheckBox.IsChecked == false ? "off" : "on";
            if (String.Equals("off", act))
            {
                // Switching off is not sent from here. The popup is closed, the SwtichTransOffTips
                // window is shown, and the checkbox is put back to checked.
                SwtichTransOffTips.GetInstance().Show();

                _aiServiceMenu.IsOpen = false;
                TranServiceCheckBox.IsChecked = true;
            }
            else
            {
                // The checkbox is unchecked again here because checkTransDuration also returns
                // false on a failed lookup, where it leaves the checkbox alone.
                if (checkTransDuration() == false)
                {
                    TranServiceCheckBox.IsChecked = false;
                    return;
                }
                CommandController.SendCommand(new CommandArgs
                {
                    command = "SWITCH_TRANSCRIBE",
                    data = new { act = act }
                });
            }
        }

        private void ShowSubtitle_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Marks the click as handled so the routed event does not go on to parent elements of
            // the popup.
            e.Handled = true;
            if (_fromType == 1)
            {
                if (SubtitleWindow.GetInstance().IsVisible)
                {
                    SubtitleWindow.GetInstance().RemoveSubtitleWidget();
                    SubtitleWindow.GetInstance().Hide();
                }
                else
                {
                    // When opened with from equal to 1, the floating window is toggled. The pinned
                    // tab selection is cleared with -1 before the window is shown, so subtitles
                    // are not shown in two places.
                    PinTabEvent.SetSelectTab(-1);
                    SubtitleWindow.GetInstance().InstallSubtitleWidget();
                    SubtitleWindow.GetInstance().Show();
                }
            }
            else
            {
                if (SubtitleWindow.GetInstance().IsVisible)
                {
                    SubtitleWindow.GetInstance().RemoveSubtitleWidget();
                    SubtitleWindow.GetInstance().Hide();
                    return;
                }
                // In any other mode, a visible floating window is hidden first. Otherwise the
                // pinned subtitle panel is toggled: selecting tab -1 closes it and tab 0 opens it.
                if (MainWindow.Instance().MeetingRoom.PinTab.SubtitlePanel.IsVisible)
                {
                    PinTabEvent.SetSelectTab(-1);
                }
                else
                {
                    PinTabEvent.SetSelectTab(0);
                }
            }
        }

        private void Translate_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The quota is checked only when turning translation on, so it can always be switched
            // off.
            if(TranslateCheckBox.IsChecked == true)
            {
                if (checkTransDuration() == false)
                {
                    TranslateCheckBox.IsChecked = false;
                    return;
                }
                // When transcription is off, SWITCH_TRANSCRIBE on is sent before SWITCH_TRANSLATE,
                // so transcription is asked to start first.
                if (TranServiceCheckBox.IsChecked == false)
                {
                    CommandController.SendCommand(new CommandArgs
                    {
                        command = "SWITCH_TRANSCRIBE",
                        data = new { act = "on" }
                    });
                }
            }
            // The translate command always carries from "1", the same value
            // MessageEvents_OnHasTransDurationEvent filters on.
            string act = TranslateCheckBox.IsChecked == false ? "off" : "on";
            CommandController.SendCommand(new CommandArgs
            {
                command = "SWITCH_TRANSLATE",
                data = new
                {
                    act =act,
                    from = "1"
                }
            });
        }

        private void ChangeLanguage_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Marks the mouse event as handled so it stops at the language row.
            e.Handled = true;
        }

        private void ClickChangeLang(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {            
            // With transcription on, this does nothing. With it off, the "enable transcription
            // first" tip appears only when the quota check passes; on failure, checkTransDuration
            // has already shown its own tip.
            string act = TranServiceCheckBox.IsChecked == false ? "off" : "on";
            if(act == "off")
            {
                if (checkTransDuration() == false)
                {
                    return;
                }
                else
                {
                    InternalEvents.TriggerMainWindowTopTipChanged("请先开启【转写服务】");
                    return;
                }
            }
        }
    }
}
