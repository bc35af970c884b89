/*
 * Tests check how execution strategies turn a failing task into a fallback value or a follow-up
 * action, and how several strategies combine. Steps built with
 * Exec.AsyncBlock(...).With(...).Build() and with Exec.CreateStrategy(...).Run(...) come from one
 * shared BasicExecutionStrategies instance. The assertions show that later steps wrap earlier
 * ones, so an exception an inner step rejects reaches the outer step. An exception that no step
 * accepts is rethrown unchanged. A shared list records each follow-up action, which proves actions
 * run only for the exceptions they accept.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Core;
using SYDENOR.Common.Utils;

namespace SYDENOR.Common.Tests
{
    public class ExecTests
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so every test gets its own strategy
        /// object.
        /// </summary>
        private readonly BasicExecutionStrategies _s = new BasicExecutionStrategies();

        /// <summary>
        /// Returns a task that has already faulted, so the exception appears only when the task is
        /// awaited and not when the lambda is called.
        /// </summary>
        private static Task<int> Throw(Exception e) => Task.FromException<int>(e);

        /// <summary>
        /// Awaits the task, requires it to fault with any exception type, and returns that
        /// exception so callers can check its identity or type.
        /// </summary>
        private static Task<Exception> Error(Task task) => Assert.ThrowsAnyAsync<Exception>(() => task);

        [Fact]
        public async Task AsyncBlockAndStrategyRecoverWithTheirSteps()
        {
            // The block yields -1 instead of throwing because AppException counts as recoverable
            // here.
            var block = Exec.AsyncBlock(() => Throw(new AppException("down")))
                .With(f => _s.ReturnOnRecoverableException(f, -1))
                .Build();
            Assert.Equal(-1, await block);

            // The first step accepts only the message "soft". An InvalidOperationException passes
            // through it to the second step, which returns -2. A task that succeeds keeps its own
            // value, 7.
            var strategy = Exec.CreateStrategy<int>(
                f => _s.ReturnOnException(f, 0, e => e.Message == "soft"),
                f => _s.IgnoreException<InvalidOperationException, int>(f, -2));
            Assert.Equal(0, await strategy.Run(() => Throw(new AppException("soft"))));
            Assert.Equal(-2, await strategy.Run(() => Throw(new InvalidOperationException())));
            Assert.Equal(7, await strategy.Run(() => Task.FromResult(7)));
        }

        [Fact]
        public async Task LaterStepsWrapEarlierOnesAndRejectedExceptionsAreRethrown()
        {
            var hard = new AppException("hard");
            // Step 2 wraps step 1. For "soft", step 1 returns 1 before step 2 sees the exception.
            // For "hard", step 1's filter rejects it and the unfiltered step 2 returns 2.
            var strategy = Exec.CreateStrategy<int>(
                f => _s.ReturnOnException(f, 1, e => e.Message == "soft"),
                f => _s.ReturnOnException<int>(f, 2));
            Assert.Equal(1, await strategy.Run(() => Throw(new AppException("soft"))));
            Assert.Equal(2, await strategy.Run(() => Throw(hard)));
            // Chained With calls stack in the same order as the CreateStrategy arguments, so
            // "soft" again yields 1.
            Assert.Equal(1, await Exec.AsyncBlock(() => Throw(new AppException("soft")))
                .With(f => _s.ReturnOnException(f, 1, e => e.Message == "soft"))
                .With(f => _s.ReturnOnException<int>(f, 2)).Build());
            var other = new InvalidOperationException();
            // InvalidOperationException is not treated as recoverable, and Assert.Same shows the
            // same instance is rethrown without being wrapped.
            Assert.Same(other, await Error(_s.ReturnOnRecoverableException(() => Throw(other), 1)));

            // A filter that returns false rejects even an exception of the matching type. Without
            // a filter, the next line swallows the exception and the await completes.
            Assert.Same(other, await Error(_s.IgnoreException<InvalidOperationException>(() => Task.FromException(other), e => false)));
            await _s.IgnoreException<InvalidOperationException>(() => Task.FromException(other));
            // A type mismatch passes the AppException through, and the fallback 3 is never used.
            Assert.IsType<AppException>(await Error(_s.IgnoreException<InvalidOperationException, int>(() => Throw(hard), 3)));
        }

        [Fact]
        public async Task FollowUpActionsRunOnlyForTheExceptionsTheyAccept()
        {
            // Records the order of follow-up calls so the test can compare the full sequence at
            // the end.
            var steps = new List<string>();
            Func<Task> recover = () =>
            {
                steps.Add("recovered");
                return Task.CompletedTask;
            };
            // A recoverable AppException triggers the plain action once, and the run completes
            // with no value.
            await Exec.CreateStrategy(f => _s.ExecuteOnRecoverableException(f, () => steps.Add("action")))
                .Run(() => Task.FromException(new AppException()));
            // The async recovery runs, and then the fallback 4 is returned.
            Assert.Equal(4, await _s.ExecuteOnRecoverableException(() => Throw(new AppException()), recover, 4));
            await Exec.AsyncBlock(() => Task.FromException(new TimeoutException()))
                .With(f => _s.ExecuteOnException<TimeoutException>(f, recover, e => true))
                .Build();
            // A null filter accepts the exception the same way an omitted one does: the recovery
            // runs and 5 is returned.
            Assert.Equal(5, await _s.ExecuteOnException<TimeoutException, int>(() => Throw(new TimeoutException()), recover, null, 5));
            // The list holds one plain action, then one recovery each from the calls at 65, 66 and
            // 69.
            Assert.Equal(new[] { "action", "recovered", "recovered", "recovered" }, steps);

            // Three rejections follow: a false filter, the wrong exception type, and a
            // TimeoutException that is not recoverable. None of them runs recover, so the count
            // stays at 4.
            Assert.IsType<TimeoutException>(await Error(_s.ExecuteOnException<TimeoutException>(() => Task.FromException(new TimeoutException()), recover, e => false)));
            Assert.IsType<AppException>(await Error(_s.ExecuteOnException<TimeoutException, int>(() => Throw(new AppException()), recover)));
            Assert.IsType<TimeoutException>(await Error(_s.ExecuteOnRecoverableException(() => Throw(new TimeoutException()), recover)));
            Assert.Equal(4, steps.Count);
        }
    }
}
