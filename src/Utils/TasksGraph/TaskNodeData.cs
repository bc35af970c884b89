/*
 * Mutable record of one node under construction: its graph builder, name, Identity and two parent
 * lists, shared by every builder stage of the chain and handed to the TaskNode that Result
 * creates.
 */
using System;
using System.Collections.Generic;

namespace SYDENOR.Common.Utils.TasksGraph
{
	public class TaskNodeData
	{
		public TaskNodeData(TasksGraphBuilder graphBuilder, string name)
		{
			GraphBuilder = graphBuilder;
			Name = name;
		}

		public TasksGraphBuilder GraphBuilder { get; private set; }
		public string Identity { get; set; }
		public string Name { get; set; }

		/// <summary>
		/// Both lists stay null until the first parent of their kind is added, so readers must
		/// handle null for nodes without such parents.
		/// </summary>
		public List<DependencyIdentity> ResultParents { get; private set; }
		public List<string> SimpleParents { get; private set; }

		public void AddResultParent(Type parentType)
		{
			AddResultParent(parentType.FullName);
		}

		public void AddResultParents(Type[] types)
		{
			if (ResultParents == null)
			{
				// The capacity is the number of types passed, and it applies only when the list
				// does not exist yet.
				ResultParents = new List<DependencyIdentity>(types.Length);
			}

			foreach (var type in types)
			{
				ResultParents.Add(new DependencyIdentity(type.FullName));
			}
		}

		public void AddResultParent(string id)
		{
			AddResultParent(new DependencyIdentity(id));
		}

		public void AddResultParent(DependencyIdentity dependencyIdentity)
		{
			if (ResultParents == null)
			{
				ResultParents = new List<DependencyIdentity>();
			}

			ResultParents.Add(dependencyIdentity);
		}

		public void AddSimpleParent(string id)
		{
			if (SimpleParents == null)
			{
				SimpleParents = new List<string>();
			}

			SimpleParents.Add(id);
		}
	}
}
