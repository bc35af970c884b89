/*
 * Contract for a message made of a title and a body.
 */
namespace SYDENOR.Common.SocialNetwork
{
	public interface ISocialMessage
	{
		string Title { get; }
		string Message { get; }
	}
}
