// Stand-in for the Monosyne engine's game-thread plumbing (the engine cannot be had): a work queue run by Game.Tick, thread guards, a dispose collector.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Monosyne.Src.Utils;

namespace Monosyne.Threading
{
    /// <summary>
    /// The game thread's queue, which is also its SynchronizationContext: MarshalAsync, Post and the
    /// TaskScheduler all queue here, and Game.Tick runs what was queued before the frame started.
    /// </summary>
    internal sealed class GameThreadQueue : SynchronizationContext, IThreadEnvironment
    {
        private readonly List<Action> _queue = new List<Action>();

        public GameThreadQueue()
        {
            // The BCL's scheduler posts to the context that is current when it is made.
            var previous = Current;
            SetSynchronizationContext(this);
            TaskScheduler = TaskScheduler.FromCurrentSynchronizationContext();
            SetSynchronizationContext(previous);
        }

        public SynchronizationContext SynchronizationContext
        {
            get { return this; }
        }

        public TaskScheduler TaskScheduler { get; }

        /// <summary>The thread that last ran Game.Initialize or Game.Tick; -1 before that.</summary>
        public int ManagedThreadId { get; internal set; } = -1;

        internal bool IsCurrent
        {
            get { return ManagedThreadId == Environment.CurrentManagedThreadId; }
        }

        public void MarshalAsync(Action action)
        {
            lock (_queue)
            {
                _queue.Add(action);
            }
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            MarshalAsync(() => d(state));
        }

        internal void RunPending()
        {
            Action[] pending;
            lock (_queue)
            {
                pending = _queue.ToArray();
                _queue.Clear();
            }
            foreach (var action in pending)
            {
                action();
            }
        }
    }
}

namespace Monosyne.Src.Utils
{
    using Monosyne.Threading;

    /// <summary>
    /// Thread checks. Main, Game and UI all mean the game thread (the one running Game.Tick); Work
    /// means any other. With no game running every check passes.
    /// </summary>
    public static class Guard
    {
        public enum ThreadType
        {
            Main,
            Game,
            Work,
            UI
        }

        private static readonly List<GameThreadQueue> Running = new List<GameThreadQueue>();

        internal static void Register(GameThreadQueue queue)
        {
            lock (Running)
            {
                if (!Running.Contains(queue))
                {
                    Running.Add(queue);
                }
            }
        }

        internal static void Unregister(GameThreadQueue queue)
        {
            lock (Running)
            {
                Running.Remove(queue);
            }
        }

        public static ThreadType GetThreadType()
        {
            return IsGameThread() ? ThreadType.Game : ThreadType.Work;
        }

        public static void EnsureThread(ThreadType type)
        {
            lock (Running)
            {
                if (Running.Count == 0)
                {
                    return;
                }
            }
            var onGameThread = IsGameThread();
            if (type == ThreadType.Work ? onGameThread : !onGameThread)
            {
                throw new InvalidOperationException(string.Format("Expected a {0} thread, but thread {1} is {2}.",
                    type, Environment.CurrentManagedThreadId, onGameThread ? "the game thread" : "not the game thread"));
            }
        }

        public static void IsTrue(bool condition, string message)
        {
            if (!condition)
            {
                throw new InvalidOperationException(message);
            }
        }

        private static bool IsGameThread()
        {
            lock (Running)
            {
                return Running.Exists(q => q.IsCurrent);
            }
        }
    }
}

namespace Monosyne.Ext.Utils
{
    /// <summary>Disposables registered per owner (Game.DisposeCollector).</summary>
    public class DisposeCollector
    {
        private readonly Dictionary<object, List<IDisposable>> _owned = new Dictionary<object, List<IDisposable>>();

        internal DisposeCollector()
        {
        }

        public T Add<T>(object owner, T disposable) where T : IDisposable
        {
            lock (_owned)
            {
                List<IDisposable> list;
                if (!_owned.TryGetValue(owner, out list))
                {
                    _owned[owner] = list = new List<IDisposable>();
                }
                list.Add(disposable);
            }
            return disposable;
        }

        public T Remove<T>(object owner, T disposable) where T : IDisposable
        {
            lock (_owned)
            {
                List<IDisposable> list;
                if (_owned.TryGetValue(owner, out list))
                {
                    list.Remove(disposable);
                }
            }
            return disposable;
        }

        public void DisposeAndRemove(object owner)
        {
            List<IDisposable> list;
            lock (_owned)
            {
                if (!_owned.TryGetValue(owner, out list))
                {
                    return;
                }
                _owned.Remove(owner);
            }
            foreach (var disposable in list)
            {
                disposable.Dispose();
            }
        }

        internal void DisposeAll()
        {
            List<object> owners;
            lock (_owned)
            {
                owners = new List<object>(_owned.Keys);
            }
            foreach (var owner in owners)
            {
                DisposeAndRemove(owner);
            }
        }
    }
}
