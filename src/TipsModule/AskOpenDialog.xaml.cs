/*
 * Topmost prompt asking the local user to turn on the microphone or the camera. Init stores the
 * request kind and sets the texts, and both click handlers bring the main window forward before
 * closing.
 */
using System.Windows;
using System.Windows.Input;
using lansaTor.Controllers;

namespace lansaTor.TipsModule;

/// <summary>
///     AskOpenDialog.xaml 的交互逻辑
/// </summary>
public partial class AskOpenDialog
{
    private int type;

    public AskOpenDialog()
    {
        InitializeComponent();
        this.Topmost = true;
    }

    /// <summary>
    /// Call this before showing the dialog. Any kind other than ASK_AUDIO is treated as a camera
    /// request, both here and in ClickOpen.
    /// </summary>
    internal void Init(int type)
    {
        this.type = type;
        Title.Text = type == (int)AskType.ASK_AUDIO ? "开启麦克风" : "开启摄像头";
        Tips.Text = type == (int)AskType.ASK_AUDIO ? "主持人请求开启您的麦克风" : "主持人请求开启您的摄像头";
    }

    private void ClickCancel(object sender, MouseButtonEventArgs e)
    {
        MainWindow.Instance().ActivateWindow();
        this.Close();
    }

    private void ClickOpen(object sender, MouseButtonEventArgs e)
    {
        if (type == (int)AskType.ASK_AUDIO)
        {
            // 设置成开启麦克风
            MainWindow.Instance().MeetingRoom?.ControlAudio(true, true);
        }
        else
        {
            InternalEvents.TriggerSwitchLocalCamera(true);
        }

        MainWindow.Instance().ActivateWindow();
        this.Close();
    }
}
