using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace lansaTor.Common.UI
{
    /// <summary>
    /// 麦克风音量条：Volume 0-100 决定话筒内绿色条的高度，Enable(false) 时置灰并清空音量
    /// </summary>
    public partial class MicVolume : UserControl, IDisposable
    {
        /// <summary>
        /// 音量条从当前高度过渡到新高度所用的时间
        /// </summary>
        private static readonly Duration LevelDuration = new Duration(TimeSpan.FromMilliseconds(100));

        private bool _enabled = true;
        private bool _disposed;

        public MicVolume()
        {
            InitializeComponent();
            // 所在行重新加载时恢复绘制
            Loaded += (sender, e) => _disposed = false;
        }

        /// <summary>
        /// 音量 0-100，超出范围的值被截断；音量回调来自非 UI 线程，所以切换到控件所在线程绘制
        /// </summary>
        public int Volume
        {
            set
            {
                var level = Math.Clamp(value, 0, 100);
                Dispatcher.InvokeAsync(() =>
                {
                    // 已禁用或已释放时不再绘制
                    if (_disposed || !_enabled) return;
                    var animation = new DoubleAnimation(level / 100.0, LevelDuration);
                    LevelScale.BeginAnimation(ScaleTransform.ScaleYProperty, animation);
                });
            }
        }

        /// <summary>
        /// false：停止绘制、清空音量条并置灰；true：恢复，等待下一次音量
        /// </summary>
        public void Enable(bool enable)
        {
            Dispatcher.InvokeAsync(() =>
            {
                if (_disposed) return;
                _enabled = enable;
                if (!enable)
                {
                    ResetLevel();
                }

                MicGrid.Opacity = enable ? 1 : 0.4;
            });
        }

        /// <summary>
        /// 释放音量条上的动画，之后的 Volume/Enable 不再生效，直到控件重新加载
        /// </summary>
        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            if (Dispatcher.CheckAccess())
            {
                ResetLevel();
            }
            else
            {
                Dispatcher.InvokeAsync(ResetLevel);
            }
        }

        private void ResetLevel()
        {
            // 传入 null 移除动画时钟，属性回到本地值 0
            LevelScale.BeginAnimation(ScaleTransform.ScaleYProperty, null);
            LevelScale.ScaleY = 0;
        }
    }
}
