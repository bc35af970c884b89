/*
 * Contract for a polling step run by Poll, with settable interval and elapsed time.
 */
using System;

namespace SYDENOR.Common.Utils.Polling.Implementation
{
    public interface IPollingTaskImpl
    {
        TimeSpan Interval { get; set; }
        TimeSpan Elapsed { get; set; }

        void Poll();
    }
}
