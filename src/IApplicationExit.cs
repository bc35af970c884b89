/*
 * Contract for asking whether to exit the application, answered as a bool task.
 */
using System.Threading.Tasks;

namespace SYDENOR.Common
{
    public interface IApplicationExit
    {
        Task<bool> PromptExit();
    }
}
