/*
 * A settings dialog with a side menu of four bordered tabs that swap a page into one content area.
 * Each page is created on its first visit and cached, so going back to a tab shows the same
 * instance with its state. SetPage must be called before the window loads to pick the first tab,
 * and closing drops the cached pages.
 */
using log4net;
using static lansaTor.Common.Utils.LocalDatabase;
using lansaTor.Controllers;
using lansaTor.XrtcWrapper;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace lansaTor.SettingModule
{
    /// <summary>
    /// SettingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SettingWindow : Window
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(SettingWindow));
        /// <summary>
        /// 0 means general, 1 video and 2 audio. Any other value selects nothing when the window
        /// loads.
        /// </summary>
        private int _startPage = 0;

        private AudioSettings _contentAudio;
        private TestVideo _contentVideo;
        private GeneralSetting _contentGeneral;
        private QualityTest _contentQuality;
        private readonly System.Windows.Media.Color _myColor = (System.Windows.Media.Color)ColorConverter.ConvertFromString("#1F1E64FF");
        private SolidColorBrush _myBrush;
        public SettingWindow()
        {
            InitializeComponent();

            this.Loaded += SettingDialogLoaded;

            this.ShowInTaskbar = false;
            this.Topmost = true;
        }

        /// <summary>
        /// The window handle exists only from this point on, so the native icon call cannot run any
        /// earlier.
        /// </summary>
        protected override void OnSourceInitialized(System.EventArgs e)
        {
            base.OnSourceInitialized(e);
            base.Icon = null;
            XRTCApi.RemoveWindowIcon(new System.Windows.Interop.WindowInteropHelper(this).Handle);
        }

        private void SettingDialogLoaded(object sender, RoutedEventArgs e)
        {
            // The brush is built here, so a border selected before Loaded would get a null
            // background.
            this._myBrush = new SolidColorBrush(_myColor);

            // A synthetic left-button press raised on a menu border runs that border's own click
            // handler, just as if the user had clicked it.
            var mouseEvent = new MouseButtonEventArgs(Mouse.PrimaryDevice, Environment.TickCount, MouseButton.Left)
            {
                RoutedEvent = MouseLeftButtonDownEvent
            };
            if (_startPage == 0)
            {

                this.BorderSettingNormal.RaiseEvent(mouseEvent);
            }
            else if (_startPage == 1)
            {
                this.BorderSettingVideo.RaiseEvent(mouseEvent);
            }
            else if (_startPage == 2)
            {
                this.BorderSettingAudio.RaiseEvent(mouseEvent);
            }
        }

        private void DragTitle(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
        /// <summary>
        /// Each tab handler shows its page, highlights its own border, and clears the other three.
        /// </summary>
        private void Click_quality(object sender, MouseButtonEventArgs e)
        {
            if (_contentQuality == null)
            {
                _contentQuality = new QualityTest();
            }
            this.contentContainer.Content = _contentQuality;
            // Not awaited, so the dialog stays responsive. The WMI query runs again on every visit
            // to this tab.
            _contentQuality.GetCPUMaxFrequencyAsync();

            SetBorderSelect(BorderSettingQuality);
            SetBorderNormal(BorderSettingAudio);
            SetBorderNormal(BorderSettingNormal);
            SetBorderNormal(BorderSettingVideo);
        }
        private void Click_video(object sender, MouseButtonEventArgs e)
        {
            if (_contentVideo == null)
            {
                _contentVideo = new TestVideo();
            }
            this.contentContainer.Content = _contentVideo;

            SetBorderSelect(BorderSettingVideo);
            SetBorderNormal(BorderSettingAudio);
            SetBorderNormal(BorderSettingNormal);
            SetBorderNormal(BorderSettingQuality);
        }

        private void Click_audio(object sender, MouseButtonEventArgs e)
        {
            if (_contentAudio == null)
            {
                _contentAudio = new AudioSettings();
            }
            this.contentContainer.Content = _contentAudio;
            
            SetBorderSelect(BorderSettingAudio);
            SetBorderNormal(BorderSettingNormal);
            SetBorderNormal(BorderSettingVideo);
            SetBorderNormal(BorderSettingQuality);
        }

        private void Click_general(object sender, MouseButtonEventArgs e)
        {
            if (_contentGeneral == null)
            {
                _contentGeneral = new GeneralSetting();
            }
            this.contentContainer.Content = _contentGeneral;

            SetBorderSelect(BorderSettingNormal);
            SetBorderNormal(BorderSettingAudio);
            SetBorderNormal(BorderSettingVideo);
            SetBorderNormal(BorderSettingQuality);
        }

        private void SetBorderSelect(Border border)
        {
            border.CornerRadius = new CornerRadius(4);
            border.Background = _myBrush;
        }
        private void SetBorderNormal(Border border)
        {
            border.Background = null;
        }

        internal void SetPage(int page)
        {
            _startPage = page;
        }

        /// <summary>
        /// The video page is the only page disposed. It is detached from the content area first,
        /// then released.
        /// </summary>
        private void Btn_Close(object sender, MouseButtonEventArgs e)
        {
            this.contentContainer.Content = null;

            _contentVideo?.Dispose();
            _contentVideo = null;
            _contentAudio = null;
            _contentGeneral = null;
            // Handled keeps the press from reaching the title's DragTitle on a closed window.
            e.Handled = true;
            this.Close();
        }
    }
}
