/*
 * Contract for an event stream that takes events through SendEvent and passes them to the
 * IEventSender set on it. Dispatch period, batch size, seed and configuration can be set.
 * Variables can be given as fixed strings or as getter functions.
 */
using System;
using SYDENOR.Common.Utils;

namespace SYDENOR.Common.EventStreaming
{
    public interface IEventStreaming : IDisposable
    {
        long Seed { get; set; }
        TimeSpan DispatchPeriod { get; set; }
        int DispatchSize { get; set; }
        EventConfig Config { get; }

        void SetEventSender(IEventSender eventSender);
        void Configure(EventConfig conf);
        void SetVariable(string key, string value);
        void SetVariable(string key, Func<string> valueGetter);
        void SendEvent(ESEventBase e);
    }
}
