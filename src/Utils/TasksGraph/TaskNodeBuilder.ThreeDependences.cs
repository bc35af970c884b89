/*
 * Builder stage holding three result parents; it can add a fourth, add a parent in place through
 * DependsOn(string), or finish with a Result delegate over the three parent values, which it wraps
 * in a TaskNode and adds to the graph builder.
 */
using System;
using System.Threading.Tasks;

namespace SYDENOR.Common.Utils.TasksGraph
{
	public struct TaskNodeBuilder<TDependence1, TDependence2, TDependence3>
	{
		readonly TaskNodeData _nodeData;

		public TaskNodeBuilder(TaskNodeData nodeData)
		{
			_nodeData = nodeData;
		}

		public TaskNodeBuilder<TDependence1, TDependence2, TDependence3> Identity(string identity)
		{
			_nodeData.Identity = identity;
			return this;
		}

		/// <summary>
		/// The four-dependence stage has no DependsOn, so a chain grown one generic DependsOn at a
		/// time stops at four result parents.
		/// </summary>
		public TaskNodeBuilder<TDependence1, TDependence2, TDependence3, TDependence4> DependsOn<TDependence4>(string identity = null)
		{
			_nodeData.AddResultParent(identity ?? typeof(TDependence4).FullName);
			return new TaskNodeBuilder<TDependence1, TDependence2, TDependence3, TDependence4>(_nodeData);
		}

		/// <summary>
		/// Registers a parent by identity without adding a type parameter, so the Result delegate
		/// gets no argument for it and the builder keeps its arity.
		/// </summary>
		public TaskNodeBuilder<TDependence1, TDependence2, TDependence3> DependsOn(string identity)
		{
			_nodeData.AddSimpleParent(identity);
			return this;
		}


		public TaskNodeBuilder<TDependence1, TDependence2, TDependence3, TDependence4> DependsOn<TDependence4>(Func<Task<TDependence4>, Task<TDependence4>> resultHandling)
		{
			var handling = new Func<Task, Task<object>>(async parentTask =>
			{
				return await resultHandling((Task<TDependence4>)parentTask);
			});

			_nodeData.AddResultParent(new DependencyIdentity(typeof(TDependence4).FullName, handling));
			return new TaskNodeBuilder<TDependence1, TDependence2, TDependence3, TDependence4>(_nodeData);
		}

		public void Result<TResult>(Func<TDependence1, TDependence2, TDependence3, Task<TResult>> resultTask)
		{
			// The default identity lands on the shared TaskNodeData, so two nodes returning the
			// same type without Identity get the same key, and Build's dictionary throws on
			// duplicate keys.
			if (_nodeData.Identity == null)
			{
				_nodeData.Identity = typeof(TResult).FullName;
			}

			AddResult(new TaskNode<TResult>(
				objects => resultTask((TDependence1)objects[0], (TDependence2)objects[1], (TDependence3)objects[2]),
				_nodeData));
		}

		public void Result<TResult>(Func<TDependence1, TDependence2, TDependence3, TResult> result)
		{
			if (_nodeData.Identity == null)
			{
				_nodeData.Identity = typeof(TResult).FullName;
			}

			AddResult(new TaskNode<TResult>(
				objects => result((TDependence1)objects[0], (TDependence2)objects[1], (TDependence3)objects[2]),
				_nodeData));
		}

		public void Result(Func<TDependence1, TDependence2, TDependence3, Task> task)
		{
			AddResult(new TaskNode(
				objects => task((TDependence1)objects[0], (TDependence2)objects[1], (TDependence3)objects[2]),
				_nodeData));
		}

		public void Result(Action<TDependence1, TDependence2, TDependence3> action)
		{
			AddResult(new TaskNode(objects =>
			{
				action((TDependence1)objects[0], (TDependence2)objects[1], (TDependence3)objects[2]);
			}, _nodeData));
		}

		void AddResult(TaskNode node)
		{
			_nodeData.GraphBuilder.Add(node);
		}
	}
}
