/*
 * Implements IApplicationExit without prompting, always completing at once with false.
 */
using System.Threading.Tasks;

namespace SYDENOR.Common
{
    public class ApplicationExitStub : IApplicationExit
    {
        public Task<bool> PromptExit()
        {
            return Task.FromResult(false);
        }
    }
}
