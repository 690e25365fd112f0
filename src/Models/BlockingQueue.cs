/*
 * A thread-safe bounded queue whose Dequeue blocks until an item arrives.
 */
using System.Collections.Generic;

namespace lansaTor.Models
{
    /// <summary>
    /// When full, Enqueue never blocks; it drops the oldest items to make room.
    /// </summary>
    public class BlockingQueue<T>
    {
        private readonly int maxSize;
        private readonly Queue<T> queue = new Queue<T>();
        private readonly object lockObject = new object();

        public BlockingQueue(int maxSize)
        {
            this.maxSize = maxSize;
        }

        public T Dequeue()
        {
            lock (lockObject)
            {
                while (queue.Count == 0)
                {
                    // The wait sits in a loop because a woken thread must check the queue again
                    // before dequeuing.
                    System.Threading.Monitor.Wait(lockObject);
                }

                T item = queue.Dequeue();
                System.Threading.Monitor.PulseAll(lockObject);
                return item;
            }
        }

        public void Enqueue(T item)
        {
            lock (lockObject)
            {
                // For example, with maxSize 3 and a queue of [a,b,c], enqueuing d drops a and
                // leaves [b,c,d]. A maxSize of 0 or less empties the queue, so at most one item is
                // held.
                while (queue.Count > 0 && queue.Count >= maxSize)
                {
                    queue.Dequeue(); // 队列满时，弹出最前面的值
                }

                queue.Enqueue(item);
                System.Threading.Monitor.PulseAll(lockObject);
            }
        }

        public int Count()
        {
            lock (lockObject)
            {
                return queue.Count;
            }
        }
    }

}
