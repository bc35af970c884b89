// Stand-in for the Monosyne engine's game-thread plumbing (the engine cannot be had): a work queue run by Game.Tick, thread guards, a dispose collector.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Monosyne.Src.Utils;

namespace Monosyne.Threading
{
    /// <summary>
    /// The game thread's queue: MarshalAsync, the SynchronizationContext and the TaskScheduler all
    /// queue here, and Game.Tick runs what was queued before the frame started.
    /// </summary>
    internal sealed class GameThreadQueue : IThreadEnvironment
    {
        private readonly Queue<Action> _queue = new Queue<Action>();

        public GameThreadQueue()
        {
            SynchronizationContext = new GameSynchronizationContext(this);
            TaskScheduler = new GameTaskScheduler(this);
        }

        public SynchronizationContext SynchronizationContext { get; }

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
                _queue.Enqueue(action);
            }
        }

        internal void RunPending()
        {
            int count;
            lock (_queue)
            {
                count = _queue.Count;
            }
            for (var i = 0; i < count; i++)
            {
                Action action;
                lock (_queue)
                {
                    action = _queue.Dequeue();
                }
                action();
            }
        }
    }

    internal sealed class GameSynchronizationContext : SynchronizationContext
    {
        private readonly GameThreadQueue _queue;

        public GameSynchronizationContext(GameThreadQueue queue)
        {
            _queue = queue;
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            _queue.MarshalAsync(() => d(state));
        }
    }

    internal sealed class GameTaskScheduler : TaskScheduler
    {
        private readonly GameThreadQueue _queue;
        private readonly List<Task> _pending = new List<Task>();

        public GameTaskScheduler(GameThreadQueue queue)
        {
            _queue = queue;
        }

        protected override void QueueTask(Task task)
        {
            lock (_pending)
            {
                _pending.Add(task);
            }
            _queue.MarshalAsync(() =>
            {
                lock (_pending)
                {
                    _pending.Remove(task);
                }
                TryExecuteTask(task);
            });
        }

        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            return !taskWasPreviouslyQueued && _queue.IsCurrent && TryExecuteTask(task);
        }

        protected override IEnumerable<Task> GetScheduledTasks()
        {
            lock (_pending)
            {
                return _pending.ToArray();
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
