using System;
using ZipRename;

namespace Zaldaren.IEUpdater.FileScanner.Patcher.Design
{
    /// <summary>A matching file.</summary>
    public class MatchingFile : IDisposable
    {
        #region Properties

        public MatchingFileStatus Status { get; set; }
        public string Filename { get; set; }
        public string ReplacementFilename { get; set; }
        public bool DoUpdate { get; set; }
        public bool DeleteReplacementOnDispose { get; set; }

        #endregion

        #region Constructors

        public MatchingFile(MatchingFileStatus status, string filename, string replacementFilename)
        {
            Status = status;
            Filename = filename;
            ReplacementFilename = replacementFilename;
            // Cleanup is opt-in: a new instance leaves its replacement file in place on disposal
            // until the caller sets this flag.
            DeleteReplacementOnDispose = false;
            DoUpdate = false;
        }

        #endregion

        #region Other methods

        private void DeleteFiles()
        {
            if (DeleteReplacementOnDispose)
                FileHelper.DeleteFile(ReplacementFilename);
        }

        #endregion

        #region Destructors
        #region IDisposable Members
        private bool disposed;
        public void Dispose()
        {
            Dispose(true);
            // This prevents a finalizer from being called when the object is fully disposed.
            System.GC.SuppressFinalize(this);
        }

        // The bulk of the clean-up code is implemented in Dispose(bool)
        protected virtual void Dispose(bool disposing)
        {
            // The flag stops repeated disposal, including the finalizer after an explicit call,
            // from deleting anything twice.
            if (!this.disposed)
            {
                // Call the appropriate methods to clean up unmanaged resources here.
                DeleteFiles();
            }
            disposed = true;
        }

        // This finalizer will run only if the Dispose method does not get called.
        ~MatchingFile()
        {
            Dispose(false);
        }
        #endregion
        #endregion
    }

    /// <summary>A matching zip file.</summary>
    public class MatchingZipFile : MatchingFile
    {
        #region Properties

        string ReplacementZipDirectory { get; set; }
        
        #endregion

        #region Constructors

        public MatchingZipFile(MatchingFileStatus status, string filename, string replacementFilename, string replacementZipDir)
            :base(status, filename, replacementFilename)
        {
            ReplacementZipDirectory = replacementZipDir;
        }

        #endregion

        #region Other methods

        private void DeleteFiles()
        {
            // Runs regardless of DeleteReplacementOnDispose; that flag governs only the
            // replacement file.
            FileHelper.DeleteDirectory(ReplacementZipDirectory, true);                
        }

        #endregion

        #region Destructors
        #region IDisposable Members
        private bool disposed;
        /// <summary>
        /// Hides the base method; disposal through a MatchingFile or IDisposable reference still
        /// reaches the override through the virtual Dispose(bool).
        /// </summary>
        public new void Dispose()
        {
            Dispose(true);
            // This prevents a finalizer from being called when the object is fully disposed.
            System.GC.SuppressFinalize(this);
        }

        // The bulk of the clean-up code is implemented in Dispose(bool)
        protected override void Dispose(bool disposing)
        {
            // This flag is separate from the base class's, so the folder and the replacement file
            // are each handled once even when Dispose(bool) runs twice.
            if (!this.disposed)
            {
                // Call the appropriate methods to clean up unmanaged resources here.
                DeleteFiles();
            }
            disposed = true;
            // Base cleanup runs after the folder is removed and deletes the replacement file only
            // if its flag is set.
            base.Dispose(disposing);
        }

        // This finalizer will run only if the Dispose method does not get called.
        ~MatchingZipFile()
        {
            Dispose(false);
        }
        #endregion
        #endregion
    }
}
