/*
 * Contract for fetching a user-agent string asynchronously.
 */
using System.Threading.Tasks;
namespace SYDENOR.Common.Env
{
    public interface IUserAgentProvider
    {
        Task<string> GetUserAgent();
    }
}
