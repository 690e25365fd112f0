/*
 * Opens, switches or closes the meeting side panels: tab 0 goes to the subtitle panel, 1 to the
 * members panel and 2 to the chat panel. Both public SetSelectTab overloads run UpdatePinTab on
 * the UI dispatcher. UpdatePinTab decides whether a panel opens in its own window, docks into the
 * main window's PinTab, or toggles a docked tab that is already shown. UpdateMainWindow docks or
 * collapses PinTab, changing the main window's width and MinWidth to match. All state lives in
 * singleton windows and widgets, so a call's result depends on which of them are visible at that
 * moment.
 */
using lansaTor.ChatModule;
using lansaTor.Common.Utils;
using lansaTor.Controllers;
using lansaTor.Layout;
using lansaTor.Members;
using lansaTor.SubtitleModule;
using log4net;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace lansaTor.PinTab
{
    public class PinTabEvent
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(PinTabEvent));

        /// <summary>
        /// Dispatcher.Invoke is synchronous, so the caller waits until the UI thread has applied
        /// the change. An empty accountId keeps every private-chat branch off.
        /// </summary>
        public static void SetSelectTab(int tab, int type = 0, int secondTab = 0)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                Log.Debug($"UpdatePinTab，tab:{tab}，type:{type}，secondTab：{secondTab}");
                UpdatePinTab(tab, "", type, secondTab);
            });
        }

        /// <summary>
        /// Passes type and secondTab as 0, so only tab and accountId affect the outcome.
        /// </summary>
        public static void SetSelectTab(int tab, string accountId)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                Log.Debug($"UpdatePinTab，tab:{tab}，accountId:{accountId}");
                UpdatePinTab(tab, accountId, 0, 0);
            });
        }

        /// <summary>
        /// The checks run in a fixed order and each one can return early: negative tab, local
        /// sharing, maximized window, then the docked-panel toggle.
        /// </summary>
        private static void UpdatePinTab(int tab, string accountId, int type, int secondTab)
        {
            Log.Debug($"UpdatePinTab，tab:{tab}，accountId:{accountId}，type:{type}");
            // Any negative tab collapses the docked panel, and UpdateMainWindow then clears its
            // content.
            if (tab < 0)
            {
                UpdateMainWindow(false, tab, accountId);
                return;
            }

            // While the local account is sharing, a private chat or the members panel opens in its
            // own window. Any other request falls through to the checks below.
            if (GlobalMeetingInfo.Meeting.sharingAid == GlobalMeetingInfo.LocalAccountId)
            {
                if (!string.IsNullOrEmpty(accountId))
                {
                    //操作私聊
                    if (!ChatWindow.GetInstance().IsVisible)
                    {
                        // This runs only when ChatWindow is hidden. Docked tab 2 is closed before
                        // the chat widget is installed into ChatWindow; if ChatWindow is already
                        // visible, only the private-chat target changes.
                        MainWindow.Instance().CloseTab(2);
                        ChatWindow.GetInstance().InstallChatWidget();
                        ChatWindow.GetInstance().Show();
                    }

                    ChatView.GetInstance().SetPrivateChatAid(accountId);
                    
                    return;
                }
                else
                {
                    if (tab == 1)
                    {
                        MainWindow.Instance().CloseTab(1);
                        MembersWindow.GetInstance().InstallMemberWidget();
                        // A secondTab of 1 is the only sub-tab value forwarded. Any other value
                        // leaves the members widget on its current sub-tab.
                        if (secondTab == 1)
                        {
                            MembersWidget.GetInstance().SetCurrentTab(secondTab);
                        }

                        MembersWindow.GetInstance().Show();
                        return;
                    }
                }
            }

            if (MainWindow.Instance().WindowState == WindowState.Maximized)
            {
                // Type 1 forces docking even in full screen. Full screen is first turned off on
                // the first BaseVideoLayout in the room grid, if one exists.
                if (type == 1)
                {
                    if (MainWindow.Instance().fullScreen)
                    {
                        BaseVideoLayout resultLayout = MainWindow.Instance().MeetingRoom.LayoutGrid.Children
                            .OfType<BaseVideoLayout>().FirstOrDefault(i => true);
                        if (resultLayout != null) resultLayout.FullScreen = false;
                    }

                    UpdateMainWindow(true, tab, accountId);
                    Log.Debug($"全屏下合并窗口：{tab}");
                    return;
                }

                // In full screen with no docked panel, the requested tab opens as a separate
                // window instead of widening the main window.
                if (!MainWindow.Instance().MeetingRoom.PinTab.IsVisible && MainWindow.Instance().fullScreen)
                {
                    if (tab == 0)
                    {
                        SubtitleWindow.GetInstance().InstallSubtitleWidget();
                        SubtitleWindow.GetInstance().Show();
                    }
                    else if (tab == 1)
                    {
                        MembersWindow.GetInstance().InstallMemberWidget();
                        if (secondTab == 1)
                        {
                            MembersWidget.GetInstance().SetCurrentTab(secondTab);
                        }

                        MembersWindow.GetInstance().Show();
                    }
                    else if (tab == 2)
                    {
                        ChatWindow.GetInstance().InstallChatWidget();
                        ChatWindow.GetInstance().Show();
                        if (!string.IsNullOrEmpty(accountId))
                        {
                            ChatView.GetInstance().SetPrivateChatAid(accountId);                            
                        }
                    }

                    // Clears the docked panel after the separate window is shown. A tab other than
                    // 0, 1 or 2 just clears it.
                    MainWindow.Instance().MeetingRoom.PinTab.ClearContent();
                    return;
                }
            }

            // A docked panel that is already open acts as a toggle. A hidden tab is made visible,
            // and a visible one reaches the final else and is closed. For example, tab 0 while
            // subtitles are showing leads to CloseTab(0).
            if (MainWindow.Instance().MeetingRoom.PinTab.IsVisible)
            {
                if (tab == 0 &&
                    !MainWindow.Instance().MeetingRoom.PinTab.IsSubTitleVisible())
                {
                    MainWindow.Instance().MeetingRoom.PinTab.SetSubtitleVisibility(Visibility.Visible);
                }
                else if (tab == 1 &&
                         !MainWindow.Instance().MeetingRoom.PinTab.IsAttendeeVisible())
                {
                    if (secondTab == 1)
                    {
                        MembersWidget.GetInstance().SetCurrentTab(secondTab);
                    }

                    MainWindow.Instance().MeetingRoom.PinTab.SetAttendeeVisibility(Visibility.Visible);
                }
                else if (tab == 2)
                {
                    // When the chat tab is not showing, an open ChatWindow with an account id
                    // takes the private chat. Otherwise the docked chat tab is shown and targeted.
                    if (!MainWindow.Instance().MeetingRoom.PinTab.IsChatVisible())
                    {
                        if (ChatWindow.GetInstance().IsVisible && !string.IsNullOrEmpty(accountId))
                        {
                            ChatView.GetInstance().SetPrivateChatAid(accountId);
                        }
                        else
                        {
                            MainWindow.Instance().MeetingRoom.PinTab.SetChatVisibility(Visibility.Visible);
                            if (!string.IsNullOrEmpty(accountId))
                            {
                                MainWindow.Instance().MeetingRoom.PinTab.SetPrivateChatAid(accountId);
                            }
                        }
                    }
                    else
                    {
                        // When chat is already docked, an account id only switches the
                        // private-chat target. With no account id, the tab is closed.
                        if (ChatWindow.GetInstance().IsVisible && !string.IsNullOrEmpty(accountId))
                        {
                            ChatView.GetInstance().SetPrivateChatAid(accountId);
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(accountId))
                            {
                                MainWindow.Instance().MeetingRoom.PinTab.SetPrivateChatAid(accountId);
                            }
                            else
                            {
                                MainWindow.Instance().MeetingRoom.PinTab.CloseTab(tab);
                            }
                        }
                    }
                }
                else if (tab == 1 && secondTab == 1)
                {
                    MembersWidget.GetInstance().SetCurrentTab(1);
                }
                else
                {
                    MainWindow.Instance().MeetingRoom.PinTab.CloseTab(tab);
                }
            }
            else
            {
                // A visible ChatWindow takes the private-chat request, so the main window is not
                // widened.
                if (ChatWindow.GetInstance().IsVisible && !string.IsNullOrEmpty(accountId))
                {
                    //操作私聊
                    ChatView.GetInstance().SetPrivateChatAid(accountId);
                    return;
                }

                UpdateMainWindow(true, tab, accountId, secondTab);
            }
        }

        /// <summary>
        /// Docking adds a fixed 360-wide panel to the window width. Collapsing takes the panel
        /// width away again.
        /// </summary>
        private static void UpdateMainWindow(bool showPinTab, int tab, string accountId, int secondTab = 0)
        {
            Log.Debug($"UpdateMainWindow，showPinTab:{showPinTab}，tab:{tab}，accountId:{accountId}，secondTab:{secondTab}");
            var width = MainWindow.instance.Width;
            if (showPinTab)
            {
                // Screen bounds are in device pixels and are divided by the scale to compare with
                // window sizes. For example, a 2560-wide screen at scale 1.5 gives 1706.67. A 1400
                // window plus 360 is 1760, so width2 is clamped to 1706.67.
                var scale = ScreenHelper.GetScale();
                var scaleWidth = 360;
                var screen = ScreenHelper.CurrentScreen(MainWindow.instance);
                var width2 = width + scaleWidth;
                // A negative Left counts as 0 before the screen's left bound is subtracted.
                // Math.Abs then keeps the offset positive.
                var left = (MainWindow.instance.Left <= 0 ? 0 : MainWindow.instance.Left) - screen.Bounds.Left;
                var leftValue = Math.Abs(left) / scale;
                Log.Debug($"缩放比例22:{scale}，width:{screen.Bounds.Width}，left:{leftValue}，screenLeft:{screen.Bounds.Left}");
                if (screen.Bounds.Width / scale < width2)
                {
                    width2 = screen.Bounds.Width / scale;
                }
               
                MainWindow.Instance().MeetingRoom.PinTab.Width = scaleWidth;
                // If the widened window would go past the screen's right edge, it is centred on
                // that screen. In the example above, the clamped width2 of 1706.67 on a screen at
                // left 0 gives Left = 0 + (1706.67 - 1706.67) * 0.5 = 0.
                if (leftValue + width2 > screen.Bounds.Width/ scale)
                {
                    MainWindow.instance.Left = screen.Bounds.Left / scale + (screen.Bounds.Width / scale - width2) * 0.5;
                }

                MainWindow.Instance().MeetingRoom.PinTab.Visibility = Visibility.Visible;
                // MinWidth is 1320 while the panel is docked and drops back to 960 when the panel
                // is collapsed.
                MainWindow.Instance().MinWidth = 1320;
                MainWindow.Instance().Width = width2;
                // UpdateLayout runs before SetCurrentTab, so the panel is already measured when
                // its content is switched.
                MainWindow.Instance().UpdateLayout();
                if (tab >= 0)
                {
                    MainWindow.Instance().MeetingRoom.PinTab.SetCurrentTab(tab, accountId);

                    if (tab == 1 && secondTab == 1)
                    {
                        MembersWidget.GetInstance().SetCurrentTab(1);
                    }
                }
            }
            else
            {
                // The panel width is read before collapsing because it is subtracted from the
                // current width. A maximized window gets a fixed width of 960 instead.
                var pinTabWidth = MainWindow.Instance().MeetingRoom.PinTab.Width;
                MainWindow.Instance().MeetingRoom.PinTab.Visibility = Visibility.Collapsed;
                MainWindow.Instance().MinWidth = 960;
                if (MainWindow.instance.WindowState == WindowState.Maximized)
                {
                    MainWindow.Instance()
                        .Width = 960;
                }
                else
                {
                    MainWindow.Instance().Width = width - pinTabWidth;
                }

                MainWindow.Instance().UpdateLayout();
                // Content is cleared only for a negative tab. Collapsing from the type-1 or other
                // paths keeps the panel's content.
                if (tab < 0)
                {
                    MainWindow.Instance().MeetingRoom.PinTab.ClearContent();
                }
            }
        }
    }
}
