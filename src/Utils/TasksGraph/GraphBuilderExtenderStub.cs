/*
 * Graph builder extender whose Register leaves the builder untouched.
 */
namespace SYDENOR.Common.Utils.TasksGraph
{
    public class GraphBuilderExtenderStub : IGraphBuilderExtender
    {
        public void Register(TasksGraphBuilder graphBuilder)
        {
        }
    }
}
