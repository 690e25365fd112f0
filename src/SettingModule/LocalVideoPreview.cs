/*
 * Displays raw BGR24 camera frames in a WPF Image. RenderAsync runs on the caller's thread and
 * copies each frame into a shared buffer, optionally mirrored. A timer then copies the newest
 * buffered frame into a WriteableBitmap on the UI thread. The two sides share the buffer through
 * _lockPad, and each side waits at most 5 ms for that lock before giving up on the frame. A Status
 * value gates the flow: the first incoming frame starts the timer, Pause stops it, and Dispose
 * moves to Stop.
 */
using log4net;
using lansaTor.Common.Utils;
using lansaTor.Controllers;
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace lansaTor.SettingModule
{
    delegate bool FrameMirrorStatus();

    public sealed class LocalVideoPreview : Image, IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(LocalVideoPreview));
        /// <summary>
        /// Created stopped, with infinite due time and period, and armed later by Start or by the
        /// first frame in RenderAsync.
        /// </summary>
        private readonly Timer _timer;
        private Status _status = Status.Prepare;

        private WriteableBitmap _bitmap;

        private Int32Rect _rect;

        private readonly object _lockPad = new object();
        /// <summary>
        /// A struct held in a field, so its property setters update this field in place.
        /// </summary>
        private VideoData _videoData = new VideoData();

        /// <summary>
        /// Shared wait limit for the buffer lock and for the bitmap lock.
        /// </summary>
        private static readonly Duration DropFrameTimeout = new Duration(TimeSpan.FromMilliseconds(5));

        public int FrameRate { get; set; } = 15;

        public int FrameCount { get; private set; }

        /// <summary>
        /// Counts timer ticks whose render returned false: lock timeout, empty buffer, or bitmap
        /// lock timeout. An unchanged frame is not counted.
        /// </summary>
        public int DropCount { get; private set; }
        public LocalVideoPreview()
        {
            VisualBitmapScalingMode = BitmapScalingMode.LowQuality;
            SnapsToDevicePixels = true;
            Visibility = Visibility.Visible;
            _timer = new Timer(_ =>
            {
                if (!TryRenderFrame())
                {
                    DropCount++;
                }
            }, null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
            _status = Status.Prepare;
            this.IsVisibleChanged += OnVisibleChanged;

        }

        private void OnVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            
        }

        /// <summary>
        /// Stop is final here, so pausing after Dispose does not change the status back.
        /// </summary>
        public void Pause()
        {
            if (_status != Status.Stop)
            {
                _status = Status.Pause;
                _timer.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
            }
        }

        public void Start()
        {
            _status = Status.Start;
            // The period is 1000 / FrameRate ms, for example 66.67 ms at the default of 15.
            _timer.Change(TimeSpan.Zero, TimeSpan.FromMilliseconds(1000.0 / FrameRate));
        }

        public void RenderAsync(IntPtr data, int width, int height)
        {
            // Three bytes per pixel with rows packed back to back, so a 640x480 frame needs 921600
            // bytes.
            var needBytes = width * height * 3; //BGR24

            // The first frame starts rendering with no separate Start call. In the Start state
            // frames pass straight through.
            if (_status == Status.Prepare)
            {
                _status = Status.Start;
                _timer.Change(TimeSpan.Zero, TimeSpan.FromMilliseconds(1000.0 / FrameRate));
            }
            else
            {
                if (_status == Status.Pause || _status == Status.Stop)
                {
                    return;
                } 
                    
            }
            // 当资源不够时直接丢帧
            if (!Monitor.TryEnter(_lockPad, DropFrameTimeout.TimeSpan))
            {
                return;
            }

            try
            {
                // The buffer is reallocated only when the frame size changes, so frames of a
                // steady size reuse it.
                if (_videoData.Data == null || _videoData.Data.Length != needBytes)
                {
                    _videoData.Data = new byte[needBytes];
                }
                _videoData.Width = width;
                _videoData.Height = height;
                //copy to buffer
                unsafe
                {
                    fixed (byte* p = _videoData.Data)
                    {
                        // Copies exactly needBytes from the native pointer. The caller must supply
                        // at least that many bytes.
                        Buffer.MemoryCopy(data.ToPointer(), p, needBytes, needBytes);

                        // The mirror is applied to the private copy, so the caller's frame data is
                        // left as it was.
                        if (GlobalMeetingInfo.MirrorState == 1)
                            BgrFlip(_videoData.Data, width, height);
                    }
                }

                // The tick stamp marks a new frame. TryRenderFrame compares it with the last
                // rendered stamp to skip repaints.
                _videoData.LastCallBackFrame = DateTime.Now.Ticks;
                FrameCount++;
            }
            finally
            {
                Monitor.Exit(_lockPad);
            }
        }

        /// <summary>
        /// Mirrors each row in place by swapping whole 3-byte pixels from both ends toward the
        /// middle. The middle pixel of an odd width stays put.
        /// </summary>
        static void BgrFlip(byte[] data, int width, int height)
        {
            // Only the left half is walked. For width 4 this gives x = 0 and x = 1, swapping
            // pixels 0 and 3, then 1 and 2.
            int index = width / 2;
            int bytesPerPixel = 3;

            for (int y = 0; y<height; y++)
            {
                int lineStart = y * width * bytesPerPixel;
                
                for (int x = 0; x< index; x++)
                {
                    int first = lineStart + (x * bytesPerPixel);
                    int second = lineStart + ((width-x-1) * bytesPerPixel);

                    var temp = data[first];
                    data[first] = data[second];
                    data[second] = temp;

                    temp = data[first + 1];
                    data[first + 1] = data[second + 1];
                    data[second + 1] = temp;

                    temp = data[first + 2];
                    data[first + 2] = data[second + 2];
                    data[second + 2] = temp;
                }
            }
        }


        /// <summary>
        /// Builds a 4x3 frame of bytes 0..35 and prints it flipped. The first row becomes
        /// 9,10,11,6,7,8,3,4,5,0,1,2.
        /// </summary>
        public static void TestFlip()
        {
            byte[] testData = new byte[4*3*3];
            for(int i=0; i<testData.Length;i++)
            {
                testData[i] = (byte)(i);
            }
            BgrFlip(testData, 4, 3);

            Console.WriteLine(testData.ToJson(Newtonsoft.Json.Formatting.None));
        }


        /// <summary>
        /// Runs on the timer thread. Returns true when nothing changed or the frame was drawn, and
        /// false when it could not draw.
        /// </summary>
        private unsafe bool TryRenderFrame()
        {
            if (Monitor.TryEnter(_lockPad, DropFrameTimeout.TimeSpan))
            {
                try
                {
                    if (_videoData.LastCallBackFrame == _videoData.LastRenderFrame)
                    {
                        return true; // same frame
                    }

                    // Invoke is synchronous, so _lockPad stays held until the UI thread finishes
                    // the copy. Meanwhile RenderAsync drops frames after its 5 ms wait.
                    return Dispatcher.Invoke(() =>
                    {
                        if (_videoData.Width <= 0 || _videoData.Height <= 0 || _videoData.Data == null)
                        {
                            return false; // f**k of empty buffer
                        }

                        // The bitmap is rebuilt when the frame size changes, or when Source was
                        // cleared from outside.
                        if (Source == null || _bitmap == null || _bitmap.PixelWidth != _videoData.Width ||
                            _bitmap.PixelHeight != _videoData.Height)
                        {
                            _bitmap = new WriteableBitmap(_videoData.Width, _videoData.Height, 96, 96, PixelFormats.Bgr24,
                                null);
                            _rect = new Int32Rect(0, 0, _videoData.Width, _videoData.Height);
                            Source = _bitmap; // bitmap access may lead to acquire lock, which lead to dead lock
                        }

                        if (!_bitmap.TryLock(DropFrameTimeout))
                        {
                            return false;
                        }

                        try
                        {
                            fixed (byte* p = _videoData.Data)
                            {
                                // The copy uses the buffer length, which matches width*height*3
                                // from the last frame.
                                Buffer.MemoryCopy(p, _bitmap.BackBuffer.ToPointer(), _videoData.Data.Length,
                                    _videoData.Data.Length);
                            }

                            // Marks the whole frame dirty so WPF presents the new back buffer
                            // after Unlock.
                            _bitmap.AddDirtyRect(_rect);
                            _videoData.LastRenderFrame = _videoData.LastCallBackFrame;
                            return true;
                        }
                        finally
                        {
                            _bitmap.Unlock();
                        }
                    }, System.Windows.Threading.DispatcherPriority.Background);
                }
                finally
                {
                    Monitor.Exit(_lockPad);
                }
            }

            return false;
        }

        ~LocalVideoPreview()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the explicit Dispose path does work. The finalizer path leaves managed objects
        /// alone.
        /// </summary>
        void Dispose(bool b)
        {
            if (b)
            {
                _videoData.Data = null;
                _status = Status.Stop;
                _timer.Dispose();
            }
        }

        private struct VideoData
        {
            public byte[] Data { get; set; }
            public int Width { get; set; }
            public int Height { get; set; }

            public long LastCallBackFrame { get; set; }

            public long LastRenderFrame { get; set; }
        }

        private enum Status
        {
            Prepare,
            Start,
            Pause,
            Stop
        }
    }
}
