/*
 * Builder stage holding one result parent: a generic DependsOn adds a second result parent and
 * moves to the two-dependence stage, DependsOn(string) adds a parent in place, and Result ends the
 * chain with a TaskNode whose delegate gets the parent's value cast to TDependence1.
 */
using System;
using System.Threading.Tasks;

namespace SYDENOR.Common.Utils.TasksGraph
{
	public struct TaskNodeBuilder<TDependence1>
	{
		readonly TaskNodeData _nodeData;

		public TaskNodeBuilder(TaskNodeData nodeData)
		{
			_nodeData = nodeData;
		}

		public TaskNodeBuilder<TDependence1> Identity(string identity)
		{
			_nodeData.Identity = identity;
			return this;
		}

		public TaskNodeBuilder<TDependence1, TDependence2> DependsOn<TDependence2>(string identity = null)
		{
			// With no identity the parent is found by the type's full name, e.g.
			// DependsOn<Config>() matches a node whose Result returned Config without an explicit
			// Identity.
			_nodeData.AddResultParent(identity ?? typeof(TDependence2).FullName);
			return new TaskNodeBuilder<TDependence1, TDependence2>(_nodeData);
		}

		public TaskNodeBuilder<TDependence1> DependsOn(string identity)
		{
			_nodeData.AddSimpleParent(identity);
			return this;
		}


		public TaskNodeBuilder<TDependence1, TDependence2> DependsOn<TDependence2>(Func<Task<TDependence2>, Task<TDependence2>> resultHandling)
		{
			// The wrapper casts the parent's Task to Task<TDependence2> and boxes the handler's
			// awaited value as object; the parent is always keyed by the type's full name, so this
			// overload can't target a custom identity.
			var handling = new Func<Task, Task<object>>(async parentTask =>
			{
				return await resultHandling((Task<TDependence2>)parentTask);
			});

			_nodeData.AddResultParent(new DependencyIdentity(typeof(TDependence2).FullName, handling));
			return new TaskNodeBuilder<TDependence1, TDependence2>(_nodeData);
		}

		public void Result<TResult>(Func<TDependence1, Task<TResult>> resultTask)
		{
			if (_nodeData.Identity == null)
			{
				_nodeData.Identity = typeof(TResult).FullName;
			}

			AddResult(new TaskNode<TResult>(
				objects => resultTask((TDependence1)objects[0]),
				_nodeData));
		}

		public void Result<TResult>(Func<TDependence1, TResult> result)
		{
			if (_nodeData.Identity == null)
			{
				_nodeData.Identity = typeof(TResult).FullName;
			}

			AddResult(new TaskNode<TResult>(
				objects => result((TDependence1)objects[0]),
				_nodeData));
		}

		public void Result(Func<TDependence1, Task> task)
		{
			AddResult(new TaskNode(
				objects => task((TDependence1)objects[0]),
				_nodeData));
		}

		public void Result(Action<TDependence1> action)
		{
			AddResult(new TaskNode(objects =>
			{
				action((TDependence1)objects[0]);
			}, _nodeData));
		}

		void AddResult(TaskNode node)
		{
			_nodeData.GraphBuilder.Add(node);
		}
	}
}
