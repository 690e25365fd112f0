using System;
using System.Collections.Concurrent;
using System.Threading;
using log4net;

namespace lansaTor.Controllers
{
    /// <summary>
    /// 命名的串行任务队列：所有任务按入队顺序在自己的一个后台线程上逐个执行。
    /// 任务抛出的异常只记日志，不会结束该线程。
    /// </summary>
    public class QueuedActionPool
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(QueuedActionPool));

        private readonly string _name;
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();

        public QueuedActionPool(string name)
        {
            _name = name;
            var thread = new Thread(Run) { Name = name, IsBackground = true };
            thread.Start();
        }

        /// <summary>
        /// 任务入队后立即返回。async lambda 只在其第一个 await 之前占用本线程。
        /// </summary>
        /// <param name="action">要执行的任务</param>
        /// <param name="flag">部分调用方传 true，其含义从调用方看不出来，本类不使用它</param>
        public void QueueWorkItem(Action action, bool flag = false)
        {
            _queue.Add(action);
        }

        private void Run()
        {
            foreach (var action in _queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Log.Error($"{_name} 任务执行发生未处理的异常", e);
                }
            }
        }
    }
}
