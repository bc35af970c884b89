using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Core;
using SYDENOR.Common.Utils;

namespace SYDENOR.Common.Tests
{
    public class ExecTests
    {
        private readonly BasicExecutionStrategies _s = new BasicExecutionStrategies();

        private static Task<int> Throw(Exception e) => Task.FromException<int>(e);

        private static Exception Error(Task task) => Assert.Throws<AggregateException>(() => task.Wait()).InnerException;

        [Fact]
        public void AsyncBlockAndStrategyRecoverWithTheirSteps()
        {
            var block = Exec.AsyncBlock(() => Throw(new AppException("down")))
                .With(f => _s.ReturnOnRecoverableException(f, -1))
                .Build();
            Assert.Equal(-1, block.Result);

            var strategy = Exec.CreateStrategy<int>(
                f => _s.ReturnOnException(f, 0, e => e.Message == "soft"),
                f => _s.IgnoreException<InvalidOperationException, int>(f, -2));
            Assert.Equal(0, strategy.Run(() => Throw(new AppException("soft"))).Result);
            Assert.Equal(-2, strategy.Run(() => Throw(new InvalidOperationException())).Result);
            Assert.Equal(7, strategy.Run(() => Task.FromResult(7)).Result);
        }

        [Fact]
        public void LaterStepsWrapEarlierOnesAndRejectedExceptionsAreRethrown()
        {
            var hard = new AppException("hard");
            var strategy = Exec.CreateStrategy<int>(
                f => _s.ReturnOnException(f, 1, e => e.Message == "soft"),
                f => _s.ReturnOnException<int>(f, 2));
            Assert.Equal(1, strategy.Run(() => Throw(new AppException("soft"))).Result);
            Assert.Equal(2, strategy.Run(() => Throw(hard)).Result);
            Assert.Equal(1, Exec.AsyncBlock(() => Throw(new AppException("soft")))
                .With(f => _s.ReturnOnException(f, 1, e => e.Message == "soft"))
                .With(f => _s.ReturnOnException<int>(f, 2)).Build().Result);
            Assert.Same(hard, Error(_s.ReturnOnException(() => Throw(hard), 1, e => false)));
            var other = new InvalidOperationException();
            Assert.Same(other, Error(_s.ReturnOnRecoverableException(() => Throw(other), 1)));
            Assert.Same(other, Error(Exec.AsyncBlock(() => Throw(other)).With(f => _s.ReturnOnException(f, 1)).Build()));

            Assert.Same(other, Error(_s.IgnoreException<InvalidOperationException>(() => Task.FromException(other), e => false)));
            _s.IgnoreException<InvalidOperationException>(() => Task.FromException(other)).Wait();
            Assert.IsType<AppException>(Error(_s.IgnoreException<InvalidOperationException, int>(() => Throw(hard), 3)));
        }

        [Fact]
        public void FollowUpActionsRunOnlyForTheExceptionsTheyAccept()
        {
            var steps = new List<string>();
            Func<Task> recover = () =>
            {
                steps.Add("recovered");
                return Task.CompletedTask;
            };
            Exec.CreateStrategy(f => _s.ExecuteOnRecoverableException(f, () => steps.Add("action")))
                .Run(() => Task.FromException(new AppException())).Wait();
            Assert.Equal(4, _s.ExecuteOnRecoverableException(() => Throw(new AppException()), recover, 4).Result);
            Exec.AsyncBlock(() => Task.FromException(new TimeoutException()))
                .With(f => _s.ExecuteOnException<TimeoutException>(f, recover, e => true))
                .Build().Wait();
            Assert.Equal(5, _s.ExecuteOnException<TimeoutException, int>(() => Throw(new TimeoutException()), recover, null, 5).Result);
            Assert.Equal(new[] { "action", "recovered", "recovered", "recovered" }, steps);

            Assert.IsType<TimeoutException>(Error(_s.ExecuteOnException<TimeoutException>(() => Task.FromException(new TimeoutException()), recover, e => false)));
            Assert.IsType<AppException>(Error(_s.ExecuteOnException<TimeoutException, int>(() => Throw(new AppException()), recover)));
            Assert.IsType<TimeoutException>(Error(_s.ExecuteOnRecoverableException(() => Throw(new TimeoutException()), recover)));
            Assert.Equal(4, steps.Count);
        }
    }
}
