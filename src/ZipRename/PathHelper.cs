using System;
using System.IO;

namespace ZipRename
{
    public static class PathHelper
    {
        /// <summary>
        /// Names path relative to basePath, for example "sub\en.js" or "sub/en.js" under the base
        /// folder. Backslashes count as separators on every platform, so a folder written with
        /// them still matches the paths listed under it. A path outside basePath is returned whole.
        /// </summary>
        public static string GetRelativePath(string basePath, string path)
        {
            string baseFull = Path.GetFullPath(basePath.Replace('\\', '/')).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(path.Replace('\\', '/'));
            if (full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase))
            {
                return full.Substring(baseFull.Length);
            }
            return full;
        }
    }
}
