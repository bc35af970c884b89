/*
 * Stage reached from the non-generic builder's six-type DependsOn; it accepts only an Action over
 * the six parent values and sets no default Identity, so other nodes can reach it only through an
 * explicit Identity.
 */
using System;

namespace SYDENOR.Common.Utils.TasksGraph
{
	public struct TaskNodeBuilder<TDependence1, TDependence2, TDependence3, TDependence4, TDependence5, TDependence6>
	{
		readonly TaskNodeData _nodeData;

		public TaskNodeBuilder(TaskNodeData nodeData)
		{
			_nodeData = nodeData;
		}

		public TaskNodeBuilder<TDependence1, TDependence2, TDependence3, TDependence4, TDependence5, TDependence6> Identity(string identity)
		{
			_nodeData.Identity = identity;
			return this;
		}

		public void Result(Action<TDependence1, TDependence2, TDependence3, TDependence4, TDependence5, TDependence6> action)
		{
			AddResult(new TaskNode(objects =>
			{
				// Each cast follows the position of its type argument in DependsOn.
				action((TDependence1)objects[0], (TDependence2)objects[1], (TDependence3)objects[2], (TDependence4)objects[3], (TDependence5)objects[4], (TDependence6)objects[5]);
			}, _nodeData));
		}

		void AddResult(TaskNode node)
		{
			_nodeData.GraphBuilder.Add(node);
		}
	}
}
