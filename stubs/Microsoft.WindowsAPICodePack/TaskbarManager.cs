// Stand-in for the Windows API Code Pack's TaskbarManager (not served by any registry here):
// only ApplicationId, which sets the process's application user model id through the shell API.
using System.Runtime.InteropServices;

namespace Microsoft.WindowsAPICodePack.Taskbar;

public class TaskbarManager
{
    private string _applicationId;

    public static TaskbarManager Instance { get; } = new TaskbarManager();

    public string ApplicationId
    {
        get => _applicationId;
        set
        {
            Marshal.ThrowExceptionForHR(SetCurrentProcessExplicitAppUserModelID(value));
            _applicationId = value;
        }
    }

    [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
    private static extern int SetCurrentProcessExplicitAppUserModelID(string appId);
}
