/*
 * Shows the auto-full-screen preference as a checkbox and writes every toggle straight back to the
 * local settings store. The stored value is read once, when the control is built.
 */
using static lansaTor.Common.Utils.LocalDatabase;
using lansaTor.Controllers;
using System;
using System.Windows;
using System.Windows.Controls;

namespace lansaTor.SettingModule
{
    /// <summary>
    /// GeneralSetting.xaml 的交互逻辑
    /// </summary>
    public partial class GeneralSetting : UserControl
    {
        private static readonly log4net.ILog Log =
         log4net.LogManager.GetLogger(typeof(GeneralSetting));

        public GeneralSetting()
        {
            InitializeComponent();

            // Stays false if the read throws, so a missing or unreadable setting shows as
            // unchecked.
            bool autoScreen = false;
            try
            {
                autoScreen = Setting.Read(Setting.SettingKey.AUTO_FULL_SCREEN, false);
            }
            catch(Exception e)
            {
                Log.Warn($"共享屏幕状态变更，读取是否自动全屏状态出错：{e}");
            }
            // The handlers are attached only after the initial value is set, so loading the stored
            // value does not write it back.
            CheckOpenDoubleScreen.IsChecked = autoScreen;
            CheckOpenDoubleScreen.Checked += CheckChanged;
            CheckOpenDoubleScreen.Unchecked += CheckChanged;

        }

        private void CheckChanged(object sender, RoutedEventArgs e)
        {
            // A null IsChecked (indeterminate) is stored as false.
            if(CheckOpenDoubleScreen.IsChecked== true)
            {
                Setting.Write(Setting.SettingKey.AUTO_FULL_SCREEN, true);
            }
            else
            {
                Setting.Write(Setting.SettingKey.AUTO_FULL_SCREEN, false);
            }
        }
    }
}
