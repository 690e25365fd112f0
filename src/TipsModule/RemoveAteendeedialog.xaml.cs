/*
 * Confirms removing one attendee. SetData stores the account id and shows the name, and confirming
 * sends a KICK command for that id. Either button reactivates the main window before closing.
 */
using System.Windows;
using System.Windows.Input;

namespace lansaTor.TipsModule {
    public partial class RemoveAteendeeDialog : Window {
        private string aid;
        public RemoveAteendeeDialog() {
            InitializeComponent();
        }
        public void SetData(string name, string accountId) {
            aid = accountId;
            var attendeeName = name;
            // The name must not be null. Names longer than 16 characters keep their first 16 plus
            // "...", so a 20-character name shows as 16 characters and an ellipsis.
            if(name.Length > 16)
            {
                attendeeName = name.Substring(0, 16) + "...";
            }
            Msg.Text = string.Format("确认将\"{0}\"移出会议", attendeeName);
        }

        private void ClickSure(object sender, MouseButtonEventArgs e) {
            // no_join carries the checkbox's nullable value unchanged.
            Controllers.CommandController.SendCommand(new Controllers.CommandArgs() { command = "KICK", data = new { accountId = aid, no_join = NotAllowJoin.IsChecked } });
            MainWindow.Instance().ActivateWindow();
            Close();
        }
        private void ClickCancel(object sender, MouseButtonEventArgs e) {
            MainWindow.Instance().ActivateWindow();
            Close();
        }
    }
}
