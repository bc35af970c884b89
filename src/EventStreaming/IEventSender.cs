/*
 * Contract that delivers a batch of events asynchronously in a single call.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SYDENOR.Common.EventStreaming
{
    public interface IEventSender
    {
        Task SendEvents(IEnumerable<EventModel> events);
    }
}
