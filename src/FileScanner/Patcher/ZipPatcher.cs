/*
 * Reuses the LocalPatcher walk on an extracted archive without disturbing the shared progress: its
 * matches go to a private list, and writes to folder, count and status are discarded.
 */
using System.Collections.Generic;
using Zaldaren.IEUpdater.FileScanner.Patcher.Design;
using Zaldaren.IEUpdater.FileScanner.PatchSets;

namespace Zaldaren.IEUpdater.FileScanner.Patcher
{
    public class ZipPatcher : LocalPatcher
    {

        List<MatchingFile> matchingfiles;
        public ZipPatcher(PatcherProgress progress, IEnumerable<IPatchSet> patchSets, bool scanZips) :
            base(progress, patchSets, scanZips)
        {
            matchingfiles = new List<MatchingFile>();
        }

        public override bool AlwaysSkipBackups { get { return true; } }
        /// <summary>
        /// An empty list lets it search extracted content, which lies under the temp path the base
        /// class skips.
        /// </summary>
        public override string[] SkipFolders { get { return new string[] { }; } }
        public override string CurrentFolder { get { return base.CurrentFolder; } set { } }
        public override int FoldersScanned { get { return base.FoldersScanned; } set { } }
        /// <summary>
        /// Ignoring the setter stops the nested Update from setting the shared status to complete
        /// while the outer scan continues.
        /// </summary>
        public override PatcherStatus UpdateCompleteStatus { get { return PatcherStatus.scanning; } set { } }
        public override IEnumerable<MatchingFile> MatchingFiles { get { return matchingfiles; } }
        /// <summary>
        /// Marks each match for Update and keeps it out of the shared progress, so nested matches
        /// raise no replacement events.
        /// </summary>
        public override void AddMatchingFile(MatchingFile match) { match.DoUpdate = true; matchingfiles.Add(match); }
    }
}
