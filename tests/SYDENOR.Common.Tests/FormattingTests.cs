/*
 * Tests check display helpers: extension methods that format numbers, times and strings, a URI
 * query builder, connection text, and a reflection lookup. They also check object dumping and the
 * flattening of objects into key-value pairs. Two static response holders are checked to keep only
 * the two latest responses. A stopwatch profiler is checked to report elapsed milliseconds, and
 * the JSON formatter is checked to refuse work on the game thread. A log extension is checked to
 * write level, logger name, category number and message to the console error stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Core.Http;
using Core.Network;
using Monosyne;
using Monosyne.Platform;
using SYDENOR.Common.Http;
using SYDENOR.Common.Logging;
using SYDENOR.Common.Network;
using SYDENOR.Common.Utils;
using XLog;

namespace SYDENOR.Common.Tests
{
    public class FormattingTests
    {
        /// <summary>
        /// Gives the dumper a nested object with a number, an empty string and a null string, so
        /// that each kind of value is checked to print differently.
        /// </summary>
        private class Inner
        {
            public int Depth = 2;
            public string Empty = "";
            public string Missing;
        }

        /// <summary>
        /// Mixes a plain field, a nested object, a list and a dictionary. The field order matters
        /// to the ordering check after the dump.
        /// </summary>
        private class Outer
        {
            public string Name = "outer";
            public Inner Child = new Inner();
            public List<int> Numbers = new List<int> { 1, 2, 3 };
            public Dictionary<string, int> Map = new Dictionary<string, int> { { "a", 7 } };
        }

        private enum Kind { First, Second }

        /// <summary>
        /// Feeds the key-value formatter an enum, a set string and a null string.
        /// </summary>
        private class Request
        {
            public Kind Kind = Kind.Second;
            public string Text = "t";
            public string Null;
        }

        [Fact]
        public void FormatsNumbersTimesQueriesAndConnectionsForDisplay()
        {
            // 12345 becomes thousands with one decimal, giving 12.3K. 1234567.4 rounds to a whole
            // number with group separators.
            Assert.Equal("12.3K", 12345L.ToShortenedString());
            Assert.Equal("1,234,567", 1234567.4.ToCommaSeparatedString());
            Assert.Equal("1,234.50", 1234.5.ToCommaSeparatedStringWithFractional());
            // 3661000 ms is 3661 s, which is 1 h 1 min 1 s, giving 01:01:01.
            Assert.Equal("01:01:01", 3661000L.ToTimeString());
            // The result is 6 characters long in total: three kept characters plus "...".
            Assert.Equal("abc...", "abcdefgh".ToTrimmedString(6));
            // The space in "x y" is escaped as %20. The false AppendArgumentIf drops d. A
            // single-space value comes out empty as "c=".
            Assert.Equal("http://h/p?a=1&b=x%20y&c=", new UriQueryBuilder("http://h/p").AppendArgument("a", 1)
                .AppendArgument("b", "x y").AppendArgumentIf(false, "d", 4).AppendArgument("c", " ").Build());
            // A slow connection adds "Slow" after the connection name; a fast one shows only the
            // name.
            Assert.Equal("Cellular Slow", new NetworkConnectionInfo(NetworkConnection.Cellular, false).ToString());
            Assert.Equal("Wifi", new NetworkConnectionInfo(NetworkConnection.Wifi, true).ToString());
        }

        [Fact]
        public void NumberFormattingRules()
        {
            // Values under 12,000 stay as grouped digits here. 12000 drops ".0" unless
            // hideFractional is false, and 999999 rounds up to 1M.
            Assert.Equal("9,999", 9999.ToShortenedString());
            Assert.Equal("12K", 12000.ToShortenedString());
            Assert.Equal("12.0K", 12000.ToShortenedString(hideFractional: false));
            Assert.Equal("1M", 999999.ToShortenedString());
            Assert.Equal("2.5M", 2500000.ToShortenedString());
            Assert.Equal("3B", 3000000000L.ToShortenedString());
            // With 7 as the argument, 12345678 is still shortened, to 12,345.6K, while 5000000
            // stays whole with group separators.
            Assert.Equal("12,345.6K", 12345678L.ToShortenedString(7));
            Assert.Equal("5,000,000", 5000000L.ToShortenedString(7));
            // 1999.9 is cut to 1,999, not rounded. ToCommaSeparatedString, by contrast, rounds
            // 1234.6f up to 1,235.
            Assert.Equal("1,999", 1999.9.ToShortenedString());
            Assert.Equal("1,234", 1234.0.ToCommaSeparatedStringWithFractional());
            Assert.Equal("1,234.00", 1234.0.ToCommaSeparatedStringWithFractional(true));
            Assert.False(2.005.HasFractionalPart());
            Assert.Equal("1,235", 1234.6f.ToCommaSeparatedString());
            Assert.Equal("01:40", 3700.ToTimeShortString());
            // The boundary for insignificance lies between 0.0099 and 0.01.
            Assert.True(0.0099.IsInsignificant());
            Assert.False(0.01.IsInsignificant());
            Assert.True(0.5.IsSignificantAndMore());
            Assert.False(0.005.IsSignificantAndMore());
            Assert.True((-0.5).IsSignificantAndLess());
            Assert.True("Abc".EqualIgnoringCase("aBC"));
            Assert.Equal("Hello World", "HelloWorld".SplitCamelCase());
            Assert.Equal("a\nb", "ab".ToVerticalString());
            // Halving 5 by 3 gives 2.5 and 1.5, which come out as 3 and 2.
            var middle = new Size(5, 3).GetMiddle();
            Assert.Equal(new[] { 3f, 2f }, new[] { middle.X, middle.Y });
            // The open generic List<> matches the List<int> parameter. A parameter list that does
            // not match returns null rather than throwing.
            var method = typeof(FormattingTests).GetRuntimeMethodExt("Sum", typeof(List<>), typeof(int));
            Assert.Equal("Sum", method.Name);
            Assert.Null(typeof(FormattingTests).GetRuntimeMethodExt("Sum", typeof(int)));
        }

        /// <summary>
        /// Exists only as a target for the reflection lookup; its body is never called.
        /// </summary>
        private static int Sum(List<int> values, int extra)
        {
            return extra;
        }

        [Fact]
        public void DumpingRules()
        {
            // The dump indents nested fields with tabs, quotes empty strings, and marks a null
            // field with its type. Lists are printed on one line, and dictionary entries as Key
            // and Value.
            var dump = ObjectDumper.Dump(new Outer());
            Assert.Contains("Name: outer", dump);
            Assert.Contains("Child:", dump);
            Assert.Contains("\t\tDepth: 2", dump);
            Assert.Contains("Empty: \"\"", dump);
            Assert.Contains("Missing:  (string)null", dump);
            Assert.Contains("Numbers:", dump);
            Assert.Contains("1, 2, 3", dump);
            Assert.Contains("Key: a", dump);
            Assert.Contains("Value: 7", dump);
            // The nested object is expanded in place, so Depth appears before the later Numbers
            // field.
            Assert.True(dump.IndexOf("Depth", StringComparison.Ordinal) < dump.IndexOf("Numbers", StringComparison.Ordinal));
            // A null argument returns a failure message instead of throwing.
            Assert.Equal("!!! Object Dump failed !!! Type: null", ObjectDumper.Dump(null));

            // The enum is written as its number, so Second becomes "1", and the null field gets no
            // key. A dictionary of strings is returned as the same instance.
            var pairs = new KeyValueFormatter().ToKeyValuePairs(new Request());
            Assert.Equal("1", pairs["Kind"]);
            Assert.Equal("t", pairs["Text"]);
            Assert.False(pairs.ContainsKey("Null"));
            var formed = new Dictionary<string, string> { { "k", "v" } };
            Assert.Same(formed, new KeyValueFormatter().ToKeyValuePairs(formed));

            // Four responses go into each holder, and afterwards only u3 and u4 remain in both.
            foreach (var uri in new[] { "u1", "u2/contests/get_contests_list.do", "u3", "u4" })
            {
                LastResponseHolder.HoldResponse(uri, new Dictionary<string, string>(), HttpStatusCode.NotFound, "m", "r");
                HttpResponseHolder.HoldResponse(new HttpResponse<string>(new HttpRequest(uri), "r"));
            }
            var last = LastResponseHolder.GetLastResponses();
            Assert.Contains("Uri: u3", last);
            Assert.Contains("Uri: u4", last);
            Assert.Contains("(404)", last);
            Assert.DoesNotContain("u1", last);
            Assert.DoesNotContain("u2", last);
            // One entry per held response, joined by "\r\n" and listed oldest first.
            var held = HttpResponseHolder.GetLastResponses().Split("\r\n");
            Assert.Equal(2, held.Length);
            Assert.StartsWith("u3", held[0]);
            Assert.StartsWith("u4", held[1]);
        }

        [Fact]
        public void StopwatchHelperWritesTheElapsedMilliseconds()
        {
            string written = null;
            // Disposing the returned object writes the text. The parser reads the part between the
            // first pair of single quotes and strips " ms" and the commas. The 190–2000 range
            // allows for timer slack around the 200 ms sleep.
            using (StopwatchHelper.Profile("work", s => written = s))
                Thread.Sleep(200);

            var ms = int.Parse(written.Split('\'')[1].Replace(" ms", "").Replace(",", ""));
            Assert.StartsWith("work took", written);
            Assert.InRange(ms, 190, 2000);
        }

        [Fact]
        public async Task JsonFormatterRunsOnWorkThreadsOnly()
        {
            var formatter = new JsonFormatter();
            using (var assets = TestAssets.Default())
            using (var game = new TestGame(new StandInPlatform(960, 640, assets.Folder)))
            {
                game.Initialize();
                Exception refused = null;
                // The callback runs on the game thread during the next Tick. There Deserialize
                // throws, and Record.Exception captures the exception.
                game.ExecuteOnNextFrame(() => refused = Record.Exception(() => formatter.Deserialize<int[]>("[1]")));
                game.Tick(16f);
                Assert.IsType<InvalidOperationException>(refused);

                // On a thread-pool thread, both stream deserializing and serializing succeed.
                var values = await Task.Run(() => formatter.Deserialize<int[]>(new MemoryStream(System.Text.Encoding.UTF8.GetBytes("[1,2]"))));
                Assert.Equal(new[] { 1, 2 }, values);
                Assert.Equal(4, (await Task.Run(() => formatter.Serialize(new { }))).Length);
            }
        }

        [Fact]
        public void LogCategoryExtensionWritesCategoryBitsAndFormattedText()
        {
            // Console.Error is redirected to capture the logger output. The finally block restores
            // it even if a log call throws.
            var log = LogManager.Default.GetLogger("FormattingTests");
            var error = Console.Error;
            var captured = new StringWriter();
            Console.SetError(captured);
            try
            {
                log.Info(LogCategory.Network | LogCategory.Init, "connected");
                log.Warn("{0} of {1}", 2, 3);
                log.Error(LogCategory.Social, "failed", new InvalidOperationException("boom"));
            }
            finally
            {
                Console.SetError(error);
            }
            var lines = captured.ToString().Split(Environment.NewLine);
            // Each line reads level, logger name, the category value in brackets as a number, then
            // the text. The exception's text follows the message.
            Assert.Equal("INFO FormattingTests [1048578]: connected", lines[0]);
            Assert.Equal("WARN FormattingTests [1]: 2 of 3", lines[1]);
            Assert.StartsWith("ERROR FormattingTests [4096]: failed System.InvalidOperationException: boom", lines[2]);
        }
    }
}
