using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using lansaTor.Controllers;
using lansaTor.Models;
using lansaTor.VideoRender;
using log4net;

namespace lansaTor.Layout
{
    /// <summary>
    /// 视频布局抽象类
    /// </summary>
    /// <date>2023/9/19 14:55:34</date>
    public abstract class BaseVideoLayout : UserControl
    {
        /// <summary>
        /// 日志
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(BaseVideoLayout));
        
        /// <summary>
        /// 16：9的宽高比
        /// </summary>
        protected const double Ratio = 16 / 9.0;
        
        /// <summary>
        /// 当前布局内容是否全屏
        /// </summary>
        private bool _isFullScreen;
        
        /// <summary>
        /// 当前页码
        /// </summary>
        protected int pageIndex;
        
        /// <summary>
        /// 是否需要焦点视频布局
        /// </summary>
        protected bool focusPrimarySpeaker;

        /// <summary>
        /// 参会人
        /// </summary>
        protected readonly List<Attendee> Attendees;

        /// <summary>
        /// 当前页与最大支持显示的宫格数关系
        /// key=页码,value=每页显示的最多视频数
        /// </summary>
        protected readonly Dictionary<int, int> ItemPerPage = new();
        
        /// <summary>
        /// 共享屏幕画面可用
        /// </summary>
        public abstract void OnShareScreenAvailable(Attendee obj);

        /// <summary>
        /// 渲染每一页的参会人布局
        /// </summary>
        /// <date>2023/9/19 14:55:34</date>
        protected abstract void RenderAttendees();

        /// <summary>
        /// 释放渲染项
        /// 布局切换时通知其他模块，布局中的所有渲染项都已经被移除
        /// </summary>
        /// <param name="except">不需要释放的渲染项</param>
        /// <date>2023/9/19 14:55:34</date>
        public abstract void ReleaseRenderItem(params VideoRenderItem[] except);

        /// <summary>
        /// 高亮发言人
        /// </summary>
        /// <param name="attendee">发言人</param>
        /// <date>2023/9/19 14:55:34</date>
        protected abstract void HighLightSpeaker(Attendee attendee);

        /// <summary>
        /// 向上一页
        /// </summary>
        /// <date>2023/9/19 14:55:34</date>
        protected abstract void PageUp();

        /// <summary>
        /// 向下一页
        /// </summary>
        /// <date>2023/9/19 14:55:34</date>
        protected abstract void PageDown();

        /// <summary>
        /// 清除所有画面，暂时用于清理焦点画面
        /// </summary>
        /// <date>2023/9/19 14:55:34</date>
        public abstract void Clear();

        /// <summary>
        /// 延迟任务栏显示
        /// </summary>
        /// <param name="isHide">当前状态</param>
        /// <date>2023/9/19 14:55:34</date>
        public abstract void DelayHidePageBtn(bool isHide = false);

        /// <summary>
        /// 会议视频展示区域是否独立全屏显示
        /// </summary>
        /// <date>2023/9/19 14:55:34</date>
        public virtual bool FullScreen
        {
            get => _isFullScreen;
            set
            {
                // Every set is forwarded to the main window, even when the value is unchanged.
                _isFullScreen = value;
                MainWindow.Instance().InvokeFullScreen(_isFullScreen);
            }
        }

        /// <summary>
        /// 当前布局被创建
        /// </summary>
        /// <date>2023/9/19 14:55:34</date>
        public event Action<BaseVideoLayout>? OnLayoutLoaded;

        /// <summary>
        /// 布局加载完成并可用
        /// </summary>
        /// <date>2023/9/19 14:55:34</date>
        protected virtual void InvokeLayoutLoaded()
        {
            // The event is raised only when a derived class calls this method.
            OnLayoutLoaded?.Invoke(this);
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="attendees">参会人集合</param>
        /// <date>2023/9/19 14:55:34</date>
        protected BaseVideoLayout(List<Attendee> attendees)
        {
            // The caller's list is kept by reference, not copied. Refresh locks on this same
            // object, so code that changes the list elsewhere should lock it too.
            Attendees = attendees;
            // Both events go to one handler, which tells them apart by RoutedEvent.
            Unloaded += OnLoaded;
            Loaded += OnLoaded;
        }

        /// <summary>
        /// 布局加载和卸载
        /// </summary>
        /// <date>2023/9/19 14:55:34</date>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (e.RoutedEvent == FrameworkElement.UnloadedEvent)
            {
                Log.Debug("从布局控件" + (Parent as Panel)?.Name + "上卸载布局控件" + GetType().Name);
            }

            if (e.RoutedEvent == FrameworkElement.LoadedEvent)
            {
                Log.Debug("将布局控件" + GetType().Name + "加载到父控件" + (Parent as Panel)?.Name);
            }
        }

        /// <summary>
        /// 布局可见 事件处理
        /// </summary>
        /// <date>2023/9/19 14:55:34</date>
        public virtual void EnableEvent()
        {
            Log.Debug($"进入{GetType().Name}布局，启用参会人变更及共享屏幕监听事件");
            //监听参会人数变更事件，在结果中筛选需要显示的人
            InternalEvents.UserEnterOrLeave -= OnUserEnterOrLeave;
            // Removing the handler before adding it leaves exactly one subscription when
            // EnableEvent is called repeatedly. Removing a handler that is not subscribed does
            // nothing.
            InternalEvents.UserEnterOrLeave += OnUserEnterOrLeave;
            InternalEvents.SpeakerChanged -= OnSpeakerChanged;
            InternalEvents.SpeakerChanged += OnSpeakerChanged;
        }

        /// <summary>
        /// 布局不可见 事件处理
        /// </summary>
        /// <date>2023/9/19 14:55:34</date>
        public virtual void DisableEvent()
        {
            Log.Debug($"退出{GetType().Name}布局，禁用参会人变更及共享屏幕监听事件");
            InternalEvents.UserEnterOrLeave -= OnUserEnterOrLeave;
            InternalEvents.SpeakerChanged -= OnSpeakerChanged;
        }

        /// <summary>
        /// 发言人变更事件
        /// </summary>
        /// <param name="attendee">发言人信息</param>
        /// <date>2023/9/19 14:55:34</date>
        protected virtual void OnSpeakerChanged(Attendee attendee)
        {
            HighLightSpeaker(attendee);
        }

        /// <summary>
        /// 双击视频
        /// </summary>
        /// <date>2023/9/19 14:55:34</date>
        protected virtual void OnVideoRenderItemDoubleClick(VideoRenderItem sender)
        {
        }
        
        /// <summary>
        /// 参会人数量发生增减
        /// </summary>
        /// <param name="accountId">参会人唯一值</param>
        /// <param name="isLeave">入会还是退会</param>
        /// <date> 2021/12/3</date>
        protected virtual void OnUserEnterOrLeave(string accountId,bool isLeave)
        {
            //人员退会需要移除画面
            if (isLeave)
            {
                // The focus user is cleared before the full-screen check, so this happens even in
                // full screen. The id is reset on the calling thread, while the flag and head bar
                // are updated through a blocking Dispatcher.Invoke.
                if (accountId == GlobalMeetingInfo.Meeting.FocusUser)
                {
                    GlobalMeetingInfo.Meeting.FocusUser = "";
                    Dispatcher.Invoke(() =>
                    {
                        focusPrimarySpeaker = false;
                        MainWindow.Instance().MeetingRoom.HeadBar.UpdateFocusState();
                    });
                }
            }

            //全屏时候不做任何UI处理
            if (FullScreen) return;
            
            // In full screen, execution never gets here, so neither the refresh nor the focus
            // re-trigger below happens.
            Log.Debug($"参会人数量发生增减，accountId：{accountId}，isLeave：{isLeave}");
            //只有当前页人员有变化时候才刷新页面
            if (RequiredRefresh(accountId, isLeave))
            {
                Log.Debug($"{GetType().Name}当前页人员有变化，需要刷新");
                Refresh();
            }

            //UI布局及人员列表刷新完成之后，需要重新控制焦点视频布局
            //由于事件嵌套，UI布局刷新完成之后，此处需要重新进行焦点视频布局
            if (isLeave == false && accountId == GlobalMeetingInfo.Meeting.FocusUser)
            {
                // The focus event can arrive before the join notice, so it is raised again once
                // the user is in the layout. This runs after Refresh so that it applies to the
                // rebuilt layout.
                Log.Debug("先收到焦点视频事件，再收到参会人入会的通知");
                InternalEvents.TriggerFocusVideoChanged(accountId, true);
            }
        }

        /// <summary>
        /// 参会人数量变化后，被影响的布局控件的当前页如果刷新
        /// </summary>
        /// <param name="accountId">被影响的userId</param>
        /// <param name="isLeave">被影响的人是入会还是退会</param>
        /// <date>2023/9/19 14:55:34</date>
        protected virtual bool RequiredRefresh(string accountId, bool isLeave)
        {
            // The base layout refreshes on every join or leave. Derived layouts can override this
            // so that only changes on the current page cause a refresh.
            return true;
        }

        /// <summary>
        /// 布局内容刷新
        /// </summary>
        /// <date>2023/9/19 14:55:34</date>
        public virtual void Refresh()
        {
            // Dispatcher.Invoke blocks until the UI thread has run the delegate, and runs it
            // inline when already on that thread. The Attendees lock is held for the whole render,
            // so threads changing the list wait until it finishes.
            Dispatcher.Invoke(() =>
            {
                lock (Attendees)
                {
                    RenderAttendees();
                }
            });
        }

        /// <summary>
        /// 清空当前视频布局中的子控件
        /// </summary>
        /// <date>2023/9/19 14:55:34</date>
        public virtual void ClearLayoutItem()
        {
                
        }

        /// <summary>
        /// 设置或取消焦点视频
        /// </summary>
        public virtual void SetFocusVideo(string accountId, bool isFocus)
        {
        }
    }
}
