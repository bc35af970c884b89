/*
 * Holds process-wide static flags and an override path for remote resource modes.
 */
namespace SYDENOR.Common
{
    public class RemoteResourcesMode
    {
        public static bool IsExperimental;
        public static bool HDResources;
        public static bool IsOverride;
        public static string OverridePath;
    }
}
