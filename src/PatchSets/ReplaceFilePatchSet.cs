/*
 * Recognises files by their hash. At construction it hashes every file in a bad-files folder
 * together with its same-named file in a good-files folder, plus each good file that has no bad
 * counterpart. FindMatchingFile compares a scanned file's hash against that list: a bad hash marks
 * the file for replacement by the good file, and a good hash marks it up to date. Any other hash
 * goes to the optional future-check delegate, or the file is reported as unrecognized.
 */
using System.Collections.Generic;
using System.IO;
using Zaldaren.IEUpdater.FileScanner.Patcher.Design;
using Zaldaren.IEUpdater.FileScanner.PatchSets;

namespace Zaldaren.IEUpdater.PatchSets
{
    public class ReplaceFilePatchSet : PatchSetBase
    {
        /// <summary>
        /// Filled once by LoadReplacements, with bad-folder pairs first and good-only entries
        /// after; the first entry that matches wins.
        /// </summary>
        private readonly List<ReplacementFile> Replacements;
        private string GoodFilesFolder { get; set; }
        private string BadFilesFolder { get; set; }

        /// <summary>
        /// Optional, and consulted only when no hash matches.
        /// </summary>
        private CheckFutureDelegate FutureCheck { get; set; }
        public ReplaceFilePatchSet(string goodFiles, string badFiles, string filespec, CheckFutureDelegate checkFutureDelegate = null)
        {
            this.GoodFilesFolder = goodFiles;
            this.BadFilesFolder = badFiles;
            this.Filespec = filespec;

            this.Replacements = new List<ReplacementFile>();
            // Construction reads and hashes every file in both folders, so both must exist and be
            // readable when the patch set is created.
            LoadReplacements();

            this.FutureCheck = checkFutureDelegate;
        }

        public override MatchingFile FindMatchingFile(string filename, string localPath, string absPath)
        {
            MatchingFile match = null;
            string hash = MD5Util.ComputeHash(localPath);

            foreach (ReplacementFile replacement in Replacements)
            {
                // A file too large to hash has an empty hash, which must not equal a large copy's.
                if (hash.Length == 0)
                {
                    break;
                }
                // Within each entry the bad hash is tested before the good one, and the loop stops
                // at the first entry that matches either.
                if (replacement.BadHash == hash)
                {
                    ActivityLog.LogActivity("REPLACE: " + absPath + "Matches: " + replacement.FileName);
                    match = new MatchingFile(MatchingFileStatus.needsUpdating, absPath, replacement.FileName);
                    break;
                }
                else if (replacement.GoodHash == hash)
                {
                    ActivityLog.LogActivity("GOOD: " + absPath + "Matches: " + replacement.FileName);
                    match = new MatchingFile(MatchingFileStatus.upToDate, absPath, string.Empty);
                    break;
                }
            }
            // Also reached when the hash is empty or there are no replacements. The delegate
            // receives localPath, so it can inspect the file itself.
            if (match == null)
            {
                if (FutureCheck != null && FutureCheck(localPath))
                {
                    ActivityLog.LogActivity("KNOWN GOOD: " + absPath);
                    match = new MatchingFile(MatchingFileStatus.upToDate, absPath, string.Empty);
                }
                else
                {
                    ActivityLog.LogActivity("????: " + absPath);
                    match = new MatchingFile(MatchingFileStatus.unrecognized, absPath, string.Empty);
                }
            }
            return match;
        }

        /// <summary>
        /// Hash the bad and good files and create a replacement file
        /// </summary>
        /// <param name="badFile">There is no known bad file, this is a patch to change any instance of a particular file to be a good file</param>
        /// <param name="goodFile">Known good replacement file</param>
        /// <returns></returns>
        private static ReplacementFile CreateReplacement(string badFile, string goodFile)
        {
            string hashofgood;
            // goodFile must exist: for a bad file with no same-named good file, this OpenRead
            // throws and construction fails.
            using (Stream s = File.OpenRead(goodFile))
            {
                hashofgood = MD5Util.ComputeHash(s);
                s.Close();
            }
            string hashofbad;
            if (!string.IsNullOrEmpty(badFile))
            {
                using (Stream s = File.OpenRead(badFile))
                {
                    hashofbad = MD5Util.ComputeHash(s);
                    s.Close();
                }
            }
            else
            {
                // The "~" prefix keeps this entry's bad hash different from its good hash, so a
                // good-only entry is matched through its good hash.
                hashofbad = "~" + hashofgood;   // We are catching any possible mismatch static ("~") METADATA filename
            }
            // The good file's path becomes FileName, which FindMatchingFile passes into the match
            // as the replacement.
            return new ReplacementFile(goodFile, hashofbad, hashofgood);
        }
        /// <summary>
        /// Look for files in a good files folder, and compare against bad files in a bad files folder.  
        ///     These must match in filename
        /// </summary>
        private void LoadReplacements()
        {
            // Good-file paths already paired with a bad file; the second loop skips these so each
            // good file yields one entry.
            List<string> done = new List<string>();

            foreach (string badFile in Directory.GetFiles(this.BadFilesFolder))
            {
                ActivityLog.LogActivity("Loading bad file: " + badFile);
                string filename = Path.GetFileName(badFile);
                // Pairing is by file name: BadFiles\a.dll pairs with GoodFiles\a.dll.
                string goodFile = Path.Combine(this.GoodFilesFolder, filename);
                done.Add(goodFile);
                ReplacementFile repl = CreateReplacement(badFile, goodFile);
                this.Replacements.Add(repl);
            }

            foreach (string goodFile in Directory.GetFiles(this.GoodFilesFolder))
            {
                ActivityLog.LogActivity("Loading good file: " + goodFile);
                // Both loops build paths from the same folder string, so this case-sensitive
                // Contains compares like with like. With a.dll in both folders and b.dll only in
                // the good one, only b.dll is added here.
                if (!done.Contains(goodFile))
                {
                    ReplacementFile repl = CreateReplacement(null, goodFile);
                    this.Replacements.Add(repl);
                }
            }
            // Check the collects, make sure the sames don't match differents and vice-versa
            foreach (ReplacementFile replFirst in this.Replacements)
            {
                foreach (ReplacementFile replSecond in this.Replacements)
                {
                    if (replFirst.FileName != replSecond.FileName)
                    {
                        if (replFirst.BadHash == replSecond.BadHash)
                        {
                            ActivityLog.LogActivity("ERROR: bad hashes match: " + replFirst.FileName + " matches " + replSecond.FileName);
                        }
                        if (replFirst.BadHash == replSecond.GoodHash)
                        {
                            ActivityLog.LogActivity("ERROR: bad hash matches good: " + replFirst.FileName + " matches " + replSecond.FileName);
                        }
                    }
                }
            }
        }
    }
}
