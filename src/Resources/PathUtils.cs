/*
 * Converts resource paths to forward slashes, optionally taking the directory part of the path
 * first.
 */
using System.IO;


namespace SYDENOR.Common.Resources
{
    public class PathUtils
    {
        public static string GetFolderPath(string resourcePath)
        {
            return FixSlashes(Path.GetDirectoryName(resourcePath));
        }

        public static string FixSlashes(string resourcePath)
        {
            return resourcePath.Replace('\\', '/');
        }
    }
}
