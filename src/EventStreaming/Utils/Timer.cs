/*
 * A periodic timer built on CancellationTokenSource. After dueTime it calls the callback, waits
 * one period and repeats until cancelled, and disposing it cancels the loop. If it is disposed
 * before dueTime, the delay is cancelled and the continuation never runs because of
 * OnlyOnRanToCompletion. Ticks don't overlap, because each wait starts after the callback returns.
 * The wait itself isn't tied to the token, so a cancelled timer stops at the next loop check.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SYDENOR.Common.EventStreaming.Utils
{
    internal sealed class Timer : CancellationTokenSource
    {
        internal Timer(TimerCallback callback,
                       object state,
                       TimeSpan dueTime,
                       TimeSpan period)
        {
            Task.Delay(dueTime, Token)
                .ContinueWith(async (t,s) =>
                {
                    // The callback and its state arrive as the continuation's state argument.
                    var tuple = (Tuple<TimerCallback, object>)s;
                    while (!IsCancellationRequested)
                    {
                        tuple.Item1(tuple.Item2);
                        await Task.Delay(period);
                    }
                },
                Tuple.Create(callback, state), CancellationToken.None,
                TaskContinuationOptions.OnlyOnRanToCompletion | TaskContinuationOptions.ExecuteSynchronously,
                TaskScheduler.Default);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Cancel();
            }
            base.Dispose(disposing);
        }
    }
}
