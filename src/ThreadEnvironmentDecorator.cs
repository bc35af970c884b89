/*
 * Adapts a Monosyne.IThreadEnvironment to the other IThreadEnvironment interface this class
 * implements. Every member read is forwarded unchanged to the wrapped object.
 */
using System.Threading;
using System.Threading.Tasks;
using Core.Threading;

namespace SYDENOR.Common
{
    public class ThreadEnvironmentDecorator : IThreadEnvironment
    {
        private readonly Monosyne.IThreadEnvironment _threadEnvironment;

        public ThreadEnvironmentDecorator(Monosyne.IThreadEnvironment threadEnvironment)
        {
            _threadEnvironment = threadEnvironment;
        }

        public int ManagedThreadId {
            get { return _threadEnvironment.ManagedThreadId;  }
        }

        public SynchronizationContext SynchronizationContext {
            get { return _threadEnvironment.SynchronizationContext; }
        }

        public TaskScheduler TaskScheduler {
            get { return _threadEnvironment.TaskScheduler; }
        }
    }
}
