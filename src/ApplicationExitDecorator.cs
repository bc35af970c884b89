/*
 * Wraps another IApplicationExit so that its exit prompt runs on the main thread and only one
 * prompt can be open at a time.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Monosyne;
using Monosyne.Ext;

namespace SYDENOR.Common
{
    public class ApplicationExitDecorator : IApplicationExit
    {
        private readonly IApplicationExit _applicationExit;
        private readonly IThreadEnvironment _mainThreadEnvironment;
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

        public ApplicationExitDecorator(IApplicationExit applicationExit, IThreadEnvironment mainThreadEnvironment)
        {
            _applicationExit = applicationExit;
            _mainThreadEnvironment = mainThreadEnvironment;
        }

        public async Task<bool> PromptExit()
        {
            // A zero timeout takes the semaphore without blocking. If a prompt is already open,
            // the call returns false at once instead of queuing a second prompt.
            if (_semaphore.Wait(TimeSpan.Zero))
            {
                try
                {
                    // StartNew yields a Task<Task<bool>>, and Unwrap awaits the inner prompt, so
                    // the semaphore is held until the prompt itself completes.
                    return await _mainThreadEnvironment.GetFactory().StartNew(() => _applicationExit.PromptExit()).Unwrap();
                }
                finally
                {
                    // Releasing in finally frees the slot even when the prompt throws.
                    _semaphore.Release();
                }
            }
            return false;
        }
    }
}
