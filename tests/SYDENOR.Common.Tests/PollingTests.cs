/*
 * Covers PollingService and the tasks it creates. A task's request delegate runs on the first
 * update and again once its interval has passed. GetData shares a request that is already running,
 * GetDataSafe turns an AppException into a given default, and disposing a task or the service
 * stops its polling. WithService builds an 800 x 600 game and a service bound to it, initializes
 * the game, runs the body and then disposes all three. Tick and Frames drive the updates in which
 * the service polls.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Core;
using Monosyne.Platform;
using SYDENOR.Common.Utils.Polling.Implementation;

namespace SYDENOR.Common.Tests
{
    public class PollingTests
    {
        private static readonly TimeSpan Interval = TimeSpan.FromMilliseconds(100);

        /// <summary>
        /// The service is created before Initialize, and the body runs only after it.
        /// </summary>
        private static void WithService(Action<TestGame, PollingService> body)
        {
            using (var assets = TestAssets.Default())
            using (var game = new TestGame(new StandInPlatform(800, 600, assets.Folder)))
            using (var service = new PollingService(game))
            {
                game.Initialize();
                body(game, service);
            }
        }

        [Fact]
        public void PollsOnTheFirstFrameThenOnceTheIntervalHasPassed()
        {
            WithService((game, service) =>
            {
                var calls = 0;
                var updates = 0;
                var task = service.CreatePollingTask(Interval, ct => Task.FromResult("data" + ++calls));
                task.DataUpdated += () => updates++;
                var before = DateTime.UtcNow;

                // The first tick polls at once; calls and updates each count one.
                game.Tick(60);
                Assert.Equal(1, calls);
                Assert.Equal(1, updates);
                Assert.Equal("data1", task.GetData().Result);
                // LastUpdateTime is compared in UTC, and the poll set it between before and now.
                Assert.InRange(task.LastUpdateTime, before, DateTime.UtcNow);
                // With ticks of 60 against an interval of 100, a single further tick does not poll
                // again, while the one after does.
                game.Tick(60);
                Assert.Equal(1, calls);
                game.Tick(60);
                Assert.Equal(2, calls);
                Assert.Equal(2, updates);
                Assert.Equal("data2", task.GetData().Result);
            });
        }

        [Fact]
        public void GetDataSharesARunningRequestAndPollsSkipWhileOneRuns()
        {
            WithService((game, service) =>
            {
                var calls = 0;
                var pending = new TaskCompletionSource<string>();
                // The first request returns pending, which stays open until the test sets it;
                // every later request returns "fresh" at once.
                var task = service.CreatePollingTask(TimeSpan.FromMilliseconds(10), ct => ++calls == 1 ? pending.Task : Task.FromResult("fresh"));
                // Both calls come before any frame and share one request, and the polls due in the
                // next three frames are skipped while it runs, so calls stays at 1.
                var first = task.GetData();
                var second = task.GetData();
                game.Frames(3);
                Assert.Equal(1, calls);

                pending.SetResult("first");
                // Both callers get the value of the one shared request.
                Assert.Equal("first", first.Result);
                Assert.Equal("first", second.Result);
                // Once that request has finished, the next frame polls again and stores "fresh".
                game.Frames(1);
                Assert.Equal(2, calls);
                Assert.Equal("fresh", task.GetData().Result);

                // A value-type task asked before any poll makes the request instead of giving the default.
                var count = service.CreatePollingTask(Interval, ct => Task.FromResult(42));
                Assert.Equal(42, count.GetData().Result);
            });
        }

        [Fact]
        public void GetDataSafeGivesTheDefaultForAppExceptionsAndPollingRetries()
        {
            WithService((game, service) =>
            {
                var calls = 0;
                var updates = 0;
                // The first request fails with an AppException; every later one succeeds with
                // "up".
                var task = service.CreatePollingTask(Interval, ct => ++calls == 1
                    ? Task.FromException<string>(new AppException("down"))
                    : Task.FromResult("up"));
                task.DataUpdated += () => updates++;
                // The AppException is swallowed and the given default comes back.
                Assert.Equal("none", task.GetDataSafe(CancellationToken.None, "none").Result);
                game.Frames(1);
                // The frame's poll retries and succeeds; the failed request raised no DataUpdated,
                // so updates is only 1.
                Assert.Equal(1, updates);
                Assert.Equal("up", task.GetDataSafe(CancellationToken.None, "none").Result);

                var broken = service.CreatePollingTask<string>(Interval, ct => Task.FromException<string>(new InvalidOperationException()));
                // Exceptions other than AppException are not mapped; Wait wraps the
                // InvalidOperationException in an AggregateException.
                var error = Assert.Throws<AggregateException>(() => broken.GetDataSafe(CancellationToken.None, "none").Wait());
                Assert.IsType<InvalidOperationException>(error.InnerException);
            });
        }

        [Fact]
        public void DisposeRemovesATaskOnTheGameThreadAndTheServiceStopsPolling()
        {
            WithService((game, service) =>
            {
                int selfCalls = 0, nextCalls = 0, slowUpdates = 0;
                var self = service.CreatePollingTask(Interval, ct => Task.FromResult(++selfCalls));
                // Disposing from its own DataUpdated handler means self is never polled again, so
                // selfCalls stays at 1.
                self.DataUpdated += () => self.Dispose();
                // A zero interval polls on every frame: 1 call after the first frame and 4 after
                // three more.
                var next = service.CreatePollingTask(TimeSpan.Zero, ct => Task.FromResult(++nextCalls));
                var pending = new TaskCompletionSource<string>();
                var slow = service.CreatePollingTask(Interval, ct => pending.Task);
                slow.DataUpdated += () => slowUpdates++;

                // self disposes itself while the frame still walks the task list.
                game.Frames(1);
                Assert.Equal(1, nextCalls);
                // slow is disposed while its request is still running, so completing pending
                // afterwards raises no DataUpdated.
                slow.Dispose();
                pending.SetResult("late");
                game.Frames(3);
                Assert.Equal(1, selfCalls);
                Assert.Equal(0, slowUpdates);
                Assert.Equal(4, nextCalls);

                // Disposing the service stops polling even for tasks that were not disposed, so
                // nextCalls stays at 4.
                service.Dispose();
                game.Frames(2);
                Assert.Equal(4, nextCalls);
            });
        }
    }
}
