/*
 * Lists screen aspect ratios from 4:3 to 16:9.
 */
namespace SYDENOR.Common.Screen
{
	public enum AspectType
	{
		Ratio4X3,
		Ratio3X2,
		Ratio5X3,
		Ratio16X9,
	}
}
