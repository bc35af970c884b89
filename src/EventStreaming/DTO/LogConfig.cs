/*
 * Deserialisation target for the event-streaming JSON config. Field names match the JSON keys, and
 * each events entry is a string map read by EventStreamingConfigParser.
 */
using System.Collections.Generic;

namespace SYDENOR.Common.EventStreaming.DTO
{
    public class LogConfig
    {
        public string base_url;
        public string version;
        public int base_percent;
        public Dictionary<string, string> base_info;
        public Dictionary<string, string>[] events;
    }
}
