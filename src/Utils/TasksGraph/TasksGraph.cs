/*
 * Holds the built nodes, awaits every node's Task together, with or without start and stop
 * callbacks, and gathers the faults of all failed nodes into one AggregateException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SYDENOR.Common.Utils.TasksGraph
{
	public class TasksGraph
	{
		public TasksGraph(IReadOnlyList<TaskNode> nodes)
		{
			Nodes = nodes;
		}

		public IReadOnlyList<TaskNode> Nodes { get; private set; }

		public async Task RunAllTasks()
		{
			var tasks = Nodes.Select(n => n.Task)
				.ToList();
			await Task.WhenAll(tasks);
		}

		public async Task RunAllTasksWithActions(Action<string, long> onStart, Action<string, long> onStop)
		{
			var tasks = Nodes.Select(n => n.TaskWithActions(onStart, onStop))
				.ToList();
			await Task.WhenAll(tasks);
		}

		/// <summary>
		/// Awaiting WhenAll rethrows only one exception, so this collects inner exceptions from
		/// every faulted node; a node whose Task getter throws adds that exception instead, and no
		/// faults yield an empty AggregateException.
		/// </summary>
		public virtual AggregateException GetAggregateException()
		{
			var exceptions = new List<Exception>();

			foreach (var node in Nodes)
				try
				{
					var task = node.Task;
					if (task.IsFaulted)
					{
						exceptions.AddRange(task.Exception.InnerExceptions);
					}
				}
				catch (Exception ex)
				{
					exceptions.Add(ex);
				}

			return new AggregateException(exceptions);
		}
	}
}
