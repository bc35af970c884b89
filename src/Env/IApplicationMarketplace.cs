/*
 * Contract for opening the application's rating page and its update page.
 */
namespace SYDENOR.Common.Env
{
    public interface IApplicationMarketplace
    {
        void OpenRatePage();
        void OpenUpdatePage();
    }
}
