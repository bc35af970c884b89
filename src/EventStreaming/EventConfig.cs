/*
 * Maps event type keys to their settings, and when an event carries a Percent, sets that value on
 * the matching settings entry before returning it.
 */
using System.Collections.Generic;

namespace SYDENOR.Common.EventStreaming
{
    public class EventConfig
    {
        private readonly Dictionary<string, EventInfo> _conf;
        public readonly string ServiceUrl;

        public EventConfig(Dictionary<string, EventInfo> conf, string serviceUrl)
        {
            _conf = conf;
            ServiceUrl = serviceUrl;
        }

        public IEnumerable<EventInfo> All => _conf.Values;

        public EventInfo Get(ESEventBase eb)
        {
            EventInfo ei;

            _conf.TryGetValue(eb.event_type, out ei);

            // An unknown type returns null, and a matching entry is returned unchanged when the
            // event has no Percent.
            if (ei != null && eb.Percent.HasValue)
                ei.Percent = eb.Percent.Value;

            return ei;
        }
    }
}
