// Replacement for Core's utilities (Core cannot be had): a bounded task queue, a composite disposable, brace escaping.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Core.Utils
{
    /// <summary>
    /// Runs at most maxConcurrent funcs at a time; a slot is held until the func's task completes.
    /// Funcs queued from inside a queued func wait for a slot like any other, so nesting deeper
    /// than the slot count can deadlock.
    /// </summary>
    public class TaskQueuer
    {
        private readonly SemaphoreSlim _slots;

        public TaskQueuer(int maxConcurrent)
        {
            _slots = new SemaphoreSlim(maxConcurrent, maxConcurrent);
        }

        /// <summary>When token fires while waiting for a slot, completes with default(T) and never runs func.</summary>
        public async Task<T> PerformInQueue<T>(Func<Task<T>> func, CancellationToken token)
        {
            try
            {
                await _slots.WaitAsync(token).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                return default(T);
            }

            try
            {
                return await func().ConfigureAwait(false);
            }
            finally
            {
                _slots.Release();
            }
        }
    }

    /// <summary>Disposes its items in the order they were added.</summary>
    public class CompositeDisposable : IDisposable
    {
        private readonly IDisposable[] _items;

        public CompositeDisposable(params IDisposable[] items)
        {
            _items = items;
        }

        public void Dispose()
        {
            foreach (var item in _items)
            {
                item?.Dispose();
            }
        }
    }

    public static class StringExtensions
    {
        /// <summary>Doubles every brace so the text survives string.Format unchanged.</summary>
        public static string EscapeFormattingBraces(this string text)
        {
            return text.Replace("{", "{{").Replace("}", "}}");
        }
    }
}
