/*
 * Collects TaskNodes from node builders; Build then indexes them by Identity, lets each node
 * resolve its parents against that index, and applies any start cancellation token.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using XLog;
using CancellationToken = System.Threading.CancellationToken;

namespace SYDENOR.Common.Utils.TasksGraph
{
	public class TasksGraphBuilder : IEnumerable
	{
		private readonly List<TaskNode> _nodes;

		CancellationToken? _cancellationToken;

		public TasksGraphBuilder()
		{
			_nodes = new List<TaskNode>();
		}

		public TaskNodeBuilder Node(string name)
		{
			return new TaskNodeBuilder(new TaskNodeData(this, name));
		}

		public TasksGraphBuilder Add(TaskNode node)
		{
			_nodes.Add(node);
			return this;
		}

		public TasksGraphBuilder WithStartCancellation(CancellationToken cancellationToken)
		{
			_cancellationToken = cancellationToken;
			return this;
		}

		/// <summary>
		/// Implementing IEnumerable alongside a public Add lets the builder take
		/// collection-initializer syntax, while enumerating it throws.
		/// </summary>
		IEnumerator IEnumerable.GetEnumerator()
		{
			throw new NotSupportedException("It's builder not collection.");
		}

		/// <summary>
		/// Only nodes already added get the logger, so this has to come after every node is
		/// defined.
		/// </summary>
		public TasksGraphBuilder WithLogger(Logger logger)
		{
			foreach (var node in _nodes)
				node.AddLogger(logger);

			return this;
		}

		public TasksGraph Build()
		{
			// Nodes without Identity are left out, and two nodes with the same Identity make
			// ToDictionary throw ArgumentException.
			var identityToNode = _nodes.Where(n => n.NodeData.Identity != null)
				.ToDictionary(n => n.NodeData.Identity, n => n);

			foreach (var node in _nodes)
			{
				node.BuildDependencies(identityToNode);

				if (_cancellationToken.HasValue)
				{
					node.AddCancellationToken(_cancellationToken.Value);
				}
			}

			return new TasksGraph(_nodes);
		}
	}
}
