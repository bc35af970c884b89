/*
 * Resolved form of a DependencyIdentity: the parent TaskNode itself plus an optional handler; when
 * the handler is null, GetArguments passes the parent's Result instead.
 */
using System;
using System.Threading.Tasks;
namespace SYDENOR.Common.Utils.TasksGraph
{
    public struct NodeDependency
    {
        public NodeDependency(TaskNode node, Func<Task, Task<object>> handleResult)
            : this()
        {
            Node = node;
            HandleResult = handleResult;
        }

        public TaskNode Node { get; private set; }
        public Func<Task, Task<object>> HandleResult { get; private set; }
    }
}
