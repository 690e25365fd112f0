/*
 * One banner entry in the top tip stack. SetMessage records the text, which is later used to find
 * the entry, and styles the entry by type: 0 gets an info look and icon, 2 hides the icon and
 * shows a spinner turned by a timer, and 1 and 3 get a warning icon and show the close button.
 * Other types only set the text. Clicking close resets poor-network tips and asks the stack dialog
 * to remove this entry, and Dispose stops the spinner timer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Timers;
using Timer = System.Timers.Timer;
using lansaTor.XrtcWrapper;

namespace lansaTor.TipsModule;

public partial class TopTips : IDisposable
{
    /// <summary>
    /// This is public so the stack dialog can match entries to messages. SetMessage sets it, and it
    /// stays null before that.
    /// </summary>
    public string showMessage;

    private Timer? _loadingSpinTimer;
    public TopTips()
    {
        InitializeComponent();
    }

    public void SetMessage(string message, int type)
    {
        showMessage = message;
        switch (type)
        {
            case 0:
                {
                    var uri = new Uri("pack://application:,,,/Resources/png/tip_info_2x.png");
                    var bt = new BitmapImage();
                    bt.BeginInit();
                    bt.UriSource = uri;
                    bt.EndInit();
                    TopTipsBorder.Background = new SolidColorBrush(Color.FromRgb(232, 239, 255));
                    TipsLogo.Source = bt;
                    TopTipsTextBlock.Foreground = new SolidColorBrush(Color.FromRgb(30, 100, 255));
                    break;
                }
            case 2:
                {
                    TopTipsBorder.Background = new SolidColorBrush(Color.FromRgb(255, 255, 255));
                    TipsLogo.Visibility = Visibility.Collapsed;
                    Loading.Visibility = Visibility.Visible;
                    TopTipsTextBlock.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#DB000000"));

                    _loadingSpinTimer = new Timer();
                    // An 11 ms interval with 5 degrees per tick gives about 455 degrees a second,
                    // a little over one turn.
                    _loadingSpinTimer.Interval = 11;
                    _loadingSpinTimer.AutoReset = true;
                    _loadingSpinTimer.Elapsed += LoadingSpinTimer_Elapsed;
                    _loadingSpinTimer.Start();
                    break;
                }

            case 3:
            case 1:
                {
                    var uri = new Uri("pack://application:,,,/Resources/png/tip_warning_2x.png");
                    var bt = new BitmapImage();
                    bt.BeginInit();
                    bt.UriSource = uri;
                    bt.EndInit();

                    ImageClose.Visibility = Visibility.Visible;
                    TopTipsBorder.Background = new SolidColorBrush(Color.FromRgb(255, 255, 255));
                    TipsLogo.Source = bt;
                    TopTipsTextBlock.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#DB000000"));
                    break;
                }
        }
        TopTipsTextBlock.Text = message;
    }

    private void LoadingSpinTimer_Elapsed(object? sender, ElapsedEventArgs e)
    {
        // System.Timers.Timer raises Elapsed on a thread-pool thread, so the rotation change is
        // queued to the UI dispatcher.
        Application.Current.Dispatcher.InvokeAsync(() =>
        {
            Rotate.Angle += 5;
        });
    }
    private void Close(object sender, MouseButtonEventArgs e)
    {
        XRTCCallbackEvents.ReSetPoorTips();
        TopTipsDialog.GetInstance().RemoveTips(showMessage);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// This unhooks the handler, stops the timer and clears the field, so a second call does
    /// nothing. The flag argument is not read.
    /// </summary>
    private void Dispose(bool update)
    {
        if (_loadingSpinTimer != null)
        {
            _loadingSpinTimer.Elapsed -= LoadingSpinTimer_Elapsed;
            _loadingSpinTimer.Stop();
            _loadingSpinTimer = null;
        }
    }
}
