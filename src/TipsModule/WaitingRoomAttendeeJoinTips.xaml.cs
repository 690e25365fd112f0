/*
 * Singleton tip showing how many people wait in the waiting room. Once loaded, it listens for
 * waiting-count notifications and builds a one-second timer. ResetTimer rewinds the countdown and
 * starts the timer; UpdateCount runs it, and Update runs it for a join. The tip hides when a tick
 * finds the countdown at 0, on a count of 0, or when a close link is clicked. Clicking through
 * opens the waiting-room tab and restores and activates the main window.
 */
using System.Windows;
using System.Windows.Input;
using lansaTor.Controllers;
using System.Windows.Controls;
using log4net;
using System.Diagnostics;
using lansaTor.Members;
using lansaTor.PinTab;
using System.Timers;

namespace lansaTor.TipsModule;

public partial class WaitingRoomAttendeeJoinTips
{
    private System.Timers.Timer _timer;
    private static readonly ILog Log = LogManager.GetLogger(typeof(WaitingRoomAttendeeJoinTips));
    private static readonly object LockObject = new object();
    private static WaitingRoomAttendeeJoinTips _instance;

    public static WaitingRoomAttendeeJoinTips GetInstance()
    {
        if (_instance != null)
        {
            return _instance;
        }
        lock (LockObject)
        {
            if (_instance == null)
            {
                _instance = new WaitingRoomAttendeeJoinTips();
            }
        }
        return _instance;
    }

    private int _countdown = 4; // 初始倒计时。单位：秒

    public WaitingRoomAttendeeJoinTips()
    {
        InitializeComponent();
        Loaded += WindowLoaded;
    }

    private void StartCountdown()
    {
        _countdown = 4;
        // The timer is created here but not started; it first runs when ResetTimer calls Start.
        _timer = new System.Timers.Timer(1000);

        _timer.Elapsed += (sender, e) =>
        {
            // Ticks see 4, 3, 2, 1 and then 0, so the tip hides on the fifth tick, about five
            // seconds after a reset. The decrement still runs after this check, and later ticks
            // stop only because CloseTips stops the timer.
            if (_countdown == 0) // 在 _countdown 已经是 0 的时候停止计时
            {
                Log.Debug("计时结束");
                Dispatcher.InvokeAsync(CloseTips);
            }
            _countdown--; // 递减倒计时
        };
    }

    private void WindowLoaded(object sender, RoutedEventArgs e)
    {
        MessageEvents.OnNtyAllWaitingListCountEvent += NtyAllWaitingListCountEvent;
        StartCountdown(); // 开始倒计时
    }

    private void NtyAllWaitingListCountEvent(object sender, int e)
    {
        Dispatcher.InvokeAsync(() =>
        {
            WaitingNum.Text = " " + e + " ";
            if (e == 0)
            {
                CloseTips();
            }
        });
    }

    private void Click_Close(object sender, MouseButtonEventArgs e)
    {
        CloseTips();
    }

    private void NotAllowShowTips(object sender, MouseButtonEventArgs e)
    {
        GlobalMeetingInfo.ShowWaitingRoomTips = false;
        CloseTips();
    }

    /// <summary>
    /// Waiting-room data is always requested (scene 3). The timer restarts only for a join.
    /// </summary>
    public void Update(bool isJoin = false)
    {
        CommandController.SendCommand(new CommandArgs
        {
            command = "QUERY_WAITING_ROOM",
            data = new
            {
                scene = 3
            }
        });
        if (!isJoin)
        {
            return;
        }
        ResetTimer();
    }
    private void ResetTimer()
    {
        Log.Debug("重置计时");
        _countdown = 4;
        // Stop then Start restarts the one-second interval, so the next tick comes a full second
        // after the reset. Before the window has loaded, _timer is null and nothing runs.
        _timer?.Stop();
        _timer?.Start();
        Log.Debug("开始计时");
    }

    private void GoToWaitingRoom(object sender, MouseButtonEventArgs e)
    {
        if (MembersWindow.Instance != null && MembersWindow.Instance.IsVisible)
        {
            MembersWidget.GetInstance().SetCurrentTab(1);
        }
        else
        {
            PinTabEvent.SetSelectTab(1, secondTab: 1);
        }
        CloseTips();
        if (MainWindow.Instance().WindowState == WindowState.Minimized)
        {
            MainWindow.Instance().WindowState = WindowState.Normal;
        }
        MainWindow.Instance().ActivateWindow();
    }

    internal void CloseTips()
    {
        _timer?.Stop();
        // The tip is hidden rather than closed, so the single instance can be made visible again.
        Visibility = Visibility.Hidden;
    }

    public void UpdateCount(int count)
    {
        ResetTimer();
        WaitingNum.Text = " " + count + " ";
        if (count == 0)
        {
            CloseTips();
        }
    }
}
