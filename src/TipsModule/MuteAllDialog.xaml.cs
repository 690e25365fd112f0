/*
 * Confirms muting all attendees by sending ALL_SOUND_MUTE, with no_operate taken from the
 * AllowSelf checkbox; cancelling only closes.
 */
using lansaTor.Controllers;
using lansaTor.Models;
using System.Windows;
using System.Windows.Input;

namespace lansaTor.TipsModule {
    public partial class MuteAllDialog : Window {
        public MuteAllDialog() {
            InitializeComponent();
        }

        private void ClickCancel(object sender, MouseButtonEventArgs e) {
            Close();
        }

        private void ClickSure(object sender, MouseButtonEventArgs e) {
            // An indeterminate checkbox, whose value is null, is sent as false.
            var commandArgs = new CommandArgs() { command = "ALL_SOUND_MUTE", data = new { no_operate = AllowSelf.IsChecked ?? false } };
            Controllers.CommandController.SendCommand(commandArgs);
            Close();
		}
    }
}
