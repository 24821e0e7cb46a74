/*
 * A Queue whose Count, Enqueue and Dequeue each lock it. Dequeue on an empty queue returns
 * default(T), such as null, instead of throwing.
 */
using System.Collections.Generic;

namespace baseclass
{
    public class SafedQueue<T>
    {
        private readonly Queue<T> _queue = new Queue<T>();

        public int Count { get { lock (_queue) { return _queue.Count; } } }

        public void Enqueue(T item)
        {
            lock (_queue) { _queue.Enqueue(item); }
        }

        public T Dequeue()
        {
            lock (_queue) { return _queue.Count > 0 ? _queue.Dequeue() : default; }
        }
    }
}
