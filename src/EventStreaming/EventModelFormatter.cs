/*
 * Builds the flat string map sent for one event. Keys are filled in three layers, each overriding
 * the previous. First come config Fields, whose values name variables and are resolved through
 * dynamic getters and then static values. Next come literal InitedFields, and last the event's own
 * non-null fields. The variable tables are copied under Lock, which EventStreamingService also
 * takes when setting variables. Getters therefore run outside the lock.
 */
using System;
using System.Collections.Generic;
using SYDENOR.Common.EventStreaming.Utils;

namespace SYDENOR.Common.EventStreaming
{
    internal class EventModelFormatter
    {
        public readonly Dictionary<string, string> Variables = new Dictionary<string, string>();
        public readonly Dictionary<string, Func<string>> DynamicVariables = new Dictionary<string, Func<string>>();

        public EventModel GetEventModel(ESEventBase e, EventInfo info)
        {
            if (info == null)
            {
                return null;
            }
            Dictionary<string, string> vars;
            Dictionary<string, Func<string>> dynamicVars;
            lock (Lock)
            {
                vars = new Dictionary<string, string>(Variables);
                dynamicVars = new Dictionary<string, Func<string>>(DynamicVariables);
            }
            var kv = _kvFormatter.ToKeyValuePairs(e);
            var kvFinal = new Dictionary<string, string>();
            foreach (var kvp in info.Fields)
            {
                string value = null;
                Func<string> valueGetter;
                // For a field {"user":"uid"}, a dynamic getter for "uid" returning "42" gives
                // "user":"42". If the getter returns null or is missing, the static table is
                // tried. If neither has a value, the key is left out.
                if (dynamicVars.TryGetValue(kvp.Value, out valueGetter))
                {
                    if (valueGetter != null)
                    {
                        value = valueGetter();
                    }
                }
                if (value == null)
                {
                    vars.TryGetValue(kvp.Value, out value);
                }
                if (value != null)
                {
                    kvFinal[kvp.Key] = value;
                }
            }
            foreach (var kvp in info.InitedFields)
            {
                kvFinal[kvp.Key] = kvp.Value;
            }
            foreach (var kvp in kv)
            {
                if (kvp.Value != null)
                {
                    kvFinal[kvp.Key] = kvp.Value;
                }
            }
            // Any "Percent" key is dropped from the output, whichever layer it came from.
            kvFinal.Remove("Percent");
            return new EventModel(kvFinal);
        }

        private readonly ESKeyValueFormatter _kvFormatter = new ESKeyValueFormatter();
        public readonly object Lock = new object();
    }
}
