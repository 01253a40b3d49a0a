using System;
using System.IO;
using Zaldaren.IEUpdater.FileScanner.Patcher.Design;

namespace Zaldaren.IEUpdater.FileScanner.PatchSets
{
    /// <summary>
    /// Base class for a patch set that is selected by the name of a file.
    /// </summary>
    public abstract class PatchSetBase : IPatchSet
    {
        /// <summary>
        /// The filename this patch set applies to, compared case-insensitively.
        /// </summary>
        protected string Filespec { get; set; }

        public abstract MatchingFile FindMatchingFile(string filename, string localPath, string absPath);

        public virtual bool DoesFilenameMatch(string filename)
        {
            return (String.Compare(Filespec, filename, true) == 0);
        }
    }

    public class UpdateFilePatchSet : PatchSetBase
    {
        private CheckFileDelegate CheckFile { get; set; }
        private UpdateFileDelegate UpdateFile { get; set; }

        public UpdateFilePatchSet(CheckFileDelegate checkFileDelegate, UpdateFileDelegate updateFileDelegate, string filespec)
        {
            Filespec = filespec;
            CheckFile = checkFileDelegate;
            UpdateFile = updateFileDelegate;
        }

        public override MatchingFile FindMatchingFile(string filename, string localPath, string absPath)
        {
            MatchingFile retVal = null;
            if (CheckFile(localPath))
            {
#if TRACE
                ActivityLog.LogActivity("UPDATE: " + absPath);
#endif

                string tempPath = Path.GetTempFileName();
                File.Copy(localPath, tempPath, true);

                bool updated = UpdateFile(tempPath);

                retVal = new MatchingFile(updated ? MatchingFileStatus.needsUpdating : MatchingFileStatus.errorNotScanned, absPath, tempPath);
                retVal.DeleteReplacementOnDispose = true;
            }
            else
            {
#if TRACE
                ActivityLog.LogActivity("GOOD: " + absPath);
#endif
                retVal = new MatchingFile(MatchingFileStatus.upToDate, absPath, String.Empty);
            }

            return retVal;
        }
    }
}
