/*
 * Contract for a repeating poll. The interval can be changed, and GetData awaits a value.
 * DataUpdated and LastUpdateTime report updates, and GetDataSafe takes a default value.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SYDENOR.Common.Utils.Polling
{
    public interface IPollingTask<T> : IDisposable
    {
        TimeSpan Interval { get; set; }

        Task<T> GetData(CancellationToken cancellationToken = default(CancellationToken));
        event Action DataUpdated;
        DateTime LastUpdateTime { get; }
        Task<T> GetDataSafe(CancellationToken cancellationToken, T defaultVal);
    }
}
