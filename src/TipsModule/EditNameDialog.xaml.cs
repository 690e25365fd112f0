/*
 * Implements a rename dialog. SetData records the starting name and account id and fills the text
 * box. Confirming with the button or the Enter key sends a CHANGENAME command with the new and
 * original names, then closes the window. A name that is empty once spaces are removed is rejected
 * with a tip on the main window, and the dialog still closes. The confirm button style follows
 * whether the box has text, and the edit border colour follows keyboard focus.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using lansaTor.Controllers;

namespace lansaTor.TipsModule
{
    public partial class EditNameDialog
    {
        /// <summary>
        /// The brushes are static and built once from hex colours; all instances share them: grey
        /// for the unfocused border, blue for the focused one.
        /// </summary>
        private static readonly Color Normal = (Color) ColorConverter.ConvertFromString("#EBEBEB");
        private static readonly SolidColorBrush NormalBrush = new(Normal);
        private static readonly Color Select = (Color) ColorConverter.ConvertFromString("#1e64ff");
        private static readonly SolidColorBrush FocusBrush = new(Select);
        private string _initName;
        private string _aid;

        public EditNameDialog()
        {
            InitializeComponent();
            // Starts in BorderStyle1 with white text, the non-empty look; OnEditNameTextChanged
            // switches the style from then on.
            SureBorder.Style = (Style) Resources["BorderStyle1"];
            SureText.Foreground = Brushes.White;
        }

        public void SetData(string name, string accountId)
        {
            _initName = name;
            _aid=accountId;
            EditName.Text = name;
        }

        private void EditeUserName()
        {
            // Only space characters are removed, so "  " becomes "" and is rejected, while other
            // whitespace counts as content.
            if (string.IsNullOrEmpty(EditName.Text.Replace(" ", "")))
            {
                InternalEvents.TriggerMainWindowTopTipChanged("名称不能为空", 3);
                return;
            }
            // Sends the text exactly as typed, surrounding spaces included, together with the name
            // given to SetData.
            CommandController.SendCommand(new CommandArgs
            {
                command = "CHANGENAME",
                data = new { accountId = _aid, name = EditName.Text, originalName = _initName }
            }, true);
        }

        private void ClickSure(object sender, MouseButtonEventArgs e)
        {
            // Close runs even when EditeUserName rejected the name.
            EditeUserName();
            Close();
        }

        private void ClickCancel(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        
        private void EditGetFocus(object sender, RoutedEventArgs e)
        {
            EditBorder.BorderBrush = FocusBrush;
        }

        private void EditLostFocus(object sender, RoutedEventArgs e)
        {
            EditBorder.BorderBrush = NormalBrush;
        }

        private void OnEditNameTextChanged(object sender, TextChangedEventArgs e)
        {
            // Tests the raw text, not the space-stripped text, so "  " still gets BorderStyle1.
            if (string.IsNullOrEmpty(EditName.Text))
            {
                SureBorder.Style = (Style) Resources["BorderStyle2"]!;
                SureText.Foreground = Brushes.Black;
            }
            else
            {
                SureBorder.Style = (Style) Resources["BorderStyle1"]!;
                SureText.Foreground = Brushes.White;
            }
        }

        private void EditName_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter takes the same path as the confirm button.
            if (e.Key == Key.Enter)
            {
                EditeUserName();
                Close();
            }
        }
    }
}
