/*
 * Lists the two screen orientations, landscape and portrait.
 */
namespace SYDENOR.Common.Screen
{
	public enum GameOrientation
	{
		Landscape,
		Portrait
	}
}
