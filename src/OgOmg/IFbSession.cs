/*
 * Contract exposing a session access token as a string.
 */
namespace SYDENOR.Common.OgOmg
{
    public interface IFbSession
    {
        string GetAccessToken();
    }
}
