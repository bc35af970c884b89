/*
 * Builder stage holding two result parents; generic DependsOn adds a third and moves to the
 * three-dependence stage, DependsOn(string) adds a parent in place, and Result wraps a
 * two-argument delegate in a TaskNode added to the graph builder.
 */
using System;
using System.Threading.Tasks;

namespace SYDENOR.Common.Utils.TasksGraph
{
	public struct TaskNodeBuilder<TDependence1, TDependence2>
	{
		readonly TaskNodeData _nodeData;

		public TaskNodeBuilder(TaskNodeData nodeData)
		{
			_nodeData = nodeData;
		}

		public TaskNodeBuilder<TDependence1, TDependence2> Identity(string identity)
		{
			_nodeData.Identity = identity;
			return this;
		}

		public TaskNodeBuilder<TDependence1, TDependence2, TDependence3> DependsOn<TDependence3>(string identity = null)
		{
			// An explicit identity replaces the type-name key, which allows two parents of the
			// same type, e.g. DependsOn<string>("name") after DependsOn<string>("title").
			_nodeData.AddResultParent(identity ?? typeof(TDependence3).FullName);
			return new TaskNodeBuilder<TDependence1, TDependence2, TDependence3>(_nodeData);
		}

		public TaskNodeBuilder<TDependence1, TDependence2> DependsOn(string identity)
		{
			_nodeData.AddSimpleParent(identity);
			return this;
		}


		public TaskNodeBuilder<TDependence1, TDependence2, TDependence3> DependsOn<TDependence3>(Func<Task<TDependence3>, Task<TDependence3>> resultHandling)
		{
			// Only the Task's type is checked when the wrapper runs: if the parent under this key
			// produces a different Task type, the cast throws InvalidCastException.
			var handling = new Func<Task, Task<object>>(async parentTask =>
			{
				return await resultHandling((Task<TDependence3>)parentTask);
			});

			_nodeData.AddResultParent(new DependencyIdentity(typeof(TDependence3).FullName, handling));
			return new TaskNodeBuilder<TDependence1, TDependence2, TDependence3>(_nodeData);
		}

		public void Result<TResult>(Func<TDependence1, TDependence2, Task<TResult>> resultTask)
		{
			if (_nodeData.Identity == null)
			{
				_nodeData.Identity = typeof(TResult).FullName;
			}

			AddResult(new TaskNode<TResult>(
				objects => resultTask((TDependence1)objects[0], (TDependence2)objects[1]),
				_nodeData));
		}

		public void Result<TResult>(Func<TDependence1, TDependence2, TResult> result)
		{
			if (_nodeData.Identity == null)
			{
				_nodeData.Identity = typeof(TResult).FullName;
			}

			AddResult(new TaskNode<TResult>(
				objects => result((TDependence1)objects[0], (TDependence2)objects[1]),
				_nodeData));
		}

		/// <summary>
		/// Task and Action results set no default Identity, so other nodes can reach this node only
		/// through a name given with Identity.
		/// </summary>
		public void Result(Func<TDependence1, TDependence2, Task> task)
		{
			AddResult(new TaskNode(
				objects => task((TDependence1)objects[0], (TDependence2)objects[1]),
				_nodeData));
		}

		public void Result(Action<TDependence1, TDependence2> action)
		{
			AddResult(new TaskNode(objects =>
			{
				action((TDependence1)objects[0], (TDependence2)objects[1]);
			}, _nodeData));
		}

		void AddResult(TaskNode node)
		{
			_nodeData.GraphBuilder.Add(node);
		}
	}
}
