/*
 * Holds the parsed config for one event type. Percent is the sampling threshold. Fields maps
 * output keys to variable names, and InitedFields holds literal output values. Equality and hash
 * use EventType only, so the parser's Distinct keeps the first entry for each type.
 */
using System.Collections.Generic;

namespace SYDENOR.Common.EventStreaming
{
    public class EventInfo
    {
        public int Percent;
        public readonly string EventType;
        public Dictionary<string, string> Fields = new Dictionary<string, string>();
        public Dictionary<string, string> InitedFields = new Dictionary<string, string>();

        public EventInfo(string eventType)
        {
            EventType = eventType;
        }

        protected bool Equals(EventInfo other)
        {
            return string.Equals(EventType, other.EventType);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((EventInfo)obj);
        }

        public override int GetHashCode()
        {
            return (EventType != null ? EventType.GetHashCode() : 0);
        }
    }
}
