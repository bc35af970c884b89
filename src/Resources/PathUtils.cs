using System.IO;


namespace SYDENOR.Common.Resources
{
    public class PathUtils
    {
        /// <summary>
        /// Directory of a resource path with forward slashes, as used for hierarchy map keys.
        /// </summary>
        public static string GetFolderPath(string resourcePath)
        {
            string directoryName = Path.GetDirectoryName(resourcePath);
            string path = FixSlashes(directoryName);
            return path;
        }

        public static string FixSlashes(string resourcePath)
        {
            return resourcePath.Replace('\\', '/');
        }
    }
}
