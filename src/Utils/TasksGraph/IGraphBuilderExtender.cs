/*
 * Contract for objects that are handed a TasksGraphBuilder through Register.
 */
namespace SYDENOR.Common.Utils.TasksGraph
{
    public interface IGraphBuilderExtender
    {
        void Register(TasksGraphBuilder graphBuilder);
    }
}
