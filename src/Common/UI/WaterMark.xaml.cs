using System.Windows;
using System.Windows.Controls;
using lansaTor.Controllers;
using log4net;

namespace lansaTor.Common.UI
{
    /// <summary>
    /// 会议室屏幕水印：本人的名字和手机号后四位（无手机号时为账号）平铺在会议画面上，
    /// 由 MeetingRoom 在屏幕水印开启时显示
    /// </summary>
    public partial class WaterMark : UserControl
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(WaterMark));

        public WaterMark()
        {
            InitializeComponent();
            // MeetingRoom 开启水印时只改 Visibility，显示时按当前信息填一次
            IsVisibleChanged += (s, e) =>
            {
                if (IsVisible)
                {
                    UpdateWatermark();
                }
            };
        }

        /// <summary>
        /// 按会议里本人的信息刷新水印文字
        /// </summary>
        public void UpdateWatermark()
        {
            var accountId = GlobalMeetingInfo.LocalAccountId;
            var attendee = GlobalMeetingInfo.Meeting?.GetAttendeeByAccountId(accountId);
            var name = string.IsNullOrEmpty(attendee?.name) ? GlobalMeetingInfo.LocalAttendeeName : attendee.name;
            var phone = attendee?.phone;
            var suffix = !string.IsNullOrEmpty(phone) && phone.Length >= 4 ? phone.Substring(phone.Length - 4) : accountId;
            WaterMarkText.Text = $"{name} {suffix}".Trim();
            Log.Debug($"更新水印：{WaterMarkText.Text}");
        }
    }
}
