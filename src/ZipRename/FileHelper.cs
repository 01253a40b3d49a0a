using System.IO;

namespace ZipRename
{
    /// <summary>
    /// File operations for the patchers. The deletes also run from finalizers, so a path that is
    /// already gone is no error.
    /// </summary>
    public static class FileHelper
    {
        /// <summary>
        /// Puts source in destination's place, keeping destination's old content in backup.
        /// </summary>
        public static void ReplaceFile(string source, string destination, string backup)
        {
            File.Replace(source, destination, backup);
        }

        public static void DeleteFile(string path)
        {
            if (!string.IsNullOrEmpty(path) && File.Exists(path))
            {
                File.Delete(path);
            }
        }

        public static void DeleteDirectory(string path, bool recursive)
        {
            if (!string.IsNullOrEmpty(path) && Directory.Exists(path))
            {
                Directory.Delete(path, recursive);
            }
        }

        /// <summary>
        /// True while another handle keeps the file from being opened alone; false for a file that
        /// does not exist.
        /// </summary>
        public static bool IsFileInUse(string path)
        {
            if (!File.Exists(path))
            {
                return false;
            }
            try
            {
                using (File.Open(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    return false;
                }
            }
            catch (IOException)
            {
                return true;
            }
        }
    }
}
