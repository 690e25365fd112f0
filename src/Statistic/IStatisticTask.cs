/*
 * Contract for a statistics task that is started with Run and halted with Stop.
 */
namespace lansaTor.Statistic
{
    public interface IStatisticTask
    {
        void Run();
        void Stop();
    }
}
