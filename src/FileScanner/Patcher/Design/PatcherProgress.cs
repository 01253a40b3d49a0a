using System;
using System.Collections.Generic;

namespace Zaldaren.IEUpdater.FileScanner.Patcher.Design
{
    /// <summary>
    /// Bridges the gap between the Viewmodel (GUI) and the Model (Updater) 
    /// </summary>
    public class PatcherProgress
    {
        private PatcherStatus status;
        private string currentFolder;
        private readonly List<MatchingFile> matchingFiles;

        public PatcherProgress()
        {
            this.status = PatcherStatus.idle;
            this.currentFolder = string.Empty;
            this.matchingFiles = new List<MatchingFile>();

            this.FoldersScanned = 0;
            this.ReplacementsFound = 0;
            this.ErrorEncountered = false;
            this.CancelUpdating = false;
            this.CancelScanning = false;
        }

        #region Model -> ViewModel
        /// <summary>
        /// This is the state of the current activity (ie Updating or Searching)
        /// </summary>
        public PatcherStatus Status
        {
            get { return this.status; }
            set
            {
                this.status = value;
                // Raised after the new value is stored, on whatever thread sets it.
                OnStatusChanged?.Invoke(this, new EventArgs());
            }
        }
        /// <summary>
        /// Are we scanning for new files, or scanning to update the files we already found
        /// </summary>
        public PatcherType PatchType { get; set; }
        /// <summary>
        /// Current folder that we are scanning in
        /// </summary>
        public string CurrentFolder
        {
            get { return this.currentFolder; }
            set
            {
                this.currentFolder = value;
                // Raised on every assignment, even when the folder has not changed.
                OnScanningNewFolder?.Invoke(this, new EventArgs());
            }
        }
        /// <summary>
        /// total number of folders we have scanned
        /// </summary>
        public int FoldersScanned { get; set; }
        /// <summary>
        /// Count of replacement files found so far
        /// </summary>
        public int ReplacementsFound { get; set; }
        /// <summary>
        /// Is there a problem!  If there was then we should tell the user to manually update IE in addition to whatever
        /// we found
        /// </summary>
        public bool ErrorEncountered { get; set; }
        /// <summary>
        /// As we scan for files to replace, they get added here as we find the file that needs to be replaced
        /// </summary>
        public IEnumerable<MatchingFile> MatchingFiles
        {
            get { return this.matchingFiles; }
        }
        /// <summary>
        /// Every result is stored, but only files that need updating raise the count and the event.
        /// </summary>
        public void AddMatchingFile(MatchingFile file)
        {
            this.matchingFiles.Add(file);
            if (file.Status == MatchingFileStatus.needsUpdating)
            {
                this.ReplacementsFound++;
                this.OnReplacementFound?.Invoke(this, new EventArgs());
            }
        }
        public void UpdateError(string filename, Exception ex)
        {
            RaiseUpdateError(new UpdateErrorEventArgs(filename, ex));
        }
        public void UpdateProgress(string filename, int complete, int total)
        {
            RaiseUpdateProgressChanged(new UpdateProgressEventArgs(filename, complete, total));
        }
        #endregion

        #region Cancel Flags

        /// <summary>
        /// This may get updated from the PatcherScanner at the user's request
        /// </summary>
        public bool CancelUpdating { get; set; }
        /// <summary>
        /// This may get updated from the PatcherScanner at the user's request
        /// </summary>
        public bool CancelScanning { get; set; }
        #endregion

        /// <summary>
        /// Clears every earlier result before a new scan. Status is set directly, so
        /// OnStatusChanged is not raised here.
        /// </summary>
        internal void ResetForScanning()
        {
            ActivityLog.LogActivity("ResetForScanning");
            this.matchingFiles.Clear();
            this.status = PatcherStatus.idle;
            this.currentFolder = string.Empty;
            this.FoldersScanned = 0;
            this.ReplacementsFound = 0;

            this.CancelScanning = false;
            this.CancelUpdating = false;
            this.ErrorEncountered = false;
        }
        /// <summary>
        /// Keeps the matches found by the scan so that they can be updated; only the status and the
        /// flags are reset.
        /// </summary>
        internal void ResetForUpdating()
        {
            this.status = PatcherStatus.idle;
            this.CancelScanning = false;
            this.CancelUpdating = false;
            this.ErrorEncountered = false;
        }

        /// <summary>
        /// Update changed status
        ///     Triggers UI update
        /// </summary>
        public event EventHandler OnStatusChanged;
        /// <summary>
        /// Update when we find a replacment
        ///     Triggers UI update
        /// </summary>
        public event EventHandler OnReplacementFound;
        /// <summary>
        /// Update when we are moving to a new folder
        ///     Triggers UI update
        /// </summary>
        public event EventHandler OnScanningNewFolder;
        /// <summary>
        /// Update when we have an error
        ///     Triggers UI update
        /// </summary>
        public event EventHandler<UpdateErrorEventArgs> OnUpdateError;
        /// <summary>
        /// Update when we update a file..
        ///     Triggers UI update
        /// </summary>
        public event EventHandler<UpdateProgressEventArgs> OnUpdateProgressChanged;


        protected virtual void RaiseUpdateError(UpdateErrorEventArgs e)
        {
            OnUpdateError?.Invoke(this, e);
        }
        protected virtual void RaiseUpdateProgressChanged(UpdateProgressEventArgs e)
        {
            OnUpdateProgressChanged?.Invoke(this, e);
        }
    }

    public class UpdateErrorEventArgs : EventArgs
    {
        public UpdateErrorEventArgs(string filename, Exception ex)
        {
            this.Filename = filename;
            this.Ex = ex;
        }
        public string Filename { get; private set; }
        public Exception Ex { get; private set; }
    }

    public class UpdateProgressEventArgs : EventArgs
    {
        public UpdateProgressEventArgs(string filename, int complete, int total)
        {
            this.Filename = filename;
            this.Complete = complete;
            this.Total = total;
        }
        public string Filename { get; private set; }
        public int Complete { get; private set; }
        public int Total { get; private set; }
    }
}
