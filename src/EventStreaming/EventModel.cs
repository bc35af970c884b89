/*
 * Wraps one event's final key/value map. EventSender serialises it as one JSON object inside a
 * batch.
 */
using System.Collections.Generic;

namespace SYDENOR.Common.EventStreaming
{
    public class EventModel
    {
        public readonly Dictionary<string, string> Data;

        public EventModel(Dictionary<string, string> data)
        {
            Data = data;
        }
    }
}
