/*
 * Shows one person in the meeting waiting list, with its data taken from a MembersModel set as the
 * DataContext. Hovering swaps the row background between two shared brushes. Clicking admit marks
 * the matching entry in the members widget's WaitInfos as no longer waiting and sends a
 * WAITING_ROOM_ENTER_MEETING command carrying the account id. Clicking reject opens a confirmation
 * dialog for that person, owned by the main window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using log4net;
using System.Windows.Media;
using System.Linq;
using lansaTor.Controllers;
using lansaTor.Models;
using lansaTor.TipsModule;

namespace lansaTor.Members
{
    /// <summary>
    /// 等待列表每一项
    /// </summary>
    /// <date>2023/9/19 14:55:34</date>
    public partial class WaitListItem : UserControl
    {        
        /// <summary>
        /// 日志
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(WaitListItem));
        
        /// <summary>
        /// 悬浮色值
        /// </summary>
        private static readonly Color Select = (Color)ColorConverter.ConvertFromString("#ECEFF2");
        
        /// <summary>
        /// 悬浮画刷
        /// </summary>
        private static readonly SolidColorBrush SelectBrush = new (Select);
        
        /// <summary>
        /// 未悬浮色值
        /// </summary>
        private static readonly Color Normal = (Color)ColorConverter.ConvertFromString("#FFFFFF");
        
        /// <summary>
        /// 未悬浮画刷
        /// </summary>
        private static readonly SolidColorBrush NormalBrush = new (Normal);
        
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <date>2023/9/19 14:55:34</date>
        public WaitListItem()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 获取人员账号Id
        /// </summary>
        /// <date>2023/10/07</date>
        private long GetAccountId()
        {
            // Returns -1 when the DataContext is not a MembersModel. Otherwise the account id text
            // is parsed: a null id gives 0 and a non-numeric id throws.
            long accountId = -1;
            if (DataContext is MembersModel connectedModel)
            {
                accountId = Convert.ToInt64(connectedModel.AccountId);
            }

            return accountId;
        }
        
        /// <summary>
        /// 获取人员姓名
        /// </summary>
        /// <date>2023/10/07</date>
        private string GetUserName()
        {
            // The name stays empty when no MembersModel is bound.
            string userName = "";
            if (DataContext is MembersModel connectedModel)
            {
                userName = connectedModel.MemberName;
            }

            return userName;
        }

        /// <summary>
        /// 列表项悬浮放大显示缩略按钮
        /// </summary>
        /// <param name="sender">发送方</param>
        /// <param name="e">参数</param>
        /// <date>2023/9/19 14:55:34</date>
        private void ListViewItem_MouseEnter(object sender, MouseEventArgs e)
        {
            // The brushes are static, so every row shares the same two instances.
            Item.Background = SelectBrush;
        }

        /// <summary>
        /// 列表项取消悬浮放大显示缩略按钮
        /// </summary>
        /// <param name="sender">发送方</param>
        /// <param name="e">参数</param>
        /// <date>2023/9/19 14:55:34</date>
        private void ListViewItem_MouseLeave(object sender, MouseEventArgs e)
        {
            Item.Background = NormalBrush;
        }

        /// <summary>
        /// 允许入会
        /// </summary>
        /// <param name="sender">发送方</param>
        /// <param name="e">参数</param>
        /// <date>2023/9/19 14:55:34</date>
        private void link_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //变更状态
            MembersModel? modelInfo = MembersWidget.GetInstance().WaitInfos.FirstOrDefault(a => a.AccountId == GetAccountId().ToString());
            // The lookup compares the stored id text with the parsed number turned back into text,
            // so a stored "007" would not match "7". When nothing matches, no state changes but
            // the command below is still sent.
            if (modelInfo != null)
            {
                // Setting IsWait to 0 marks the entry as admitted before the server answers.
                modelInfo.IsWait = 0;
            }

            //同意加入会议
            var agree = new
            {
                accountId = GetAccountId()
            };

            // The command data is an anonymous object whose only field is the numeric accountId.
            CommandArgs args = new()
            {
                command = "WAITING_ROOM_ENTER_MEETING",
                data = agree
            };

            CommandController.SendCommand(args);
        }
        
        /// <summary>
        /// 拒绝加入
        /// </summary>
        /// <param name="sender">发送方</param>
        /// <param name="e">参数</param>
        /// <date>2023/9/19 14:55:34</date>
        private void cancel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // InvokeAsync queues the dialog on the UI thread, so this click handler returns before
            // the modal loop starts.
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                CloseWaitingRoomDialog dialog = new CloseWaitingRoomDialog(GetAccountId(), GetUserName());
                dialog.Owner = MainWindow.Instance();

                // The dialog is set up with mode 2 before it is positioned and shown.
                dialog.Init(2);
                // The dialog is centred on the main window while that window is visible, and
                // centred on the screen otherwise.
                dialog.WindowStartupLocation = MainWindow.Instance().IsVisible ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
                // ShowDialog blocks the queued call until the dialog closes.
                dialog.ShowDialog();
            });
        }
    }
}
