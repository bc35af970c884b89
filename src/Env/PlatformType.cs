/*
 * Lists the target platforms the code distinguishes, one member each.
 */
namespace SYDENOR.Common.Env
{
    public enum PlatformType
    {
        WEB,
        IOS,
        Android,
        WP8,
        W10
    }
}
