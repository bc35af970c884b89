/*
 * Delegate for a timer callback that receives one state object.
 */
namespace SYDENOR.Common.EventStreaming.Utils
{
    internal delegate void TimerCallback(object state);
}
