/*
 * Drives a meeting video layout with one large tile in PrimaryPanel and a paged column of small
 * tiles in AttendeesStackPanel. It reacts to screen sharing, focus-video changes, speaker changes,
 * attendees joining or leaving, and window resizes. The large tile is not held in a field:
 * CurrentMainVideoItem reads it as the first VideoRenderItem in PrimaryPanel, and its setter swaps
 * it in, wires double-click and applies large-tile styling. Page size comes from MainPanel's
 * height divided by a 94 px tile slot. The page list is Attendees minus the main-tile attendee,
 * plus a null entry standing for a remote share tile. Most tiles come from VideoRenderItemHolder
 * and are released with Free before being dropped.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using lansaTor.Common.Utils;
using lansaTor.Controllers;
using lansaTor.Models;
using lansaTor.VideoRender;
using static lansaTor.VideoRender.VideoRenderWPF;
using log4net;
using Sentry;
using Windows;
using MethodInvoker = System.Windows.Forms.MethodInvoker;

namespace lansaTor.Layout
{
    /// <summary>
    /// VideoSpeechLayout.xaml 的交互逻辑
    /// </summary>
    public partial class VideoSpeechLayout : BaseVideoLayout
    {
        /// <summary>
        /// Height of a small tile; with the 2 px top and bottom margins each tile takes a 94 px
        /// slot, the unit GetOnePageCount divides by.
        /// </summary>
        private const double ItemHeight = 90;

        /// <summary>
        /// Width of a small tile; AdjustAttendeeListSize fixes the side column at 176 px, leaving
        /// 16 px beside it.
        /// </summary>
        private const double ItemWidth = 160;

        /// <summary>
        /// Attendee the main tile should show; RenderPrimaryItem keeps it only while it is still in
        /// Attendees and otherwise falls back to the first attendee. Marked volatile so each read
        /// sees the latest written reference.
        /// </summary>
        private volatile Attendee _speaker; //当前演讲人
        /// <summary>
        /// Page size last computed by GetCurrentPageAttendees, used there to slice the current page
        /// out of the list.
        /// </summary>
        private int _attendeeListMaxSize = 1; //一页可以渲染的参会人数
        /// <summary>
        /// Stored by SetFocusVideo even while a share blocks the switch, so RenderShareScreen can
        /// move to that user when sharing ends.
        /// </summary>
        private string _focusUserId; //焦点视频参会人id
        private static readonly ILog Log = LogManager.GetLogger(typeof(VideoSpeechLayout));
        /// <summary>
        /// Vertical spacing of each small tile, counted in the page-size calculation.
        /// </summary>
        private static readonly Thickness ItemMargin = new Thickness(0, 2, 0, 2);

        private static readonly object LockPad = new object();

        /// <summary>
        /// Time of the last accepted double-click in milliseconds; clicks arriving within 500 ms of
        /// it are dropped.
        /// </summary>
        private long _lastClickTime;
        /// <summary>
        /// Cleared by DelayHidePageBtn(true); while false, RenderPageButton leaves both paging
        /// arrows collapsed.
        /// </summary>
        private bool _flagPageButtonIsVisible = true;
        /// <summary>
        /// Number of small-tile pages, recomputed by GetTotalPageCount each time GetOnePageCount
        /// runs; PageDown and RenderPageButton read it.
        /// </summary>
        private int totalPageCount;
        /// <summary>
        /// Tiles that fit in one page at the current height, never below 1, so GetTotalPageCount
        /// never divides by zero.
        /// </summary>
        private int _itemMaxShown;

        /// <summary>
        /// Takes the initial attendee list through the base class and hooks OnLoaded, which only
        /// logs.
        /// </summary>
        protected internal VideoSpeechLayout(List<Attendee> attendees)
            : base(attendees)
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }

        public override void OnShareScreenAvailable(Attendee attendee)
        {
            // Share-state changes that arrive before the control is loaded are deferred through
            // RenderAfterLoaded and run when Loaded fires; otherwise the share is rendered at
            // once.
            if (!IsLoaded)
            {
                Log.Debug($"共享屏幕状态变更，当前页面未加载成功");
                RenderAfterLoaded(() => { RenderShareScreen(attendee); });
            }
            else
            {
                RenderShareScreen(attendee);
            }
        }

        /// <summary>
        /// The single action waiting for Loaded; a second deferral before load replaces the first.
        /// </summary>
        private MethodInvoker _todo;

        /// <summary>
        /// When loaded, runs the action synchronously on the dispatcher. Otherwise it stores the
        /// action and subscribes OnSpeechLoaded, removing the handler first so repeated deferrals
        /// leave exactly one subscription.
        /// </summary>
        private void RenderAfterLoaded(MethodInvoker todo)
        {
            if (IsLoaded)
            {
                Log.Debug($"{Name}已经加载完毕，开始渲染共享");
                Dispatcher.Invoke(todo);
                return;
            }
            Log.Debug($"{Name}尚未加载完毕，延迟渲染共享开始");
            _todo = todo;
            Loaded -= OnSpeechLoaded;
            Loaded += OnSpeechLoaded;
        }

        private void OnSpeechLoaded(object sender, RoutedEventArgs e)
        {
            // Runs the pending action once and clears it, so later Loaded events find nothing to
            // do here; it also detaches OnLoaded.
            if (_todo != null)
            {
                Log.Debug($"{Name}已经准备完毕，延迟渲染共享开始");
                _todo();
                _todo = null;
                Loaded -= OnLoaded;
            }
        }

        private void RenderShareScreen(Attendee attendee)
        {
            // When sharing starts, this reads the auto-full-screen setting and marks the head bar
            // as sharing. It then replaces the main tile with a ShareScreen tile for the sharer
            // and either enters full screen or refreshes the small list. When sharing ends, it
            // leaves full screen, drops the main tile, picks a new speaker and rebuilds everything
            // through RenderAttendees.
            Log.Debug($"共享屏幕状态变更，共享状态：{attendee.isSharing}，共享人：{attendee.ToJson()}");
            if (attendee.isSharing)
            {
                var autoFullScreen = false;
                try
                {
                    // Falls back to false when the setting is unset or the read throws; the
                    // exception is only logged.
                    autoFullScreen = LocalDatabase.Setting.Read(LocalDatabase.Setting.SettingKey.AUTO_FULL_SCREEN, false); //是否自动全屏
                }
                catch (Exception e)
                {
                    Log.Warn($"共享屏幕状态变更，读取是否自动全屏状态出错：{e}");
                }

                Log.Debug($"共享屏幕状态变更，当前主窗口展示的视频类型：{CurrentMainVideoItem?.RenderType}，autoFullScreen：{autoFullScreen}");
                MainWindow.Instance().MeetingRoom.HeadBar.UpdateShareState(true);
                if (CurrentMainVideoItem != null) CurrentMainVideoItem.Free();
                CurrentMainVideoItem = null;
                // The main tile is set before RenderAttendList runs, so GetCurrentPageAttendees
                // sees a ShareScreen type and keeps every attendee, the sharer included, in the
                // small list.
                CurrentMainVideoItem = VideoRenderItemHolder.Instance.Get(VideoType.ShareScreen, null, true);
                CurrentMainVideoItem.Render(attendee);
                if (autoFullScreen)
                {
                    // Full screen collapses the side column and frees the small tiles, so no list
                    // refresh is needed on this path.
                    FullScreen = true;
                }
                else if (!FullScreen)
                {
                    RenderAttendList();
                }
            }
            else
            {
                // Full screen is left first so the side column is restored before the list is
                // rebuilt below.
                if (FullScreen)
                {
                    Log.Debug($"当前是全屏模式，退出");
                    FullScreen = false;
                }

                if (CurrentMainVideoItem != null)
                {
                    CurrentMainVideoItem.Free();
                    CurrentMainVideoItem = null;
                }

                //开启焦点视频模式的情况下进入此方法（即关闭共享的情况下，切换到指定焦点视频窗口）
                if (focusPrimarySpeaker && !string.IsNullOrEmpty(_focusUserId))
                {
                    // _speaker is set before RenderAttendees because RenderPrimaryItem, with no
                    // main tile present, renders _speaker as long as it is still in Attendees.
                    _speaker = GlobalMeetingInfo.Meeting.GetAttendeeByAccountId(_focusUserId);
                    MainWindow.Instance().MeetingRoom.HeadBar.UpdateFocusState(true);

                    //不论什么情况，将参会人小窗中的焦点视频移除
                    AttendeesStackPanel.Children.OfType<VideoRenderItem>()
                        .Where(item => item.AccountId == _focusUserId).ToList().ForEach(item =>
                        {
                            item.Free();
                            AttendeesStackPanel.Children.Remove(item);
                        });
                }
                else
                {
                    MainWindow.Instance().MeetingRoom.HeadBar.UpdateShareState(false);
                    //焦点视频无法失效，强制以自己为焦点视频
                    _speaker = GlobalMeetingInfo.Meeting.GetAttendeeByAccountId(GlobalMeetingInfo.LocalAccountId);

                    // Removes any leftover share tile from the small list now that the share has
                    // ended.
                    AttendeesStackPanel.Children.OfType<VideoRenderItem>()
                        .Where(item => item.RenderType == VideoType.ShareScreen).ToList().ForEach(item =>
                        {
                            Log.Debug($"移除小窗口里面的共享窗口：{item.Attendee.name}");
                            item.Free();
                            AttendeesStackPanel.Children.Remove(item);
                        });
                }

                // Rebuilds the side panel and the main tile for _speaker, plus the small list when
                // there is more than one attendee.
                RenderAttendees();
            }
        }

        protected override void OnSpeakerChanged(Attendee newSpeaker)
        {
            // Runs HighLightSpeaker on the UI thread at ApplicationIdle priority; Invoke blocks
            // the caller until it has run.
            Dispatcher.Invoke(new Action(() => { HighLightSpeaker(newSpeaker); }),
                System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }

        protected override void HighLightSpeaker(Attendee attendee)
        {
            // Stores the highlighted id globally, as an empty string for null; the FullScreen
            // setter later compares it with the main tile's attendee. Every small and main tile
            // whose attendee Equals the given one is highlighted, and the highlight is cleared on
            // the rest.
            GlobalMeetingInfo.Meeting.HighLightUserId = attendee == null ? "" : attendee.accountId;
            foreach (var videoRenderer in AttendeesStackPanel.Children.OfType<VideoRenderItem>())
            {
                videoRenderer.HighLight = Equals(videoRenderer.Attendee, attendee);
            }

            foreach (var videoRenderItem in PrimaryPanel.Children.OfType<VideoRenderItem>())
            {
                videoRenderItem.HighLight = Equals(videoRenderItem.Attendee, attendee);
            }
        }

        public override void ReleaseRenderItem(params VideoRenderItem[] except)
        {
            Log.Debug("释放渲染控件及全部事件");
            // Each child of AttendeesStackPanel is cast to VideoRenderItem, so the panel is
            // expected to hold only such tiles; the main tile is freed too and both panels are
            // emptied.
            foreach (var child in AttendeesStackPanel.Children)
            {
                ((VideoRenderItem)child).Free();
            }

            if (CurrentMainVideoItem != null) CurrentMainVideoItem.Free();
            CurrentMainVideoItem = null;
            AttendeesStackPanel.Children.Clear();
            PrimaryPanel.Children.Clear();
        }

        public override bool FullScreen
        {
            get { return base.FullScreen; }
            set
            {
                // The setter runs synchronously on the UI thread and changes the layout before
                // storing the value in the base class.
                Dispatcher.Invoke(new Action(() =>
                {
                    if (value)
                    {
                        // Entering full screen collapses the side column to zero width, frees its
                        // tiles and removes the main tile's highlight.
                        MainPanel.ColumnDefinitions[1].MinWidth = 0;
                        MainPanel.ColumnDefinitions[1].Width = new GridLength(0);
                        //全屏的时候释放参会人窗口
                        ReleaseAttendeePanel();
                        if (CurrentMainVideoItem != null) CurrentMainVideoItem.HighLight = false;
                    }
                    else
                    {
                        // Leaving full screen reopens the side column when there is more than one
                        // attendee. The main tile is highlighted again only if its attendee is the
                        // highlighted user and soundForbid is false.
                        ShownSidePanel();
                        if (CurrentMainVideoItem != null &&
                            CurrentMainVideoItem.Attendee.accountId == GlobalMeetingInfo.Meeting.HighLightUserId &&
                            !CurrentMainVideoItem.Attendee.soundForbid)
                        {
                            CurrentMainVideoItem.HighLight = true;
                        }
                    }

                    base.FullScreen = value;
                }));
            }
        }

        private void ReleaseAttendeePanel()
        {
            // Frees each small tile, then removes them all from the panel at once.
            foreach (var videoRenderer in AttendeesStackPanel.Children.OfType<VideoRenderItem>())
            {
                Log.Debug($"释放参会人窗口:{videoRenderer?.RenderType}");
                videoRenderer.Free();
            }

            AttendeesStackPanel.Children.Clear();
        }

        protected override void OnVideoRenderItemDoubleClick(VideoRenderItem sender)
        {
            // Clicks within 500 ms of the last accepted one are dropped: an accepted click at 10
            // 000 ms ignores one at 10 300 ms but accepts one at 10 600 ms. In focus mode with no
            // one sharing, clicks do nothing. Double-clicking the main tile toggles full screen.
            // Double-clicking a small tile swaps its content with the main tile.
            Log.Debug("执行" + GetType().ToJson() + "双击事件，" + sender?.Attendee.ToJson());
            // Milliseconds derived from DateTime ticks; only the difference between two readings
            // matters.
            var currentTimeMillis = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
            if (currentTimeMillis - _lastClickTime > 500)
            {
                _lastClickTime = currentTimeMillis;
            }
            else
            {
                Log.Info($"点击间隔时间：{currentTimeMillis - _lastClickTime}");
                return;
            }
            //开启了焦点视频功能，但是没有人共享的情况下，不允许双击小窗口控件区域来切换视屏模式
            if (focusPrimarySpeaker && string.IsNullOrEmpty(GlobalMeetingInfo.Meeting.sharingAid))
            {
                Log.Info($"已锁定演讲者，{_speaker.ToJson()}");
                return;
            }

            if (Equals(CurrentMainVideoItem, sender))
            {
                FullScreen = !FullScreen;
                base.OnVideoRenderItemDoubleClick(sender);
                return;
            }

            //交换渲染内容
            var top = CurrentMainVideoItem;
            if (null != top && null != sender)
            {
                //备份两个窗口的人和渲染类型
                var attendee = top.Attendee;
                var attendee1 = sender.Attendee;
                var videoType = top.RenderType;
                var renderType = sender.RenderType;

                //释放旧的渲染内容
                top.Free();
                sender.Free();

                //渲染新的内容
                CurrentMainVideoItem = VideoRenderItemHolder.Instance.Get(renderType);
                CurrentMainVideoItem.Render(attendee1);

                // The old main content goes into the small tile's slot at the same index, keeping
                // the list order, and gets small-tile size and double-click wiring.
                var index = AttendeesStackPanel.Children.IndexOf(sender);
                AttendeesStackPanel.Children.RemoveAt(index);
                var item = VideoRenderItemHolder.Instance.Get(videoType);
                item.Render(attendee);
                AttendeesStackPanel.Children.Insert(index, item);

                SetSmallVideoItemSize(item);

                sender = null;
                top = null;
            }
        }
        
        private void SetSmallVideoItemSize(VideoRenderItem item)
        {
            // Applies the 160 by 90 size and 2 px vertical margin. The double-click handler is
            // removed before being added, so a reused tile is never subscribed twice.
            item.Width = ItemWidth;
            item.Height = ItemHeight;

            item.Margin = ItemMargin;

            item.OnVideoItemDoubleClick -= OnVideoRenderItemDoubleClick;
            item.OnVideoItemDoubleClick += OnVideoRenderItemDoubleClick;
        }

        public override void SetFocusVideo(string accountId, bool isFocus)
        {
            // Unknown users are ignored without touching state. The focus flag and id are stored
            // even while someone shares, but the view only changes when no one is sharing;
            // RenderShareScreen applies them when sharing ends. Focusing moves the user into a
            // fresh main tile and out of the small list. Unfocusing acts only when that user is in
            // the main tile.
            _speaker = Attendees?.FirstOrDefault(item => item.accountId == accountId);
            if (_speaker == null)
            {
                Log.Debug($"焦点视频用户：{accountId}未入会");
                return;
            }

            focusPrimarySpeaker = isFocus;
            _focusUserId = accountId;

            //如果此时有人共享，即使设置焦点视频用户也不会改变界面，直到共享结束后会发出焦点视频通知，按照焦点视频是否开启，进行显示
            if (!string.IsNullOrEmpty(GlobalMeetingInfo.Meeting.sharingAid))
            {
                Log.Debug($"{GlobalMeetingInfo.Meeting.sharingAid}在共享，暂时不能切换到焦点视频模式");
                return;
            }

            if (isFocus)
            {
                Log.Debug($"是否全屏：{FullScreen}，主窗口的参会人是不是焦点视频用户：{CurrentMainVideoItem?.Attendee?.accountId == accountId}");
                // The user is already in the main tile, so nothing changes, and the head bar
                // update at the end is skipped too.
                if (CurrentMainVideoItem?.Attendee?.accountId == accountId)
                {
                    return;
                }

                if (CurrentMainVideoItem != null) CurrentMainVideoItem.Free();
                CurrentMainVideoItem = null;

                //先移除焦点视频内容
                AttendeesStackPanel.Children.OfType<VideoRenderItem>().Where(item => item.AccountId == accountId)
                    .ToList().ForEach(item =>
                    {
                        item.Free();
                        AttendeesStackPanel.Children.Remove(item);
                    });

                // This main tile is constructed directly rather than taken from
                // VideoRenderItemHolder.
                CurrentMainVideoItem = new VideoRenderItem(VideoType.Normal, true);
                CurrentMainVideoItem.Render(_speaker);
                if (!FullScreen)
                {
                    RenderAttendList();
                }
            }
            else
            {
                if (CurrentMainVideoItem?.Attendee?.accountId != accountId)
                {
                    Log.Debug($"需要取消的焦点视频用户不在主窗口");
                    return;
                }

                Log.Debug($"是否全屏：{FullScreen}，主窗口的参会人是不是被取消的焦点视频用户：{CurrentMainVideoItem?.Attendee?.accountId == accountId}");
                CurrentMainVideoItem?.Free();
                CurrentMainVideoItem = null;
                // _speaker is cleared so RenderPrimaryItem falls back to the first attendee.
                _speaker = null;

                // In full screen only the main tile is rebuilt; otherwise the side panel and small
                // list are rebuilt as well.
                if (FullScreen)
                {
                    RenderPrimaryItem();
                }
                else
                {
                    RenderAttendees();
                }
            }
            MainWindow.Instance().MeetingRoom.HeadBar.UpdateFocusState(isFocus);
        }

        public override void Clear()
        {
            // Resets the speaker, frees the small tiles, sets the side column width for the
            // current attendee count, and frees and removes the main tile.
            _speaker = null;
            ReleaseAttendeePanel();
            ShownSidePanel();
            CurrentMainVideoItem?.Free();
            CurrentMainVideoItem = null;
        }

        /// <summary>
        /// 参会人界面刷新， true 需要执行整体刷新 ，false 动态插入
        /// 判断是不是自己，如果是自己则必须刷新
        /// </summary>
        /// <param name="accountId"></param>
        /// <param name="isLeave"></param>
        /// <returns></returns>
        protected override bool RequiredRefresh(string accountId, bool isLeave)
        {
            // Runs synchronously on the UI thread and hands the answer back to the caller. On a
            // join, the local user always needs a full refresh; anyone else is added as a small
            // tile only if they belong on the current page and it has room. On a leave, it returns
            // true when one attendee remains or the main-tile user left, and removes a small-tile
            // user in place. Every other path only updates paging and returns false.
            return Dispatcher.Invoke(() =>
            {
                if (!isLeave)
                {
                    // 入会操作
                    if (accountId == GlobalMeetingInfo.LocalAccountId)
                    {
                        Log.Debug("RequiredRefresh  自己入会:" + accountId + "，需要刷新");
                        return true;
                    }
                    //列表人数已满
                    if (GetOnePageCount() <= AttendeesStackPanel.Children.Count)
                    {
                        Log.Debug("列表人数已满");
                        RenderPageButton();
                        return false;
                    }
                    var attendees = GetCurrentPageAttendees();
                    if (attendees == null)
                    {
                        return true;
                    }
                    //当前要显示的人员列表中存在该userId
                    if (attendees.Select(i => i?.accountId ?? "0").Contains(accountId))
                    {
                        Log.Debug("RequiredRefresh  "+accountId + " 加入会议，需要显示在当前页，当前页需要展示的人数：" + attendees?.Count + "，列表已显示人数：" +
                                 AttendeesStackPanel.Children.Count);
                        //该列表显示的人数已经满，无需添加
                        if (attendees.Count <= AttendeesStackPanel.Children.Count)
                        {
                            Log.Debug("RequiredRefresh 列表人数已满");
                            RenderPageButton();
                            return false;
                        }

                        //显示列表没有人，该用户一定需要显示，直接添加
                        AddAttendee(accountId);
                        return false;
                    }
                }
                else
                {
                    //如果参会人只剩一个人了直接刷新
                    if (Attendees.Count == 1)
                    {
                        Log.Debug("RequiredRefresh  会中只剩自己了");
                        //此时当前窗口应该是只有一个正在演讲人的界面
                        if (CurrentMainVideoItem.Attendee.accountId == accountId)
                        {
                            CurrentMainVideoItem.Free();
                            CurrentMainVideoItem = null;
                            ReleaseAttendeePanel();
                        }
                        else
                        {
                            RemoveAttendee(accountId);
                        }

                        return true;
                    }

                    //移除的会主窗口的人
                    if (CurrentMainVideoItem?.Attendee?.accountId == accountId)
                    {
                        Log.Debug("RequiredRefresh  主演讲人" + accountId + "离开会议，需要刷新");
                        return true;
                    }

                    //判断离开会议的人是否在小窗中
                    var list = AttendeesStackPanel.Children.OfType<VideoRenderItem>().ToList()
                        .Select(item => item.Attendee).Select(i => i.accountId).ToList();
                    if (list.Contains(accountId))
                    {
                        Log.Debug("RequiredRefresh  当前列表人员 " + accountId + " 退出，需要刷新");
                        RemoveAttendee(accountId);
                        return false;
                    }

                    // The leaver was on another page; this call only refreshes totalPageCount for
                    // the arrow update below.
                    GetOnePageCount();
                }

                RenderPageButton();
                return false;
            });
        }

        /// <summary>
        /// 从列表移除参会人
        /// </summary>
        /// <param name="accountId"></param>
        private void RemoveAttendee(string accountId)
        {
            // Removes only the first tile with this account id; the break stops enumeration right
            // after the collection is changed.
            foreach (var item in AttendeesStackPanel.Children.OfType<VideoRenderItem>())
            {
                if (item.Attendee?.accountId == accountId)
                {
                    item.Free();
                    AttendeesStackPanel.Children.Remove(item);
                    Log.Debug("RequiredRefresh  移除参会人员" + accountId);
                    break;
                }
            }

            // When the page is empty, this steps back one page if there is one; on page 0 the list
            // stays empty.
            if (AttendeesStackPanel.Children.Count == 0)
            {
                Log.Debug("RequiredRefresh  当前页面最后一个人离开了，需要翻到上一页");
                if (pageIndex > 0)
                    PageUp();
            }
            else
            {
                // Compares how many tiles the page should hold with how many remain. With page
                // size 4, if the page should still show 4 but 3 remain, the one missing entry is
                // the page's last attendee, who is added unless already shown. Two or more missing
                // means the page shifted, so the whole list is re-rendered.
                var attendees = GetCurrentPageAttendees();
                Log.Debug("RequiredRefresh  当前页需要展示的人数：" + attendees?.Count + "，列表已显示人数：" + AttendeesStackPanel.Children.Count);
                if (attendees != null && attendees.Count > AttendeesStackPanel.Children.Count)
                {
                    //一旦进入这个步骤，说明由于较大的人数变更，导致了翻页刷新
                    if (attendees.Count - AttendeesStackPanel.Children.Count > 1)
                    {
                        Log.Debug("RequiredRefresh  说明总人数发生了较大变化，当前页需要更新的人有多个，直接刷新整个列表");
                        RenderAttendList();
                    }
                    else
                    {
                        var attendee = attendees[attendees.Count - 1];
                        // A null last entry is the share placeholder and is not added on this
                        // path.
                        if (attendee != null)
                        {
                            var alreadyShown = false;
                            if (AttendeesStackPanel.Children.OfType<VideoRenderItem>()
                                .Any(item => item.Attendee.accountId == attendee.accountId))
                            {
                                Log.Debug("RequiredRefresh  要添加的人在小窗口上");
                                alreadyShown = true;
                            }

                            if (!alreadyShown)
                            {
                                AddAttendee(attendee.accountId);
                            }
                        }
                    }
                }
                else
                {
                    // The page needs no more tiles. With at most one attendee the side column is
                    // collapsed; if the page now needs fewer tiles than are shown, the list is
                    // re-rendered.
                    if (Attendees.Count <= 1)
                    {
                        MainPanel.ColumnDefinitions[1].MinWidth = 0;
                        MainPanel.ColumnDefinitions[1].Width = new GridLength(0);
                    }
                    else if (attendees != null && attendees.Count < AttendeesStackPanel.Children.Count)
                    {
                        RenderAttendList();
                    }
                }
            }

            RenderPageButton();
        }

        /// <summary>
        /// 添加人员到列表
        /// </summary>
        /// <param name="accountId"></param>
        private void AddAttendee(string accountId)
        {
            // Collapses the side column for a lone attendee, or widens it to its fixed size if it
            // was collapsed, before the tile is added.
            if (Attendees.Count <= 1)
            {
                MainPanel.ColumnDefinitions[1].MinWidth = 0;
                MainPanel.ColumnDefinitions[1].Width = new GridLength(0);
            }
            else
            {
                if (MainPanel.ColumnDefinitions[1].MinWidth == 0)
                {
                    AdjustAttendeeListSize();
                }
            }

            // Skips users already shown, so repeated join notifications do not create duplicate
            // tiles.
            if (AttendeesStackPanel.Children.OfType<VideoRenderItem>()
                .Any(videoRenderItem => videoRenderItem.Attendee.accountId == accountId))
            {
                Log.Debug("RequiredRefresh  要添加的人在小窗口上了");
                return;
            }

            // The attendee is looked up in the global meeting, not in Attendees.
            var attendee = GlobalMeetingInfo.Meeting.GetAttendeeByAccountId(accountId);
            var item = VideoRenderItemHolder.Instance.Get(VideoType.Normal);
            item.Render(attendee);
            SetSmallVideoItemSize(item);
            Log.Debug("RequiredRefresh  添加参会人员" + accountId);
            AttendeesStackPanel.Children.Add(item);
            RenderPageButton();
        }

        /// <summary>
        /// 获取当前页需要展示的人员
        /// </summary>
        /// <returns></returns>
        private List<Attendee> GetCurrentPageAttendees()
        {
            // Works on a copy, so removing the main attendee or inserting the share placeholder
            // leaves Attendees unchanged.
            var attendees = new List<Attendee>(Attendees);
            Log.Debug($"Attendees数量：{attendees.Count}");
            //去掉主窗口正在演讲的人实际总人数
            if (CurrentMainVideoItem != null)
            {
                // A ShareScreen main tile shows the share rather than a person, so its attendee
                // stays in the list. A normal main tile's attendee is removed, and if someone
                // other than the local user is sharing, a null at index 0 stands for the share
                // tile.
                if (CurrentMainVideoItem.RenderType != VideoType.ShareScreen)
                {
                    Log.Debug($"剔除主窗口参会人：" + CurrentMainVideoItem.Attendee?.name);
                    attendees.Remove(CurrentMainVideoItem.Attendee);
                    if (!string.IsNullOrEmpty(GlobalMeetingInfo.Meeting.sharingAid) && GlobalMeetingInfo.Meeting.sharingAid != GlobalMeetingInfo.LocalAccountId)
                    {
                        //如果当前有人共享，但是主窗口不是共享窗口，则在小窗口中插入共享窗口，展示在第一个位置
                        attendees.Insert(0, null);
                    }
                }
            }

            var effectSize = attendees.Count;
            Log.Debug("去掉主窗口参会人后的总人数，包含共享窗口：" + effectSize);

            // GetOnePageCount also refreshes totalPageCount. If pageIndex is now past the last
            // page, for example after leaves shrank the list, it resets to the first page.
            var onePageCount = GetOnePageCount();
            _attendeeListMaxSize = onePageCount;
            if (totalPageCount < pageIndex + 1)
            {
                pageIndex = 0;
            }

            RenderPageButton();

            // Slice size is a full page, or the remainder on the last page: 10 entries, page size
            // 4 and pageIndex 2 give 10 - 8 = 2 < 4, so GetRange(8, 2).
            var pageItemCount = attendees.Count - (pageIndex * _attendeeListMaxSize) >= _attendeeListMaxSize
                ? _attendeeListMaxSize
                : attendees.Count - pageIndex * _attendeeListMaxSize; //本页结束下标

            return attendees.Count == 0 ? attendees : attendees.GetRange(pageIndex * _attendeeListMaxSize, pageItemCount);
        }

        /// <summary>
        /// 小窗口一页能展示的最大人数
        /// </summary>
        /// <returns></returns>
        private int GetOnePageCount()
        {
            // Takes the panel height, minus the top arrow's top margin and the bottom arrow's
            // bottom margin, divides it by the 94 px slot and floors the result. A 500 px panel
            // with 20 px margins gives 460 / 94 = 4.89, so 4 tiles per page.
            _itemMaxShown = (int) Math.Floor(
                (MainPanel.ActualHeight - ImgUp.Margin.Top - ImgDown.Margin.Bottom) / (ItemHeight + ItemMargin.Top +
                    ItemMargin.Bottom));
            if (_itemMaxShown < 1)
            {
                _itemMaxShown = 1;
            }

            Log.Debug($"小窗口一页最大人数：{_itemMaxShown}");
            // Keeps totalPageCount in step with every page-size recalculation.
            GetTotalPageCount();
            return _itemMaxShown;
        }

        /// <summary>
        /// 获取页面总数
        /// </summary>
        /// <returns></returns>
        private int GetTotalPageCount()
        {
            // Counts the same entries as GetCurrentPageAttendees: minus the main-tile attendee
            // unless it is a share tile, plus one for a remote share.
            var attendees = Attendees.Count;
            if (CurrentMainVideoItem != null)
            {
                if (CurrentMainVideoItem?.RenderType != VideoType.ShareScreen)
                {
                    Log.Debug($"剔除主窗口参会人：" + CurrentMainVideoItem?.Attendee?.name);
                    attendees--;
                    if (!string.IsNullOrEmpty(GlobalMeetingInfo.Meeting.sharingAid) &&
                        GlobalMeetingInfo.Meeting.sharingAid != GlobalMeetingInfo.LocalAccountId)
                    {
                        //如果当前有人共享，但是主窗口不是共享窗口，则在小窗口中插入共享窗口，展示在第一个位置
                        attendees++;
                    }
                }
            }

            Log.Debug($"小窗口总人数：{attendees}");
            // Ceiling division: 7 entries at 4 per page give (7 + 3) / 4 = 2 pages, and 0 entries
            // give 0.
            totalPageCount = (attendees + _itemMaxShown - 1) / _itemMaxShown;
            Log.Debug($"小窗口页数：{totalPageCount}");
            return totalPageCount;
        }

        /// <summary>
        /// 渲染参会人窗口,保证主窗口有参会人
        /// </summary>
        private void RenderPrimaryItem()
        {
            // Keeps the main tile's attendee as the default speaker and its render type for the
            // replacement, then frees it; the setter swaps the new tile in.
            var videoType = VideoType.Normal;
            if (CurrentMainVideoItem != null && CurrentMainVideoItem.Attendee != null)
            {
                _speaker = CurrentMainVideoItem.Attendee;
                videoType = CurrentMainVideoItem.RenderType;
                CurrentMainVideoItem.Free();
            }

            if (Attendees != null && Attendees.Count > 0)
            {
                // The speaker is replaced by the first attendee when unset or no longer in
                // Attendees.
                if (_speaker == null || !Attendees.Contains(_speaker))
                    _speaker = Attendees?.FirstOrDefault();
                CurrentMainVideoItem = VideoRenderItemHolder.Instance.Get(videoType);
                Log.Debug("开始渲染主窗口:" + CurrentMainVideoItem?.ToString());
                if (CurrentMainVideoItem != null)
                {
                    CurrentMainVideoItem.Render(_speaker);
                }
            }
            else
            {
                Log.Debug("渲染主窗口时参会人为空:");
                _speaker = null;
            }
        }

        /// <summary>
        /// 渲染参会人窗口
        /// </summary>
        private void RenderAttendList(bool refreshAll = false)
        {
            // Brings AttendeesStackPanel in line with the current page. With refreshAll, or an
            // empty page, the panel is emptied and refilled with tiles from VideoRenderItemHolder.
            // Otherwise it diffs by account id: tiles already showing a needed id are kept, tiles
            // for ids not on the page are freed and removed, and only the missing attendees are
            // rendered. Both paths finish by updating the arrows.
            Log.Debug($"RenderAttendList，needRelease ：{refreshAll}");
            // Opens the side column if it was collapsed and there is someone to list.
            if (Attendees.Count > 1)
            {
                if (MainPanel.ColumnDefinitions[1].Width.Value == 0)
                {
                    AdjustAttendeeListSize();
                }
            }

            var attendees = GetCurrentPageAttendees();
            if (refreshAll || attendees.Count <= 0)
            {
                ReleaseAttendeePanel();
                var renderItems = VideoRenderItemHolder.Instance.RenderAttendees(attendees);
                renderItems.ForEach(SetSmallVideoItemSize);
                AttendeesStackPanel.Children.OfType<VideoRenderItem>().Where(item => !renderItems.Contains(item))
                    .ToList().ForEach(item =>
                    {
                        item.Free();
                        AttendeesStackPanel.Children.Remove(item);
                    });
                renderItems.ForEach(AddItemIfNeedToAttendeeList);
            }
            else
            {
                // tempAttendees ends up holding only the page attendees with no tile yet and
                // accountIdList their ids, while tempAccountIdList keeps every id on the page.
                var tempAttendees = new List<Attendee>(attendees);
                List<string> tempAccountIdList = new List<string>();
                var accountIdList = new List<string>();
                foreach (var attendee in tempAttendees)
                {
                    if (attendee != null)
                    {
                        accountIdList.Add(attendee.accountId);
                        tempAccountIdList.Add(attendee.accountId);
                    }
                    else
                    {
                        //添加一个假的用户id,供判断浏览器共享屏幕是否在列表中
                        accountIdList.Add("000");
                        tempAccountIdList.Add("000");
                    }
                }

                Log.Debug("RenderAttendList, 需要渲染的accountId：" + accountIdList.ToJson());
                // Each existing tile whose id is on the page is struck from the pending lists.
                foreach (var child in AttendeesStackPanel.Children)
                {
                    var item = (VideoRenderItem)child;
                    if (accountIdList.Contains(item.AccountId))
                    {
                        Log.Debug("RenderAttendList, 已存在的accountId："+item.AccountId);
                        accountIdList.Remove(item.AccountId);
                        var attendee = tempAttendees.FirstOrDefault(i => i?.accountId == item.AccountId);
                        if (attendee != null)
                        {
                            tempAttendees.Remove(attendee);
                        }
                    }
                }

                // Nothing is missing, so only extra tiles not on the page are removed.
                if (accountIdList.Count == 0)
                {
                    if (AttendeesStackPanel.Children.Count == attendees.Count)
                    {
                        Log.Debug("RenderAttendList，还是那些人需要显示在小窗口上，不刷新");
                    }

                    if (AttendeesStackPanel.Children.Count > attendees.Count)
                    {
                        Log.Debug("RenderAttendList，需要清除部分参会人");
                        AttendeesStackPanel.Children.OfType<VideoRenderItem>().Where(item => !tempAccountIdList.Contains(item.AccountId))
                            .ToList().ForEach(item =>
                            {
                                item.Free();
                                AttendeesStackPanel.Children.Remove(item);
                            });
                    }
                }

                // Some tiles are missing: stale tiles are removed first, then the missing ones are
                // rendered, and AddItemToAttendeeList puts the local user first.
                if (accountIdList.Count > 0)
                {
                    Log.Debug("RenderAttendList，需要添加部分参会人11");
                    AttendeesStackPanel.Children.OfType<VideoRenderItem>().Where(item => !tempAccountIdList.Contains(item.AccountId))
                        .ToList().ForEach(item =>
                        {
                            item.Free();
                            AttendeesStackPanel.Children.Remove(item);
                        });
                    var renderItems = VideoRenderItemHolder.Instance.RenderAttendees(tempAttendees);
                    renderItems.ForEach(SetSmallVideoItemSize);
                    renderItems.ForEach(AddItemToAttendeeList);
                }
            }

            RenderPageButton();
            Log.Debug("用户列表渲染调用完成");
        }

        /// <summary>
        /// 渲染
        /// </summary>
        protected override void RenderAttendees()
        {
            // Full rebuild: the side column, the main tile, the small list only when there is more
            // than one attendee, then the base class's layout-loaded notification.
            Log.Debug("开始渲染");
            ShownSidePanel();
            RenderPrimaryItem();
            if (Attendees?.Count > 1)
            {
                RenderAttendList();
            }

            InvokeLayoutLoaded();
        }

        private bool ShownSidePanel()
        {
            // Returns whether the side column is shown. It is collapsed for at most one attendee;
            // otherwise it is widened to its fixed size if its MinWidth is 0.
            if (Attendees.Count <= 1)
            {
                MainPanel.ColumnDefinitions[1].MinWidth = 0;
                MainPanel.ColumnDefinitions[1].Width =
                    new GridLength(0);
                return false;
            }

            if (MainPanel.ColumnDefinitions[1].MinWidth == 0)
            {
                AdjustAttendeeListSize();
            }

            return true;
        }

        private void ImgUp_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            PageUp();
        }

        protected override void PageUp()
        {
            // Moves one page back unless already on the first; pageIndex changes and the list
            // re-renders while a lock is held on the Attendees list.
            if (pageIndex <= 0)
            {
                return;
            }

            lock (Attendees)
            {
                pageIndex--;
                Log.Debug($"向上翻页，第{pageIndex}页");
                RenderAttendList();
            }
        }

        protected override void PageDown()
        {
            // Moves one page forward unless already on the last page according to totalPageCount.
            if (pageIndex >= totalPageCount - 1)
            {
                return;
            }

            lock (Attendees)
            {
                pageIndex++;
                Log.Debug($"向下翻页，第{pageIndex}页");
                RenderAttendList();
            }
        }

        private void ImgDown_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            PageDown();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Only logs; hooked in the constructor.
            Log.Debug(GetType().Name + "加载完成");

        }

        private void MainPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Logs the new size and the call stack, ignores changes before load, and otherwise
            // lays out the tiles again.
            Log.Debug($"窗口大小变更，width:{MainPanel.ActualWidth}、height:{MainPanel.ActualHeight}");
            PrintStackTrace();
            if (!IsLoaded)
            {
                return;
            }
            ReSizeAttendeeList();
        }

        private void PrintStackTrace()
        {
            // Logs the declaring type and method name of each frame of the current call stack.
            StackTrace stackTrace = new StackTrace();
            for (int i = 0; i < stackTrace.FrameCount; i++)
            {
                var method = stackTrace.GetFrame(i)?.GetMethod();
                Log.Debug($"在 {method.DeclaringType.FullName}.{method.Name} 中");
            }
        }
        
        private void ReSizeAttendeeList()
        {
            // Does nothing while the control has no parent. Otherwise the work is queued on the
            // dispatcher without waiting. A missing main tile is rendered, and an existing one is
            // assigned to itself so the setter reapplies its styling and tag position. Outside
            // full screen the small list is rebuilt with the page size for the new height.
            if (Parent == null)
            {
                return;
            }

            Dispatcher.InvokeAsync(() =>
            {
                Log.Info($"窗体大小发生变更，重新计算布局，{MainPanel.ActualWidth}:{MainPanel.ActualHeight}，是否是全屏状态：{FullScreen}");
                if (CurrentMainVideoItem == null)
                {
                    RenderPrimaryItem();
                }
                else
                {
                    //所有正在播放主窗口，重新设置焦点视频框，可以调整大小
                    CurrentMainVideoItem = CurrentMainVideoItem;
                }

                if (!FullScreen)
                {
                    RenderAttendList();
                }
            });
        }

        private void RenderPageButton()
        {
            // The up arrow is hidden on page 0 and the down arrow on the last page; nothing
            // changes while DelayHidePageBtn keeps them hidden.
            if (!_flagPageButtonIsVisible)
            {
                return;
            }

            ImgUp.Visibility = pageIndex == 0 ? Visibility.Collapsed : Visibility.Visible;
            ImgDown.Visibility = pageIndex == totalPageCount - 1 ? Visibility.Collapsed : Visibility.Visible;
        }

        private VideoRenderItem CurrentMainVideoItem
        {
            get
            {
                // The main tile is whatever VideoRenderItem comes first in PrimaryPanel, so there
                // is no separate field to keep in sync.
                return PrimaryPanel.Children.OfType<VideoRenderItem>().FirstOrDefault(i => true);
            }
            set
            {
                //代表是需要释放控件
                if (value == null)
                {
                    // Assigning null only detaches the current tile from its panel; callers free
                    // it first.
                    var top = CurrentMainVideoItem;
                    (top?.Parent as Panel)?.Children.Remove(top);
                    return;
                }

                //避免重复添加事件，导致事件执行多次
                try
                {
                    value.OnVideoItemDoubleClick -= OnVideoRenderItemDoubleClick;
                    value.OnVideoItemDoubleClick += OnVideoRenderItemDoubleClick;
                }
                catch (Exception e)
                {
                    SentrySdk.CaptureException(e);
                    Log.Error(e.ToJson());
                }

                // A WPF element can have only one parent panel, so the new tile is detached from
                // wherever it is before it replaces the old main tile.
                var old = CurrentMainVideoItem;
                if (value != old)
                {
                    (value.Parent as Panel)?.Children.Remove(value);
                    if (old != null)
                        PrimaryPanel.Children.Remove(old);
                    PrimaryPanel.Children.Add(value);
                }

                // Main-tile styling is applied on every assignment, self-assignment included; the
                // tag position follows whether the head bar container is visible.
                value.SetIconHeight(96);
                value.SetIconFontSize(36);
                value.SetGrayBorderVisible(false);
                value.SetStreamType(true);
                value.UpdateTagPosition(MainWindow.Instance().MeetingRoom.HeadBarContainer.Visibility == Visibility.Visible);
            }
        }

        private void AddItemToAttendeeList(VideoRenderItem item)
        {
            (item.Parent as Panel)?.Children.Remove(item);
            if (item.AccountId == GlobalMeetingInfo.LocalAccountId)
            {
                AttendeesStackPanel.Children.Insert(0, item);
            }
            else
            {
                AttendeesStackPanel.Children.Add(item);
            }
        }

        //添加item到attendeeslist ,如果不存在才添加
        private void AddItemIfNeedToAttendeeList(VideoRenderItem item)
        {
            // Tiles already in AttendeesStackPanel are left where they are, so their order is
            // kept.
            if (item.Parent != AttendeesStackPanel)
            {
                (item.Parent as Panel)?.Children.Remove(item);
                AttendeesStackPanel.Children.Add(item);
            }
        }

        private void AdjustAttendeeListSize()
        {
            // Fixes the side column at 176 px by setting the minimum, maximum and width alike,
            // enough for a 160 px tile.
            MainPanel.ColumnDefinitions[1].MinWidth = 176;
            MainPanel.ColumnDefinitions[1].MaxWidth = 176;
            MainPanel.ColumnDefinitions[1].Width =
                new GridLength(176);
            AttendeesStackPanel.HorizontalAlignment = HorizontalAlignment.Stretch;
        }

        public override void DelayHidePageBtn(bool isHide)
        {

            // Hiding sets the flag and collapses both arrows; showing clears it and lets
            // RenderPageButton decide for the current page. The main tile's tag is positioned for
            // the head bar being hidden or shown.
            Dispatcher.Invoke(() =>
            {
                if (isHide)
                {
                    _flagPageButtonIsVisible = false;
                    ImgUp.Visibility = Visibility.Collapsed;
                    ImgDown.Visibility = Visibility.Collapsed;
                }
                else
                {
                    _flagPageButtonIsVisible = true;
                    RenderPageButton();
                }
                CurrentMainVideoItem?.UpdateTagPosition(!isHide);
            });
        }
    }
}
