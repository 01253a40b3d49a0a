/*
 * Static helpers over SharpZipLib for building, extracting and searching zip archives. The
 * ZipFiles overloads funnel into one worker that picks a free archive name and writes each file as
 * an entry, and ZipDirectory feeds that worker a recursive file list. The path-based readers open
 * the archive read-only, call their ZipFile counterparts and close the archive in a finally block.
 * Extraction rejects any entry that resolves outside the target folder.
 */
using System;
using System.IO;
using System.Collections.Generic;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Checksum;
using System.Text.RegularExpressions;

namespace ZipRename
{
    public sealed class Zip
    {
        /// <summary>
        /// Shared by every caller in the process and used by Create and by the ZipFiles overloads
        /// without a level; it reaches SetLevel with no range check.
        /// </summary>
        private static int defaultcompressionlevel = 5;

        private Zip()
        {
        }

        public static int DefaultCompressionLevel
        {
            get { return defaultcompressionlevel; }
            set { defaultcompressionlevel = value; }
        }

        /// <summary>
        /// Writes a finished archive with no entries so the file is a valid zip, then reopens it
        /// read-write. File.Create replaces any existing file, and the returned ZipFile owns the
        /// stream, so the caller must close it.
        /// </summary>
        public static ZipFile Create(string zipFileName)
        {
            using (ZipOutputStream zoutjunk = new ZipOutputStream(File.Create(zipFileName)))
            {
                zoutjunk.SetLevel(DefaultCompressionLevel);
                zoutjunk.Finish();
            }
            return new ZipFile(File.Open(zipFileName, FileMode.OpenOrCreate, FileAccess.ReadWrite));
        }

        public static bool ZipFiles(string[] files, ref string zipFileName, int compressionLevel, string relativePath)
        {
            return ZipFiles(files, ref zipFileName, compressionLevel, relativePath, string.Empty);
        }

        /// <summary>
        /// Worker for every ZipFiles overload; zipFileName is passed by reference so the caller
        /// learns the name actually used. A missing file throws FileNotFoundException, while any
        /// other failure writing an entry returns false.
        /// </summary>
        public static bool ZipFiles(string[] files,
                                    ref string zipFileName,
                                    int compressionLevel,
                                    string relativePath,
                                    string comment)
        {
            // Numbered names are built from the original name, not the last candidate: for
            // C:\out\a.zip the tries are C:\out\a(1).zip, then C:\out\a(2).zip.
            int cnt = 0;
            string zipFileParent = zipFileName;
            while (FileHelper.IsFileInUse(zipFileName))
            {
                cnt++;
                zipFileName = System.IO.Path.Combine(Path.GetDirectoryName(zipFileParent), Path.GetFileNameWithoutExtension(zipFileParent)) + "(" + cnt.ToString() + ")" + Path.GetExtension(zipFileParent);
            }

            using (ZipOutputStream s = new ZipOutputStream(File.Create(zipFileName)))
            {
                s.UseZip64 = UseZip64.Off;
                if (!string.IsNullOrEmpty(comment))
                {
                    s.SetComment(comment);
                }
                s.SetLevel(compressionLevel);

                foreach (string file in files)
                {
                    if (!File.Exists(file))
                    {
                        throw new FileNotFoundException();
                    }

                    try
                    {
                        string entryName = file;
                        // With a base folder the entry name is made relative to it and a leading
                        // .\ is dropped, so .\sub\x.txt becomes sub\x.txt; with an empty base
                        // folder the full path is used.
                        if (relativePath.Length > 0)
                        {
                            entryName = PathHelper.GetRelativePath(relativePath, file);
                            if (entryName.StartsWith(@".\"))
                            {
                                entryName = entryName.Substring(2);
                            }
                        }

                        // Each entry is stamped with the current time, not the source file's time.
                        ZipEntry entry = new ZipEntry(ZipEntry.CleanName(entryName));
                        entry.DateTime = DateTime.Now;
                        s.PutNextEntry(entry);
                        int count = 0;

                        using (FileStream fs = File.OpenRead(file))
                        {
                            byte[] buffer = new byte[2048];
                            while ((count = fs.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                s.Write(buffer, 0, count);
                            }
                        }
                    }
                    catch
                    {
                        return false;
                    }
                }

                // Evaluated while the output stream is still open; disposing it at the end of the
                // using block writes the archive's closing directory.
                return File.Exists(zipFileName);
            }
        }

        public static bool ZipFiles(string[] files, ref string zipFileName, int compressionLevel)
        {
            return ZipFiles(files, ref zipFileName, compressionLevel, string.Empty);
        }

        public static bool ZipFiles(string[] files, ref string zipFileName)
        {
            return ZipFiles(files, ref zipFileName, DefaultCompressionLevel);
        }

        public static bool ZipFiles(string[] files, ref string zipFileName, string relativePath)
        {
            return ZipFiles(files, ref zipFileName, DefaultCompressionLevel, relativePath);
        }

        /// <summary>
        /// Zips every file below the folder at any depth, with entry names relative to that folder
        /// and the default level.
        /// </summary>
        public static bool ZipDirectory(string directory, ref string zipFileName)
        {
            string[] files = GetFiles(directory);

            return ZipFiles(files, ref zipFileName, directory);
        }

        private static string[] GetFiles(string directory)
        {
            DirectoryInfo di = new DirectoryInfo(directory);
            List<string> files = new List<string>();
            GetAllFiles(di, "*.*", files);
            return files.ToArray();
        }

        /// <summary>
        /// Depth-first: a folder's files are added before those of its subfolders, all into the one
        /// shared list.
        /// </summary>
        private static void GetAllFiles(DirectoryInfo di,
                                        string searchPattern,
                                        List<string> files)
        {
            foreach (FileInfo fi in di.GetFiles(searchPattern))
            {
                files.Add(fi.FullName);
            }

            foreach (DirectoryInfo subDir in di.GetDirectories())
            {
                GetAllFiles(subDir, searchPattern, files);
            }
        }

        /// <summary>
        /// Returns true only after every entry is handled; a failure propagates as an exception and
        /// leaves files already written in place. Existing files are overwritten.
        /// </summary>
        public static bool UnZipFiles(ZipFile zipFile, string targetPath)
        {
            if (zipFile == null)
            {
                throw new ArgumentNullException("zipFile");
            }

            try
            {
                // The trailing separator makes the prefix test match whole folders: with target
                // C:\out, entries ..\x.txt and ..\outside\x.txt resolve to C:\x.txt and
                // C:\outside\x.txt, neither starts with C:\out\, so both are rejected.
                string baseDir = Path.GetFullPath(targetPath + "\\");
                foreach (ZipEntry entry in zipFile)
                {
                    string path = entry.Name;
                    using (Stream stream = zipFile.GetInputStream(zipFile.GetEntry(path)))
                    {
                        string unzipFileName = targetPath + "\\" + path;
                        unzipFileName = Path.GetFullPath(unzipFileName);
                        if (!unzipFileName.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                        {
                            throw new ZipException("Entry is outside the target folder: " + path);
                        }
                        string unzipDir = Path.GetDirectoryName(unzipFileName);
                        if (!Directory.Exists(unzipDir))
                        {
                            Directory.CreateDirectory(unzipDir);
                        }

                        // A resolved path ending in a separator is a folder entry; its folder was
                        // created above and no file is written.
                        if (!unzipFileName.EndsWith(@"\") && !unzipFileName.EndsWith("/"))
                        {
                            using (FileStream fs = new FileStream(unzipFileName, FileMode.Create))
                            {
                                int count = 0;
                                byte[] buffer = new byte[2048];
                                while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                                {
                                    fs.Write(buffer, 0, count);
                                }
                            }
                        }
                    }
                }
            }
            catch (ZipException zipEx)
            {
                throw zipEx;
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return true;
        }

        /// <summary>
        /// Checks the arguments and that the archive exists, opens it read-only and closes it in a
        /// finally block.
        /// </summary>
        public static bool UnZipFiles(string zipFileName, string targetPath)
        {
            bool retVal = false;

            if (zipFileName == null ||
                targetPath == null)
            {
                throw new ArgumentNullException();
            }

            if (!File.Exists(zipFileName))
            {
                throw new FileNotFoundException();
            }

            FileStream fileStreamIn = new FileStream(zipFileName, FileMode.Open, FileAccess.Read);
            ZipFile zipFile = new ZipFile(fileStreamIn);
            try
            {
                retVal = UnZipFiles(zipFile, targetPath);
            }
            finally
            {
                if (zipFile != null)
                {
                    zipFile.Close();
                }
            }

            return retVal;
        }

        /// <summary>
        /// Returns null when no entry has that exact name. The stream reads from the open archive,
        /// so it works only until zipFile is closed. Errors are rethrown as plain Exception,
        /// keeping only a ZipException as the inner exception.
        /// </summary>
        public static System.IO.Stream GetStream(ZipFile zipFile, string entryPath)
        {
            if (zipFile == null ||
                entryPath == null)
            {
                throw new ArgumentNullException();
            }

            try
            {
                ZipEntry entry = zipFile.GetEntry(entryPath);
                if (entry != null)
                {
                    return zipFile.GetInputStream(entry);
                }
                else
                {
                    return null;
                }
            }
            catch (ZipException ex)
            {
                throw new Exception(ex.Message, ex);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        public static System.IO.Stream GetStream(string zipFileName, string entryPath)
        {
            if (zipFileName == null ||
                entryPath == null)
            {
                throw new ArgumentNullException();
            }

            if (!File.Exists(zipFileName))
            {
                throw new FileNotFoundException();
            }

            FileStream fileStreamIn = File.OpenRead(zipFileName);
            ZipFile zipFile = new ZipFile(fileStreamIn);
            try
            {
                using (Stream entryStream = GetStream(zipFile, entryPath))
                {
                    if (entryStream == null)
                    {
                        return null;
                    }

                    // Copied into memory because the finally block closes the archive before the
                    // caller reads; rewinding lets the caller, who owns the stream, read from the
                    // start.
                    MemoryStream memoryStream = new MemoryStream();
                    entryStream.CopyTo(memoryStream);
                    memoryStream.Position = 0;
                    return memoryStream;
                }
            }
            catch (ZipException ex)
            {
                throw new Exception(ex.Message, ex);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                if (zipFile != null)
                {
                    zipFile.Close();
                }
            }
        }

        /// <summary>
        /// Lists the raw names of entries directly in folder path, not in its subfolders, whose
        /// file part matches a wildcard. An empty path selects top-level entries, since
        /// GetDirectoryName returns an empty string for a name without a folder.
        /// </summary>
        public static string[] GetFiles(ZipFile zipFile, string path, string searchPattern)
        {
            if (zipFile == null ||
                path == null ||
                searchPattern == null)
            {
                throw new ArgumentNullException();
            }

            try
            {
                // Path.GetDirectoryName returns entry folders with the platform's separator
                // (backslashes on Windows), so the requested path is converted to match. Both this
                // comparison and the pattern match are case-sensitive.
                path = path.Replace('/', Path.DirectorySeparatorChar);

                List<string> files = new List<string>();
                // After escaping, * and ? become .* and . and the pattern is anchored: *.txt
                // becomes ^.*\.txt$, matching a.txt but not a.txt.bak. Folder entries have an
                // empty file part, which * also matches.
                Regex regEx = new Regex("^" + Regex.Escape(searchPattern).Replace(@"\*", @".*").Replace(@"\?", ".") + "$");

                foreach (ZipEntry entry in zipFile)
                {
                    string entryPath = Path.GetDirectoryName(entry.Name);
                    string file = Path.GetFileName(entry.Name);

                    // With path docs, entry docs/a.txt is listed, while docs/sub/b.txt is not,
                    // because its folder part is docs\sub.
                    if (entryPath.Equals(path) && regEx.IsMatch(file))
                    {
                        files.Add(entry.Name);
                    }
                }

                return files.ToArray();
            }
            catch (ZipException ex)
            {
                throw new Exception(ex.Message, ex);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Opens the archive read-only, delegates the search and closes it in a finally block;
        /// errors reach the caller as plain Exception.
        /// </summary>
        public static string[] GetFiles(string zipFileName, string path, string searchPattern)
        {
            if (zipFileName == null ||
                path == null ||
                searchPattern == null)
            {
                throw new ArgumentNullException();
            }

            if (!File.Exists(zipFileName))
            {
                throw new FileNotFoundException();
            }

            FileStream fileStreamIn = File.OpenRead(zipFileName);
            ZipFile zipFile = new ZipFile(fileStreamIn);
            try
            {
                return GetFiles(zipFile, path, searchPattern);
            }
            catch (ZipException ex)
            {
                throw new Exception(ex.Message, ex);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                if (zipFile != null)
                {
                    zipFile.Close();
                }
            }
        }
    }
}
