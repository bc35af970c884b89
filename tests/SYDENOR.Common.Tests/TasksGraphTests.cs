/*
 * Tests a task-graph builder. Nodes are declared by name and produce a value from a plain or
 * Task-returning delegate. They take their predecessors' results by result type, by explicit
 * identity, or through an inline fetch. Build resolves these links and RunAllTasks runs the graph.
 * The tests cover argument order across arities, faults surfacing as an AggregateException and in
 * GetAggregateException, per-node start and duration callbacks, start cancellation, and Build
 * rejecting ambiguous or missing producers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Core;
using SYDENOR.Common.Utils.TasksGraph;
using XLog;

namespace SYDENOR.Common.Tests
{
    public class TasksGraphTests
    {
        private static readonly Logger Log = LogManager.Default.GetLogger("Startup");

        /// <summary>
        /// Wait returns false after 5 s, so a hung graph fails the assert instead of blocking the
        /// run; a faulted task makes Wait throw AggregateException.
        /// </summary>
        private static void Finishes(Task task)
        {
            Assert.True(task.Wait(5000));
        }

        [Fact]
        public void ResultsFlowAlongTypedDependencies()
        {
            var builder = new TasksGraphBuilder();
            // The producers yield distinct types (int and string), so each typed DependsOn in
            // "title" matches exactly one node.
            builder.Node("size").Result(() => 3);
            // A Task-returning delegate is accepted; the awaited string, not the Task, is what
            // reaches dependents.
            builder.Node("name").Result(() => Task.FromResult("slots"));
            string title = null;
            // Arguments arrive in DependsOn order: n = 3 and s = "slots", so title = "slots" + 3 =
            // "slots3".
            builder.Node("title").DependsOn<int>().DependsOn<string>().Result((n, s) => { title = s + n; });
            Finishes(builder.WithLogger(Log).Build().RunAllTasks());
            Assert.Equal("slots3", title);
        }

        [Fact]
        public void EveryKindOfDependencyGetsItsArgumentsInOrder()
        {
            var got = new List<string>();
            var gate = new TaskCompletionSource<bool>();
            var b = new TasksGraphBuilder();
            b.Node("1").Result(() => 1);
            b.Node("2").Result(() => 2L);
            b.Node("3").Result(() => "3");
            b.Node("4").Result(() => true);
            b.Node("5").Result(() => 5.0);
            b.Node("6").Result(() => '6');
            b.Node("7").Result(() => (byte)7);
            // Node "1" also yields int, and a4 expects 1 from its unnamed int dependency; the
            // explicit identity "ten" keeps "custom" reachable only by that name.
            b.Node("custom").Identity("ten").Result(() => 10);
            // gate.Task is unfinished until SetResult, which holds back every node that depends on
            // "gate".
            b.Node("gate").Identity("gate").Result(() => gate.Task);
            b.Node("a1").DependsOn<int>("ten").Result(x => { got.Add("a1:" + x); });
            // Four chained DependsOn calls receive 1, 2L, "3" and true, which format as
            // "a4:123True".
            b.Node("a4").DependsOn<int>().DependsOn<long>().DependsOn<string>().DependsOn<bool>()
                .Result((x, y, z, w) => { got.Add($"a4:{x}{y}{z}{w}"); });
            // The generic six-type overload adds 5.0 (formatted "5") and '6', giving
            // "a6:123True56".
            b.Node("a6").DependsOn<int, long, string, bool, double, char>()
                .Result((x, y, z, w, v, u) => { got.Add($"a6:{x}{y}{z}{w}{v}{u}"); });
            b.Node("a7").DependsOn<int, long, string, bool, double, char, byte>()
                .Result((x, y, z, w, v, u, t) => { got.Add($"a7:{x}{y}{z}{w}{v}{u}{t}"); });
            // With attaches an inline fetch named "fetch" whose awaited result, 42, becomes the
            // node's argument.
            b.Node("with").With("fetch", () => Task.FromResult(42)).Result(x => { got.Add("with:" + x); });
            b.Node("after").DependsOn("gate").Result(() => { got.Add("after gate"); });
            b.Node("bad").Result<float>(() => Task.FromException<float>(new AppException("no")));
            // This overload hands the dependency's Task to a transform; catching AppException
            // turns the fault of "bad" into -1, so "handled" still runs.
            b.Node("handled").DependsOn<float>(async t =>
            {
                try
                {
                    return await t;
                }
                catch (AppException)
                {
                    return -1f;
                }
            }).Result(x => { got.Add("handled:" + x); });
            var graph = b.WithLogger(Log).Build();

            var run = graph.RunAllTasks();
            // RunAllTasks has returned while "after" still waits on the unreleased gate.
            Assert.DoesNotContain("after gate", got);
            gate.SetResult(true);
            // The whole run faults because "bad" failed, even though "handled" recovered; the
            // inner exception is the original AppException.
            Assert.IsType<AppException>(Assert.Throws<AggregateException>(() => run.Wait(5000)).InnerException);
            Assert.Equal(new[]
            {
                "a1:10", "a4:123True", "a6:123True56", "a7:123True567", "with:42", "handled:-1", "after gate",
            }, got);
        }

        [Fact]
        public void ActionsReportTimesAndFaultsAreCollected()
        {
            var started = new Dictionary<string, long>();
            var took = new Dictionary<string, long>();
            var b = new TasksGraphBuilder();
            // The 30 ms delay gives "wait" a measurable duration; the lower bound of 20 allows for
            // timer slack.
            b.Node("wait").Result(() => Task.Delay(30).ContinueWith(t => 1));
            b.Node("bad").Identity("bad").Result(() => Task.FromException(new AppException("broken")));
            b.Node("child").DependsOn("bad").Result(() => { });
            var graph = b.WithLogger(Log).Build();
            var before = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            // The callbacks receive a node's start time in Unix milliseconds and its duration,
            // each keyed by node name.
            var run = graph.RunAllTasksWithActions((n, t) => started[n] = t, (n, d) => took[n] = d);
            Assert.Throws<AggregateException>(() => run.Wait(5000));
            Assert.InRange(started["wait"], before, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
            Assert.InRange(took["wait"], 20, 5000);
            // "child" never starts because its dependency faulted, and the faulted "bad" reports
            // no duration.
            Assert.Equal(new[] { "bad", "wait" }, started.Keys.OrderBy(k => k));
            Assert.Equal(new[] { "wait" }, took.Keys);
            var faults = graph.GetAggregateException().InnerExceptions;
            // Two faults, both carrying "broken": the fault of "bad" is recorded again for
            // "child".
            Assert.Equal(2, faults.Count);
            Assert.All(faults, e => Assert.Equal("broken", e.Message));
            Assert.Empty(new TasksGraph(new TaskNode[0]).GetAggregateException().InnerExceptions);
        }

        [Fact]
        public void StartCancellationStopsNodesFromStartingAndBuildRefusesBadIdentities()
        {
            var ran = new List<string>();
            var gate = new TaskCompletionSource<int>();
            var cancel = new CancellationTokenSource();
            var b = new TasksGraphBuilder();
            b.Node("slow").Result(() => gate.Task);
            b.Node("next").DependsOn<int>().Result(x => { ran.Add("next"); });
            var graph = b.WithLogger(Log).WithStartCancellation(cancel.Token).Build();
            var run = graph.RunAllTasks();
            // Cancel fires while "slow" is still awaiting its gate, before "next" can start.
            cancel.Cancel();
            gate.SetResult(1);
            Assert.Throws<AggregateException>(() => run.Wait(5000));
            Assert.Empty(ran);
            var faults = graph.GetAggregateException().InnerExceptions;
            Assert.Equal(2, faults.Count);
            // The test expects both nodes recorded as cancelled, not just the one that never
            // started.
            Assert.All(faults, e => Assert.IsAssignableFrom<OperationCanceledException>(e));

            var twice = new TasksGraphBuilder();
            twice.Node("a").Result(() => 1);
            twice.Node("b").Result(() => 2);
            // Two nodes without identities that both yield int make an unnamed int lookup
            // ambiguous, which Build rejects.
            Assert.Throws<ArgumentException>(() => twice.Build());
            var missing = new TasksGraphBuilder();
            missing.Node("c").DependsOn<string>().Result(s => { });
            // No node produces a string, so resolving the dependency fails at Build.
            Assert.Throws<KeyNotFoundException>(() => missing.Build());
        }
    }
}
