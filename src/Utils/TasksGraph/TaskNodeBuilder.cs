/*
 * Entry stage of the fluent node builder that TasksGraphBuilder.Node returns: Identity names the
 * node, With and the DependsOn overloads add parents and step to builders with more type
 * parameters, and Result ends the chain by wrapping the delegate in a TaskNode and adding it to
 * the graph builder. Every stage shares one TaskNodeData, and the delegates built here never read
 * the objects array because the node has no result parents yet.
 */
using System;
using System.Threading.Tasks;

namespace SYDENOR.Common.Utils.TasksGraph
{
	public struct TaskNodeBuilder
	{
		readonly TaskNodeData _nodeData;

		public TaskNodeBuilder(TaskNodeData nodeData)
		{
			_nodeData = nodeData;
		}

		public TaskNodeBuilder Identity(string identity)
		{
			_nodeData.Identity = identity;
			return this;
		}

		public TaskNodeBuilder<TResult> With<TResult>(string name, Func<Task<TResult>> resultTask)
		{
			// With creates a second node, registered at once under the given name and keyed by the
			// type's string form plus a suffix, e.g. With<int> gives "System.Int32_LongRunning";
			// the current node then depends on it as its first result parent.
			var identity = typeof(TResult) + "_LongRunning";
			_nodeData.GraphBuilder.Node(name)
				.Identity(identity)
				.Result(resultTask);

			_nodeData.AddResultParent(identity);
			return new TaskNodeBuilder<TResult>(_nodeData);
		}

		public TaskNodeBuilder<TDependence1> DependsOn<TDependence1>(string identity = null)
		{
			_nodeData.AddResultParent(identity ?? typeof(TDependence1).FullName);
			return new TaskNodeBuilder<TDependence1>(_nodeData);
		}

		/// <summary>
		/// Simple parents go into a separate list from result parents, so this can be chained
		/// before a generic DependsOn.
		/// </summary>
		public TaskNodeBuilder DependsOn(string identity)
		{
			_nodeData.AddSimpleParent(identity);
			return this;
		}

		public TaskNodeBuilder<TDependence1> DependsOn<TDependence1>(Func<Task<TDependence1>, Task<TDependence1>> resultHandling)
		{
			var handling = new Func<Task, Task<object>>(async parentTask =>
			{
				return await resultHandling((Task<TDependence1>) parentTask);
			});

			_nodeData.AddResultParent(new DependencyIdentity(typeof (TDependence1).FullName, handling));
			return new TaskNodeBuilder<TDependence1>(_nodeData);
		}

		/// <summary>
		/// The six- and seven-type forms take only types, so their parents are keyed by full type
		/// names, with no custom identity or result handler.
		/// </summary>
		public TaskNodeBuilder<TDependence1, TDependence2, TDependence3, TDependence4, TDependence5, TDependence6> DependsOn<TDependence1, TDependence2, TDependence3, TDependence4, TDependence5, TDependence6>()
		{
			_nodeData.AddResultParents(new[]
			{
				typeof (TDependence1), typeof (TDependence2), typeof (TDependence3), typeof (TDependence4),
				typeof (TDependence5), typeof (TDependence6)
			});

			return new TaskNodeBuilder<TDependence1, TDependence2, TDependence3, TDependence4, TDependence5, TDependence6>(_nodeData);
		}

		public TaskNodeBuilder<TDependence1, TDependence2, TDependence3, TDependence4, TDependence5, TDependence6, TDependence7>
			DependsOn<TDependence1, TDependence2, TDependence3, TDependence4, TDependence5, TDependence6, TDependence7>()
		{
			_nodeData.AddResultParents(new[]
			{
				typeof (TDependence1), typeof (TDependence2), typeof (TDependence3), typeof (TDependence4),
				typeof (TDependence5), typeof (TDependence6), typeof (TDependence7)
			});

			return new TaskNodeBuilder<TDependence1, TDependence2, TDependence3, TDependence4, TDependence5, TDependence6, TDependence7>(_nodeData);
		}

		/// <summary>
		/// A Result here with no DependsOn before it adds a node that has no result parents.
		/// </summary>
		public void Result<TResult>(Func<Task<TResult>> resultTask)
		{
			if (_nodeData.Identity == null)
			{
				_nodeData.Identity = typeof(TResult).FullName;
			}

			AddResult(new TaskNode<TResult>(objects => resultTask(), _nodeData));
		}

		public void Result<TResult>(Func<TResult> result)
		{
			if (_nodeData.Identity == null)
			{
				_nodeData.Identity = typeof(TResult).FullName;
			}

			AddResult(new TaskNode<TResult>(objects => result(), _nodeData));
		}

		public void Result(Func<Task> task)
		{
			AddResult(new TaskNode(objects => task(), _nodeData));
		}

		public void Result(Action action)
		{
			AddResult(new TaskNode(objects =>
			{
				action();
			}, _nodeData));
		}

		void AddResult(TaskNode node)
		{
			_nodeData.GraphBuilder.Add(node);
		}
	}
}
