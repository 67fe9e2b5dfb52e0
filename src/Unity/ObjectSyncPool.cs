using System.Collections.Concurrent;

namespace Beldevo.Year_2021_Rep.Unity
{
    /// <summary>
    /// A first-in first-out pool that several tasks drain at once.
    /// </summary>
    public class ObjectSyncPool<T> where T : class
    {
        private readonly ConcurrentQueue<T> queue = new ConcurrentQueue<T>();

        public void Push(T item)
        {
            queue.Enqueue(item);
        }

        /// <summary>
        /// Null when the pool is empty.
        /// </summary>
        public T Pop()
        {
            T item;
            return queue.TryDequeue(out item) ? item : null;
        }

        public int Count()
        {
            return queue.Count;
        }
    }
}
