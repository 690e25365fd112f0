/*
 * Defines one selectable tile for a capture source. The share window fills in its title, source
 * handle, list index and source type, and reads them back when sharing starts. IsChecked marks the
 * selected tile, and the background shows it: blue when hovered or checked, dark otherwise. On
 * mouse down the tile highlights itself and broadcasts its index through InternalEvents; the
 * owning window answers by calling Check or UpdateStyle on its tiles.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using lansaTor.Common;
using lansaTor.Common.Utils;
using lansaTor.Controllers;
using lansaTor.XrtcWrapper;
using Image = System.Windows.Controls.Image;
using Path = System.Windows.Shapes.Path;

namespace lansaTor.ScreenShare
{
    public partial class ShareWindowItem
    {
        private string _title;
        private IntPtr _sourceId;
        private int _itemPosition;

        public bool IsChecked { get; internal set; }

        /// <summary>
        /// 分享类型
        /// </summary>
        private XRTCScreenCaptureSourceType _type;

        public ShareWindowItem()
        {
            _title = "";
            InitializeComponent();
        }
        public void SetItemTitle(string title, string realName = "")
        {
            // The display text always comes from title, but GetTitle returns realName when one is
            // given, e.g. the unchanged screen name.
            _title = string.IsNullOrEmpty(realName) ? title : realName;
            item_title.Text = title;
        }
        public string GetTitle()
        {
            return _title;
        }
        public void SetWindowForHWND(IntPtr sourceId)
        {
            _sourceId = sourceId;
        }

        public IntPtr GetWindowForHWND()
        {
            return _sourceId;
        }

        internal void SetPosition(int position) {
            _itemPosition = position;
        }
        internal int GetPosition() {
            return _itemPosition;
        }

        public void SetIcon(ImageSource image)
        {
            // A null icon leaves the current Source as it is instead of clearing it.
            if (image != null)
            {
                item_icon.Source = image;
            }
        }
        public void SetThumbnail(ImageSource image)
        {
            item_thumbnail.Source = image;
        }
        /// <summary>
        /// Clears the selection and restores the same dark color OnMouseLeave uses for unchecked
        /// tiles.
        /// </summary>
        public void UpdateStyle()
        {
            IsChecked = false;
            SolidColorBrush brush = new SolidColorBrush(new System.Windows.Media.Color { A = 255, B = 42, R = 40, G = 41 });
            main_grid.Background = brush;
        }
        public void SetShareType(XRTCScreenCaptureSourceType type)
        {
            _type = type;
        }
        public XRTCScreenCaptureSourceType GetShareType()
        {
            return _type;
        }

        public void SetItemSize(double width, double height)
        {
        }

        /// <summary>
        /// Hover highlights every tile, checked or not.
        /// </summary>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            SolidColorBrush brush = new SolidColorBrush(new System.Windows.Media.Color { A = 255, B = 255, R = 53, G = 116 });
            main_grid.Background = brush;
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            // A checked tile keeps its highlight after the pointer leaves.
            if (!IsChecked)
            {
                SolidColorBrush brush = new SolidColorBrush(new System.Windows.Media.Color { A = 255, B = 42, R = 40, G = 41 });
                main_grid.Background = brush;
            }
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            SolidColorBrush brush = new SolidColorBrush(new System.Windows.Media.Color { A = 255, B = 255, R = 53, G = 116 });
            main_grid.Background = brush;
            // IsChecked is not set here; the window's handler sees the matching position and calls
            // Check on this tile, unchecking the others.
            InternalEvents.TriggerChooseSharePosition(_itemPosition);
            base.OnMouseDown(e);
        }

        internal void Check()
        {
            SolidColorBrush brush = new SolidColorBrush(new System.Windows.Media.Color { A = 255, B = 255, R = 53, G = 116 });
            main_grid.Background = brush;
            IsChecked = true;
        }
    }
}
