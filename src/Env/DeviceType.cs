/*
 * Tells the two device form factors apart: phone-sized and tablet.
 */
namespace SYDENOR.Common.Env
{
	public enum DeviceType
	{
		Mobile,
		Tablet
	}
}
