/*
 * Buffers formatted event models and sends them in batches through EventSender. A batch goes out
 * when the buffer reaches DispatchSize or when the timer ticks every DispatchPeriod. Raw events
 * collected before configuration sit in a separate queue and are formatted and filtered on the
 * next SendEvent. Each queue has its own lock, and each is copied and cleared under that lock.
 * Sending happens outside the lock, so events arriving during a send go into the next batch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SYDENOR.Common.EventStreaming.Utils;
using Timer = SYDENOR.Common.EventStreaming.Utils.Timer;

namespace SYDENOR.Common.EventStreaming
{
    internal class EventDispatcher : IDisposable
    {
        public EventDispatcher(EventModelFormatter modelFormatter)
        {
            _modelFormatter = modelFormatter;
        }

        public IEventSender EventSender { get; set; }

        public TimeSpan DispatchPeriod
        {
            get { return _dispatchPeriod; }
            set
            {
                // If the period changes, the old timer is dropped. A positive period flushes right
                // away and starts a timer whose first tick comes one period later. Zero or a
                // negative period just stops timed dispatch.
                if (_dispatchPeriod != value)
                {
                    _dispatchPeriod = value;
                    if (_timer != null)
                    {
                        _timer.Dispose();
                        _timer = null;
                    }
                    if (_dispatchPeriod > TimeSpan.Zero)
                    {
                        Dispatch();
                        _timer = new Timer(OnTimerTick, null,
                            _dispatchPeriod, _dispatchPeriod);
                    }
                }
            }
        }

        public int DispatchSize
        {
            get { return _dispatchSize; }
            set
            {
                if (_dispatchSize != value)
                {
                    _dispatchSize = value;
                    int eventsCount;
                    lock (_events)
                    {
                        eventsCount = _events.Count;
                    }
                    // Lowering the size below the buffered count sends everything at once. For
                    // example, setting 10 with 12 buffered dispatches all 12. Zero turns off
                    // size-triggered dispatch.
                    if (eventsCount >= _dispatchSize && _dispatchSize > 0)
                    {
                        Dispatch();
                    }
                }
            }
        }

        public void SendEvent(ESEventBase e, EventInfo eventInfo, EventConfig cfg, Func<EventInfo, bool> cond)
        {
            Queue<ESEventBase> collection;
            lock (_eventsCollection)
            {
                collection = new Queue<ESEventBase>(_eventsCollection);
                _eventsCollection.Clear();
            }
            // Each collected event is looked up in cfg and passed through cond. Events that are
            // filtered out, or that have no config entry, get a null model and are dropped. The
            // main event is not re-checked here.
            var events = collection.Select(t =>
            {
                var ei = cfg.Get(t);
                return cond(ei) ? _modelFormatter.GetEventModel(t, ei) : null;
            })
                .Where(m => m != null).ToList();
            var mainEvent = _modelFormatter.GetEventModel(e, eventInfo);
            // The main event is queued after the earlier collected ones, so they keep their
            // arrival order.
            if (mainEvent != null)
            {
                events.Add(mainEvent);
            }
            int eventsCount;
            lock (_events)
            {
                foreach (var eventModel in events)
                {
                    _events.Enqueue(eventModel);
                }
                eventsCount = _events.Count;
            }
            if (eventsCount >= DispatchSize && DispatchSize > 0)
            {
                Dispatch();
            }
        }

        public void Collect(ESEventBase e)
        {
            lock (_eventsCollection)
            {
                _eventsCollection.Enqueue(e);
            }
        }

        private async void Dispatch()
        {
            // This is a fire-and-forget wrapper, so setters, SendEvent and timer ticks return
            // before the HTTP send finishes.
            await DispatchAsync();
        }

        private async Task DispatchAsync()
        {
            Queue<EventModel> events;
            lock (_events)
            {
                events = new Queue<EventModel>(_events);
                _events.Clear();
            }
            await SendEvents(events);
        }

        private async Task SendEvents(Queue<EventModel> events)
        {
            try
            {
                // The buffer was already cleared, so with no sender set this batch is discarded.
                if (EventSender != null)
                {
                    await EventSender.SendEvents(events);
                }
            }
            catch
            {
                OnSendFailed(events);
            }
        }

        private void OnSendFailed(Queue<EventModel> events)
        {
        }

        private void OnTimerTick(object state)
        {
            Dispatch();
        }

        private readonly EventModelFormatter _modelFormatter;
        private Timer _timer;
        private TimeSpan _dispatchPeriod;
        private int _dispatchSize;
        private readonly Queue<EventModel> _events = new Queue<EventModel>();
        private readonly Queue<ESEventBase> _eventsCollection = new Queue<ESEventBase>();

        /// <summary>
        /// Only the timer is stopped. Events still buffered are not sent.
        /// </summary>
        public void Dispose()
        {
            if (_timer != null)
            {
                _timer.Dispose();
            }
        }
    }
}
