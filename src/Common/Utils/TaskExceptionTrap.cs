using System.Threading.Tasks;
using log4net;

namespace lansaTor.Common.Utils;

/// <summary>
/// 记录后台任务中未处理的异常，避免其无人观察而丢失。
/// </summary>
public static class TaskExceptionTrap
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(TaskExceptionTrap));

    public static void LogExceptions(this Task task)
    {
        task.ContinueWith(t => Log.Error("后台任务发生未处理的异常", t.Exception),
            TaskContinuationOptions.OnlyOnFaulted | TaskContinuationOptions.ExecuteSynchronously);
    }
}
