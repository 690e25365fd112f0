/*
 * User control for a tip bubble. Its top and bottom arrows are shown or collapsed from two bool
 * dependency properties, and by default only the bottom arrow shows.
 */
using System.Windows;
using System.Windows.Controls;

namespace lansaTor.TipsModule;

/// <summary>
///     AudioDeletionTips.xaml 的交互逻辑
/// </summary>
public partial class AudioDeletionTips : UserControl
{
    /// <summary>
    /// The arrows are dependency properties, so they can be set from XAML. The defaults registered
    /// here decide the arrows when nothing is set.
    /// </summary>
    public static readonly DependencyProperty TopArrowVisibleProperty =
        DependencyProperty.Register(nameof(TopArrowVisible), typeof(bool), typeof(AudioDeletionTips),
            new PropertyMetadata(false));

    public static readonly DependencyProperty BottomVisibleProperty =
        DependencyProperty.Register(nameof(BottomVisible), typeof(bool), typeof(AudioDeletionTips),
            new PropertyMetadata(true));

    public bool TopArrowVisible
    {
        get => (bool)GetValue(TopArrowVisibleProperty);
        set => SetValue(TopArrowVisibleProperty, value);
    }

    public bool BottomVisible
    {
        get => (bool)GetValue(BottomVisibleProperty);
        set => SetValue(BottomVisibleProperty, value);
    }

    public AudioDeletionTips()
    {
        InitializeComponent();
        Loaded += ControlLoaded;
    }

    /// <summary>
    /// Visibility is applied once, on Loaded. Changing either property after the control has loaded
    /// does not update the arrows.
    /// </summary>
    private void ControlLoaded(object sender, RoutedEventArgs e)
    {
        TopArrow.Visibility = TopArrowVisible ? Visibility.Visible : Visibility.Collapsed;
        BottomArrow.Visibility = BottomVisible ? Visibility.Visible : Visibility.Collapsed;
    }
}
