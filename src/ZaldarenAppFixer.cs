/*
 * Finds an installation folder from the registry and, if one is found, scans it with five
 * replace-file patch sets and then applies every update the scan flags. The same five sets go both
 * into a ZipPatchSet and into the PatcherController. The zip set and the controller are built on
 * one PatcherProgress, which FixStudio polls to wait and reads to pick the files to update.
 */
using System.IO;

using Zaldaren.IEUpdater.FileScanner.Patcher;
using Zaldaren.IEUpdater.FileScanner.Patcher.Files;
using Zaldaren.IEUpdater.FileScanner.Patcher.Design;
using Zaldaren.IEUpdater.FileScanner.PatchSets;
using Zaldaren.IEUpdater.PatchSets;



namespace Zaldaren.IEUpdater
{
    public class ZaldarenAppFixer
    {
        public void FixStudio()
        {
            string sStudioPath = FindStudioPath();
            if (sStudioPath != null && sStudioPath.Length > 0)
            {
                PatcherProgress oProgress = new PatcherProgress();
                // Each set pairs a good and a bad folder with the file to replace and
                // StudioFutureJS.CheckFile.
                IPatchSet oEnPatchSet = new ReplaceFilePatchSet(StringConst.GOOD_EN_FOLDER, StringConst.BAD_EN_FOLDER, StringConst.EN_JS_TO_REPLACE, StudioFutureJS.CheckFile);
                IPatchSet oQmPatchSet = new ReplaceFilePatchSet(StringConst.GOOD_QM_FOLDER, StringConst.BAD_QM_FOLDER, StringConst.QM_INSTALL_JS_TO_REPLACE, StudioFutureJS.CheckFile);
                IPatchSet oApPatchSet = new ReplaceFilePatchSet(StringConst.GOOD_AP_FOLDER, StringConst.BAD_AP_FOLDER, StringConst.AP_JS_TO_REPLACE, StudioFutureJS.CheckFile);
                IPatchSet oLmsPatchSet = new ReplaceFilePatchSet(StringConst.GOOD_LMS_FOLDER, StringConst.BAD_LMS_FOLDER, StringConst.LMS_JS_TO_REPLACE, StudioFutureJS.CheckFile);
                IPatchSet oAiccPatchSet = new ReplaceFilePatchSet(StringConst.GOOD_AICC_FOLDER, StringConst.BAD_AICC_FOLDER, StringConst.AICC_JS_TO_REPLACE, StudioFutureJS.CheckFile);
                ZipPatchSet oZipSet = new ZipPatchSet(oProgress);
                oZipSet.AddPatchSet(oEnPatchSet);
                oZipSet.AddPatchSet(oQmPatchSet);
                oZipSet.AddPatchSet(oApPatchSet);
                oZipSet.AddPatchSet(oLmsPatchSet);
                oZipSet.AddPatchSet(oAiccPatchSet);

                PatcherController oPatch = new PatcherController(oProgress);
                oPatch.AddPatchSet(oEnPatchSet);
                oPatch.AddPatchSet(oQmPatchSet);
                oPatch.AddPatchSet(oApPatchSet);
                oPatch.AddPatchSet(oLmsPatchSet);
                oPatch.AddPatchSet(oAiccPatchSet);
                oPatch.AddPatchSet(oZipSet);
                oPatch.PathsToScan.Add(sStudioPath);

                oProgress.PatchType = PatcherType.Local;
                oPatch.StartScan();
                
                // Polls every 250 ms, with no time limit, while the status is idle or scanning.
                while (oProgress.Status == PatcherStatus.scanning || oProgress.Status == PatcherStatus.idle)
                {
                    System.Threading.Thread.Sleep(250);
                }

                // Only files marked needsUpdating are flagged for StartUpdate.
                if (oProgress.ReplacementsFound > 0)
                {
                    // set files for update
                    foreach (MatchingFile file in oProgress.MatchingFiles)
                    {
                        if (file.Status == MatchingFileStatus.needsUpdating)
                            file.DoUpdate = true;
                    }

                    //do update 
                    oPatch.StartUpdate();

                    // The update also runs in the background, so this waits until the status
                    // leaves scanning and updating.
                    while (oProgress.Status == PatcherStatus.scanning || oProgress.Status == PatcherStatus.updating)
                    {
                        System.Threading.Thread.Sleep(250);
                    };
                }
            }
            else
            {
                ActivityLog.LogActivity("Studio NOT FOUND");
            }
        }

        /// <summary>
        /// Reads the Path value of a read-only key and goes up two folder levels:
        /// "C:\A\B\addin.dll" gives "C:\A". Returns "" when the key or the value is missing, and
        /// null when the value is not a string; FixStudio treats both as not found.
        /// </summary>
        private string FindStudioPath()
        {
            Microsoft.Win32.RegistryKey oKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Office\\10.0\\PowerPoint\\AddIns\\zaldaren", false);
            string path = "";
            if (oKey != null)
            {
                object oPath = oKey.GetValue("Path");
                if (oPath != null)
                {
                    path = oPath as string;
                    path = Path.GetDirectoryName(path);
                    path = Path.GetDirectoryName(path);
                }
                oKey.Close();
            }

            return path;
        }
    }
}
