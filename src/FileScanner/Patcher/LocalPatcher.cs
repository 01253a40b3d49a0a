/*
 * Walks a folder tree, hands each file to the first patch set whose filename test matches, and
 * records the resulting matches through a shared PatcherProgress. Update then backs up every match
 * marked DoUpdate and overwrites it with its replacement. Update works from MatchingFiles, which
 * Search fills through AddMatchingFile. The virtual members route counters, status, cancel flags
 * and results to the progress object, which lets ZipPatcher reuse the same walk inside an
 * extracted archive while keeping its results and counters apart.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Zaldaren.IEUpdater.FileScanner.Patcher.Design;
using Zaldaren.IEUpdater.FileScanner.PatchSets;

namespace Zaldaren.IEUpdater.FileScanner.Patcher
{

    public class LocalPatcher
    {
        private IEnumerable<IPatchSet> PatchSets { get; set; }
        /// <summary>
        /// Keys are lowercased paths, so each folder is searched once per instance whatever its
        /// casing; a ZipPatcher starts with its own empty set.
        /// </summary>
        private readonly Dictionary<string, bool> FoldersSearched;
        private PatcherProgress Progress { get; set; }
        private bool ScanZips { get; set; }

        public LocalPatcher(PatcherProgress progress, IEnumerable<IPatchSet> patchSets, bool scanZips)
        {
            ActivityLog.LogActivity("LocalPatcher: ");
            Progress = progress;
            FoldersSearched = new Dictionary<string, bool>();
            PatchSets = patchSets;
            ScanZips = scanZips;
        }
        private bool ShouldRunPatchSet(IPatchSet set)
        {
            // The zip patch set runs only when zips are enabled; other sets always run.
            if (set is ZipPatchSet && !ScanZips) return false;
            return true;
        }
        public virtual bool AlwaysSkipBackups { get { return false; } }

        public virtual bool CancelScanning { get { return Progress.CancelScanning; } }
        public virtual bool CancelUpdating { get { return Progress.CancelUpdating; } }
        public virtual string CurrentFolder { get { return Progress.CurrentFolder; } set { Progress.CurrentFolder = value; } }
        /// <summary>
        /// The setter ignores the assigned value and adds one, so FoldersScanned++ raises the count
        /// by exactly one (4 becomes 5).
        /// </summary>
        public virtual int FoldersScanned { get { return Progress.FoldersScanned; } set { Progress.FoldersScanned = Progress.FoldersScanned + 1; } }
        public virtual bool ErrorEncountered { get { return Progress.ErrorEncountered; } set { Progress.ErrorEncountered = value; } }
        /// <summary>
        /// The temp path is skipped because that is where ZipPatchSet extracts archive copies.
        /// </summary>
        public virtual string[] SkipFolders { get { return new string[] { Path.GetTempPath() }; } }
        public virtual string[] SkipBackups { get { return new string[] { @"Program Files\Zaldaren\Presenter" }; } }

        public virtual PatcherStatus UpdateCompleteStatus { get { return Progress.Status; } set { Progress.Status = value; } }
        public virtual IEnumerable<MatchingFile> MatchingFiles { get { return Progress.MatchingFiles; } }
        public virtual void AddMatchingFile(MatchingFile match) { Progress.AddMatchingFile(match); }
        public virtual void UpdateError(string filename, Exception ex) { Progress.UpdateError(filename, ex); }
        public virtual void UpdateProgress(string filename, int complete, int total) { Progress.UpdateProgress(filename, complete, total); }

        /// <summary>
        /// Built lazily on first use and shared by every instance.
        /// </summary>
        private static Dictionary<string, bool> RecycleBinPaths;
        private static bool IsRecycleBin(string folder)
        {
            if (RecycleBinPaths == null)
            {
                RecycleBinPaths = new Dictionary<string, bool>();
                RecycleBinPaths[@":\recycled"] = true;
                RecycleBinPaths[@":\recycler"] = true;
                RecycleBinPaths[@":\$recycle.bin"] = true;
            }
            // The shortest path that can match, such as "C:\recycled", has 11 characters. The
            // check also keeps the Substring and last-character index below in range.
            if (folder == null || folder.Length < 11)
            {
                return false;
            }
            // Dropping the drive letter lets any drive match: "D:\$Recycle.Bin\" becomes
            // ":\$recycle.bin\" and then ":\$recycle.bin". Only the bin root matches, but Search
            // returns there, so its subfolders are never reached.
            string path = folder.Substring(1).ToLower();
            if (path[path.Length - 1] == '\\')
            {
                path = path.Substring(0, path.Length - 1);
            }
            if (RecycleBinPaths.ContainsKey(path)) return true;
            return false;
        }
        private PatchSetBase FindMatchingPatchSet(string filename)
        {
            // The first set in enumeration order wins, even when ShouldRunPatchSet later rejects
            // it, so a later set that would also match is not tried.
            foreach (PatchSetBase patchSet in this.PatchSets)
            {
                if (patchSet.DoesFilenameMatch(filename))
                {
                    return patchSet;
                }
            }
            return null;
        }
        public bool Search(string folder)
        {
            bool doUpdatesExist = false;
            ActivityLog.LogActivity("LocalPatcher::Search " + folder);
            try
            {
                if (CancelScanning)
                {
                    return false;
                }
                // The folder is marked before the skip checks, so a skipped folder is not tested
                // again either.
                if (FoldersSearched.ContainsKey(folder.ToLower()))
                {
                    return false;   // Already searched!
                }
                FoldersSearched[folder.ToLower()] = true;

                foreach (string skipFolder in SkipFolders)
                {
                    // This is a substring test, so every folder below the temp path is skipped
                    // too.
                    if (folder.ToLower().Contains(skipFolder.ToLower()))
                    {
                        ActivityLog.LogActivity("LocalPatcher::Search Ignoring " + folder);
                        return false;
                    }
                }
                string iecache = Environment.GetFolderPath(Environment.SpecialFolder.InternetCache);
                if (folder.ToLower() == iecache.ToLower())
                {
                    ActivityLog.LogActivity("LocalPatcher::Search Ignoring " + folder);
                    return false;
                }
                if (IsRecycleBin(folder))
                {
                    ActivityLog.LogActivity("LocalPatcher::Search Ignoring " + folder);
                    return false;
                }
                CurrentFolder = folder;
                // If listing fails, for example when access is denied, the catch below ends this
                // folder and its subfolders are not searched.
                foreach (string file in Directory.GetFiles(folder, "*"))
                {
                    PatchSetBase patchSet = FindMatchingPatchSet(Path.GetFileName(file));
                    if (patchSet != null && ShouldRunPatchSet(patchSet))
                    {
                        ActivityLog.LogActivity("LocalPatcher::Search Scanning " + file);
                        if (CancelScanning)
                        {
                            return false;
                        }
                        // The name, local path and absolute path all come from the same file here.
                        // ZipPatchSet relies on absPath for its log lines and results.
                        MatchingFile match = patchSet.FindMatchingFile(Path.GetFileName(file), file, file);
                        if (match.Status == MatchingFileStatus.needsUpdating)
                        {
                            doUpdatesExist = true;
                        }
                        AddMatchingFile(match);
                    }
                }
                FoldersScanned++;
                foreach (string subfolder in Directory.GetDirectories(folder))
                {
                    // Every subfolder is searched, even after updates are found, and its result is
                    // ORed in. Each recursive call has its own catch, so one failing subfolder
                    // does not stop its siblings.
                    bool subfolderHasUpdates = Search(subfolder);
                    doUpdatesExist = doUpdatesExist ? true : subfolderHasUpdates;
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and flagged, and the result found so far is returned;
                // matches already added stay recorded.
                ActivityLog.LogActivity(ex.Message);
                ErrorEncountered = true;
            }
            return doUpdatesExist;
        }

        /// <summary>
        /// The optional predicate stands in for File.Exists, so names can be chosen without
        /// touching the disk.
        /// </summary>
        internal static string GetBackupFilename(string source, Predicate<string> exists = null)
        {
            string backupFile = "";
            for (int i = 1; i <= 10; i++)
            {
                string ext = Path.GetExtension(source);
                string postfix = "_backup";
                if (ext == ".zip") postfix = Path.GetFileNameWithoutExtension(ZipPatchSet.ZIP_BACKUP_11);

                // For C:\a\ie.dll the candidates are ie_backup.dll, then ie_backup2.dll up to
                // ie_backup10.dll; for data.zip they are data_backupIE11.zip, data_backupIE112.zip
                // and so on.
                backupFile = Path.GetFileNameWithoutExtension(source) + postfix + (i == 1 ? "" : i.ToString()) + ext;
                string backup = Path.GetDirectoryName(source) + Path.DirectorySeparatorChar + backupFile;
                if (!(exists ?? File.Exists)(backup))
                {
                    return backup;
                }
            }
            // When all ten names exist the result is null. Update then passes null to CopyFile,
            // File.Create throws, and that file is reported through UpdateError and left
            // unreplaced.
            return null;
        }
        private static void CopyFile(string source, string dest)
        {
            using (Stream input = File.OpenRead(source))
            {
                // File.Create overwrites an existing destination. The copy moves 1024 bytes at a
                // time until Read returns 0.
                using (Stream output = File.Create(dest))
                {
                    byte[] bytes = new byte[1024];

                    int count;
                    while ((count = input.Read(bytes, 0, bytes.Length)) != 0)
                    {
                        output.Write(bytes, 0, count);
                    }
                    output.Close();
                }
                input.Close();
            }
        }

        public void Update()
        {
            ActivityLog.LogActivity("LocalPatcher:Update ");
            int total = 0;
            // A first pass counts the files to update so progress can report "n of total". A
            // cancel here returns before any file changes.
            foreach (MatchingFile match in this.MatchingFiles)
            {
                if (CancelUpdating)
                {
                    return;
                }
                if (match.DoUpdate)
                {
                    total++;
                }
            }
            int doneCount = 0;
            foreach (MatchingFile match in this.MatchingFiles)
            {
                if (CancelUpdating)
                {
                    return;
                }
                if (match.DoUpdate)
                {
                    try
                    {
                        string source = Path.GetFullPath(match.ReplacementFilename);
                        string dest = Path.GetFullPath(match.Filename);
                        // The backup name is worked out even when the backup will be skipped.
                        string backupFile = GetBackupFilename(dest);
                        bool skip = false;
                        if (AlwaysSkipBackups)
                        {
                            skip = true;
                        }
                        else
                        {
                            foreach (string path in SkipBackups)
                            {
                                // This is a case-insensitive substring test against the full
                                // destination path.
                                if (dest.ToLower().Contains(path.ToLower()))
                                {
                                    skip = true;
                                    break;
                                }
                            }
                        }
                        if (skip)
                        {
                            ActivityLog.LogActivity("Skipping Backup for " + dest);
                        }
                        else
                        {
                            ActivityLog.LogActivity("Backup [" + dest + "] to [" + backupFile + "]");
                            // The backup is made before the replacement, so if it throws, the
                            // catch skips the replacement and the original stays as it was.
                            CopyFile(dest, backupFile);
                        }

                        ActivityLog.LogActivity("Replace [" + dest + "] with [" + source + "]");
                        CopyFile(source, dest);
                        doneCount++;
                        // doneCount counts only successful files; with 5 to update and one
                        // failure, the last report is 4 of 5.
                        UpdateProgress(match.Filename, doneCount, total);
                    }
                    catch (Exception ex)
                    {
                        // A failure affects only this file; the loop moves on to the next match.
                        UpdateError(match.Filename, ex);
                        ActivityLog.LogActivity(ex.Message);
                        ErrorEncountered = true;
                    }
                }
            }
            // Status is set to complete only when no cancel interrupted the loops.
            UpdateCompleteStatus = PatcherStatus.complete;
        }
    }
}
