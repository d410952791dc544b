/*
 * A thread-safe FIFO queue in which Dequeue blocks until an item arrives. Stop wakes every waiter
 * and makes later Enqueue and Dequeue calls return at once. All waits and signals use the internal
 * queue as the monitor.
 */
using System.Collections.Generic;
using System.Threading;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
    public class SSCMVSIPBlockingQueue<T>
    {
        private readonly Queue<T> _queue = new Queue<T>();
        private bool _stopped;

        public bool Enqueue(T item)
        {
            if (_stopped) return false;

            lock (_queue)
            {
                // Checked again under the lock, because Stop may have run after the unlocked
                // check.
                if (_stopped) return false;
                _queue.Enqueue(item);
                Monitor.Pulse(_queue);
            }
            return true;
        }

        public T Dequeue()
        {
            if (_stopped) return default(T);

            lock (_queue)
            {
                if (_stopped) return default(T);
                while (_queue.Count == 0)
                {
                    // Wait releases the lock, and the loop checks Count again after each wake.
                    Monitor.Wait(_queue);
                    if (_stopped) return default(T);
                }
                return _queue.Dequeue();
            }
        }

        public void Stop()
        {
            if (_stopped) return;

            lock (_queue)
            {
                if (_stopped) return;
                _stopped = true;
                // Wakes every blocked Dequeue caller, so each one returns default(T).
                Monitor.PulseAll(_queue);
            }
        }

        public int Count()
        {
            return _queue.Count;
        }
    }
}
