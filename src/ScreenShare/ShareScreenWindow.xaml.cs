/*
 * Shows a topmost window, hidden from the taskbar, that lists the screens and application windows
 * returned by XRTCApi as clickable tiles and starts capture of the one the user picks. After
 * loading, it fetches the source list and builds one ShareWindowItem per screen or application
 * source, tagging each with its index in the list and placing it in screen_lists or app_lists. It
 * then pre-checks a tile. Clicking a tile raises ChooseSharePositionEvent with that index, and
 * UpdateItemStyle uses it to keep a single tile checked across both panels. The audio checkbox and
 * the close button write the ShareAudio config key, and sharing marks the local sharing state
 * Started.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using lansaTor.Common.Utils;
using lansaTor.Controlbar;
using lansaTor.Controllers;
using lansaTor.XrtcWrapper;
using log4net;
using SharpVectors.Converters;

// ReSharper disable All

namespace lansaTor.ScreenShare
{
    public partial class ShareScreenWindow
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ShareScreenWindow));

        public ShareScreenWindow()
        {
            InitializeComponent();
            this.ShowInTaskbar = false;
            this.Topmost = true;
            Loaded += ShareScreenWindow_Loaded;
            Unloaded += ShareScreenWindow_UnLoaded;
            // The event is static, so the handler is removed again in Unloaded to stop it reaching
            // a window that is gone.
            InternalEvents.ChooseSharePositionEvent += UpdateItemStyle;
        }

        private void ShareScreenWindow_UnLoaded(object sender, RoutedEventArgs e)
        {
            InternalEvents.ChooseSharePositionEvent -= UpdateItemStyle;
        }

        private void ShareScreenWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Log.Debug("共享选择窗口加载完成");
            // Queuing the fetch lets Loaded return first; a failure is caught and logged, leaving
            // the panels empty instead of crashing the window.
            this.Dispatcher?.InvokeAsync(() =>
            {
                try
                {
                    InitScreenCaptureSourcesLists();
                }
                catch (Exception ex)
                {
                    Log.Warn($"获取共享目标窗口列表出错：{ex}");
                }
            });
        }

        private void InitScreenCaptureSourcesLists()
        {
            // Sizes requested from the wrapper for each source's thumbnail and icon images.
            XrtcWrapper.SIZE thumbSize;
            thumbSize.width = 126;
            thumbSize.height = 72;

            XrtcWrapper.SIZE iconSize;
            iconSize.width = 48;
            iconSize.height = 48;

            Log.Info("开始获取共享目标窗口列表");
            var sourceList = XrtcWrapper.XRTCApi.GetScreenCaptureSourceList(thumbSize, iconSize);
            Log.Info($"完成获取共享目标窗口列表，共{sourceList.Count}个目标窗口");

            // With an empty list, no tiles are built and nothing is pre-checked, so the share
            // button does nothing.
            if (sourceList.Any())
            {
                for (int i = 0; i < sourceList.Count; i++)
                {
                    // A per-iteration copy, so each closure captures its own index rather than the
                    // shared loop variable.
                    var position = i;
                    var sourceInfo = sourceList[i];
                    var hwnd = sourceInfo.sourceId;

                    // Source types other than these two are skipped, but their index is still used
                    // up, so positions can have gaps.
                    switch (sourceInfo.sourceType)
                    {
                        case XrtcWrapper.XRTCScreenCaptureSourceType.XRTCScreenCaptureSourceTypeApplication:
                            // This code already runs on the dispatcher thread through InvokeAsync,
                            // so Invoke runs the tile setup inline and in list order.
                            Dispatcher.Invoke(() =>
                            {
                                ShareWindowItem item = new ShareWindowItem();
                                item.SetItemSize(ListDesktop.ActualWidth / 4, ListDesktop.ActualHeight);
                                item.SetWindowForHWND(hwnd);
                                item.SetItemTitle(sourceInfo.sourceName, "");
                                item.SetThumbnail(sourceInfo.thumbImage);
                                item.SetShareType(sourceInfo.sourceType);
                                item.SetPosition(position);
                                item.SetIcon(sourceInfo.iconImage);
                                app_lists.Children.Add(item);
                            });
                            break;
                        case XrtcWrapper.XRTCScreenCaptureSourceType.XRTCScreenCaptureSourceTypeScreen:
                            Dispatcher.Invoke(() =>
                            {
                                ShareWindowItem item = new ShareWindowItem();
                                item.SetItemSize(ListDesktop.ActualWidth / 4, ListDesktop.ActualHeight);
                                item.SetWindowForHWND(hwnd);
                                // The label replaces "Desktop" with " 桌面", so "Desktop1" shows as
                                // " 桌面1". The unchanged name is passed as realName, so GetTitle
                                // still returns "Desktop1".
                                item.SetItemTitle($"{sourceInfo.sourceName.Replace("Desktop"," 桌面") }", $"{sourceInfo.sourceName}");
                                item.SetThumbnail(sourceInfo.thumbImage);
                                item.SetIcon(sourceInfo.iconImage);
                                item.SetPosition(position);
                                item.SetShareType(sourceInfo.sourceType);
                                screen_lists.Children.Add(item);
                            });
                            break;
                    }
                }

                // Runs after all tiles exist. It prefers the first screen and falls back to the
                // first application. Check only marks the tile and does not raise the selection
                // event.
                Dispatcher.InvokeAsync(() =>
                {
                    if (screen_lists.Children.OfType<ShareWindowItem>().Any())
                    {
                        var item = screen_lists.Children.OfType<ShareWindowItem>().FirstOrDefault();
                        item?.Check();
                    }
                    else
                    {
                        var item = app_lists.Children.OfType<ShareWindowItem>().FirstOrDefault();
                        item?.Check();
                    }
                });
            }
        }

        /// <summary>
        /// A checked box stores ShareAudio as "0"; an unchecked box (below) stores "1".
        /// </summary>
        private void Select_audio_Checked(object sender, RoutedEventArgs e)
        {
            var setting = new Dictionary<string, string>
            {
                { "ShareAudio", "0"}
            };
            lansaTor.Common.Utils.ConfigFileUtil.WriteConfigFile(setting);
        }

        private void Select_audio_UnChecked(object sender, RoutedEventArgs e)
        {
            var setting = new Dictionary<string, string>
            {
                { "ShareAudio", "1"}
            };
            lansaTor.Common.Utils.ConfigFileUtil.WriteConfigFile(setting);
        }

        /// <summary>
        /// Enforces single selection across both panels. Positions come from one source list, so
        /// they are unique across app_lists and screen_lists. For example, if tile 0 is checked and
        /// tile 2 is clicked, tile 0 gets UpdateStyle and tile 2 gets Check. A checked tile whose
        /// position matches is left as it is.
        /// </summary>
        private void UpdateItemStyle(int position)
        {
            foreach (var item in app_lists.Children)
            {
                if (item is ShareWindowItem)
                {
                    if ((item as ShareWindowItem).IsChecked)
                    {
                        if ((item as ShareWindowItem).GetPosition() != position)
                        {
                            (item as ShareWindowItem).UpdateStyle();
                        }
                    }
                    else if ((item as ShareWindowItem).GetPosition() == position)
                    {
                        (item as ShareWindowItem).Check();
                    }
                }
            }
            // The same pass for screen tiles, since the previous selection may sit in either
            // panel.
            foreach (var item in screen_lists.Children)
            {
                if (item is ShareWindowItem)
                {
                    if ((item as ShareWindowItem).IsChecked)
                    {
                        if ((item as ShareWindowItem).GetPosition() != position)
                        {
                            (item as ShareWindowItem).UpdateStyle();
                        }
                    }
                    else if ((item as ShareWindowItem).GetPosition() == position)
                    {
                        (item as ShareWindowItem).Check();
                    }
                }
            }
        }

        private void Btn_Close(object sender, MouseButtonEventArgs e)
        {
            Log.Info("主动关闭了共享窗口选择页面");
            string audioValue = ConfigFileUtil.GetValueByKey("ShareAudio");
            // Closing without sharing turns a stored "0" back to "1", undoing a checked audio box.
            if ("0".Equals(audioValue))
            {
                var setting = new Dictionary<string, string>
                {
                    { "ShareAudio", "1"}
                };
                lansaTor.Common.Utils.ConfigFileUtil.WriteConfigFile(setting);
            }
            this.Close();
        }

        /// <summary>
        /// Starts capture of the checked tile. Reached again from the share bar's "new share",
        /// the capture is already running, so only its source changes.
        /// </summary>
        private void Btn_share_Click(object sender, MouseButtonEventArgs e)
        {
            // Screens are searched before applications. With single selection, at most one tile
            // should match.
            var item = screen_lists.Children.OfType<ShareWindowItem>()
                .Concat(app_lists.Children.OfType<ShareWindowItem>())
                .FirstOrDefault(i => i.IsChecked);
            if (item == null)
            {
                return;
            }

            Log.Info($"开始共享：{item.GetTitle()}");
            XRTCApi.StartScreenCapture(item.GetShareType(), item.GetWindowForHWND());
            var state = LocalStateManagement.GetInstance();
            // While the status is already Started, no second ShareHeadBar is created; only the
            // capture source is switched.
            if (state.LocalSharingScreenStatus != LocalStateManagement.SharingScreenStatusEnum.Started)
            {
                state.LocalSharingScreenStatus = LocalStateManagement.SharingScreenStatusEnum.Started;
                new ShareHeadBar().Show();
            }
            Close();
        }

        /// <summary>
        /// 拖拽会议标题栏事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DragTitle(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
        
        /// <summary>
        /// 勾选是否发送声音
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Check_Audio(object sender, MouseButtonEventArgs e)
        {
            select_audio.IsChecked = true;
        }
        /// <summary>
        /// 取消勾选发送声音
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UnCheck_Audio(object sender, MouseButtonEventArgs e)
        {
            select_audio.IsChecked = false;
        }
    }
}
