/*
 * A notice dialog shown to non-hosts when an action is blocked by the meeting lock. It binds to
 * itself so its XAML can show TipsType, and clicking the border closes it.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using lansaTor.Controllers;

namespace lansaTor.InviteModule;

public partial class LockAttendeeTips : Window, INotifyPropertyChanged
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
            tipsType = value;
            // Raising the change lets the binding update when TipsType is set after construction,
            // as an object initializer does.
            OnPropertyChanged(nameof(TipsType));
        }
    }

    public LockAttendeeTips()
    {
        InitializeComponent();
        this.DataContext = this;
    }

    private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        this.Close();
    }
}
