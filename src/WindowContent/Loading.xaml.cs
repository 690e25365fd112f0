/*
 * Starts the LotName animation whenever the control enters the visual tree and stops it when the
 * control leaves, so playback follows the Loaded and Unloaded events.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace lansaTor.WindowContent
{
    /// <summary>
    /// Loading.xaml 的交互逻辑
    /// </summary>
    public partial class Loading : UserControl
    {
        public Loading()
        {
            InitializeComponent();

            // Loaded and Unloaded can each fire more than once, so the animation restarts on every
            // reload.
            this.Loaded += OnLoaded;
            this.Unloaded += OnUnloaded;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            LotName.StopAnimation();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            LotName.PlayAnimation();
        }
    }
}
