/*
 * Draws one attendee's video in a WPF Image. XRTC frame callbacks copy raw 4-byte-per-pixel frames
 * into a shared buffer. On a timer, that buffer is copied into one of two alternating
 * WriteableBitmaps on the UI thread. Render subscribes to the local or remote frame event (the sub
 * stream when screen sharing) and to attendee state events. FillBuffer and TryRenderFrame share
 * the buffer under _lockPad, and a callback timestamp tells the renderer whether a new frame has
 * arrived. Free unsubscribes everything, stops remote pulling and disposes, after which frames are
 * ignored.
 */
#region

#nullable enable
using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using lansaTor.Common.Utils;
using lansaTor.Controllers;
using lansaTor.Models;
using lansaTor.XrtcWrapper;
using Image = System.Windows.Controls.Image;

#endregion

namespace lansaTor.VideoRender;

public class VideoRenderWPF : Image, IDisposable
{
    private static readonly log4net.ILog Log =
        log4net.LogManager.GetLogger(typeof(VideoRenderWPF));

    /// <summary>
    /// This is the longest wait for the lock or a bitmap lock. When it runs out, the frame is
    /// skipped rather than blocking the SDK callback or the timer thread.
    /// </summary>
    private static readonly Duration DropFrameTimeout =
        new(TimeSpan.FromMilliseconds(5));

    /// <summary>
    /// Read from SDK callback, timer, thread-pool and UI threads. For LocalVideo the Attendee
    /// getter reloads it on every read.
    /// </summary>
    private volatile Attendee? _attendee;
    /// <summary>
    /// Quality requested when pulling remote video. It starts at the small stream and is changed
    /// through SetStreamType.
    /// </summary>
    public XRTCVideoStreamType CurrentVideoStreamType = XRTCVideoStreamType.XRTCVideoStreamTypeSmall;
    /// <summary>
    /// Created stopped. FillBuffer starts it on the first frame, Pause stops it, and Dispose
    /// disposes it.
    /// </summary>
    private readonly Timer _timer;
    /// <summary>
    /// Guards _videoData between the frame callback that fills it and TryRenderFrame that copies it
    /// out.
    /// </summary>
    private readonly object _lockPad = new();

    /// <summary>
    /// Lifecycle: Prepare until the first frame, then Start; Pause after Pause(); Stop after
    /// Dispose. Only Stop makes FillBuffer ignore frames, so a paused renderer still copies frames
    /// but its timer no longer draws them.
    /// </summary>
    private Status _status;
    /// <summary>
    /// Whole-bitmap dirty rectangle. It is rebuilt whenever the bitmaps are recreated for a new
    /// size.
    /// </summary>
    private Int32Rect _rect;
    /// <summary>
    /// While set, FillBuffer ignores incoming frames, so the last drawn frame stays on screen.
    /// </summary>
    private bool _stopPaint;
    /// <summary>
    /// A mutable struct held in a field, so its properties are changed in place. Copying it into a
    /// local would not update the shared state.
    /// </summary>
    private VideoData _videoData;
    /// <summary>
    /// Set when the remote view is stopped and cleared when it is started. SetRemoteUserStreamType
    /// does nothing while it is set.
    /// </summary>
    private bool _isStopRemoteView;

    /// <summary>
    /// At 20 the render timer period is 1000 / 20 = 50 ms.
    /// </summary>
    private int FrameRate { get; set; } = 20;

    private VideoType RenderType { get; set; }
    /// <summary>
    /// FrameCount grows per copied frame. DropCount grows on each timer tick where TryRenderFrame
    /// returns false.
    /// </summary>
    private int FrameCount { get; set; }
    private int DropCount { get; set; }

    /// <summary>
    /// DateTime ticks of the last statistics log line.
    /// </summary>
    private long _lastRenderStatistic = DateTime.Now.Ticks;

    /// <summary>
    /// Two bitmaps used in turn. Each render writes into the one not written last and then makes it
    /// the Source.
    /// </summary>
    private readonly WriteableBitmap?[] swapArray = new WriteableBitmap[2];
    private int index = 0;

    /// <summary>
    /// Sliding one-second windows of timestamps. Their counts are the callback and render fps shown
    /// in the periodic log.
    /// </summary>
    private readonly List<long> _callbackTimestamps = new();
    private readonly List<long> _renderTimestamps = new();

    public VideoRenderWPF()
    {
        VisualBitmapScalingMode =
            BitmapScalingMode.HighQuality;
        RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.HighQuality);
        SnapsToDevicePixels = true;
        Visibility = Visibility.Visible;
        // Runs on a thread-pool thread each period. It logs statistics at most once per 50000000
        // ticks (five seconds, at 100 ns per tick) and then tries to draw.
        _timer = new Timer(_ =>
        {
            var timestampNow = DateTime.Now.Ticks;
            if (timestampNow - _lastRenderStatistic > 50000000)
            {
                _lastRenderStatistic = timestampNow;
                Log.Debug(
                    $"try to render video frame, from user: {_attendee?.accountId},type:{RenderType},size:{_videoData.Width}*{_videoData.Height},callback fps:{_callbackTimestamps.Count},render fps:{_renderTimestamps.Count}");
            }

            if (!TryRenderFrame())
            {
                DropCount++;
            }
        }, null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
        this._status = Status.Prepare;
    }

    /// <summary>
    /// Key handler for the D key. It logs both timestamp windows and writes the current raw buffer
    /// to a .bgra file named after callback time, account, stream type, width and height, under the
    /// application-data folder. Any error is only logged.
    /// </summary>
    public void CaptureFrame(object sender, System.Windows.Input.KeyEventArgs e)
    {
        if (e.Key == System.Windows.Input.Key.D)
        {
            try
            {
                var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "lansaTor/video/");
                Directory.CreateDirectory(folder);
                Log.Debug($"数据回调记录：{_callbackTimestamps.ToJson()}，数据渲染帧记录：{_renderTimestamps.ToJson()}");
                Log.Debug($"抓取视频帧到：lansaTor/video/{_videoData.LastCallBackFrame}_{Attendee!.accountId}_{CurrentVideoStreamType}_{_videoData.Width}_{_videoData.Height}.bgra");
                File.WriteAllBytes(
                    folder +
                    $"/{_videoData.LastCallBackFrame}_{Attendee!.accountId}_{CurrentVideoStreamType}_{_videoData.Width}_{_videoData.Height}.bgra",
                    _videoData.Data
                );
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }
    }

    /// <summary>
    /// Reaches Dispose(true), which stops the status and disposes the timer.
    /// </summary>
    ~VideoRenderWPF()
    {
        Dispose();
    }

    /// <summary>
    /// For LocalVideo the getter looks up the local attendee in the meeting on every access, so it
    /// follows the current local attendee object. Other types return what Render stored.
    /// </summary>
    private Attendee? Attendee
    {
        get
        {
            if (RenderType == VideoType.LocalVideo)
            {
                Attendee = GlobalMeetingInfo.Meeting.GetAttendeeByAccountId(GlobalMeetingInfo.LocalAccountId);
            }

            return _attendee;
        }
        set => _attendee = value;
    }

    /// <summary>
    /// Removing before adding keeps repeated starts from registering the handler twice on the
    /// static event.
    /// </summary>
    private void StartLocalFrameCallBack()
    {
        XRTCCallbackEvents.OnLocalVideoFrameCallback -= XRTCCallbackEvents_OnLocalVideoFrameCallback;
        XRTCCallbackEvents.OnLocalVideoFrameCallback += XRTCCallbackEvents_OnLocalVideoFrameCallback;
    }

    private void StopLocalFrameCallBack()
    {
        // Clearing Source blanks the picture and makes the next render recreate both bitmaps.
        Source = null;
        XRTCCallbackEvents.OnLocalVideoFrameCallback -= XRTCCallbackEvents_OnLocalVideoFrameCallback;
    }

    /// <summary>
    /// Runs synchronously on the UI thread. It asks the SDK to pull the user's stream with
    /// IntPtr.Zero as the view, and the remote frame callback does the drawing.
    /// </summary>
    private void StartRemoteFrameCallBack(string userid, XRTCVideoStreamType type)
    {
        this.Dispatcher.Invoke(() =>
        {
            this.CurrentVideoStreamType = type;
            Log.Debug($"【{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}】，startRemoteView  userid：{userid}，streamType：{type}");
            _isStopRemoteView = false;
            XRTCApi.startRemoteView(userid, type, IntPtr.Zero);
            XRTCCallbackEvents.OnRemoteVideoFrameCallback -= XRTCCallbackEvents_OnRemoteVideoFrameCallback;
            XRTCCallbackEvents.OnRemoteVideoFrameCallback += XRTCCallbackEvents_OnRemoteVideoFrameCallback;
        });
    }

    /// <summary>
    /// Clears the picture, marks the view stopped, and unsubscribes before telling the SDK to stop
    /// pulling.
    /// </summary>
    private void StopRemoteFrameCallBack(string userid, XRTCVideoStreamType type)
    {
        this.Dispatcher.Invoke(() =>
        {
            Log.Debug($"【{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}】，stopRemoteView userid：{userid}，streamType：{type}");
            Source = null;
            _isStopRemoteView = true;
            XRTCCallbackEvents.OnRemoteVideoFrameCallback -= XRTCCallbackEvents_OnRemoteVideoFrameCallback;
            XRTCApi.stopRemoteView(userid, type);
        });
    }

    /// <summary>
    /// The frame events are static and shared by every renderer, so each instance keeps only the
    /// frames of its own attendee.
    /// </summary>
    private void XRTCCallbackEvents_OnLocalVideoFrameCallback(XRTCVideoStreamType streamType, IntPtr data, int width,
        int height)
    {
        if (Attendee != null && Attendee.accountId.Equals(GlobalMeetingInfo.LocalAccountId))
        {
            FillBuffer(streamType, data, width, height);
        }
    }

    private void XRTCCallbackEvents_OnRemoteVideoFrameCallback(string userid, XRTCVideoStreamType streamType,
        IntPtr data, int width, int height)
    {
        if (Attendee != null && Attendee.accountId.Equals(userid))
        {
            FillBuffer(streamType, data, width, height);
        }
    }

    public void StopPaint(bool stop = true)
    {
        _stopPaint = stop;
    }

    /// <summary>
    /// Copies one frame into the shared buffer at 4 bytes per pixel. For example, 640x360 gives
    /// 921600 bytes.
    /// </summary>
    unsafe private void FillBuffer(XRTCVideoStreamType type, IntPtr data, int width, int height)
    {
        int length = width * height * 4;

        // The first accepted callback starts the timer at once, with a period of 1000 / FrameRate
        // ms.
        if (_status == Status.Prepare)
        {
            this._status = Status.Start;
            this._timer.Change(TimeSpan.Zero, TimeSpan.FromMilliseconds(1000.0 / FrameRate));
        }
        else if (_status == Status.Stop)
        {
            return;
        }

        // The XOR lets a frame through only when it is a sub-stream frame for a ShareScreen
        // renderer, or a non-sub frame for any other type. For example, a Large frame reaching a
        // ShareScreen renderer gives false ^ true = true and is dropped.
        if (type == XRTCVideoStreamType.XRTCVideoStreamTypeSub ^ RenderType == VideoType.ShareScreen)
        {
            return;
        }

        if (this._stopPaint)
        {
            return;
        }

        var timestamp = DateTime.Now.Ticks;
        LogCallback(timestamp);

        // If TryRenderFrame holds the lock for longer than 5 ms, this frame is dropped without
        // counting.
        if (Monitor.TryEnter(this._lockPad, DropFrameTimeout.TimeSpan))
        {
            try
            {
                var buffer = _videoData.Data;
                // The array is replaced only when the frame size changes. TryRenderFrame then sees
                // the new width and height and rebuilds its bitmaps.
                if (buffer == null || buffer.Length != length)
                    _videoData.Data = buffer = new byte[length];

                _videoData.Width = width;
                _videoData.Height = height;
                fixed (byte* pArray = buffer)
                {
                    // Only the local attendee's frames are mirrored, and only while MirrorState is
                    // 1.
                    if (GlobalMeetingInfo.MirrorState == 1 && Attendee.accountId == GlobalMeetingInfo.LocalAccountId)
                    {
                        BgraFlip((int*)data.ToPointer(), (int*)pArray, width, height);
                    }
                    else
                    {
                        Buffer.MemoryCopy(data.ToPointer(), pArray, length, length);
                    }
                }

                // The callback timestamp works as a frame version that TryRenderFrame compares
                // with LastRenderFrame.
                _videoData.LastCallBackFrame = timestamp;
                FrameCount += 1;
            }
            finally
            {
                Monitor.Exit(this._lockPad);
            }
        }
    }

    /// <summary>
    /// Mirrors each row by swapping 4-byte pixels from both ends toward the middle. For example,
    /// with width 4 it swaps 0 with 3 and 1 with 2.
    /// </summary>
    static unsafe void BgraFlip(int* source, int* dest, int width, int height)
    {
        int halfWidth = width / 2;
        for (int h = 0; h < height; ++h)
        {
            var rowOffset = h * width;
            for (int w = 0; w < halfWidth; ++w)
            {
                var idx_a = rowOffset + w;
                var idx_b = rowOffset + (width - 1 - w);
                dest[idx_a] = source[idx_b];
                dest[idx_b] = source[idx_a];
            }
        }
    }

    /// <summary>
    /// Returns true when a frame is drawn or when nothing new has arrived. Returns false when the
    /// lock times out, the size or buffer is invalid, or the bitmap cannot be locked.
    /// </summary>
    unsafe private bool TryRenderFrame()
    {
        if (!Monitor.TryEnter(this._lockPad, DropFrameTimeout.TimeSpan))
        {
            return false;
        }

        try
        {
            //没有更新，就跳过，以省一些系统资源
            if (_videoData.LastCallBackFrame == _videoData.LastRenderFrame)
            {
                return true;
            }

            // Invoke is synchronous and runs while _lockPad is held, so frame callbacks wait (at
            // most 5 ms) during the UI copy. Screen sharing uses Send priority, which runs ahead
            // of other queued UI work; camera video uses Background.
            return Dispatcher.Invoke(() =>
            {
                if (_videoData.Width <= 0 || _videoData.Height <= 0 || _videoData.Data == null)
                {
                    return false;
                }

                // Both bitmaps are recreated when there is no Source, either bitmap is missing, or
                // either size differs from the frame. Bgr32 is 4 bytes per pixel, matching the
                // buffer layout.
                if (this.Source == null || this.swapArray[0] == null || this.swapArray[1] == null ||
                    this.swapArray[0]!.PixelWidth != _videoData.Width ||
                    this.swapArray[0]!.PixelHeight != _videoData.Height ||
                    this.swapArray[1]!.PixelWidth != _videoData.Width ||
                    this.swapArray[1]!.PixelHeight != _videoData.Height)
                {
                    this.swapArray[0] = new WriteableBitmap(_videoData.Width, _videoData.Height, 96, 96,
                        PixelFormats.Bgr32, null);
                    this.swapArray[1] = new WriteableBitmap(_videoData.Width, _videoData.Height, 96, 96,
                        PixelFormats.Bgr32, null);

                    this._rect = new Int32Rect(0, 0, _videoData.Width, _videoData.Height);
                }

                // The index toggles 0, 1, 0, ..., so consecutive frames alternate between the two
                // bitmaps.
                this.index = 1 - this.index;
                var frame = swapArray[this.index]!;
                if (!frame.TryLock(DropFrameTimeout))
                {
                    return false;
                }

                try
                {
                    fixed (void* pArray = _videoData.Data)
                    {
                        // Data.Length is width*height*4, which fills the back buffer of a width x
                        // height Bgr32 bitmap.
                        Buffer.MemoryCopy(pArray, frame.BackBuffer.ToPointer(), _videoData.Data.Length,
                            _videoData.Data.Length);
                    }

                    frame.AddDirtyRect(this._rect);
                    // Marks this frame as drawn, so later ticks return early until a new callback
                    // arrives.
                    _videoData.LastRenderFrame = _videoData.LastCallBackFrame;
                    LogRender(DateTime.Now.Ticks);
                    return true;
                }
                catch (Exception e)
                {
                    Log.Error("render frame error: ", e);
                    return false;
                }
                finally
                {
                    frame.Unlock();
                    // This runs in finally, so the bitmap is unlocked and shown even when the copy
                    // threw.
                    this.Source = frame;
                }
            }, RenderType == VideoType.ShareScreen ? DispatcherPriority.Send : DispatcherPriority.Background);
        }
        finally
        {
            Monitor.Exit(this._lockPad);
        }
    }


    /// <summary>
    /// Only for remote attendees: stops pulling and then clears the attendee's render semaphore.
    /// Exceptions are logged as warnings.
    /// </summary>
    private void StopRemoteView()
    {
        if (this.Attendee.accountId != GlobalMeetingInfo.LocalAccountId)
        {
            try
            {
                Log.Debug($"停止拉取远程视频,参会人：{Attendee.name}，视频类型：{CurrentVideoStreamType}");
                StopRemoteFrameCallBack(Attendee.accountId, CurrentVideoStreamType);
                ReleaseRender();
            }
            catch (Exception e)
            {
                Log.Warn(
                    $"未开始渲染即调用了释放，参会人：{Attendee?.name},视频类型：{CurrentVideoStreamType}:{e.Message}");
            }
        }
    }

    /// <summary>
    /// Must run before Render, because Render, FillBuffer and the stream methods all branch on
    /// RenderType.
    /// </summary>
    public void Init(VideoType videoType = VideoType.Normal, bool autoResolution = true)
    {
        Log.Debug($"初始化item类型{videoType}");
        this.RenderType = videoType;
    }

    /// <summary>
    /// Follows local camera switches by starting or stopping the local frame subscription.
    /// </summary>
    private void InternalEventsOnSwitchLocalCamera(bool open)
    {
        if (!open)
        {
            StopLocalFrameCallBack();
            return;
        }

        //开启摄像头
        StartLocalFrameCallBack();
    }


    /// <summary>
    /// Screen sharing pulls the sub stream and returns without subscribing to any attendee events.
    /// Other types subscribe to video state changes, and start frames only if the camera is open.
    /// </summary>
    internal void Render(Attendee attendee)
    {
        Log.Debug($"Render 开始加载参会人:" + attendee.name);
        Attendee = attendee;
        if (RenderType == VideoType.ShareScreen)
        {
            Visibility = Visibility.Visible;
            StartRemoteFrameCallBack(Attendee.accountId, XRTCVideoStreamType.XRTCVideoStreamTypeSub);
            Log.Debug($"共享窗口渲染调用完成");
            return;
        }

        InternalEvents.UserVideoStateChanged -= InternalEventsOnUserVideoStateChanged;
        InternalEvents.UserVideoStateChanged += InternalEventsOnUserVideoStateChanged;

        // The local attendee also follows camera switches and start errors. Each subscription
        // removes before adding, so calling Render again does not double the handlers.
        if (Attendee.accountId == GlobalMeetingInfo.LocalAccountId)
        {
            InternalEvents.SwitchLocalCamera -= InternalEventsOnSwitchLocalCamera;
            InternalEvents.SwitchLocalCamera += InternalEventsOnSwitchLocalCamera;

            XRTCCallbackEvents.OnLocalVideoStartError -= XRTCCallbackEventsOnOnLocalVideoStartError;
            XRTCCallbackEvents.OnLocalVideoStartError += XRTCCallbackEventsOnOnLocalVideoStartError;

            if (Attendee.openCamera)
            {
                StartLocalFrameCallBack();
            }
        }
        else
        {
            if (Attendee.openCamera)
            {
                //远程视频
                StartRemoteFrameCallBack(Attendee.accountId.ToString(), CurrentVideoStreamType);
            }
        }

        Log.Debug($"视频窗口渲染调用完成");
    }

    public void Refresh()
    {
        InvalidateVisual();
    }

    /// <summary>
    /// Triggered for any attendee, so it acts only on its own. The work is queued to the thread
    /// pool, where the remote start and stop calls marshal back to the UI thread.
    /// </summary>
    private void InternalEventsOnUserVideoStateChanged(Attendee obj)
    {
        if (Equals(this.Attendee, obj))
        {
            System.Threading.ThreadPool.QueueUserWorkItem(s =>
            {
                Log.Info("InternalEventsOnUserVideoStateChanged111");
                if (Attendee == null)
                {
                    return;
                }

                Log.Info($"参会人视频状态发生变更，{Attendee.ToJson()},视频状态:{Attendee.openCamera}");
                if (Attendee.accountId == GlobalMeetingInfo.LocalAccountId)
                {
                    if (Attendee.openCamera)
                    {
                        StartLocalFrameCallBack();
                    }
                }
                else
                {
                    if (Attendee.openCamera)
                    {
                        //开启了摄像头
                        // 拉流
                        StartRemoteFrameCallBack(Attendee.accountId.ToString(), CurrentVideoStreamType);
                    }
                    else
                    {
                        //停止拉流
                        StopRemoteView();
                    }
                }
            });
        }
    }

    /// <summary>
    /// A failed local camera start clears the picture and unsubscribes, without waiting, on the
    /// application dispatcher.
    /// </summary>
    private void XRTCCallbackEventsOnOnLocalVideoStartError(XRTCLiteAVError errorcode, string errmsg)
    {
        Log.Warn($"开启本地视频出现错误，错误码:{errorcode}，错误内容：{errmsg}");
        Application.Current.Dispatcher.InvokeAsync(StopLocalFrameCallBack);
    }


    /// <summary>
    /// Stops the video source that this renderer started: the local view for the local attendee, or
    /// remote pulling for others and for screen sharing. It then removes every handler and
    /// disposes. Camera video whose camera is closed skips the stop step.
    /// </summary>
    internal void Free()
    {
        Log.Debug(
            $"释放渲染参会人窗口,是否是本地视频：{Equals(this.Attendee?.accountId, GlobalMeetingInfo.LocalAccountId)}，视频流类型：{RenderType}");
        if (RenderType != VideoType.ShareScreen)
        {
            if (Attendee == null)
            {
                return;
            }

            if (Attendee.openCamera)
            {
                if (Equals(Attendee.accountId, GlobalMeetingInfo.LocalAccountId))
                {
                    Log.Debug($"停止渲染本地参会人视频流,参会人：{Attendee.ToJson()}");
                    // Passing IntPtr.Zero to UpdateLocalView is the step taken when local
                    // rendering is released.
                    UpdateLocalView(IntPtr.Zero);
                }
                else
                {
                    Log.Debug($"停止拉取远程参会人视频流，参会人：{Attendee.ToJson()}");
                    //停止拉流,里面包含释放操作
                    StopRemoteView();
                }
            }
        }
        else
        {
            if (Attendee != null)
            {
                StopRemoteView();
            }
        }

        // Handlers are removed after the stop calls, and Dispose then sets Stop so late frames are
        // ignored.
        InternalEvents.UserVideoStateChanged -= InternalEventsOnUserVideoStateChanged;

        InternalEvents.SwitchLocalCamera -= InternalEventsOnSwitchLocalCamera;

        XRTCCallbackEvents.OnLocalVideoStartError -= XRTCCallbackEventsOnOnLocalVideoStartError;

        XRTCCallbackEvents.OnLocalVideoFrameCallback -= XRTCCallbackEvents_OnLocalVideoFrameCallback;
        XRTCCallbackEvents.OnRemoteVideoFrameCallback -= XRTCCallbackEvents_OnRemoteVideoFrameCallback;
        Dispose();
    }

    private void UpdateLocalView(IntPtr intPtr)
    {
        try
        {
            Log.Debug($"渲染本地视频，参会人：{Attendee!.name}，视频类型：{CurrentVideoStreamType},句柄：{intPtr}");
            this.Dispatcher.Invoke(() => { XRTCApi.UpdateLocalView(intPtr); });
        }
        catch (Exception e)
        {
            Log.Warn($"未开始渲染即调用了释放，参会人：{Attendee?.name},视频类型：{CurrentVideoStreamType}:{e.Message}");
        }
    }

    /// <summary>
    /// Clears the semaphore that matches the render type: the sub-stream one for screen sharing,
    /// the normal one otherwise. Returns false only when there is no attendee.
    /// </summary>
    bool ReleaseRender()
    {
        if (Attendee == null)
        {
            return false;
        }

        try
        {
            if (RenderType == VideoType.ShareScreen)
            {
                Attendee!.SubVideoRenderSemaphore = null;
            }
            else
            {
                Attendee!.VideoRenderSemaphore = null;
            }
        }
        catch (Exception e)
        {
            Log.Error($"释放渲染信号量异常，{Attendee.ToJson()}", e);
        }

        return true;
    }

    /// <summary>
    /// Ignored for screen sharing. The SDK is called only when the chosen stream differs from the
    /// current one.
    /// </summary>
    public void SetStreamType(bool bigStream)
    {
        if (RenderType == VideoType.ShareScreen)
        {
            return;
        }

        var type = bigStream ? XRTCVideoStreamType.XRTCVideoStreamTypeLarge : XRTCVideoStreamType.XRTCVideoStreamTypeSmall;
        if (type != CurrentVideoStreamType)
        {
            CurrentVideoStreamType = type;
            SetRemoteUserStreamType();
        }
    }

    /// <summary>
    /// Sends the stream type only for a remote attendee whose camera is open and whose view has not
    /// been stopped.
    /// </summary>
    public void SetRemoteUserStreamType()
    {
        //本地不做操作
        if (Attendee?.accountId == GlobalMeetingInfo.LocalAccountId)
        {
            return;
        }

        if (Attendee is not { openCamera: true })
        {
            return;
        }
        if (_isStopRemoteView)
        {
            return;
        }

        Log.Debug($"拉取远程视频型发生了变化11，参会人：{Attendee.name}，拉流类型：{CurrentVideoStreamType}");
        XRTCApi.setRemoteVideoStreamType(Attendee.accountId, CurrentVideoStreamType);
    }

    /// <summary>
    /// Stops the timer so nothing is drawn. Frames keep filling the buffer, and no shown method
    /// restarts the timer from Pause.
    /// </summary>
    public void Pause()
    {
        this._timer.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
        this._status = Status.Pause;
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The finalizer reaches this through Dispose() with flag true as well. It drops the buffer,
    /// sets Stop so FillBuffer returns early, and disposes the timer.
    /// </summary>
    protected virtual void Dispose(bool flag)
    {
        if (flag)
        {
            _videoData.Data = null;
            this._status = Status.Stop;
            this._timer.Dispose();
        }
    }

    enum Status
    {
        Prepare,
        Start,
        Pause,
        Stop
    }

    public enum VideoType
    {
        Normal,
        ShareScreen,
        LocalVideo
    }

    /// <summary>
    /// State shared under _lockPad: the frame bytes, their size, and the callback and render
    /// timestamps.
    /// </summary>
    private struct VideoData
    {
        public byte[] Data { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        /// <summary>
        /// Both timestamps are DateTime ticks. Equal values mean the latest frame has already been
        /// drawn.
        /// </summary>
        public long LastCallBackFrame { get; set; }

        public long LastRenderFrame { get; set; }
    }

    /// <summary>
    /// Keeps only timestamps within 10000000 ticks of the new one, so the count approximates
    /// callbacks in the last second. For example, at 20 frames per second it settles near 20.
    /// </summary>
    int LogCallback(long timestamp)
    {
        //remove items in _callbackTimestamps that are more than one second ago
        _callbackTimestamps.RemoveAll(item => Math.Abs(timestamp - item) > 10000000);
        _callbackTimestamps.Add(timestamp);
        return _callbackTimestamps.Count;
    }

    /// <summary>
    /// Same sliding window as LogCallback, fed once per successful draw.
    /// </summary>
    int LogRender(long timestamp)
    {
        //remove items in _renderTimestamps that are more than one second ago
        _renderTimestamps.RemoveAll(item => Math.Abs(timestamp - item) > 10000000);
        _renderTimestamps.Add(timestamp);
        return _renderTimestamps.Count;
    }
}
