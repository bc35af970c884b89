/*
 * Contract for a popup that carries a settable sharing-selected flag.
 */
namespace SYDENOR.Common.UI
{
	public interface IShareablePopup
	{
		bool IsSharingSelected { get; set; }
	}
}
