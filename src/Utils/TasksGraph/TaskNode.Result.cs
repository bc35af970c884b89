/*
 * Typed graph node whose task yields a TResult that children read through Result. It reuses
 * GetArguments and the lazy, cached start of the base node but keeps its own _task. Task is
 * redirected to ResultTask, so parents awaited from the base class also run through GetResult.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Monosyne.Ext;
using XLog;

namespace SYDENOR.Common.Utils.TasksGraph
{
    public class TaskNode<TResult> : TaskNode
    {
        private readonly Func<object[], Task<TResult>> _taskFactory;
        private Task<TResult> _task;

        public TaskNode(Func<object[], Task<TResult>> taskFactory, TaskNodeData nodeData)
            : base(nodeData)
        {
            _taskFactory = taskFactory;
        }

        public TaskNode(Func<object[], TResult> result, TaskNodeData nodeData)
            : this(objects => Task.FromResult(result(objects)), nodeData)
        {
        }

        public override Task Task => ResultTask;

        public override Task TaskWithActions(Action<string, long> onStart, Action<string, long> onStop)
        {
            CancellationToken.ThrowIfCancellationRequested();
            // Shares _task with ResultTask, so whichever is read first decides whether onStart and
            // onStop are called.
            return _task ?? (_task = GetTask(onStart, onStop));
        }

        private async Task<TResult> GetTask(Action<string, long> onStart, Action<string, long> onStop)
        {
            var arguments = await GetArguments();
            long startTime = DateTime.Now.ToUnixTimeTotalMilliseconds();
            onStart(NodeData.Name, startTime);
            Log.Info($"Starting task \"{NodeData.Name}\"...");
            var result = await _taskFactory(arguments);
            Log.Info($"Task \"{NodeData.Name}\" completed.");
            onStop(NodeData.Name, DateTime.Now.ToUnixTimeTotalMilliseconds() - startTime);
            return result;
        }

        private async Task<TResult> GetResult()
        {
            var arguments = await GetArguments();
            Log.Info($"Starting task \"{NodeData.Name}\"...");
            var result = await _taskFactory(arguments);
            Log.Info($"Task \"{NodeData.Name}\" completed.");
            return result;
        }

        public Task<TResult> ResultTask
        {
            get
            {
                CancellationToken.ThrowIfCancellationRequested();
                return _task ?? (_task = GetResult());
            }
        }

        /// <summary>
        /// Blocks until the task finishes; a faulted task throws here, wrapped in an
        /// AggregateException.
        /// </summary>
        public override object Result => ResultTask.Result;
    }
}
