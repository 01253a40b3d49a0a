/*
 * Scans a zip archive by copying it into a new temp folder, extracting it there and running a
 * nested ZipPatcher over the extracted tree with the same patch sets plus this one, so archives
 * inside archives are scanned too. When the nested scan finds files to replace, the patcher writes
 * the replacements into the extracted copy and the folder is zipped again into updated.zip. Errors
 * raised once the temp folders exist are caught and turned into a status, so each of those
 * outcomes yields a MatchingZipFile carrying the temp folder.
 */
using System.Collections.Generic;
using System.IO;
using Zaldaren.IEUpdater.FileScanner.Patcher;
using Zaldaren.IEUpdater.FileScanner.Patcher.Design;

namespace Zaldaren.IEUpdater.FileScanner.PatchSets
{
    public class ZipPatchSet : PatchSetBase
    {
        /// <summary>
        /// Suffixes of backup archives. DoesFilenameMatch skips them, and GetBackupFilename builds
        /// zip backup names from ZIP_BACKUP_11, so data.zip backs up to data_backupIE11.zip.
        /// </summary>
        public static string ZIP_BACKUP_10 = "_backupIE10.zip";
        public static string ZIP_BACKUP_11 = "_backupIE11.zip";

        List<IPatchSet> patchsets;
        PatcherProgress progress;

        public ZipPatchSet(PatcherProgress progress)
        {
            this.patchsets = new List<IPatchSet>();
            // Adding itself lets the nested ZipPatcher recognise archives found inside an
            // extracted archive and recurse into them.
            this.patchsets.Add(this);
            this.progress = progress;
        }
        public void AddPatchSet(IPatchSet patchSet)
        {
            this.patchsets.Add(patchSet);
        }

        public override bool DoesFilenameMatch(string filename)
        {
            // The comparison is case-sensitive, so a name ending in ".ZIP" is not matched.
            return filename.EndsWith(".zip") && !filename.EndsWith(ZIP_BACKUP_10) && !filename.EndsWith(ZIP_BACKUP_11);
        }
        public override MatchingFile FindMatchingFile(string filename, string localPath, string absPath)
        {
            MatchingFile match = null;
            // The "N" GUID format gives a 32-hex-digit folder name that differs on each call.
            // GetTempPath ends with a separator, so plain concatenation forms a valid path.
            string tempFolder = Path.GetTempPath() + System.Guid.NewGuid().ToString("N");
            Directory.CreateDirectory(tempFolder);
            string contentFolder = tempFolder + "\\ZipContent";
            Directory.CreateDirectory(contentFolder);

            try
            {
                string tempFile = tempFolder + "\\" + filename;
                // Extraction and rebuilding act on this copy, so the archive at localPath is not
                // modified here.
                File.Copy(localPath, tempFile, true);

                if (ZipRename.Zip.UnZipFiles(tempFile, contentFolder))
                {
                    // scanZips is true so nested archives are opened. ZipPatcher keeps its matches
                    // apart from the shared progress and never writes backups inside the extracted
                    // copy.
                    ZipPatcher patcher = new ZipPatcher(progress, patchsets, true);
                    bool updatesFound = patcher.Search(contentFolder);
                    if (updatesFound)
                    {
                        ActivityLog.LogActivity("UPDATE: " + absPath);
                        // Update must run before ZipDirectory: it copies replacements over the
                        // extracted files, which are what gets zipped.
                        patcher.Update();
                        string updatedZip = tempFolder + "\\updated.zip";
                        // updatedZip is passed by ref, and the value it holds after the call is
                        // what goes into the match.
                        ZipRename.Zip.ZipDirectory(contentFolder, ref updatedZip);
                        match = new MatchingZipFile(MatchingFileStatus.needsUpdating, absPath, updatedZip, tempFolder);
                    }
                    else
                    {
                        ActivityLog.LogActivity("GOOD: " + absPath);
                        match = new MatchingZipFile(MatchingFileStatus.upToDate, absPath, string.Empty, tempFolder);
                    }
                    // The content folder is removed only on this path; tempFolder, which holds
                    // updated.zip, is kept and handed to the match.
                    ZipRename.FileHelper.DeleteDirectory(contentFolder, true);
                }
                else
                {
                    ActivityLog.LogActivity("INVALID Or PASSWORD PROTECTED ZIP: " + absPath);
                    match = new MatchingZipFile(MatchingFileStatus.errorNotScanned, absPath, string.Empty, tempFolder);
                }
            }
            catch (ICSharpCode.SharpZipLib.Zip.ZipException ex)
            {
                // The exception type is the same for both cases, so the message text is what
                // separates password-protected archives from damaged ones.
                if (ex.Message.ToLower().Contains("password"))
                {
                    ActivityLog.LogActivity("COULD NOT OPEN PASSWORD PROTECTED ZIP: " + absPath);
                    match = new MatchingZipFile(MatchingFileStatus.passwordProtectedZip, absPath, string.Empty, tempFolder);
                }
                else
                {
                    ActivityLog.LogActivity("COULD NOT OPEN ZIP: " + absPath);
                    match = new MatchingZipFile(MatchingFileStatus.invalidZip, absPath, string.Empty, tempFolder);
                }
            }
            catch (System.Exception)
            {
                ActivityLog.LogActivity("ERROR: " + absPath);
                match = new MatchingZipFile(MatchingFileStatus.errorNotScanned, absPath, string.Empty, tempFolder);
            }

            return match;
        }
    }
}
