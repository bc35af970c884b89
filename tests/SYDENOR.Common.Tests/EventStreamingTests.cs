/*
 * These tests check the event streaming service from configuration to sent batches. Configured
 * builds a service with the shared Config text and a RecordingSender, and sets DispatchSize to 1.
 * Between them the tests cover percent sampling by Seed, how a record's fields are merged, events
 * held before Configure, and flushing by size and by period. One test sends through the real
 * EventSender to a local HttpListener and decodes the form-encoded JSON body it receives.
 * RecordingSender's blocking collection lets the other tests wait for batches that the period
 * timer may send from another thread.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Web;
using Core.Http;
using Newtonsoft.Json;
using SYDENOR.Common.EventStreaming;
using SYDENOR.Common.EventStreaming.Events;
using SYDENOR.Common.SocialNetwork;

namespace SYDENOR.Common.Tests
{
    public class EventStreamingTests
    {
        // Percents: API_SERVER_ERRORS 1*100*50*100 = 500000; FACEBOOK_ERROR 1*1*100*100 = 10000 (no such
        // group or sub-group); SPIN 1*100*100*100 = 1000000.
        private static string Config(string url) => $$"""
            {
              "base_url": "{{url}}", "base_percent": 1,
              "base_info": { "app": "slots", "user": "#user_id", "tier": "base", "level": "#level" },
              "events": [
                { "entry_type": "group", "event_group": "errors", "percent": "50", "tier": "group", "area": "#area" },
                { "entry_type": "sub", "event_sub_group": "http", "percent": "100", "kind": "http" },
                { "event_type": "API_SERVER_ERRORS", "event_group": "errors", "event_sub_group": "http" },
                { "event_type": "FACEBOOK_ERROR", "event_group": "social", "event_sub_group": "fb", "percent": "1" },
                { "event_type": "SPIN", "event_group": "game", "event_sub_group": "reels", "Percent": "7",
                  "user": "literal", "bet": "#bet" }
              ]
            }
            """;

        [Fact]
        public async Task ConfiguredEventsArePostedAsRecordsToTheConfiguredUrl()
        {
            // Binding to port 0 lets the system pick a free port, which is then released for the
            // HttpListener.
            var port = FreePort();
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            try
            {
                var config = new EventStreamingConfigParser().Parse(Config($"http://127.0.0.1:{port}/es"));
                using (var service = new EventStreamingService())
                {
                    service.SetEventSender(new EventSender(new HttpClientFactory(), config.ServiceUrl));
                    service.Configure(config);
                    // A size of 2 makes both events go out in one POST, so one request carries
                    // both records.
                    service.DispatchSize = 2;
                    service.SetVariable("user_id", "u1");
                    // The receive is started before sending so that the request cannot be missed.
                    // WhenAny against a 5000 ms delay fails the test rather than hanging if
                    // nothing arrives.
                    var received = listener.GetContextAsync();
                    service.SendEvent(new HttpErrorEvent("/spin", "bet=1", "oops", 500, "Internal", "api"));
                    service.SendEvent(new FacebookInternalErrorEvent(190, "expired", "login", "me"));

                    Assert.Same(received, await Task.WhenAny(received, Task.Delay(5000)));
                    var context = await received;
                    string body;
                    using (var reader = new StreamReader(context.Request.InputStream))
                    {
                        body = reader.ReadToEnd();
                    }
                    // Closing the response lets EventSender's request complete.
                    context.Response.Close();

                    Assert.Equal("POST", context.Request.HttpMethod);
                    Assert.Equal("/es", context.Request.Url.AbsolutePath);
                    Assert.StartsWith("application/x-www-form-urlencoded", context.Request.ContentType);
                    var records = JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(
                        HttpUtility.ParseQueryString(body)["records"]);
                    Assert.Equal(2, records.Count);
                    // The group entry's "tier" replaces base_info's "base", and the sub entry adds
                    // "kind". "level" and "area" are absent because their variables were never
                    // set. Numbers such as the response code arrive as strings.
                    Assert.Equal(new Dictionary<string, string>
                    {
                        ["app"] = "slots", ["user"] = "u1", ["tier"] = "group", ["kind"] = "http",
                        ["event_type"] = "API_SERVER_ERRORS", ["event_group"] = "errors", ["event_sub_group"] = "http",
                        ["request_url"] = "/spin", ["request_post"] = "bet=1", ["response"] = "oops",
                        ["response_code"] = "500", ["http_error_reason"] = "Internal", ["host"] = "api",
                        ["msg_short"] = "API_SERVER_ERRORS",
                    }, records[0]);
                    // "social" and "fb" have no group or sub entries, so only base_info and the
                    // event's own fields appear, with "tier" still "base".
                    Assert.Equal(new Dictionary<string, string>
                    {
                        ["app"] = "slots", ["user"] = "u1", ["tier"] = "base",
                        ["event_type"] = "FACEBOOK_ERROR", ["event_group"] = "social", ["event_sub_group"] = "fb",
                        ["msg_short"] = "FACEBOOK_ERROR", ["error_code"] = "190", ["error_description"] = "expired",
                        ["source"] = "login", ["request"] = "me",
                    }, records[1]);
                }
            }
            finally
            {
                listener.Close();
            }
        }

        [Fact]
        public void SamplingKeepsEventsWhoseSeedFitsTheCombinedPercent()
        {
            var (service, sender) = Configured();
            using (service)
            {
                // At 500000 the HTTP error (percent 500000) is kept and Facebook (10000) is
                // dropped. NOT_CONFIGURED has no entry and is dropped.
                service.Seed = 500000;
                service.SendEvent(new HttpErrorEvent("a", "", "", 0, "", ""));
                service.SendEvent(Facebook());
                service.SendEvent(new UnknownEvent());
                Assert.Equal(new[] { "API_SERVER_ERRORS" }, EventTypes(sender));

                // This seed is far above every percent, yet the 10000 Facebook event is expected
                // to be kept, so the seed is not compared with the percent as it stands.
                service.Seed = 300000010000;
                service.SendEvent(Facebook());
                Assert.Equal(new[] { "FACEBOOK_ERROR" }, EventTypes(sender));

                // An event's own Percent replaces the configured one, also for later events of that type.
                service.Seed = 20000;
                service.SendEvent(Facebook());
                service.SendEvent(new FacebookInternalErrorEvent(1, "", "", "") { Percent = 20000 });
                service.SendEvent(Facebook());
                // At seed 20000 the first Facebook event (10000) is dropped. The event carrying
                // 20000 is kept, and so is the plain one after it, because the override stays.
                Assert.Equal(new[] { "FACEBOOK_ERROR", "FACEBOOK_ERROR" }, EventTypes(sender));
            }

            // An event without a sub-group, or without any group, counts each missing one as 100.
            var percents = new EventStreamingConfigParser().Parse("""
                { "base_percent": 1, "base_info": {}, "events": [ { "entry_type": "group", "event_group": "errors", "percent": "50" },
                  { "event_type": "SPIN", "event_group": "errors" }, { "event_type": "BONUS" } ] }
                """).All.ToDictionary(e => e.EventType, e => e.Percent);
            // SPIN: 1 (base) × 50 (group) × 100 (no sub-group) × 100 (no event percent) = 500000.
            // BONUS: 1 × 100 × 100 × 100 = 1000000.
            Assert.Equal(500000, percents["SPIN"]);
            Assert.Equal(1000000, percents["BONUS"]);
        }

        [Fact]
        public void FieldsTakeVariablesThenLiteralsThenTheEventsOwnValues()
        {
            var (service, sender) = Configured();
            using (service)
            {
                service.SetVariable("user_id", "static-user");
                service.SetVariable("level", "3");
                service.SetVariable("level", () => "4");
                // SPIN's combined percent of 1000000 is the largest in the config, and the test
                // expects it kept at the default seed. Null fields of the event override nothing.
                service.SendEvent(new SpinEvent(null, null));
                service.SetVariable("bet", "10");
                service.SetVariable("bet", () => null);
                service.SendEvent(new SpinEvent("vip", "me") { Percent = 1000000 });

                var records = sender.Next().Concat(sender.Next()).ToList();
                // "user" is a variable in base_info and a literal in the event entry: the literal wins.
                // A dynamic variable beats a static one; an unset one ("bet" at first) is left out.
                Assert.Equal(new Dictionary<string, string>
                {
                    ["app"] = "slots", ["user"] = "literal", ["tier"] = "base", ["level"] = "4",
                    ["event_type"] = "SPIN", ["event_group"] = "game", ["event_sub_group"] = "reels",
                }, records[0]);
                // A dynamic variable giving null falls back to the static one.
                Assert.Equal("10", records[1]["bet"]);
                // The event's non-null fields beat both; "Percent" never goes out, from config or event.
                Assert.Equal("vip", records[1]["tier"]);
                Assert.Equal("me", records[1]["user"]);
                Assert.DoesNotContain("Percent", records[1].Keys);
            }
        }

        [Fact]
        public void EventsSentBeforeConfigureGoOutAheadOfTheNextKeptEvent()
        {
            var sender = new RecordingSender();
            using (var service = new EventStreamingService())
            {
                service.SetEventSender(sender);
                service.DispatchSize = 1;
                service.Seed = 500000;
                service.SendEvent(new SpinEvent("first", null));
                service.SendEvent(new UnknownEvent());
                service.SendEvent(Facebook());
                service.SendEvent(new HttpErrorEvent("second", "", "", 0, "", ""));
                Assert.Empty(sender.Batches);

                service.Configure(new EventStreamingConfigParser().Parse(Config("http://127.0.0.1:1/")));
                // A dropped event leaves the collection waiting.
                service.SendEvent(Facebook());
                Assert.Empty(sender.Batches);
                service.SendEvent(new SpinEvent("third", null));
                var batch = sender.Next();
                // Of the four early events only SPIN "first" and the HTTP error (tier "group")
                // come through. The unknown and Facebook events are dropped once the config
                // applies, and the held ones leave in one batch with "third" despite a size of 1.
                Assert.Equal(new[] { "first", "group", "third" }, batch.Select(r => r["tier"]));
                Assert.Empty(sender.Batches);
            }
        }

        [Fact]
        public void BatchesGoOutBySizeAndByPeriod()
        {
            var (service, sender) = Configured();
            using (service)
            {
                service.DispatchSize = 3;
                service.SendEvent(new SpinEvent("1", null));
                service.SendEvent(new SpinEvent("2", null));
                Assert.Empty(sender.Batches);
                service.SendEvent(new SpinEvent("3", null));
                // The third event reaches the size of 3 and sends all three together.
                Assert.Equal(3, sender.Next().Count);

                service.SendEvent(new SpinEvent("4", null));
                service.SendEvent(new SpinEvent("5", null));
                service.DispatchSize = 2;
                // Lowering the size below the number waiting flushes the two without any further
                // event.
                Assert.Equal(2, sender.Next().Count);

                service.DispatchSize = 0;
                service.SendEvent(new SpinEvent("6", null));
                service.SendEvent(new SpinEvent("7", null));
                // A size of 0 sends nothing by count, so 6 and 7 wait for a period.
                Assert.Empty(sender.Batches);
                // A new period flushes the queue at once (an hour's timer cannot), then the timer does.
                service.DispatchPeriod = TimeSpan.FromHours(1);
                Assert.Equal(2, sender.Next().Count);
                service.DispatchPeriod = TimeSpan.FromMilliseconds(50);
                service.SendEvent(new SpinEvent("8", null));
                // With a 50 ms period, event 8 goes out alone within Next's 3 s wait.
                Assert.Equal("8", Assert.Single(sender.Next())["tier"]);
            }
        }

        /// <summary>
        /// The caller must dispose the returned service. A size of 1 sends each kept event as its
        /// own batch.
        /// </summary>
        private static (EventStreamingService, RecordingSender) Configured()
        {
            var service = new EventStreamingService();
            var sender = new RecordingSender();
            service.SetEventSender(sender);
            service.Configure(new EventStreamingConfigParser().Parse(Config("http://127.0.0.1:1/")));
            service.DispatchSize = 1;
            return (service, sender);
        }

        /// <summary>
        /// Takes only the batches already present, without waiting, so the asserts that use it rely
        /// on SendEvent handing kept events to the sender before it returns.
        /// </summary>
        private static IEnumerable<string> EventTypes(RecordingSender sender)
        {
            var types = new List<string>();
            while (sender.Batches.TryTake(out var batch))
            {
                types.AddRange(batch.Select(r => r["event_type"]));
            }
            return types;
        }

        private static FacebookInternalErrorEvent Facebook() => new FacebookInternalErrorEvent(1, "", "", "");

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// The public fields are sent as record keys "tier" and "user". The test expects non-null
        /// values to override the configured ones.
        /// </summary>
        private sealed class SpinEvent : ESEventBase
        {
            public string tier;
            public string user;

            public SpinEvent(string tier, string user) : base("SPIN")
            {
                this.tier = tier;
                this.user = user;
            }
        }

        /// <summary>
        /// Its type has no config entry, so it is dropped once a config is set.
        /// </summary>
        private sealed class UnknownEvent : ESEventBase
        {
            public UnknownEvent() : base("NOT_CONFIGURED")
            {
            }
        }

        /// <summary>Keeps every non-empty batch, as EventSender posts only those; Next waits at most 3 s.</summary>
        private sealed class RecordingSender : IEventSender
        {
            public readonly BlockingCollection<List<Dictionary<string, string>>> Batches =
                new BlockingCollection<List<Dictionary<string, string>>>();

            public Task SendEvents(IEnumerable<EventModel> events)
            {
                var batch = events.Select(e => e.Data).ToList();
                if (batch.Count > 0)
                {
                    Batches.Add(batch);
                }
                return Task.CompletedTask;
            }

            public List<Dictionary<string, string>> Next()
            {
                // Waits up to 3000 ms and fails with "no batch sent" if none arrives.
                Assert.True(Batches.TryTake(out var batch, 3000), "no batch sent");
                return batch;
            }
        }
    }
}
