/*
 * Keeps one shared manager that owns the video layouts for a meeting view and switches between a
 * grid layout and a speech layout. Initial builds the shared instance under a lock, or returns the
 * one that exists, and ReleaseInstance makes the next Initial build a new one. SwitchLayout tears
 * down the outgoing layout, builds one layout per mode on first use over the same attendee list,
 * caches it and turns on its events. CurrentLayout reads that cache, so SwitchLayout must run
 * first.
 */
using System;
using System.Collections.Generic;
using lansaTor.Models;
using log4net;

namespace lansaTor.Layout;

public class VideoLayoutManager
{
    public enum LayoutMode
    {
        Grid = 0,
        Speech = 1
    }
    private static VideoLayoutManager _instance;
    private static readonly ILog Log = LogManager.GetLogger(typeof(VideoLayoutManager));
    private LayoutMode _currentLayoutMode;
    private List<Attendee> _attendees;
    
    /// <summary>
    /// Holds the layouts built so far, one per mode; each is created on the first switch to its
    /// mode and reused after that.
    /// </summary>
    private Dictionary<LayoutMode, BaseVideoLayout> _layouts = new Dictionary<LayoutMode, BaseVideoLayout>();

    private VideoLayoutManager()
    {
    }
    

    private static readonly object Padlock = new object();
    private static bool instanceReleased = false;
    public static VideoLayoutManager Initial(LayoutMode initMode,List<Attendee> attendees)
    {
        lock (Padlock)
        {
            // While an instance exists and has not been released, the mode and attendees passed
            // here are ignored and the existing manager is returned.
            if (instanceReleased||_instance == null)
            {
                _instance = new VideoLayoutManager
                {
                    _currentLayoutMode = initMode,
                    _attendees = attendees
                };
                instanceReleased = false;
            }
           
            return _instance;
        }
        
    }
    public BaseVideoLayout SwitchLayout(LayoutMode mode)
    {
        Log.Info("切换布局到"+mode.ToString()+"，当前布局模式"+_currentLayoutMode.ToString());
        // Switching to the mode already active skips the teardown, so that layout keeps its
        // children and only EnableEvent runs again.
        if(mode != _currentLayoutMode)
        {
            // 清除布局控件动态加载的子控件
            _layouts.GetValueOrDefault(_currentLayoutMode)?.ClearLayoutItem();
            _layouts.GetValueOrDefault(_currentLayoutMode)?.DisableEvent();
            _layouts.GetValueOrDefault(_currentLayoutMode)?.ReleaseRenderItem();
        }
        if (!_layouts.ContainsKey(mode))
        {
            switch (mode)
            {
                case LayoutMode.Grid:
                    _layouts[mode] = new VideoGridLayout(_attendees);
                    break;
                case LayoutMode.Speech:
                    _layouts[mode] = new VideoSpeechLayout(_attendees);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(mode), mode, null);
            }
        }
        _currentLayoutMode = mode;
        _layouts[_currentLayoutMode].EnableEvent();
        return _layouts[_currentLayoutMode];
    }

    /// <summary>
    /// Throws KeyNotFoundException until SwitchLayout has built the layout for the current mode.
    /// </summary>
    public BaseVideoLayout CurrentLayout => _layouts[_currentLayoutMode];

    public static void ReleaseInstance()
    {
        _instance = null;
        instanceReleased = true;
    }
}
