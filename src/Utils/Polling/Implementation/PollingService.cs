/*
 * Runs periodic polls of async functions from the game's frame pulse. PollingService hands out
 * PollingTask objects and keeps them in a list. On each frame it subtracts the frame time from
 * each task's Elapsed countdown, calls Poll once the countdown drops below zero, and rearms it
 * with Interval. A PollingTask keeps at most one request in _currentTask, caches the last
 * successful value in _data and marks success through LastUpdateTime. GetData reads that cache, or
 * joins or starts a request, while Poll refreshes the cache and raises DataUpdated; disposing a
 * task cancels its token and has the service drop it from the list.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Monosyne;

namespace SYDENOR.Common.Utils.Polling.Implementation
{
    public class PollingService : IPollingService, IDisposable
    {
        private readonly List<IPollingTaskImpl> _tasksList = new List<IPollingTaskImpl>();
        private readonly Game _game;
        private readonly IThreadEnvironment _gameThreadEnvironment;

        public PollingService(Game game)
        {
            _game = game;
            _game.FramePulse.FramePulsate += OnUpdate;
            _gameThreadEnvironment = game.Platform.GameThreadEnvironment;
        }

        public IPollingTask<T> CreatePollingTask<T>(TimeSpan pollInterval, Func<CancellationToken, Task<T>> pollingFunction)
        {
            var task = new PollingTask<T>(pollInterval, pollingFunction);
            _tasksList.Add(task);
            // Removal is queued through the game thread environment's MarshalAsync instead of
            // changing the list directly when Dispose runs.
            task.Disposing += () => _gameThreadEnvironment.MarshalAsync(() => { _tasksList.Remove(task); });

            return task;
        }

        private void OnUpdate(float frameTime)
        {
            // Iterates a snapshot, so tasks added or removed while polls or handlers run do not
            // disturb this loop.
            foreach (var task in _tasksList.ToArray())
            {
                // frameTime is taken as milliseconds. Elapsed starts at zero, so a new task polls
                // on its first frame; with a 1 s Interval and 16 ms frames it polls again once 63
                // frames have pushed the countdown below zero.
                task.Elapsed = new TimeSpan(task.Elapsed.Ticks - (long)(frameTime * TimeSpan.TicksPerMillisecond));
                if (task.Elapsed.Ticks < 0)
                {
                    task.Poll();
                    // Rearmed even when Poll returns early because a request is still running.
                    task.Elapsed = task.Interval;
                }
            }
        }

        public void Dispose()
        {
            _game.FramePulse.FramePulsate -= OnUpdate;
        }
    }

    class PollingTask<T> : IPollingTask<T>, IPollingTaskImpl
    {
        private readonly Func<CancellationToken, Task<T>> _pollingFunction;
        private T _data;
        private Task<T> _currentTask;
        private readonly CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// Only Core.AppException is turned into defaultVal; cancellation and any other exception
        /// still reach the caller.
        /// </summary>
        public async Task<T> GetDataSafe(CancellationToken cancellationToken, T defaultVal)
        {
            try
            {
                return await GetData(cancellationToken);
            }
            catch (Core.AppException)
            {
                return defaultVal;
            }
        }

        /// <summary>
        /// Once a request has given data, it is returned without a new request; otherwise callers
        /// share the running request or start one.
        /// </summary>
        public Task<T> GetData(CancellationToken cancellationToken)
        {
            // LastUpdateTime keeps its default until a request completes, so after any success
            // this returns the cached _data, which only Poll or a later request replaces. The
            // token is used only when a new request is started here.
            return LastUpdateTime != default(DateTime) ? 
                Task.FromResult(_data) : 
                (_currentTask ?? PollImpl(cancellationToken));
        }

        public DateTime LastUpdateTime { get; private set; }
        public event Action DataUpdated;

        public PollingTask(TimeSpan pollInterval, Func<CancellationToken, Task<T>> pollingFunction)
        {
            Interval = pollInterval;
            _pollingFunction = pollingFunction;
            _cancellationTokenSource = new CancellationTokenSource();
        }

        public event Action Disposing;

        public void Dispose()
        {
            _cancellationTokenSource.Cancel();
            _cancellationTokenSource.Dispose();
            Disposing();
        }

        public TimeSpan Interval { get; set; }
        public TimeSpan Elapsed { get; set; }
        
        private async Task<T> PollImpl(CancellationToken cancellationToken)
        {
            // _currentTask holds the raw request so concurrent GetData calls share it; when Poll
            // calls this, Poll overwrites _currentTask with this method's task right after it
            // returns.
            var request = _currentTask = _pollingFunction(cancellationToken);
            try
            {
                _data = await request;
            }
            finally
            {
                // A request started by GetData must not keep later polls skipping.
                if (_currentTask == request)
                    _currentTask = null;
            }
            // Reached only on success; a failed request leaves _data and LastUpdateTime unchanged
            // and its exception goes to whoever awaits it.
            LastUpdateTime = DateTime.UtcNow;
            return _data;
        }

        public async void Poll()
        {
            // At most one request runs per task; a frame that finds one in flight skips this poll.
            if (_currentTask != null)
                return;

            try
            {
                var token = _cancellationTokenSource.Token;
                _currentTask = PollImpl(token);
                await _currentTask;
                // Once Dispose has cancelled the token, a request that still completes does not
                // raise DataUpdated; the exception thrown here lands in the empty catch along with
                // all other failures.
                token.ThrowIfCancellationRequested();

                if (DataUpdated != null)
                    DataUpdated();
            }
            catch (Exception)
            { }
            finally
            {
                _currentTask = null;
            }
        }
    }
}
