/*
 * Base event carrying a fixed type key and an optional percent override.
 */
namespace SYDENOR.Common.EventStreaming
{
    public abstract class ESEventBase
    {
        public int? Percent;

        public readonly string event_type;

        protected ESEventBase(string eventType)
        {
            event_type = eventType;
        }
    }
}
