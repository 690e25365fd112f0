/*
 * Draws one character centered on a filled circle and returns it as a GDI+ bitmap, reusing earlier
 * results from a size-limited MemoryCache. The lazily created singleton captures the main window's
 * PresentationSource, which CreateBitmap reads for the device scale. Get hashes the drawing
 * parameters into an MD5 hex key and renders through CreateBitmap on a miss.
 * ConvertRenderTargetBitmapToBitmap then turns the WPF render into a System.Drawing.Bitmap through
 * an in-memory PNG.
 */
using log4net;
using log4net.Core;
using Microsoft.Extensions.Caching.Memory;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;

namespace lansaTor.Utils
{
    public class AvatarCache
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(AvatarCache));

        private static AvatarCache _instance;
        private static readonly object AccessLock = new object();

        public static AvatarCache Instance
        {
            get
            {
                // The lock makes concurrent first calls share one instance, and every later call
                // also takes it before returning.
                lock (AccessLock)
                {
                    if (_instance != null)
                        return _instance;

                    _instance = new AvatarCache();
                    return _instance;
                }
            }
        }

        private readonly PresentationSource _source;
        private readonly MemoryCache _cache;
        private AvatarCache()
        {
            // With a SizeLimit set, MemoryCache requires a size on each entry; Set in Get gives each
            // entry a size of 1.
            _cache = new MemoryCache(new MemoryCacheOptions { SizeLimit = 2000 });
            // Taken once from the main window. If the window is not yet connected to a
            // presentation source this is null, and CreateBitmap then uses a scale of 1.
            _source = PresentationSource.FromVisual(MainWindow.Instance());
        }

        public System.Drawing.Bitmap Get(char firstName, Typeface typeface, int fontSize, Color foreColor, Color backgroundColor, double radius)
        {
            // Colors format as their ARGB hex text, so equal parameters build the same string and
            // hash to the same key. The same Bitmap instance is then returned to every caller with
            // that key.
            string keyString = firstName.ToString() + typeface + fontSize + foreColor + backgroundColor;
            string key = CalculateMd5Hash(keyString);
            var cache = _cache.Get<System.Drawing.Bitmap>(key);
            if (cache == null)
            {
                Log.Debug($"缓存未命中，重新绘图{firstName}");
                cache = CreateBitmap(firstName, typeface, fontSize, foreColor, backgroundColor, radius);
                // Once the size limit is reached, the new entry may not be stored, but the bitmap
                // just drawn is still returned.
                _cache.Set(key, cache, new MemoryCacheEntryOptions { Size = 1 });
            }
            return cache;
        }

        private System.Drawing.Bitmap CreateBitmap(char firstName, Typeface typeface, double fontSize, Color foreColor, Color backgroundColor, double radius)
        {
            // Scale is the device pixels per DIP from the window's transform, for example 1.5 at
            // 144 DPI. Any failure while reading it, including a null source, leaves 1.
            double scale = 1;
            try
            {
                if (_source.CompositionTarget != null)
                    scale = _source.CompositionTarget.TransformToDevice.M11;
            }
            catch (Exception) { scale = 1; }
            FormattedText fm = new FormattedText(
                    firstName.ToString(),//同样不可空  
                    System.Globalization.CultureInfo.CurrentCulture,//不可为空  
                    FlowDirection.LeftToRight,//同样不可为空  
                    typeface,
                    fontSize,
                    new SolidColorBrush(foreColor),
                    96 * scale//同样不可为空  
                    );
            // The bitmap is a diameter wide and high in device units, and the circle is centered
            // at (radius, radius), so the whole circle is captured.
            RenderTargetBitmap rtb =
               new RenderTargetBitmap((int)(radius * 2 * scale), (int)(radius * 2 * scale), 96d * scale, 96d * scale, PixelFormats.Pbgra32);
            DrawingVisual dv = new DrawingVisual();
            using (DrawingContext dc = dv.RenderOpen())
            {
                // The geometry bounds are the glyph's ink box relative to the text origin, which
                // is tighter than the fm.Width by fm.Height layout box. Centering therefore uses
                // the visible glyph rather than line spacing.
                Geometry geometry = fm.BuildGeometry(new Point(0, 0));
                Rect bounds = geometry.Bounds;
                // With debug logging on, guide rectangles are drawn into the image itself, so
                // cached bitmaps differ from those made at other log levels.
                if (Log.IsDebugEnabled)
                {
                    dc.DrawRectangle(Brushes.Transparent, new Pen(Brushes.Blue, 0.1), bounds);
                    dc.DrawRectangle(Brushes.Transparent, new Pen(Brushes.Blue, 0.1), new Rect(0, 0, fm.Width, fm.Height));
                }
                double x = bounds.Location.X;
                double y = bounds.Location.Y;
                // The offset moves the ink box's center onto the circle center (radius, radius),
                // and the text origin is shifted by the same amount. For example, with radius 20
                // and ink bounds at x = 2 with width 10, the center is 7 and the shift is 13. That
                // gives offsetX1 = 15, and the text is drawn at 15 − 2 = 13.
                bounds.Offset(new Vector(radius - (bounds.Location.X + bounds.Width / 2), radius - (bounds.Location.Y + bounds.Height / 2)));
                double offsetX1 = bounds.Location.X;
                double offsetY1 = bounds.Location.Y;
                if (Log.IsDebugEnabled)
                {
                    dc.DrawRectangle(Brushes.Transparent, new Pen(Brushes.Red, 0.1), new Rect(offsetX1 - x, offsetY1 - y, fm.Width, fm.Height));
                    dc.DrawRectangle(Brushes.Transparent, new Pen(Brushes.Red, 0.1), bounds);
                }
                var backColor = new SolidColorBrush(backgroundColor);
                // The circle is drawn before the text so the character lies on top of it.
                dc.DrawEllipse(backColor, new Pen(backColor, 0.01), new Point(radius, radius), radius, radius);
                dc.DrawText(fm, new Point(offsetX1 - x, offsetY1 - y));
            }

            // At radius 20 and scale 1.5, the render fills a 60 × 60 pixel bitmap at 144 DPI,
            // which is 40 × 40 DIPs, so drawing coordinates stay in DIPs.
            rtb.Render(dv);

            return ConvertRenderTargetBitmapToBitmap(rtb);
        }

        private static System.Drawing.Bitmap ConvertRenderTargetBitmapToBitmap(RenderTargetBitmap renderTargetBitmap)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                BitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(renderTargetBitmap));
                encoder.Save(stream);
                // The PNG round-trip produces a GDI+ bitmap from the WPF one; it is copied so the
                // result does not depend on the stream, which is disposed afterwards.
                using (var decoded = new System.Drawing.Bitmap(stream))
                {
                    return new System.Drawing.Bitmap(decoded);
                }
            }
        }
        static string CalculateMd5Hash(string input)
        {
            // The 16-byte digest is written as 32 lowercase hex characters and serves only as the
            // cache key.
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                byte[] data = Encoding.UTF8.GetBytes(input);
                byte[] hash = md5.ComputeHash(data);

                StringBuilder stringBuilder = new StringBuilder();
                foreach (byte b in hash)
                {
                    stringBuilder.Append(b.ToString("x2"));
                }
                return stringBuilder.ToString();
            }
        }
    }
}
