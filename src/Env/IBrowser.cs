/*
 * Contract for opening a URI given as a string.
 */
namespace SYDENOR.Common.Env
{
	public interface IBrowser
	{
		void BrowseUri(string uri);
	}
}
