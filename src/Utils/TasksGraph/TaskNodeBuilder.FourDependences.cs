/*
 * Builder stage that the three-dependence builder's DependsOn returns; it offers no DependsOn of
 * its own, and each Result turns a four-argument delegate into a TaskNode added to the graph
 * builder.
 */
using System;
using System.Threading.Tasks;

namespace SYDENOR.Common.Utils.TasksGraph
{
	public struct TaskNodeBuilder<TDependence1, TDependence2, TDependence3, TDependence4>
	{
		/// <summary>
		/// TaskNodeData is a class, so this readonly field still lets Identity change, and every
		/// struct copy returned by Identity shares the same data.
		/// </summary>
		readonly TaskNodeData _nodeData;

		public TaskNodeBuilder(TaskNodeData nodeData)
		{
			_nodeData = nodeData;
		}

		public TaskNodeBuilder<TDependence1, TDependence2, TDependence3, TDependence4> Identity(string identity)
		{
			_nodeData.Identity = identity;
			return this;
		}

		public void Result<TResult>(Func<TDependence1, TDependence2, TDependence3, TDependence4, Task<TResult>> resultTask)
		{
			// Without an explicit Identity the node is keyed by its result type's full name, which
			// a bare DependsOn<TResult>() on another node looks up.
			if (_nodeData.Identity == null)
			{
				_nodeData.Identity = typeof(TResult).FullName;
			}

			AddResult(new TaskNode<TResult>(
				objects => resultTask((TDependence1)objects[0], (TDependence2)objects[1], (TDependence3)objects[2], (TDependence4)objects[3]),
				_nodeData));
		}

		public void Result<TResult>(Func<TDependence1, TDependence2, TDependence3, TDependence4, TResult> result)
		{
			if (_nodeData.Identity == null)
			{
				_nodeData.Identity = typeof(TResult).FullName;
			}

			AddResult(new TaskNode<TResult>(
				objects => result((TDependence1)objects[0], (TDependence2)objects[1], (TDependence3)objects[2], (TDependence4)objects[3]),
				_nodeData));
		}

		public void Result(Func<TDependence1, TDependence2, TDependence3, TDependence4, Task> task)
		{
			AddResult(new TaskNode(
				objects => task((TDependence1)objects[0], (TDependence2)objects[1], (TDependence3)objects[2], (TDependence4)objects[3]),
				_nodeData));
		}

		public void Result(Action<TDependence1, TDependence2, TDependence3, TDependence4> action)
		{
			AddResult(new TaskNode(objects =>
			{
				action((TDependence1)objects[0], (TDependence2)objects[1], (TDependence3)objects[2], (TDependence4)objects[3]);
			}, _nodeData));
		}

		void AddResult(TaskNode node)
		{
			_nodeData.GraphBuilder.Add(node);
		}
	}
}
