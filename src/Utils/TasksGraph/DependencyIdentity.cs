/*
 * Names a parent node by its string key, with an optional handler that turns the parent's task
 * into an argument; BuildDependencies resolves it into a NodeDependency.
 */
using System;
using System.Threading.Tasks;
namespace SYDENOR.Common.Utils.TasksGraph
{
    public struct DependencyIdentity
    {
        public DependencyIdentity(string identity)
            : this(identity, null)
        {
        }

        public DependencyIdentity(string identity, Func<Task, Task<object>> handleResult)
            : this()
        {
            Identity = identity;
            HandleResult = handleResult;
        }

        public string Identity { get; private set; }
        public Func<Task, Task<object>> HandleResult { get; private set; }
    }
}
