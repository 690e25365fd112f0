/*
 * Shows meeting attendees' video tiles in a centred grid of up to 16 per page, with previous and
 * next page buttons. Attendee changes, panel resizes, page clicks and Refresh each run
 * CalcPerPageItemCount, which splits Attendees into pages and picks a GridLayout for the current
 * page. RenderAttendees then reuses, creates or frees VideoRenderItem tiles and places them on
 * RenderItemCanvas. pageIndex, ItemPerPage, _maxLayout and _renderItems are shared by these steps,
 * so the page count must be worked out before rendering. A render asked for before the control is
 * loaded waits for the Loaded handler.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using log4net;
using lansaTor.Controllers;
using lansaTor.Models;
using lansaTor.VideoRender;
using Thickness = System.Windows.Thickness;
using Canvas = System.Windows.Controls.Canvas;
using UserControl = System.Windows.Controls.UserControl;
using System.Xml.Linq;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Runtime;

namespace lansaTor.Layout
{
    public partial class VideoGridLayout : BaseVideoLayout
    {
        /// <summary>
        /// Builds the seven grid shapes, hooks the Loaded handler for deferred rendering and sets
        /// up the three-second page-button hide timer.
        /// </summary>
        protected internal VideoGridLayout(List<Attendee> attendees) : base(attendees)
        {
            InitializeComponent();
            InitLayouts(16);
            Loaded += OnLoaded;
            _pageBtnDelayHideTimer.Interval = TimeSpan.FromSeconds(3);
            _pageBtnDelayHideTimer.Tick += _pageBtnDelayHideTimer_Tick;
        }

        /// <summary>
        /// RenderPageButton leaves the buttons alone while this is false, so hiding them sticks
        /// until DelayHidePageBtn(false) sets it back.
        /// </summary>
        private bool _flagPageButtonIsVisible = true; //是否显示翻页按钮 
        /// <summary>
        /// Hiding only collapses the buttons and leaves the flag unchanged, so a later
        /// RenderPageButton call can show them again.
        /// </summary>
        public void UpdatePageButton(bool isHide = false)
        {
            if (isHide)
            {
                ImgPrevPage.Visibility = Visibility.Collapsed;
                ImgNextPage.Visibility = Visibility.Collapsed;
            }
            else
            {
                RenderPageButton();
            }
        }

        /// <summary>
        /// Unlike UpdatePageButton, this also sets the visibility flag, so a hide survives later
        /// re-renders. Only the hide branch is marshalled to the UI dispatcher.
        /// </summary>
        public override void DelayHidePageBtn(bool isHide)
        {
            if (isHide)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    _flagPageButtonIsVisible = false;
                    ImgPrevPage.Visibility = Visibility.Collapsed;
                    ImgNextPage.Visibility = Visibility.Collapsed;
                });
            }
            else
            {
                _flagPageButtonIsVisible = true;
                RenderPageButton();
            }
        }

        /// <summary>
        /// Runs once per start because it stops the timer first. It hides the buttons only while
        /// the main window is maximized.
        /// </summary>
        private void _pageBtnDelayHideTimer_Tick(object sender, EventArgs e)
        {
            _pageBtnDelayHideTimer.Stop();
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (MainWindow.Instance().WindowState == WindowState.Maximized)
                {
                    _flagPageButtonIsVisible = false;
                    ImgPrevPage.Visibility = Visibility.Collapsed;
                    ImgNextPage.Visibility = Visibility.Collapsed;

                }
            });
        }

        /// <summary>
        /// Smallest tile size, used only by the two layout sorters to test whether a grid fits the
        /// panel.
        /// </summary>
        private const int RenderMinWidth = 152;
        private const int RenderMinHeight = 84;
        private static readonly ILog Log = LogManager.GetLogger(typeof(VideoGridLayout));
        /// <summary>
        /// Grid that RenderAttendees uses for the current page. It starts as 1x1 and is replaced
        /// from the page's item count by CalcPerPageItemCount, PageUp and PageDown.
        /// </summary>
        private VideoGridLayout.GridLayout _maxLayout;
        private readonly List<GridLayout> _layouts = new List<GridLayout>();
        /// <summary>
        /// Zero on every side, so each margin term in the size and position maths currently adds
        /// nothing.
        /// </summary>
        private Thickness _itemMargin = new Thickness(0);
        /// <summary>
        /// Set when a render is asked for before the control is loaded, and consumed by OnLoaded.
        /// </summary>
        private bool _flagRenderAttendees = false;
        /// <summary>
        /// Attendees of the last rendered page. RenderAttendees compares it with the new page to
        /// skip rebuilding tiles.
        /// </summary>
        private List<Attendee> _lastAttendeeList;
        /// <summary>
        /// Tiles of the current page in placement order: left to right, then top to bottom.
        /// </summary>
        private volatile List<VideoRenderItem> _renderItems;

        private readonly DispatcherTimer _pageBtnDelayHideTimer = new DispatcherTimer();

        /// <summary>
        /// Decides whether a join or leave changes what the current page shows.
        /// </summary>
        protected override bool RequiredRefresh(string accountId, bool isLeave)
        {
            // With fewer than 16 attendees everything is on one page, so any change affects it.
            if (Attendees.Count < 16)
            {
                return true;
            }
            if (!isLeave)
            {
                if (accountId == GlobalMeetingInfo.LocalAccountId)
                {
                    Log.Debug("RequiredRefresh  自己入会:" + accountId + "，需要刷新");
                    return true;
                }
                else
                {
                    // The page slice starts at ItemPerPage[0] * pageIndex, because every page but
                    // the last holds 16. For example, 40 attendees give pages of 16, 16 and 8, so
                    // page 2 covers indexes 32 to 39.
                    CalcPerPageItemCount();
                    return Attendees.GetRange(ItemPerPage[0] * pageIndex, ItemPerPage[pageIndex]).FirstOrDefault(item => item.accountId == accountId) != null;
                }
            }
            else
            {
                CalcPerPageItemCount();
                List<Attendee> attendees = Attendees.GetRange(ItemPerPage[0] * pageIndex, ItemPerPage[pageIndex]);
                if (_renderItems != null && _renderItems.Count > 0)
                {
                    List<string> list1 = attendees.Select(p => p.accountId).ToList();
                    List<string> list2 = _renderItems.Select(p => p.AccountId).ToList(); ;
                    return !list1.Equals(list2);
                }
                return true;
            }
        }

        /// <summary>
        /// Queued on the UI dispatcher because join and leave events can arrive from other threads.
        /// </summary>
        protected override void OnUserEnterOrLeave(string accountId, bool isLeave)
        {
            Dispatcher.InvokeAsync(() =>
            {
                // After a leave, when pageIndex + 1 is larger than Count / 16 + 1, it steps back
                // one page instead of refreshing. For example, 20 attendees on page index 2 give 3
                // > 2.
                if (isLeave && Attendees.Count > 16 && pageIndex + 1 > (Attendees.Count / 16) + 1)
                {
                    this.PageUp();
                }
                else
                {
                    Log.Debug($"参会人数量发生增减，accountId：{accountId}，isLeave：{isLeave}");
                    if (this.RequiredRefresh(accountId, isLeave))
                    {
                        Log.Debug("" + this.GetType().Name + "当前页人员有变化，需要刷新");
                        this.Refresh();
                    }
                }
                this.RenderPageButton();
            });
        }
        /// <summary>
        /// Each tile is highlighted only when it matches the speaker's account. A null speaker
        /// leaves every highlight as it was.
        /// </summary>
        protected override void HighLightSpeaker(Attendee attendee)
        {
            Dispatcher.InvokeAsync(() =>
            {
                foreach (var child in RenderItemCanvas.Children.OfType<VideoRenderItem>())
                {
                    if (attendee != null)
                    {
                        child.HighLight = child.Attendee.accountId == attendee.accountId;
                    }
                }
            });
        }

        /// <summary>
        /// Frees every tile, drops the double-click handler from the shared holder, and clears the
        /// cached page so the next render rebuilds from scratch.
        /// </summary>
        public override void ReleaseRenderItem(params VideoRenderItem[] except)
        {
            Log.Debug("开始释放资源");

            VideoRenderItemHolder.Instance.ReleaseDoubleClickHandler(OnVideoRenderItemDoubleClick);
            Log.Debug("stop render 01");
            // The cast assumes the canvas holds only VideoRenderItem children; any other child
            // type throws here.
            foreach (VideoRenderItem item in RenderItemCanvas.Children)
            {
                item.Free();
                if (_renderItems != null && _renderItems.Contains(item))
                {
                    _renderItems.Remove(item);
                }
            }
            // Frees tiles that were tracked but were not on the canvas, since the loop above
            // removed the on-canvas ones from the list.
            _renderItems?.ForEach(item => { item.Free(); });
            _renderItems?.Clear();
            RenderItemCanvas.Children.Clear();
            _lastAttendeeList?.Clear();
            ImgPrevPage.Visibility = Visibility.Collapsed;
            ImgNextPage.Visibility = Visibility.Collapsed;
            Log.Debug("结束释放资源");
        }

        private void InitLayouts(int max)
        {
            // Grids are added in rising capacity (1, 2, 4, 6, 9, 12, 16), and GetLayoutIndex
            // indexes into this order, so adding or reordering entries shifts every mapping.
            _layouts.Add(new GridLayout(1, 1));
            _layouts.Add(new GridLayout(2, 1));
            _layouts.Add(new GridLayout(2, 2));
            _layouts.Add(new GridLayout(3, 2));
            _layouts.Add(new GridLayout(3, 3));
            _layouts.Add(new GridLayout(4, 3));
            _layouts.Add(new GridLayout(4, 4));
            // Stays 1x1 until CalcPerPageItemCount picks a grid for the real page size.
            _maxLayout = _layouts[0];
        }

        public override void OnShareScreenAvailable(Attendee obj)
        {
            ImgPrevPage.Visibility = Visibility.Collapsed;
            ImgNextPage.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Runs the render that RenderAttendees skipped before load. If Attendees is still empty,
        /// the flag stays set so a later Loaded event tries again.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (_flagRenderAttendees)
            {
                if (Attendees.Count > 0)
                {
                    lock (Attendees)
                    {
                        CalcPerPageItemCount();
                        RenderAttendees();
                    }
                    _flagRenderAttendees = false;
                }
            }
        }

        /// <summary>
        /// Maps a page's item count to an index in _layouts, the smallest grid that holds it. For
        /// example, 7 to 9 items give index 4 (3x3) and 5 or 6 give index 3 (3x2). Counts of 0, 1
        /// or more than 16 fall through to 1x1.
        /// </summary>
        private static int GetLayoutIndex(int itemCount)
        {
            if (itemCount <= 16 && itemCount > 12) return 6;
            if (itemCount <= 12 && itemCount > 9) return 5;
            if (itemCount <= 9 && itemCount > 6) return 4;
            if (itemCount <= 6 && itemCount > 4) return 3;
            if (itemCount <= 4 && itemCount > 2) return 2;
            if (itemCount == 2) return 1;
            return 0;
        }
        /// <summary>
        /// Only the page count is worked out under the Attendees lock; rendering runs after the
        /// lock is released.
        /// </summary>
        private void MainPanel_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            lock (Attendees)
            {
                CalcPerPageItemCount();
            }
            RenderAttendees();
        }

        /// <summary>
        /// Places the current page's tiles. When the attendee slice differs from the last render,
        /// it first reconciles the tiles.
        /// </summary>
        protected override void RenderAttendees()
        {
            // Before load, ActualWidth and ActualHeight are not usable, so the render is deferred
            // to OnLoaded.
            if (!IsLoaded)
            {
                _flagRenderAttendees = true;
                return;
            }


            //按画面最大的布局渲染
            double width = MainPanel.ActualWidth;
            double height = MainPanel.ActualHeight;
            GridLayout currentPageLayout = _maxLayout;
            int renderItemHeight;
            int renderItemWidth;
            // Compares the per-cell aspect with Ratio to choose the binding side. For example, a
            // 1600x900 panel with a 4x4 grid gives cells of 400/225 ≈ 1.78. With a Ratio of 1.5
            // that is larger, so height binds: 225 high and (int)337.5 = 337 wide.
            if ((width - currentPageLayout.x * (_itemMargin.Left + _itemMargin.Right)) / currentPageLayout.x / ((height - currentPageLayout.y * (_itemMargin.Top + _itemMargin.Bottom)) / currentPageLayout.y) > Ratio)
            {
                renderItemHeight = (int)((height - currentPageLayout.y * (_itemMargin.Top + _itemMargin.Bottom)) / currentPageLayout.y);
                renderItemWidth = (int)(renderItemHeight * Ratio) - (int)(_itemMargin.Left + _itemMargin.Right);
            }
            else
            {
                renderItemWidth = (int)((width - currentPageLayout.x * (_itemMargin.Left + _itemMargin.Right)) / currentPageLayout.x) - (int)(_itemMargin.Left + _itemMargin.Right);
                renderItemHeight = (int)(renderItemWidth / Ratio);
            }
            // With no attendees there are no pages, and any tiles already on the canvas are left
            // as they are.
            if (ItemPerPage.Count <= 0)
            {
                return;
            }
            // Offsets that centre the whole grid in the panel.
            double itemStartX = (width - (currentPageLayout.x * renderItemWidth)) * 0.5;
            double itemStartY = (height - (currentPageLayout.y * renderItemHeight)) * 0.5;
            List<Attendee> attendees = Attendees.GetRange(ItemPerPage[0] * pageIndex, ItemPerPage[pageIndex]);

            bool sameAttendees = true;
            // Pages count as the same only if they have the same length and the same account IDs
            // in the same order.
            if (_lastAttendeeList != null && attendees.Count == _lastAttendeeList.Count)
            {
                sameAttendees = _lastAttendeeList.Select(obj1 => obj1.accountId).SequenceEqual(attendees.Select(obj2 => obj2.accountId));
            }
            else
            {
                sameAttendees = false;
            }

            if (!sameAttendees || _lastAttendeeList == null)
            {
                // Existing tiles are kept when their attendee is still on the page, so their video
                // is not torn down on every change.
                if (_renderItems != null && _renderItems.Count > 0)
                {
                    List<VideoRenderItem> removeItem = new List<VideoRenderItem>();
                    // Tiles to drop are collected first and removed afterwards, because
                    // _renderItems cannot change while it is being enumerated. Only tiles still on
                    // the canvas are dropped.
                    foreach (VideoRenderItem item in _renderItems)
                    {
                        if (attendees.FirstOrDefault(attendee => attendee.accountId == item.AccountId) == null)
                        {
                            if (RenderItemCanvas.Children.Contains(item))
                            {
                                removeItem.Add(item);
                                RenderItemCanvas.Children.Remove(item);
                            }
                        }
                    }
                    foreach (VideoRenderItem item in removeItem)
                    {
                        item.Free();
                        _renderItems.Remove(item);
                    }

                    // New attendees get tiles appended at the end, so kept tiles keep their slots
                    // and newcomers fill the last positions.
                    foreach (Attendee attendee in attendees)
                    {
                        VideoRenderItem renderItem = _renderItems.FirstOrDefault(item => item.AccountId == attendee.accountId);
                        if (renderItem == null)
                        {
                            renderItem = VideoRenderItemHolder.Instance.RenderAttendees(attendee);
                            _renderItems.Add(renderItem);
                        }
                    }
                }
                else
                {
                    // With no tracked tiles, the canvas is emptied and the whole page is built
                    // again from the holder.
                    foreach (VideoRenderItem item in RenderItemCanvas.Children)
                    {
                        item.Free();
                    }
                    RenderItemCanvas.Children.Clear();
                    _renderItems = VideoRenderItemHolder.Instance.RenderAttendees(attendees);
                }
            }

            // Number of tiles in a partly filled last row, which gets its own centred start. For
            // example, 7 tiles in a 3x3 grid leave 1, so the last tile starts at (width -
            // renderItemWidth) / 2.
            int lastRowCount = _renderItems.Count % currentPageLayout.x;
            double lastRowStartX = itemStartX;
            if (lastRowCount != 0)
            {
                lastRowStartX = (width - (lastRowCount * renderItemWidth)) * 0.5;
            }
            int x = 0;
            int y = 0;
            // Only the first tile's icon size is adjusted: larger when it is alone on the page.
            if (_renderItems.Count == 1)
            {
                _renderItems[0].SetIconHeight(96);
                _renderItems[0].SetIconFontSize(36);
            }
            else if (_renderItems.Count > 1)
            {
                _renderItems[0].SetIconHeight(48);
                _renderItems[0].SetIconFontSize(18);
            }
            foreach (VideoRenderItem item in _renderItems)
            {
                // Passes true when the page shows four or fewer tiles.
                item.SetStreamType(_renderItems.Count <= 4);
            }
            // A lone tile fills the whole control rather than a centred cell and is placed at the
            // origin.
            if (_renderItems.Count == 1)
            {
                renderItemHeight = (int)ActualHeight;
                renderItemWidth = (int)ActualWidth;
                lastRowStartX = 0;
            }
            // Sizes each tile, adds it to the canvas if it is not already there, and positions it
            // at column x and row y.
            _renderItems.ForEach(item =>
            {
                item.Height = renderItemHeight;
                item.Width = renderItemWidth;
                VideoRenderItem renderItem = item;
                if (!RenderItemCanvas.Children.Contains(renderItem))
                {
                    RenderItemCanvas.Children.Add(renderItem);
                }
                if (_renderItems.Count > 1)
                {
                    renderItem.SetGrayBorderVisible(true);
                    if (y == currentPageLayout.y - 1 && lastRowCount != 0)
                    {
                        Canvas.SetLeft(renderItem, lastRowStartX + x * renderItemWidth);
                    }
                    else
                    {
                        Canvas.SetLeft(renderItem, itemStartX + x * renderItemWidth);
                    }
                    Canvas.SetTop(renderItem, itemStartY + y * renderItemHeight);
                }
                else
                {
                    renderItem.SetGrayBorderVisible(false);
                    Canvas.SetLeft(renderItem, 0);
                    Canvas.SetTop(renderItem, 0);
                }

                // Moves across columns first and wraps to the next row after the last column.
                if (x < currentPageLayout.x - 1)
                {
                    x++;
                }
                else
                {
                    x = 0;
                    y++;
                }
            });
            // Cached so the next render can tell whether the page's attendees changed.
            _lastAttendeeList = attendees;

            RenderPageButton();
            InvokeLayoutLoaded();
        }

        /// <summary>
        /// Splits Attendees into pages of at most 16, clamps pageIndex to the last page and picks
        /// the grid for that page. Callers hold the Attendees lock around it.
        /// </summary>
        private void CalcPerPageItemCount()
        {
            int count = Attendees.Count;
            ItemPerPage.Clear();
            int itemCount = 16;
            int index = 0;
            // For example, 40 attendees give ItemPerPage entries 0:16, 1:16 and 2:8.
            while (count > 0)
            {
                ItemPerPage[index] = count > itemCount ? itemCount : count;
                ++index;
                count -= itemCount;
            }
            // With no attendees, pageIndex returns to 0 and _maxLayout is left unchanged.
            if (ItemPerPage.Count <= 0)
            {
                pageIndex = 0;
                return;
            }
            // If attendees drop from 40 to 20 while on page 2, the pages become 16 and 4.
            // pageIndex becomes 1 and the grid becomes 2x2.
            pageIndex = (pageIndex < ItemPerPage.Count - 1) ? pageIndex : ItemPerPage.Count - 1;
            _maxLayout = _layouts[GetLayoutIndex(ItemPerPage[pageIndex])];

        }

        /// <summary>
        /// Picks, from grids that fit the panel at minimum tile size, one with the largest capacity
        /// whose shape is closest to the panel's aspect. The layouts argument must not be empty, or
        /// the final [0] throws.
        /// </summary>
        private GridLayout SortByMaxCapacity(IEnumerable<VideoGridLayout.GridLayout> layouts, double width, double height)
        {
            // Grids that cannot fit at minimum tile size sort with capacity 0, so fitting grids
            // with the most cells come first.
            var tempLayouts = layouts.OrderByDescending(item => (item.x * (RenderMinWidth + _itemMargin.Left + _itemMargin.Right) < width && item.y * (RenderMinHeight + _itemMargin.Top + _itemMargin.Bottom) < height) ? item.x * item.y : 0);
            List<GridLayout> sortedLayouts = new List<GridLayout>();
            int maxCapacity = 0;
            foreach (VideoGridLayout.GridLayout layout in tempLayouts)
            {
                if (maxCapacity == 0)
                {
                    // The first grid in order sets the capacity to match, by this formula. For
                    // example, 4x4 gives 3 * 4 + 4 = 16, and later grids are kept only when x * y
                    // equals it.
                    maxCapacity = (layout.x - 1) * 4 + layout.y;
                    sortedLayouts.Add(layout);
                    continue;
                }
                if (maxCapacity == (layout.x * layout.y))
                {
                    sortedLayouts.Add(layout);
                    continue;
                }
            }
            // Among the kept grids, the winner is the one whose minimum-size aspect is nearest to
            // width / height.
            return sortedLayouts.OrderBy(item => Math.Abs((item.x * (RenderMinWidth + _itemMargin.Left + _itemMargin.Right)) / (item.y * (RenderMinHeight + _itemMargin.Top + _itemMargin.Bottom)) - width / height)).ToList()[0];
        }

        /// <summary>
        /// Picks the smallest grid, among the five whose shape is nearest the panel's aspect, that
        /// holds total tiles and fits at minimum size.
        /// </summary>
        private GridLayout SortByCurrentCapacity(IEnumerable<VideoGridLayout.GridLayout> layouts, double width, double height, int total)
        {
            // Grids that are too small or do not fit get int.MaxValue. If all five fail, the
            // stable sort still returns the nearest-aspect one.
            List<VideoGridLayout.GridLayout> results = layouts.OrderBy(item => Math.Abs((item.x * (RenderMinWidth + _itemMargin.Left + _itemMargin.Right)) / (item.y * (RenderMinHeight + _itemMargin.Top + _itemMargin.Bottom)) - width / height)).Take(5).OrderBy(item => (item.x * item.y < total || item.x * (RenderMinWidth + _itemMargin.Left + _itemMargin.Right) >= width || item.y * (RenderMinHeight + _itemMargin.Top + _itemMargin.Bottom) >= height) ? int.MaxValue : item.x * item.y).ToList();
            // Falls back to the current grid only when no layouts are given.
            return results.Count == 0 ? _maxLayout : results[0];
        }

        /// <summary>
        /// Shows the buttons that make sense for the current page, unless the control is not loaded
        /// or the buttons are switched off.
        /// </summary>
        private void RenderPageButton()
        {
            if (!IsLoaded)
            {
                return;
            }
            if (!_flagPageButtonIsVisible)
            {
                return;
            }
            // Previous is collapsed on the first page and Next on the last; middle pages show
            // both.
            if (ItemPerPage.Count > 1)
            {
                ImgPrevPage.Visibility = pageIndex == 0 ? Visibility.Collapsed : Visibility.Visible;
                ImgNextPage.Visibility = pageIndex == ItemPerPage.Count - 1 ? Visibility.Collapsed : Visibility.Visible;
            }
            else
            {
                // With one page, Hidden keeps the buttons' space in the layout, whereas the
                // collapse calls elsewhere remove it.
                ImgPrevPage.Visibility = Visibility.Hidden;
                ImgNextPage.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Does nothing, so double-clicking a tile in this grid has no effect.
        /// </summary>
        protected override void OnVideoRenderItemDoubleClick(VideoRenderItem sender)
        {
        }

        /// <summary>
        /// Uses the page sizes from the last CalcPerPageItemCount without recounting, then picks
        /// the grid for the new page and renders it.
        /// </summary>
        protected override void PageUp()
        {
            if (pageIndex <= 0) return;
            lock (Attendees)
            {
                pageIndex--;
                _maxLayout = _layouts[GetLayoutIndex(ItemPerPage[pageIndex])];
                RenderAttendees();
            }
        }

        /// <summary>
        /// Mirror of PageUp: it ignores the call on the last page, otherwise it moves forward and
        /// renders.
        /// </summary>
        protected override void PageDown()
        {
            if (pageIndex >= ItemPerPage.Count - 1) return;
            lock (Attendees)
            {
                pageIndex++;
                _maxLayout = _layouts[GetLayoutIndex(ItemPerPage[pageIndex])];
                RenderAttendees();
            }

        }

        public override void Clear()
        {

        }

        /// <summary>
        /// Runs synchronously on the UI dispatcher, recounting pages under the Attendees lock
        /// before rendering.
        /// </summary>
        public override void Refresh()
        {
            Dispatcher.Invoke(() =>
            {
                lock (Attendees)
                {
                    this.CalcPerPageItemCount();
                }
                this.RenderAttendees();
                Log.Debug("布局" + this.GetType().Name + "刷新完成;");
            });
        }

        /// <summary>
        /// Animates each element from its current canvas position and rendered size to its target
        /// rectangle, with all animations in one 300 ms storyboard.
        /// </summary>
        private void MoveElement(Dictionary<UIElement, Rect> elementTarget)
        {
            Storyboard sb = new Storyboard();
            foreach (var (element, rectangle) in elementTarget)
            {
                // An element with no Canvas.Left or Canvas.Top set reports NaN, so the animation
                // starts from 0 instead.
                DoubleAnimation leftAnimation = new DoubleAnimation { From = (double.IsNaN(Canvas.GetLeft(element)) ? 0 : Canvas.GetLeft(element)), To = rectangle.X, Duration = AnimationDuration };
                DoubleAnimation topAnimation = new DoubleAnimation { From = (double.IsNaN(Canvas.GetTop(element)) ? 0 : Canvas.GetTop(element)), To = rectangle.Y, Duration = AnimationDuration };
                DoubleAnimation widthAnimation = new DoubleAnimation { From = element.RenderSize.Width, To = rectangle.Width, Duration = AnimationDuration };
                DoubleAnimation heightAnimation = new DoubleAnimation { From = element.RenderSize.Height, To = rectangle.Height, Duration = AnimationDuration };
                sb.Children.Add(leftAnimation);
                sb.Children.Add(topAnimation);
                sb.Children.Add(widthAnimation);
                sb.Children.Add(heightAnimation);
                Storyboard.SetTarget(leftAnimation, element);
                Storyboard.SetTargetProperty(leftAnimation, new PropertyPath(Canvas.LeftProperty));
                Storyboard.SetTarget(topAnimation, element);
                Storyboard.SetTargetProperty(topAnimation, new PropertyPath(Canvas.TopProperty));
                Storyboard.SetTarget(widthAnimation, element);
                Storyboard.SetTargetProperty(widthAnimation, new PropertyPath(Canvas.WidthProperty));
                Storyboard.SetTarget(heightAnimation, element);
                Storyboard.SetTargetProperty(heightAnimation, new PropertyPath(Canvas.HeightProperty));
            }
            sb.Begin();
        }

        private static readonly Duration AnimationDuration = TimeSpan.FromMilliseconds(300);
        /// <summary>
        /// A grid shape: x is the number of columns, measured against width, and y is the number of
        /// rows, measured against height.
        /// </summary>
        public class GridLayout
        {
            public GridLayout(int x, int y)
            {
                this.x = x;
                this.y = y;
            }

            public int x { get; }

            public int y { get; }
        }

        /// <summary>
        /// Mouse handler for the previous-page image; PageUp ignores it on the first page.
        /// </summary>
        private void ClickPrevPage(object sender, MouseButtonEventArgs e)
        {
            PageUp();
        }

        private void ClickNextPage(object sender, MouseButtonEventArgs e)
        {
            PageDown();
        }
    }
}
