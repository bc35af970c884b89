/*
 * Node of a task graph that runs one step after its parent nodes finish. BuildDependencies turns
 * the names in NodeData into parent references. When Task or TaskWithActions is first read, the
 * step awaits all SimpleParents for ordering only, collects one argument per ResultParent, then
 * runs the factory or the action with those arguments. The started task is cached, so every later
 * read and every child shares one run. AddLogger must be called before the task starts, because
 * each run logs through Log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Monosyne.Ext;
using XLog;

namespace SYDENOR.Common.Utils.TasksGraph
{
    public class TaskNode
    {
        private readonly Func<object[], Task> _taskFactory;
        private readonly Action<object[]> _action;
        /// <summary>
        /// Keeps its default until AddCancellationToken is called, and a default token never
        /// cancels; it is checked on every read of Task and after each parent finishes.
        /// </summary>
        protected CancellationToken CancellationToken;
        private Task _task;
        protected Logger Log;

        public TaskNode(Func<object[], Task> taskFactory, TaskNodeData nodeData)
            : this(nodeData)
        {
            _taskFactory = taskFactory;
        }

        public TaskNode(Action<object[]> action, TaskNodeData nodeData)
            : this(nodeData)
        {
            _action = action;
        }

        protected TaskNode(TaskNodeData nodeData)
        {
            NodeData = nodeData;
        }

        public void AddLogger(Logger log)
        {
            Log = log;   
        }

        public TaskNodeData NodeData { get; private set; }
        public NodeDependency[] ResultParents { get; set; }
        public TaskNode[] SimpleParents { get; set; }

        public void AddCancellationToken(CancellationToken cancellationToken)
        {
            CancellationToken = cancellationToken;
        }

        public virtual Task Task
        {
            get
            {
                CancellationToken.ThrowIfCancellationRequested();
                // Task and TaskWithActions fill the same _task, so after the first read the other
                // form returns that same run and its callbacks are not used.
                return _task ?? (_task = GetTask());
            }
        }

        public virtual Task TaskWithActions(Action<string, long> onStart, Action<string, long> onStop)
        {
            CancellationToken.ThrowIfCancellationRequested();
            return _task ?? (_task = GetTask(onStart, onStop));
        }

        public virtual object Result => null;

        protected async Task<object[]> GetArguments()
        {
            // Stays null when there are no ResultParents, so the factory or action then receives
            // null rather than an empty array.
            object[] arguments = null;

            if (SimpleParents != null)
            {
                var dependenciesTasksArray = SimpleParents.Select(async p =>
                {
                    // Parents are awaited through Task, not TaskWithActions, so a parent first
                    // started from here reports no timing.
                    await p.Task;
                    CancellationToken.ThrowIfCancellationRequested();
                }).ToArray();

                // Waiting for all dependencies before starting task.
                await Task.WhenAll(dependenciesTasksArray);
            }

            if (ResultParents != null)
            {
                var dependenciesTasksArray = ResultParents.Select(async dependency =>
                {
                    object result;
                    // Without a handler the parent's Result is used, which is null for a plain
                    // TaskNode; a handler receives the parent's task itself and produces the
                    // argument from it.
                    if (dependency.HandleResult == null)
                    {
                        await dependency.Node.Task;
                        result = dependency.Node.Result;
                    }
                    else
                    {
                        result = await dependency.HandleResult(dependency.Node.Task);
                    }

                    CancellationToken.ThrowIfCancellationRequested();
                    return result;
                }).ToArray();

                // Waiting for all dependencies before starting task.
                arguments = await Task.WhenAll(dependenciesTasksArray);
            }

            return arguments;
        }

        private async Task GetTask(Action<string, long> onStart, Action<string, long> onStop)
        {
            var arguments = await GetArguments();
            // The duration passed to onStop is the difference between two readings taken around
            // the step, so it excludes the wait for arguments.
            long startTime = DateTime.Now.ToUnixTimeTotalMilliseconds();
            onStart(NodeData.Name, startTime);
            Log.Info($"Starting task \"{NodeData.Name}\"...");
            // The public constructors set only one of _taskFactory and _action; the factory wins
            // if present.
            if (_taskFactory != null)
                await _taskFactory(arguments);
            else
                _action(arguments);
            Log.Info($"Task \"{NodeData.Name}\" completed.");
            onStop(NodeData.Name, DateTime.Now.ToUnixTimeTotalMilliseconds() - startTime);
        }

        private async Task GetTask()
        {
            var arguments = await GetArguments();
            Log.Info($"Starting task \"{NodeData.Name}\"...");
            if (_taskFactory != null)
                await _taskFactory(arguments);
            else
                _action(arguments);
            Log.Info($"Task \"{NodeData.Name}\" completed.");
        }

        public void BuildDependencies(IReadOnlyDictionary<string, TaskNode> parentNodes)
        {
            // A name missing from parentNodes throws from the dictionary indexer; a null name list
            // leaves the matching array null, which GetArguments treats as no dependencies.
            ResultParents = FillDependencies(NodeData.ResultParents, parentNodes);
            SimpleParents = FillDependencies(NodeData.SimpleParents, parentNodes);
        }

        private static TaskNode[] FillDependencies(IList<string> dependencyIdentities, IReadOnlyDictionary<string, TaskNode> parents)
        {
            TaskNode[] dependenciesArray = null;

            if (dependencyIdentities != null)
            {
                dependenciesArray = new TaskNode[dependencyIdentities.Count];
                for (int i = 0; i < dependencyIdentities.Count; i++)
                {
                    dependenciesArray[i] = parents[dependencyIdentities[i]];
                }
            }

            return dependenciesArray;
        }

        private static NodeDependency[] FillDependencies(IList<DependencyIdentity> dependencyIdentities, IReadOnlyDictionary<string, TaskNode> parents)
        {
            NodeDependency[] dependenciesArray = null;

            if (dependencyIdentities != null)
            {
                dependenciesArray = new NodeDependency[dependencyIdentities.Count];
                for (int i = 0; i < dependencyIdentities.Count; i++)
                {
                    var dependencyIdentity = dependencyIdentities[i];
                    dependenciesArray[i] = new NodeDependency(parents[dependencyIdentity.Identity], dependencyIdentity.HandleResult);
                }
            }

            return dependenciesArray;
        }

    }
}
