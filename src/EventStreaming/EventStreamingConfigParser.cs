/*
 * Turns the JSON config into an EventConfig keyed by event type. The events array mixes three
 * kinds of entries. Groups have entry_type and event_group but no event_sub_group. Subgroups have
 * entry_type and event_sub_group. Events have event_type. For each event, settings are layered in
 * a fixed order: base_info, then its group, then its subgroup, then the event entry itself, and
 * later layers overwrite earlier fields.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using SYDENOR.Common.EventStreaming.DTO;

namespace SYDENOR.Common.EventStreaming
{
    public class EventStreamingConfigParser
    {
        public EventConfig Parse(string config)
        {
            var logConfig = JsonConvert.DeserializeObject<LogConfig>(config);
            var groups = logConfig.events.Where(g => g.ContainsKey("entry_type") &&
                                     g.ContainsKey("event_group") &&
                                     !g.ContainsKey("event_sub_group"))
                .ToDictionary(kv => kv["event_group"], kv => kv);

            var subGroups = logConfig.events.Where(g => g.ContainsKey("entry_type") &&
                                                    g.ContainsKey("event_sub_group"))
                .ToDictionary(kv => kv["event_sub_group"], kv => kv);
            var models = new List<EventInfo>();
            foreach (var e in logConfig.events)
            {
                string eventType;
                if (e.TryGetValue("event_type", out eventType))
                {
                    var model = new EventInfo(eventType);
                    // Percent is the product of base_percent and the event, group and subgroup
                    // percents, each defaulting to 100. For example, base 100, event 50, no group
                    // and subgroup 20 give 100×50×100×20 = 10,000,000.
                    model.Percent = logConfig.base_percent * GetEventPercent(e);
                    InitFields(model, logConfig.base_info);
                    // An event lacking event_group or event_sub_group is handled as a missing
                    // group.
                    string group, subGroup;
                    e.TryGetValue("event_group", out group);
                    e.TryGetValue("event_sub_group", out subGroup);
                    GetGroupInfo(model, groups, group);
                    GetGroupInfo(model, subGroups, subGroup);
                    // The event entry's remaining keys, including event_type and its group names,
                    // are copied in last. Its "percent" key was already removed by
                    // GetEventPercent.
                    InitFields(model, e);
                    models.Add(model);
                }
            }

            // Distinct keeps the first EventInfo for each event_type, so later duplicates are
            // ignored instead of breaking ToDictionary.
            return new EventConfig(models.Distinct().ToDictionary(e => e.EventType, e => e),
                logConfig.base_url);
        }

        private static void GetGroupInfo(EventInfo model, Dictionary<string, Dictionary<string, string>> groups, string group)
        {
            Dictionary<string, string> groupDescription;
            if (group != null && groups.TryGetValue(group, out groupDescription))
            {
                // The group map is copied before keys are removed, so the shared group entry stays
                // intact for the other events that use it.
                groupDescription = new Dictionary<string, string>(groupDescription);
                groupDescription.Remove("entry_type");
                groupDescription.Remove("event_group");
                groupDescription.Remove("event_sub_group");
                model.Percent *= GetEventPercent(groupDescription);
                InitFields(model, groupDescription);
            }
            else
            {
                model.Percent *= 100;
            }
        }

        private static void InitFields(EventInfo model, Dictionary<string, string> data)
        {
            foreach (var kv in data)
            {
                // A value starting with "#" becomes a variable reference with the "#" stripped, so
                // "#uid" refers to variable "uid". Any other value is copied literally.
                if (kv.Value.StartsWith("#"))
                {
                    model.Fields[kv.Key] = kv.Value.Substring(1);
                }
                else
                {
                    model.InitedFields[kv.Key] = kv.Value;
                }
            }
        }

        private static int GetEventPercent(Dictionary<string, string> eventDescription)
        {
            string percentStr;
            eventDescription.TryGetValue("percent", out percentStr);
            int percent;
            // A missing or unparseable percent counts as 100.
            if (!int.TryParse(percentStr ?? "100", out percent))
            {
                percent = 100;
            }
            // The key is removed from the map it was read from, so InitFields does not copy it as
            // a field.
            eventDescription.Remove("percent");
            return percent;
        }
    }
}
