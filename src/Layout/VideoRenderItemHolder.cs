/*
 * Supplies the WPF video render controls used by the layouts and makes them refresh some time
 * after they are placed in the visual tree. A lazily created singleton holds one local-video
 * control and creates a new control on each Get or RenderAttendees call, naming it and hooking its
 * Loaded, Unloaded and DataContextChanged handlers. Loaded stamps a control with the current time
 * and Unloaded drops the stamp. A 100 ms dispatcher timer calls Refresh once on each control whose
 * stamp is more than 500 ms old.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows.Threading;
using lansaTor.Controllers;
using lansaTor.Models;
using lansaTor.VideoRender;
using log4net;
using VideoRenderItem=lansaTor.VideoRender.VideoRenderItem;

namespace lansaTor.Layout;

public class VideoRenderItemHolder
{
    /// <summary>
    /// Created on first access; the lock keeps two threads from each building a holder.
    /// </summary>
    public static VideoRenderItemHolder Instance
    {
        get
        {
            lock (Padlock)
            {
                if (_instance == null)
                {
                    _instance = new VideoRenderItemHolder();
                }

                return _instance;
            }
        }
    }

    public const int MaxRenderItemCount = 16;

    private static readonly ILog Log = LogManager.GetLogger(typeof(VideoRenderItemHolder));
    private static VideoRenderItemHolder _instance;
    private readonly List<VideoRenderItem> _videoRenderItems;
    private int count = 0;
    private static readonly object Padlock = new object();
    private readonly DispatcherTimer _timer = new DispatcherTimer();
    /// <summary>
    /// Unix time in milliseconds when each control last raised Loaded; 0 means its delayed refresh
    /// has already been queued.
    /// </summary>
    private readonly Dictionary<VideoRenderItem, long> _itemRefresh = new Dictionary<VideoRenderItem, long>();

    private VideoRenderItemHolder()
    {
        _videoRenderItems = new List<VideoRenderItem>();
        
        LocalRenderItem = new VideoRenderItem(VideoRenderWPF.VideoType.LocalVideo, true)
        {
            Name = "LocalRenderItem",
        };
        LocalRenderItem.Loaded += ItemOnLoaded;
        LocalRenderItem.Unloaded += ItemOnLoaded;
        LocalRenderItem.DataContextChanged += ItemOnDataContextChanged;
        new List<VideoRenderItem>{LocalRenderItem}.ForEach(item =>
        {
            item.Loaded += ItemOnLoaded;
            item.Unloaded += ItemOnLoaded;
            item.DataContextChanged += ItemOnDataContextChanged;
        });
        _timer.Interval = TimeSpan.FromMilliseconds(100);
        _timer.Tick += TimerOnTick;
        _timer.Start();
    }

    private void TimerOnTick(object sender, EventArgs e)
    {
        
        Dictionary<VideoRenderItem, long> dictionary = new Dictionary<VideoRenderItem, long>();
        // Matches are copied out first because the next loop writes to _itemRefresh, which cannot
        // change while it is being enumerated. Example: a control loaded at 10,000 ms and checked
        // at 10,550 ms gives 550 > 500, so it refreshes; checked at 10,450 ms it waits for a later
        // tick.
        foreach (var kv in _itemRefresh.Where((kv) => kv.Value != 0 && DateTimeOffset.Now.ToUnixTimeMilliseconds() - kv.Value>500))
        {
            dictionary[kv.Key] = kv.Value;
        }
        foreach (var kv in dictionary)
        {
            // Zeroing the stamp makes the refresh happen once per Loaded; a later Loaded stamps
            // the control again.
            _itemRefresh[kv.Key] = 0;
            kv.Key.Dispatcher.InvokeAsync(() =>
            {
                Log.Debug($"{kv.Key.Name}加载事件延迟{DateTimeOffset.Now.ToUnixTimeMilliseconds() - kv.Value}ms触发，尝试刷新");
                kv.Key.Refresh();
            });
        }

    }

    private void ItemOnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        Log.Debug((sender as VideoRenderItem)?.Name + "属性"+e.Property.Name+"改变");
    }

    private void ItemOnLoaded(object sender, RoutedEventArgs e)
    {
        var item = sender as VideoRenderItem;
        // One handler serves both Loaded and Unloaded, told apart by the routed event.
        if (e.RoutedEvent == FrameworkElement.UnloadedEvent)
        {
            Log.Debug("从父控件"+(item?.Parent as FrameworkElement)?.Name+"上卸载视频渲染控件"+item?.Name);
            if (item != null)
            {
                _itemRefresh.Remove(item);
            }
        }else if (e.RoutedEvent == FrameworkElement.LoadedEvent)
        {
            
            Log.Debug("将视频渲染控件"+item?.Name+"加载到父控件"+(item?.Parent as FrameworkElement)?.Name);
            if (item != null)
            {
                Log.Debug($"{item.Name}加载事件发生，延迟触发刷新");
                _itemRefresh[item] = DateTimeOffset.Now.ToUnixTimeMilliseconds();
            }
        }
    }

    internal VideoRenderItem Get(VideoRenderWPF.VideoType videoType, string name = null, bool autoResolution = true)
    {
        var renderItem = new VideoRenderItem(videoType, autoResolution);
        // Only a null name gets a generated one, such as VideoItem_Normal_0, and the counter rises
        // on each such call.
        renderItem.Name = name ?? $"VideoItem_{videoType.ToString()}_{count++}";
        renderItem.Unloaded += ItemOnLoaded;
        renderItem.Loaded += ItemOnLoaded;
        renderItem.DataContextChanged += ItemOnDataContextChanged;
        return renderItem;
    }

    /// <summary>
    /// 渲染与会者，如果为<code>null</code>则渲染共享屏幕
    /// </summary>
    public List<VideoRenderItem> RenderAttendees(List<Attendee> attendees,bool autoResolution = true)
    {
        List<VideoRenderItem> result = new List<VideoRenderItem>();
        // The output keeps the input order, with one new control per entry; a null entry becomes a
        // share-screen control showing the attendee whose account id is the meeting's sharingAid.
        for (int i = 0; i < attendees.Count; i++)
        {
            if (attendees[i] == null)
            {
                var shareItem = Get(VideoRenderWPF.VideoType.ShareScreen,"", autoResolution);
                shareItem.Render(GlobalMeetingInfo.Meeting.GetAttendeeByAccountId(GlobalMeetingInfo.Meeting.sharingAid));
                result.Add(shareItem);
            }
            else
            {
                var item = Get(VideoRenderWPF.VideoType.Normal,"", autoResolution);
                item.Render(attendees[i]);
                result.Add(item);
            }
        }

        return result;
    }
    /// <summary>
    /// 渲染与会者，如果为<code>null</code>则渲染共享屏幕
    /// </summary>
    public VideoRenderItem RenderAttendees(Attendee attendees,bool autoResolution = true)
    {
        // Same rule as the list version, applied to a single attendee.
        if (attendees == null)
        {
            var shareItem = Get(VideoRenderWPF.VideoType.ShareScreen,"",autoResolution);
            shareItem.Render(GlobalMeetingInfo.Meeting.GetAttendeeByAccountId(GlobalMeetingInfo.Meeting.sharingAid));
            return shareItem;
        }
        else
        {
            var item = Get(VideoRenderWPF.VideoType.Normal,"", autoResolution);
            item.Render(attendees);
            return item;
        }
        
    }

    public VideoRenderItem LocalRenderItem
    {
        get;
    }

    public void ReleaseClickHandler(MouseEventHandler onVideoRenderItemClick)
    {
        
    }

    /// <summary>
    /// Walks up the visual-tree ancestors of child until it reaches page or the root. With no page,
    /// the answer is instead whether child has no logical parent.
    /// </summary>
    private Boolean IsChildOfPage(FrameworkElement child, FrameworkElement page)
    {
        // 如果主页面参数为空，直接判断child是否在父控件中
        if (page == null)
        {
            return child.Parent == null;
        }

        // 获取child的父控件
        DependencyObject parent = VisualTreeHelper.GetParent(child);

        // 遍历父控件树，直到找到主页面或者没有父控件为止
        while (parent != null)
        {
            if (parent == page)
            {
                return true;
            }
            
            parent = VisualTreeHelper.GetParent(parent);
        }

        return false;
    }
    public void ReleaseDoubleClickHandler(Action<VideoRenderItem> videoRenderItemDoubleClick)
    {
         
    }
}
