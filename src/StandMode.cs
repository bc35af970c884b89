/*
 * Process-wide static settings: an On switch, a game id, a slot size, and file and subfolder paths
 * that any code can read or change.
 */
using Monosyne;
using SYDENOR.Common.Logging;

namespace SYDENOR.Common
{
    public static class StandMode
    {
        public static bool On;
        public static int GameId;
        public static Size SlotSize;
        public static string FilePath;
        public static string IconsSubfolder;
        public static string SoundsSubfolder;
    }
}
