/*
 * Runs queued actions on a fixed number of background workers that each take from a shared
 * blocking queue. The constructor starts size workers at once; QueueUserWorkItem only adds to the
 * queue. Each worker loops forever, taking one action, running it and logging any exception.
 */
using log4net;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace lansaTor.Utils
{
    public class FixedThreadPool
    {
        private readonly BlockingCollection<Action> taskQueue;
        private readonly SemaphoreSlim semaphore;
        private readonly int size;

        public FixedThreadPool(int size)
        {
            this.size = size;
            taskQueue = new BlockingCollection<Action>();
            semaphore = new SemaphoreSlim(size);
            // 启动线程池中的线程
            for (int i = 0; i < size; i++)
            {
                Task.Run(Worker);
            }
        }

        public void QueueUserWorkItem(Action action)
        {
            taskQueue.Add(action);
        }

        private async Task Worker()
        {
            while (true)
            {
                // 等待信号量，控制并发度
                await semaphore.WaitAsync();

                // Take blocks this worker's thread until an action arrives. An exception thrown by
                // the action is logged, and the worker continues with the next one.
                try
                {
                    // 出队并执行任务
                    Action action = taskQueue.Take();
                    action();
                }
                catch (Exception ex)
                {
                    _log.Error("execute task error, message" + ex.Message, ex);
                }
                finally
                {
                    // 释放信号量，表示任务执行完毕
                    semaphore.Release();
                }
            }
        }
        private static readonly ILog _log = LogManager.GetLogger(typeof(FixedThreadPool));
    }
}
