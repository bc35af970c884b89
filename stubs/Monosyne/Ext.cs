// Stand-in for the Monosyne engine's extension helpers (the engine cannot be had): task helpers and small extensions.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Monosyne.Ext
{
    public static class MonosyneExtensions
    {
        /// <summary>The target, or null when it has been collected.</summary>
        public static T GetUnsafe<T>(this WeakReference<T> reference) where T : class
        {
            return reference.TryGetTarget(out var target) ? target : null;
        }

        /// <summary>Milliseconds since 1970-01-01 UTC.</summary>
        public static long ToUnixTimeTotalMilliseconds(this DateTime time)
        {
            return (long)(time.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
        }

        public static void DisposeIfNotNull(this IDisposable disposable)
        {
            disposable?.Dispose();
        }

        /// <summary>A task factory whose tasks run on the environment's thread.</summary>
        public static TaskFactory GetFactory(this IThreadEnvironment environment)
        {
            return new TaskFactory(CancellationToken.None, TaskCreationOptions.None, TaskContinuationOptions.None, environment.TaskScheduler);
        }
    }

    public static class TaskUtils
    {
        /// <summary>Runs the action on a worker thread.</summary>
        public static Task Run(Action action)
        {
            return Task.Run(action);
        }

        /// <summary>Runs the function on a worker thread.</summary>
        public static Task<T> Run<T>(Func<T> func)
        {
            return Task.Run(func);
        }

        /// <summary>Subscribes now; on the first raise unsubscribes and completes.</summary>
        public static Task FromEvent(Action<Action> subscribe, Action<Action> unsubscribe)
        {
            Action handler = null;
            return FromEvent<bool>(h => subscribe(handler = () => h(true)), h => unsubscribe(handler));
        }

        public static Task<T> FromEvent<T>(Action<Action<T>> subscribe, Action<Action<T>> unsubscribe)
        {
            return FromEvent(subscribe, unsubscribe, CancellationToken.None);
        }

        /// <summary>
        /// Subscribes now; on the first raise unsubscribes and completes with the value. Cancelling
        /// unsubscribes and cancels the task (OperationCanceledException).
        /// </summary>
        public static Task<T> FromEvent<T>(Action<Action<T>> subscribe, Action<Action<T>> unsubscribe, CancellationToken cancellationToken)
        {
            var completion = new TaskCompletionSource<T>();
            var raised = 0;
            var registration = default(CancellationTokenRegistration);
            Action<T> handler = null;
            handler = value =>
            {
                if (Interlocked.Exchange(ref raised, 1) == 0)
                {
                    registration.Dispose();
                    unsubscribe(handler);
                    completion.SetResult(value);
                }
            };
            subscribe(handler);
            registration = cancellationToken.Register(() =>
            {
                if (Interlocked.Exchange(ref raised, 1) == 0)
                {
                    unsubscribe(handler);
                    completion.SetCanceled();
                }
            });
            return completion.Task;
        }
    }
}
