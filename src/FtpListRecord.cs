/*
 * Holds one entry's folder, name and directory flag, set once in the constructor, and derives its
 * full path and file flag from them.
 */
using System;
using ICSharpCode.SharpZipLib;
using ICSharpCode.SharpZipLib.Zip;

namespace Zaldaren.IEUpdater
{
    public class FtpListRecord
    {
        public FtpListRecord(string folder, string filename, bool isDir)
        {
            Folder = folder;
            Filename = filename;
            IsDirectory = isDir;
        }

        public string Folder { get; private set; }

        public string Fullpath
        {
            get
            {
                // A null or empty folder yields the bare filename with no leading slash; folder
                // "docs" and name "a.txt" give "docs/a.txt".
                if (String.IsNullOrEmpty(Folder))
                {
                    return Filename;
                }
                else
                {
                    return Folder + "/" + Filename;
                }
            }
        }

        public string Filename { get; private set; }

        public bool IsDirectory { get; private set; }

        public bool IsFile
        {
            // Any entry not marked as a directory counts as a file.
            get { return (!IsDirectory); }
        }
    }
    
}
