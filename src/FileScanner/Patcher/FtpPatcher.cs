using System;
using System.Collections.Generic;
using Zaldaren.IEUpdater.FileScanner.Patcher.Design;
using Zaldaren.IEUpdater.FileScanner.PatchSets;
using Zaldaren.IEUpdater.Ftp;
using ZipRename;

namespace Zaldaren.IEUpdater.FileScanner.Patcher
{
    public class FtpPatcher
    {
        private IEnumerable<IPatchSet> PatchSets { get; set; }
        private FtpConnectionInfo ConnectionInfo { get; set; }
        private PatcherProgress Progress{ get; set; }
        private bool ScanZips { get; set; }

        public FtpPatcher(PatcherProgress progress, IEnumerable<IPatchSet> patchSets, FtpConnectionInfo connInfo, bool scanZips)
        {
#if TRACE
            ActivityLog.LogActivity("FtpPatcher: " + connInfo.Server + "\\" + connInfo.Folder);
#endif
            PatchSets = patchSets;
            Progress = progress;
            ConnectionInfo = connInfo;
            ScanZips = scanZips;
        }

        private bool ShouldRunPatchSet(IPatchSet set)
        {
            if (set is ZipPatchSet && !ScanZips)
            {
                return false;
            }

            return true;
        }

        public void Search(string folder)
        {
#if TRACE
            ActivityLog.LogActivity("FtpPatcher::Search " + folder);
#endif
            FtpServer ftpServer = new FtpServer(ConnectionInfo.Server, ConnectionInfo.Port, ConnectionInfo.Username, ConnectionInfo.Password);
            List<FtpListRecord> matches = new List<FtpListRecord>();

            Progress.FoldersScanned++;
            Progress.CurrentFolder = new UriBuilder("ftp", ConnectionInfo.Server, ConnectionInfo.Port, folder).ToString();

            IEnumerable<FtpListRecord> list;

            try
            {
                list = ftpServer.GetListRecords(folder);
                foreach (FtpListRecord record in list)
                {
                    if (Progress.CancelScanning)
                    {
                        return;
                    }

                    if (record.Filename == "." || record.Filename == "..")
                    {
                        continue;
                    }

                    if (record.IsDirectory)
                    {
                        // recurse into subdirectories
                        Search(record.Fullpath);
                    }
                    else if (FindMatchingPatchSet(record.Filename) != null)
                    {
                        matches.Add(record);
                    }
                }
            }
            catch (Exception ex)
            {
                Progress.ErrorEncountered = true;
#if TRACE
                ActivityLog.LogActivity(ex.Message);
#endif
            }

            // check for matches

            foreach (FtpListRecord record in matches)
            {
                if (Progress.CancelScanning)
                {
                    return;
                }

#if TRACE
                ActivityLog.LogActivity("Found match: " + record.Fullpath);
#endif

                try
                {
                    // download file
                    PatchSetBase patchSet = FindMatchingPatchSet(record.Filename);
                    if (patchSet != null && ShouldRunPatchSet(patchSet))
                    {
                        string tempFile = ftpServer.DownloadFile(record.Fullpath);
                        try
                        {
                            MatchingFile matchingFile = patchSet.FindMatchingFile(record.Filename, tempFile, record.Fullpath);

                            Progress.AddMatchingFile(matchingFile);
                        }
                        finally
                        {
                            // cleanup
                            FileHelper.DeleteFile(tempFile);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Progress.ErrorEncountered = true;
#if TRACE
                    ActivityLog.LogActivity(ex.Message);
#endif
                }
            }
        }

        /// <summary>
        /// return the patchset that matches the filename specified.  The Patch Set
        /// contains patch file specifications.
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        private PatchSetBase FindMatchingPatchSet(string filename)
        {
            foreach (PatchSetBase set in PatchSets)
            {
                if (set.DoesFilenameMatch(filename))
                {
                    return set;
                }
            }

            return null;
        }

        public void Update()
        {
#if TRACE
            ActivityLog.LogActivity("FtpPatcher:Update ");
#endif
            FtpServer ftpServer = new FtpServer(ConnectionInfo.Server, ConnectionInfo.Port, ConnectionInfo.Username, ConnectionInfo.Password);

            int numFilesToUpdate = 0;
            foreach (MatchingFile matchingFile in Progress.MatchingFiles)
            {
                if (Progress.CancelUpdating)
                {
                    return;
                }

                if (matchingFile.DoUpdate)
                {
                    numFilesToUpdate++;
                }
            }

            int numUpdated = 0;
            foreach (MatchingFile matchingFile in Progress.MatchingFiles)
            {
                if (Progress.CancelUpdating)
                {
                    return;
                }

                if (matchingFile.DoUpdate)
                {
                    try
                    {
                        ftpServer.BackupFile(matchingFile.Filename);

                        // upload file
                        ftpServer.UploadFile(matchingFile.ReplacementFilename, matchingFile.Filename);

                        numUpdated++;
                        Progress.UpdateProgress(matchingFile.Filename, numUpdated, numFilesToUpdate);
                    }
                    catch (Exception ex)
                    {
                        Progress.ErrorEncountered = true;
                        Progress.UpdateError(matchingFile.Filename, ex);
#if TRACE
                        ActivityLog.LogActivity(ex.Message);
#endif
                    }
                }
            }

            // Mark the patch as complete
            Progress.Status = PatcherStatus.complete;
        }
    }
}
