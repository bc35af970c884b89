/*
 * Contract that builds a polling task from an interval and a cancellable async function that
 * produces each value.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SYDENOR.Common.Utils.Polling
{
    public interface IPollingService
    {
        IPollingTask<T> CreatePollingTask<T>(TimeSpan pollInterval,
            Func<CancellationToken, Task<T>> pollingFunction);
    }
}
