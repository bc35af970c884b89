/*
 * Entry point for event streaming. It owns the formatter and dispatcher and forwards size, period,
 * sender and variable settings to them. Before Configure is called, events are only collected.
 * After that, each event is sampled by Condition and passed to the dispatcher along with the
 * config and Condition. The dispatcher can then format and filter the events collected earlier.
 */
using System;
using System.Threading;
using SYDENOR.Common.Utils;

namespace SYDENOR.Common.EventStreaming
{
    public class EventStreamingService : IEventStreaming, IDisposable
    {
        public long Seed { get; set; }

        public TimeSpan DispatchPeriod
        {
            get { return _dispatcher.DispatchPeriod; }
            set { _dispatcher.DispatchPeriod = value; }
        }

        public int DispatchSize
        {
            get { return _dispatcher.DispatchSize; }
            set { _dispatcher.DispatchSize = value; }
        }

        public EventConfig Config
        {
            get { return _conf; }
        }

        public EventStreamingService()
        {
            _modelFormatter = new EventModelFormatter();
            _dispatcher = new EventDispatcher(_modelFormatter);
        }

        public void SetEventSender(IEventSender eventSender)
        {
            _dispatcher.EventSender = eventSender;
        }

        public void Configure(EventConfig conf)
        {
            _conf = conf;
        }

        public void SetVariable(string key, string value)
        {
            // This takes the formatter's lock so that its snapshot of variables is never taken
            // mid-update.
            lock (_modelFormatter.Lock)
            {
                _modelFormatter.Variables[key] = value;
            }
        }

        public void SetVariable(string key, Func<string> valueGetter)
        {
            lock (_modelFormatter.Lock)
            {
                _modelFormatter.DynamicVariables[key] = valueGetter;
            }
        }

        public void SendEvent(ESEventBase e)
        {
            // With no config yet, the event is only held. It is formatted and sent along with the
            // next event that arrives after Configure.
            if (_conf == null)
            {
                _dispatcher.Collect(e);
                return;
            }

            var eventInfo = _conf.Get(e);
            if (Condition(eventInfo))
            {
                _dispatcher.SendEvent(e, eventInfo, _conf, Condition);
            }
        }

        private const int MaxPercent = 100000000;

        private readonly EventDispatcher _dispatcher;
        private readonly EventModelFormatter _modelFormatter;
        private EventConfig _conf;

        private bool Condition(EventInfo eventInfo)
        {
            // The single Seed decides sampling for every event type. With Percent 10,000,000 (10%
            // of MaxPercent), a seed of 123,456,789 gives remainder 23,456,789, which is above the
            // threshold, so the event is dropped. A null eventInfo, meaning the event is not in
            // the config, is always dropped.
            return eventInfo != null && Seed % MaxPercent <= eventInfo.Percent;
        }

        public void Dispose()
        {
            _dispatcher.Dispose();
        }
    }
}
