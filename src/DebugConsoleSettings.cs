/*
 * Holds two read-only path strings for the debug console; DebugConsoleComponent loads its font
 * from FontPath.
 */
namespace SYDENOR.Common
{
    public class DebugConsoleSettings
    {
        public readonly string ContentPath;
        public readonly string FontPath;

        public DebugConsoleSettings(string contentPath, string fontPath)
        {
            ContentPath = contentPath;
            FontPath = fontPath;
        }
    }
}
