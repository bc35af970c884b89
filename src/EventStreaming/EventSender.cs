/*
 * Posts a batch of events as form-urlencoded content with a single "records" field. That field
 * holds a JSON array of each model's Data map. A new client is created and disposed per batch,
 * with a 10-second timeout, and the full body is logged at Info level. An empty batch sends
 * nothing. Exceptions from the post are logged and not rethrown, and the response is not
 * inspected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Core.Http;
using Newtonsoft.Json;
using SYDENOR.Common.Logging;
using XLog;
using Logger = XLog.Logger;
using LogManager = XLog.LogManager;

namespace SYDENOR.Common.EventStreaming
{
    public class EventSender : IEventSender
    {
        private const int HTTP_TIMEOUT = 10;
        private static Logger Log = LogManager.Default.GetLogger("EventSender");
        private readonly HttpClientFactory _httpClientFactory;
        private readonly string _url;

        public EventSender(HttpClientFactory httpClientFactory, string url)
        {
            _httpClientFactory = httpClientFactory;
            _url = url;
        }

        public async Task SendEvents(IEnumerable<EventModel> events)
        {
            // The input is materialised once, so a queue or lazy sequence is enumerated only once
            // for both the empty check and serialisation.
            var eventList = events.ToList();
            if (eventList.Any())
            {
                Dictionary<string, string> args = new Dictionary<string, string> { { "records", GetRecords(eventList) } };
                using (var httpClient = _httpClientFactory.Create())
                {
                    using (HttpContent content = new FormUrlEncodedContent(args))
                    {
                        Log.Info("Event body :: {0}", await content.ReadAsStringAsync());
                        try
                        {
                            httpClient.Timeout = TimeSpan.FromSeconds(HTTP_TIMEOUT);
                            await httpClient.PostAsync(_url, content);
                        }
                        catch (Exception e)
                        {
                            Log.Error("Error on sending events to ES:", e);
                        }
                    }
                }
            }
        }

        private string GetRecords(IEnumerable<EventModel> events)
        {
            return JsonConvert.SerializeObject(events.Select(@event => @event.Data).ToList());
        }
    }
}
