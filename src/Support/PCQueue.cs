/*
 * Bounded producer-consumer queue in which producers call Enqueue or TryEnqueue, and a single
 * background thread started in the constructor takes items in order and passes each to onDequeued.
 * Stop marks adding complete, which lets the worker's consuming loop run out the queued items and
 * exit. Dispose stops the queue and then disposes the collection.
 */
namespace SOLNOTEC.Support
{
    using System;
    using System.Collections.Concurrent;
    using System.Threading;
    public class PCQueue<T> : IDisposable
    {
        public Action<T> onDequeued;
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        private string name;
        private Thread worker;
        private BlockingCollection<T> items;
        /// <summary>
        /// Field initialisers run before the constructor body, so this captures the constructing
        /// thread's ambient value before the worker starts.
        /// </summary>
        private readonly object ambient = SOLNOTECPolling.ambient;
        public PCQueue(
            string name,
            ThreadPriority priority = ThreadPriority.Normal,
            int max = 100)
        {
            this.name = name;
            // max is the capacity: with the default of 100 pending items, Enqueue blocks and
            // TryEnqueue returns false.
            this.items = new BlockingCollection<T>(max);
            // The worker starts at once, so onDequeued should be set before items arrive; an item
            // taken while it is null is consumed and lost.
            this.worker = new Thread(new ThreadStart(this.Run))
            {
                IsBackground = true,
                Priority = priority,
            };
            this.worker.Start();
        }
        public void Stop(bool join = true)
        {
            try
            {
                if (this.items.IsAddingCompleted) { return; }
                this.items.CompleteAdding();
                // A thread joining itself would wait forever, so the join is skipped on the worker
                // and otherwise capped at 1000 ms.
                if (join && !ReferenceEquals(Thread.CurrentThread, this.worker)) { this.worker?.Join(1000); }
            }
            catch (Exception) { }
        }
        public bool TryTake(out T item)
        {
            item = default(T);
            // A timeout of 0 makes this non-blocking, and it competes with the worker for the same
            // items.
            try { return this.items.TryTake(out item, 0); }
            catch (Exception) { return false; }
        }
        public void Clear()
        {
            try { while (this.items.TryTake(out _, 0)) { /* drain */ } }
            catch (Exception e) { this.onException?.Invoke("PCQueue(" + this.name + ") Clear()", e); }
        }
        public void Enqueue(T item)
        {
            try
            {
                this.onConsole?.Invoke($"PCQueue({this.name}) Enqueue({item})");
                // Add after Stop throws InvalidOperationException, which is swallowed, so the item
                // is dropped even though it was already logged above.
                this.items.Add(item);
            }
            catch (InvalidOperationException) { /* stopped, drop */ }
            catch (Exception e) { this.onException?.Invoke("PCQueue(" + this.name + ") Enqueue()", e); }
        }
        public bool TryEnqueue(T item)
        {
            try
            {
                // This logs only on success, whereas Enqueue logs before it may block.
                if (!this.items.TryAdd(item, 0)) { return false; }
                this.onConsole?.Invoke($"PCQueue({this.name}) Enqueue({item})");
                return true;
            }
            catch (InvalidOperationException) { return false; /* stopped, drop */ }
            catch (Exception e)
            {
                this.onException?.Invoke("PCQueue(" + this.name + ") Enqueue()", e);
                return false;
            }
        }
        private void Run()
        {
            this.onConsole?.Invoke("PCQueue(" + this.name + ") worker started");
            SOLNOTECPolling.ambient = this.ambient;
            try
            {
                foreach (T item in this.items.GetConsumingEnumerable())
                {
                    // An exception from the handler is reported, and the loop goes on with the
                    // next item.
                    try { this.onDequeued?.Invoke(item); }
                    catch (Exception e) { this.onException?.Invoke("PCQueue(" + this.name + ") onDequeued()", e); }
                }
            }
            catch (ObjectDisposedException) { /* stopped and disposed */ }
            catch (Exception e) { this.onException?.Invoke("PCQueue(" + this.name + ") worker fault", e); }
            this.onConsole?.Invoke("PCQueue(" + this.name + ") worker exited");
        }
        public void Dispose()
        {
            try { this.Stop(); this.items.Dispose(); }
            catch (Exception) { }
        }
    }
}
