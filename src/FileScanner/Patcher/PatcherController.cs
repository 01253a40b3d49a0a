using System;
using System.Collections.Generic;
using System.Threading;
using Zaldaren.IEUpdater.FileScanner.Patcher.Design;
using Zaldaren.IEUpdater.FileScanner.PatchSets;
using Zaldaren.IEUpdater.Ftp;

namespace Zaldaren.IEUpdater.FileScanner.Patcher
{
    /// <summary>
    /// Sets the search directories for a scan, runs the scan in a separate thread
    /// and reports progress back to the caller.
    /// </summary>
    public class PatcherController
    {
        public bool ScanZips { get; set; }
        public List<string> PathsToScan;
        public FtpConnectionInfo FtpConnectionInfo;

        public PatcherProgress Progress;
        private readonly List<IPatchSet> _patchSets;

        public PatcherController(PatcherProgress progress)
        {
#if TRACE
            ActivityLog.LogActivity("Patcher: ");
#endif
            Progress = progress;
            PathsToScan = new List<string>();
            FtpConnectionInfo = null;
            _patchSets = new List<IPatchSet>();
            ScanZips = true;
        }

        public void Reset()
        {
            Progress.ResetForScanning();
            PathsToScan.Clear();
        }

        public void StartScan()
        {
#if TRACE
            ActivityLog.LogActivity("Patcher:StartScan ");
#endif

            Progress.ResetForScanning();
            Progress.Status = PatcherStatus.scanning;

            Thread thread = new Thread(InternalDoScan);
            thread.Start();
        }

        public void AddPatchSet(IPatchSet patchSet)
        {
            _patchSets.Add(patchSet);
        }

        public IEnumerable<IPatchSet> PatchSets
        {
            get { return _patchSets; }
        }

        private void InternalDoScan()
        {
#if TRACE
            ActivityLog.LogActivity("Patcher: InternalDoScan");
#endif

            if (Progress.PatchType == PatcherType.Ftp)
            {
                if (FtpConnectionInfo == null)
                {
                    Progress.ErrorEncountered = true;
                }
                else
                {
                    FtpPatcher patcher = new FtpPatcher(Progress, PatchSets, FtpConnectionInfo, ScanZips);
                    patcher.Search(FtpConnectionInfo.Folder);
                }
            }
            else if (Progress.PatchType == PatcherType.Local)
            {
                // search each local path
                foreach (string path in PathsToScan)
                {
                    if (Progress.CancelScanning == false)
                    {
                        LocalPatcher patcher = new LocalPatcher(Progress, PatchSets, ScanZips);
                        patcher.Search(path);
                    }
                }
            }

            if (Progress.CancelScanning)
            {
                Progress.Status = PatcherStatus.cancelled;
            }
            else
            {
                Progress.Status = PatcherStatus.complete;
            }
        }

        public void StartUpdate()
        {
#if TRACE
            ActivityLog.LogActivity("Patcher: StartUpdate");
#endif

            if (Progress == null)
            {
                return;
            }

            Progress.ResetForUpdating();
            Progress.Status = PatcherStatus.updating;

            Thread thread = new Thread(InternalDoUpdate);
            thread.Start();
        }

        private void InternalDoUpdate()
        {
#if TRACE
            ActivityLog.LogActivity("Patcher: InternalDoUpdate");
#endif

            if (Progress.PatchType == PatcherType.Ftp)
            {
                FtpPatcher patcher = new FtpPatcher(Progress, PatchSets, FtpConnectionInfo, ScanZips);
                patcher.Update();
            }
            else if (Progress.PatchType == PatcherType.Local)
            {
                LocalPatcher patcher = new LocalPatcher(Progress, PatchSets, ScanZips);
                patcher.Update();
            }

            if (Progress.CancelUpdating)
            {
                Progress.Status = PatcherStatus.cancelled;
            }
            else
            {
                Progress.Status = PatcherStatus.complete;
            }
        }
    }
}
