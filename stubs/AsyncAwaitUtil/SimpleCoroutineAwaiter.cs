// Stand-in for AsyncAwaitUtil's awaiter: completes once the awaited instruction or operation is
// done, then runs the continuation. It is its own awaitable, so `await x.GetAwaiter()` works too.
using System;
using System.Runtime.CompilerServices;

namespace AsyncAwaitUtil
{
    public sealed class SimpleCoroutineAwaiter<T> : INotifyCompletion
    {
        readonly object _lock = new object();
        bool _isDone;
        T _result;
        Action _continuation;

        public bool IsCompleted
        {
            get { lock (_lock) return _isDone; }
        }

        public T GetResult()
        {
            lock (_lock)
            {
                if (!_isDone) throw new InvalidOperationException("The awaited instruction has not finished.");
                return _result;
            }
        }

        public SimpleCoroutineAwaiter<T> GetAwaiter() => this;

        public void OnCompleted(Action continuation)
        {
            lock (_lock)
            {
                if (!_isDone)
                {
                    _continuation += continuation;
                    return;
                }
            }
            continuation();
        }

        internal void Complete(T result)
        {
            Action continuation;
            lock (_lock)
            {
                if (_isDone) return;
                _isDone = true;
                _result = result;
                continuation = _continuation;
                _continuation = null;
            }
            // The continuation runs at once on whatever thread calls Complete, whereas the
            // library's awaiter posts it to Unity's main thread when called from elsewhere.
            continuation?.Invoke();
        }
    }
}
