/*
 * Code-behind for a WPF window; the constructor only loads the window's XAML-defined content.
 */
using System.Windows;

namespace lansaTor.BaseControl
{
    /// <summary>
    /// BorderWindow.xaml 的交互逻辑
    /// </summary>
    public partial class BorderWindow : Window
    {
        public BorderWindow()
        {
            InitializeComponent();
        }
    }
}
