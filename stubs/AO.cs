// Stand-in for the maker's Ixvera.Proglibs.AO: an active object runs its scheduled work one item at
// a time, in order, on its own thread.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Ixvera.Proglibs.AO
{
    public interface IActiveObject
    {
        Task Schedule(Action action);
        Task<T> Schedule<T>(Func<T> function);
        IInner<T> CreateInner<T>(T value);
    }

    /// <summary>
    /// State that belongs to an active object and is read and written from its scheduled work.
    /// </summary>
    public interface IInner<T>
    {
        T Value { get; }
    }

    public static class ActiveObjectFactory
    {
        public static IActiveObject CreateActiveObject()
        {
            return new ActiveObject();
        }

        private class ActiveObject : IActiveObject
        {
            private readonly BlockingCollection<Action> _mQueue = new BlockingCollection<Action>();

            public ActiveObject()
            {
                var thread = new Thread(() =>
                {
                    foreach (var work in _mQueue.GetConsumingEnumerable())
                    {
                        work();
                    }
                }) { IsBackground = true, Name = "ActiveObject" };
                thread.Start();
                // Work already scheduled still runs when the process ends.
                AppDomain.CurrentDomain.ProcessExit += (sender, e) =>
                {
                    _mQueue.CompleteAdding();
                    thread.Join(5000);
                };
            }

            public Task Schedule(Action action)
            {
                return Schedule(() =>
                {
                    action();
                    return true;
                });
            }

            /// <summary>
            /// The task carries the function's result, or its exception as a fault.
            /// </summary>
            public Task<T> Schedule<T>(Func<T> function)
            {
                var result = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
                _mQueue.Add(() =>
                {
                    try
                    {
                        result.SetResult(function());
                    }
                    catch (Exception e)
                    {
                        result.SetException(e);
                    }
                });
                return result.Task;
            }

            public IInner<T> CreateInner<T>(T value)
            {
                return new Inner<T>(value);
            }
        }

        private class Inner<T> : IInner<T>
        {
            public Inner(T value)
            {
                Value = value;
            }

            public T Value { get; }
        }
    }
}
