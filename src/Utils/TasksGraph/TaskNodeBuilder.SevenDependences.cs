/*
 * Stage reached from the non-generic builder's seven-type DependsOn; it accepts only an Action
 * over the seven parent values and sets no default Identity, so the node can be depended on only
 * through an Identity set explicitly.
 */
using System;

namespace SYDENOR.Common.Utils.TasksGraph
{
	public struct TaskNodeBuilder<TDependence1, TDependence2, TDependence3, TDependence4, TDependence5, TDependence6, TDependence7>
	{
		readonly TaskNodeData _nodeData;

		public TaskNodeBuilder(TaskNodeData nodeData)
		{
			_nodeData = nodeData;
		}

		public TaskNodeBuilder<TDependence1, TDependence2, TDependence3, TDependence4, TDependence5, TDependence6, TDependence7> Identity(string identity)
		{
			_nodeData.Identity = identity;
			return this;
		}

		public void Result(Action<TDependence1, TDependence2, TDependence3, TDependence4, TDependence5, TDependence6, TDependence7> action)
		{
			AddResult(new TaskNode(objects =>
			{
				// objects[0] to objects[6] are cast in the order the type arguments were given to
				// DependsOn.
				action((TDependence1)objects[0], (TDependence2)objects[1], (TDependence3)objects[2], (TDependence4)objects[3], (TDependence5)objects[4], (TDependence6)objects[5], (TDependence7)objects[6]);
			}, _nodeData));
		}

		void AddResult(TaskNode node)
		{
			_nodeData.GraphBuilder.Add(node);
		}
	}
}
