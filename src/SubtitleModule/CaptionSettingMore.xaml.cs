/*
 * Drives the caption settings panel that picks the caption text size from five fixed presets and
 * shows the host-only switch that lets attendees open captions. Choosing a preset stores it in
 * GlobalMeetingInfo.CaptionTextSize and raises CaptionTextSizeChange, which this control also
 * handles to refresh its size label. The size popup opens on hover and closes after a 100 ms delay
 * unless the pointer has entered it. Handlers are added on Loaded and removed on Unloaded.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using log4net;
using lansaTor.Common.Utils;
using lansaTor.Controllers;
using System.Windows.Controls;
using System.Windows.Input;

namespace lansaTor.SubtitleModule
{
    /// <summary>
    /// CaptionSettingMore.xaml 的交互逻辑
    /// </summary>
    public partial class CaptionSettingMore : UserControl
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(CaptionSettingMore));
        /// <summary>
        /// Set while the pointer is inside the size popup; read after the leave delay to decide
        /// whether to close it.
        /// </summary>
        private bool _enteredTextSizeSelectPopup = false;
        public CaptionSettingMore()
        {
            InitializeComponent();

            Loaded += Content_loaded;
            Unloaded += Content_unLoaded;

            // Presets run from smallest to largest; the label shows CaptionTextSize, so picking
            // the third preset displays 24.
            TextSizeList.ItemsSource = new List<CaptionItemTextSize>
            {
                new CaptionItemTextSize
                {
                    HeadTextSize = 8.25,
                    HeadBorderSize = 22,
                    CaptionTextSize = 14
                },
                new CaptionItemTextSize
                {
                    HeadTextSize = 10.5,
                    HeadBorderSize = 28,
                    CaptionTextSize = 18
                },
                new CaptionItemTextSize
                {
                    HeadTextSize = 13.5,
                    HeadBorderSize = 36,
                    CaptionTextSize = 24
                },
                new CaptionItemTextSize
                {
                    HeadTextSize = 18,
                    HeadBorderSize = 48,
                    CaptionTextSize = 32
                },
                new CaptionItemTextSize
                {
                    HeadTextSize = 22.5,
                    HeadBorderSize = 60,
                    CaptionTextSize = 40
                },

            };
        }

        private void Content_unLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Mirrors the subscriptions in Content_loaded so the event holders neither keep this
            // control alive nor call it twice after a reload.
            InternalEvents.AllowAttendeeOpen -= OnAllowAttendeeOpen;
            InternalEvents.CaptionTextSizeChange -= InternalEvents_CaptionTextSizeChange;
            InternalEvents.UserRoleChanged -= OnUserRoleChanged;
        }

        private void InternalEvents_CaptionTextSizeChange()
        {
            // Sets the label without the dispatcher, so it relies on the event being raised on the
            // UI thread, as TextSizeSelected does.
            CurrentTextSize.Text = GlobalMeetingInfo.CaptionTextSize.CaptionTextSize.ToString();
        }

        private void Content_loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // BorderAllow visibility is not set on load; it changes only when
            // UpdateBorderAllowVisibility runs, from a role change or a caller.
            CurrentTextSize.Text = GlobalMeetingInfo.CaptionTextSize.CaptionTextSize.ToString();
            UpdateAllowAttendeeOpen();
            InternalEvents.AllowAttendeeOpen += OnAllowAttendeeOpen;
            InternalEvents.CaptionTextSizeChange += InternalEvents_CaptionTextSizeChange;
            InternalEvents.UserRoleChanged += OnUserRoleChanged;
        }

        private void OnUserRoleChanged(Models.Attendee attendee)
        {
            Dispatcher.InvokeAsync(() =>
            {
                // There is no source type here: the host switch follows host status alone.
                UpdateBorderAllowVisibility();
            });
        }

        private void OnAllowAttendeeOpen(bool obj)
        {
             Dispatcher.InvokeAsync(UpdateAllowAttendeeOpen);
        }

        private void UpdateAllowAttendeeOpen()
        {
            AllowAttendeeOpen.Visibility = GlobalMeetingInfo.Meeting.AttendeeSubtitlesStatus
                ? System.Windows.Visibility.Visible
                : System.Windows.Visibility.Collapsed;
        }

        public void UpdateBorderAllowVisibility()
        {

                //来自底部控制台，检查当前是否为主席，来决定显示还是隐藏 主持人允许参会者开启字幕开关（包含上方一段提示）
            BorderAllow.Visibility = GlobalMeetingInfo.IsHost() ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            BorderAboveAllowAttendeeOpen.Visibility = GlobalMeetingInfo.IsHost() ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        

        }


        /// <summary>
        /// 字号大小选择区域
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnEnterSizeSelect(object sender, MouseEventArgs e)
        {
            TextSizeList.Items.Refresh();
            _enteredTextSizeSelectPopup = false;
            TextSizeSelectPopup.IsOpen = true;
        }

        private async void OnLeaveSizeSelect(object sender, MouseEventArgs e)
        {
            // Each leave starts its own 100 ms wait; if the pointer entered the popup meanwhile,
            // the flag is true and the popup stays open.
            await Task.Delay(100);
            if (!_enteredTextSizeSelectPopup)
            {
                TextSizeSelectPopup.IsOpen = false;
            }
        }

        private void ClickAllow(object sender, MouseButtonEventArgs e)
        {
            // Requests the opposite of the current status and closes open setting popups; the
            // indicator updates when AllowAttendeeOpen is raised.
            CommandController.AllowAttendeeOpen(!GlobalMeetingInfo.Meeting.AttendeeSubtitlesStatus);
            InternalEvents.TriggerCloseCaptionSetting();
        }

        private void TextSizeSelectPopupMouseEnter(object sender, MouseEventArgs e)
        {
            _enteredTextSizeSelectPopup = true;
            TextSizeSelectPopup.IsOpen = true;
        }

        private void TextSizeSelectPopupMouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the popup closes it at once and clears the flag.
            _enteredTextSizeSelectPopup = false;
            TextSizeSelectPopup.IsOpen = false;
        }

        private void TextSizeSelected(object sender, MouseButtonEventArgs e)
        {
            ListViewItem? listViewItem = sender as ListViewItem;
            CaptionItemTextSize itemTextSize = (CaptionItemTextSize)listViewItem?.DataContext;
            
            Log.Debug($"选择的字号是：{itemTextSize}");
            
            TextSizeSelectPopup.IsOpen = false;
            // The lifted comparison is false when itemTextSize is null, so a missing selection
            // leaves the stored size unchanged; every preset has a positive HeadBorderSize.
            if (itemTextSize?.HeadBorderSize > 0)
            {
                GlobalMeetingInfo.CaptionTextSize = itemTextSize;

                InternalEvents.TriggerCaptionTextSizeChanged();
            }
        }
    }
}
