/*
 * A dialog shown to hosts when a locked meeting blocks an action. It binds to itself to show
 * TipsType and OptType, and its unlock button turns the lock off, then runs the blocked action
 * held in OptAct. Closing through the border skips both steps.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using lansaTor.Controllers;

namespace lansaTor.InviteModule;

public partial class LockHostTips : Window, INotifyPropertyChanged
{

    public event PropertyChangedEventHandler PropertyChanged;
    protected virtual void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    string tipsType = null;
    public string TipsType
    {
        get
        {
            return tipsType;
        }
        set
        {
            tipsType=value;
            OnPropertyChanged(nameof(TipsType));
        }
    }

    string optType = null;
    public string OptType
    {
        get
        {
            return optType;
        }
        set
        {
            optType = value;
            OnPropertyChanged(nameof(OptType));
        }
    }

    /// <summary>
    /// Must be set before the unlock button is clicked. It runs right after the LOCK command is
    /// sent, without waiting for the meeting to report itself unlocked.
    /// </summary>
    public Action OptAct;
    
    public LockHostTips() 
    {
        InitializeComponent();
        this.DataContext = this;
    }
    private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        this.Close();
    }
    private void UnLock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // The unlock command is sent only while the meeting is still locked; OptAct runs in either
        // case.
        if (GlobalMeetingInfo.Meeting.IsLock)
        {
            CommandController.SendCommand(new CommandArgs()
            {
                command = "LOCK",
                data = new { status = "off" }
            }, true);
        }
        OptAct();
        this.Close();
    }
}
