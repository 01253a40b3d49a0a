/*
 * Unit tests for the rules the jobs depend on. They cover how ReplaceFilePatchSet sorts scripts
 * against good and bad copies, how PresenterHtmlUpdater rewrites old player pages, and how
 * ZipPatchSet handles nested, password-protected and broken archives. They also cover
 * LocalPatcher's backup numbering and error handling, cancellation through PatcherController, and
 * the ZipRename.Zip helpers. Each test works in fresh folders from TestEnv.NewTree and writes its
 * inputs with Write.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;
using Zaldaren.IEUpdater;
using Zaldaren.IEUpdater.FileScanner.Patcher;
using Zaldaren.IEUpdater.FileScanner.Patcher.Design;
using Zaldaren.IEUpdater.FileScanner.Patcher.Files;
using Zaldaren.IEUpdater.FileScanner.PatchSets;
using Zaldaren.IEUpdater.PatchSets;

namespace Tests
{
    /// <summary>
    /// The rules that the jobs rest on.
    /// </summary>
    public class RuleTests
    {
        private static ReplaceFilePatchSet EnSet()
        {
            // The en.js set with the program's own good and bad folders, plus
            // StudioFutureJS.CheckFile as an extra check. The big set below is built without such
            // a check.
            return new ReplaceFilePatchSet(StringConst.GOOD_EN_FOLDER, StringConst.BAD_EN_FOLDER, StringConst.EN_JS_TO_REPLACE, StudioFutureJS.CheckFile);
        }

        private static string Write(string dir, string name, string text)
        {
            // Creates any missing parent folders, so names such as "a/player.html" work, and
            // returns the full path.
            string path = Path.Combine(dir, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void ReplaceFilePatchSetTellsBadGoodFutureAndUnrecognisedScripts()
        {
            string dir = TestEnv.NewTree();
            string good = File.ReadAllText(TestEnv.Good("EN", "en.js"));
            ReplaceFilePatchSet set = EnSet();
            // Filename matching ignores case.
            Assert.True(set.DoesFilenameMatch("EN.JS"));

            MatchingFile bad = set.FindMatchingFile("en.js", TestEnv.Bad("EN", "en.js"), "bad");
            Assert.Equal(MatchingFileStatus.needsUpdating, bad.Status);
            // For a bad copy, the replacement is the good file's path.
            Assert.Equal(TestEnv.Good("EN", "en.js"), bad.ReplacementFilename);
            Assert.Equal(MatchingFileStatus.upToDate, set.FindMatchingFile("en.js", TestEnv.Good("EN", "en.js"), "good").Status);
            // A good script with an extra comment line in front still counts as up to date, while
            // unrelated text is unrecognised.
            Assert.Equal(MatchingFileStatus.upToDate, set.FindMatchingFile("en.js", Write(dir, "future.js", "// later\n" + good), "future").Status);
            Assert.Equal(MatchingFileStatus.unrecognized, set.FindMatchingFile("en.js", Write(dir, "other.js", "// other\n"), "other").Status);

            // Files over a megabyte are not hashed, so a large file never matches a large bad copy.
            Write(dir, "bad/big.js", new string('a', 1100000));
            Write(dir, "good/big.js", "// good\n");
            ReplaceFilePatchSet big = new ReplaceFilePatchSet(Path.Combine(dir, "good"), Path.Combine(dir, "bad"), "big.js");
            // 1,100,000 characters is above a megabyte (1,048,576 bytes), both for the bad copy
            // and for the file being checked.
            Assert.Equal(MatchingFileStatus.unrecognized, big.FindMatchingFile("big.js", Write(dir, "big.js", new string('b', 1100000)), "big").Status);
        }

        /// <summary>
        /// Only a 5.0.0 page that still has the browser marker counts as old. The newer versions
        /// and the page without the marker are left alone.
        /// </summary>
        [Theory]
        [InlineData("5.0.0 (Dev)", "// Browser", true)]
        [InlineData("6.0.1 (Dev)", "// Browser", false)]
        [InlineData("7.0.0 (Dev)", "// Browser", false)]
        [InlineData("5.0.0 (Dev)", "// Other", false)]
        public void PresenterHtmlUpdaterRewritesOnlyOlderPagesWithTheOldTest(string version, string marker, bool old)
        {
            // Each case is TestEnv.OldPage with its version string and marker swapped.
            string page = TestEnv.OldPage.Replace("5.0.0 (Dev)", version).Replace("// Browser", marker);
            string path = Write(TestEnv.NewTree(), "player.html", page);

            Assert.Equal(old, PresenterHtmlUpdater.CheckFile(path));
            // UpdateFile returns whether it rewrote the page, which matches CheckFile's verdict.
            Assert.Equal(old, PresenterHtmlUpdater.UpdateFile(path));

            string text = File.ReadAllText(path);
            // A rewritten page sets IE6Above to false, derives IE6 from it, and no longer tests
            // for "MSIE 6.".
            Assert.Equal(old, text.Contains("var IE6Above = false;") && text.Contains("var IE6 = IE6Above;") && !text.Contains("MSIE 6."));
            // An old page ends up with exactly one 5.0.1 line. Pages left alone have none.
            Assert.Equal(old ? 1 : 0, text.Split('\n').Count(l => l.Contains("5.0.1 (Dev)")));
            // The rewrite leaves no backup or temporary file beside the page.
            Assert.Equal(new[] { "player.html" }, Directory.GetFiles(Path.GetDirectoryName(path)).Select(Path.GetFileName));
            // An updated page carries update number 1 and is not taken for an old one again.
            Assert.False(PresenterHtmlUpdater.CheckFile(path));
        }

        [Fact]
        public void PresenterHtmlUpdaterLeavesAPageWithoutTheOldTestAndDropsNs4ConditionsFromVersion4()
        {
            string dir = TestEnv.NewTree();
            // With the IE6 test changed to MSIE 7., the page is not taken for an old one and is
            // not touched.
            string noTest = Write(dir, "a/player.html", TestEnv.OldPage.Replace("MSIE 6.", "MSIE 7."));
            Assert.False(PresenterHtmlUpdater.CheckFile(noTest));
            Assert.False(PresenterHtmlUpdater.UpdateFile(noTest));

            string v4 = Write(dir, "b/player.html", TestEnv.OldPage.Replace("5.0.0 (Dev)", "4.0.0.0 (Dev)"));
            Assert.True(PresenterHtmlUpdater.UpdateFile(v4));
            // In a version 4 page, the block follows on its own line once the condition in front
            // of it is gone.
            Assert.Contains("\n { x(); }", File.ReadAllText(v4));
        }

        [Fact]
        public void ZipPatchSetPatchesNestedZipsAndReportsLockedAndBrokenOnes()
        {
            string dir = TestEnv.NewTree();
            ZipPatchSet set = new ZipPatchSet(new PatcherProgress());
            set.AddPatchSet(EnSet());
            Assert.True(set.DoesFilenameMatch("a.zip"));
            // Backup zips are not matched, so earlier backups are not scanned again.
            Assert.False(set.DoesFilenameMatch("a" + ZipPatchSet.ZIP_BACKUP_10));
            Assert.False(set.DoesFilenameMatch("a" + ZipPatchSet.ZIP_BACKUP_11));

            string inner = TestEnv.NewTree();
            File.Copy(TestEnv.Bad("EN", "en.js"), Path.Combine(inner, "en.js"));
            string outer = TestEnv.NewTree();
            new FastZip().CreateZip(Path.Combine(outer, "inner.zip"), inner, false, null);
            string nested = Path.Combine(dir, "outer.zip");
            // outer.zip holds inner.zip, which holds a bad en.js, so the bad script is two
            // archives deep.
            new FastZip().CreateZip(nested, outer, false, null);

            MatchingFile match = set.FindMatchingFile("outer.zip", nested, nested);
            Assert.Equal(MatchingFileStatus.needsUpdating, match.Status);
            string check = TestEnv.NewTree();
            // The replacement is a patched copy of the archive. Unzipping it, and then the inner
            // zip, exposes the good script.
            ZipRename.Zip.UnZipFiles(match.ReplacementFilename, check);
            ZipRename.Zip.UnZipFiles(Path.Combine(check, "inner.zip"), check);
            Assert.Equal(File.ReadAllText(TestEnv.Good("EN", "en.js")), File.ReadAllText(Path.Combine(check, "en.js")));

            string locked = Path.Combine(dir, "locked.zip");
            FastZip withPassword = new FastZip();
            withPassword.Password = "pw";
            withPassword.CreateZip(locked, inner, false, null);
            Assert.Equal(MatchingFileStatus.passwordProtectedZip, set.FindMatchingFile("locked.zip", locked, locked).Status);

            string broken = Write(dir, "broken.zip", "this is no zip");
            // A text file with a .zip name is reported as an invalid zip, not as unrecognised.
            Assert.Equal(MatchingFileStatus.invalidZip, set.FindMatchingFile("broken.zip", broken, broken).Status);
        }

        [Fact]
        public void LocalPatcherNumbersBackupsSkipsTheTempFolderAndGoesOnAfterAFailure()
        {
            string dir = TestEnv.NewTree();
            string temp = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            File.Copy(TestEnv.Bad("EN", "en.js"), Path.Combine(Directory.CreateDirectory(temp).FullName, "en.js"));
            PatcherProgress progress = new PatcherProgress();
            LocalPatcher patcher = new LocalPatcher(progress, new IPatchSet[] { EnSet() }, true);
            // A folder under the system temp path is not searched, even though it holds a bad
            // en.js, and nothing is recorded.
            Assert.False(patcher.Search(temp));
            Assert.Empty(progress.MatchingFiles);

            string target = Write(dir, "en.js", "old");
            // An existing en_backup.js pushes the new backup to en_backup2.js.
            Write(dir, "en_backup.js", "older");
            // This match points at a replacement that does not exist, so its update fails.
            MatchingFile missing = new MatchingFile(MatchingFileStatus.needsUpdating, Write(dir, "ap.js", "ap"), Path.Combine(dir, "gone.js"));
            MatchingFile present = new MatchingFile(MatchingFileStatus.needsUpdating, target, TestEnv.Good("EN", "en.js"));
            missing.DoUpdate = present.DoUpdate = true;
            // The failing match is queued first, so the good one shows that updating goes on after
            // a failure.
            progress.AddMatchingFile(missing);
            progress.AddMatchingFile(present);
            List<string> errors = new List<string>();
            progress.OnUpdateError += (s, e) => errors.Add(e.Filename);

            patcher.Update();

            // Exactly one error is raised, for the failing file, and the run still ends as
            // complete.
            Assert.Equal(new[] { missing.Filename }, errors);
            Assert.True(progress.ErrorEncountered);
            Assert.Equal(File.ReadAllText(TestEnv.Good("EN", "en.js")), File.ReadAllText(target));
            Assert.Equal("old", File.ReadAllText(Path.Combine(dir, "en_backup2.js")));
            Assert.Equal(PatcherStatus.complete, progress.Status);
        }

        [Fact]
        public void StoppedScanAndStoppedUpdateEndCancelled()
        {
            string tree = TestEnv.CourseTree(TestEnv.NewTree());
            PatcherProgress progress = new PatcherProgress();
            PatcherController patcher = new PatcherController(progress);
            patcher.AddPatchSet(EnSet());
            progress.PatchType = PatcherType.Local;
            patcher.PathsToScan.Add(tree);
            // Cancelling on the first folder event ends the scan as cancelled, with nothing found.
            progress.OnScanningNewFolder += (s, e) => progress.CancelScanning = true;
            patcher.StartScan();
            TestEnv.WaitWhile(() => progress.Status == PatcherStatus.scanning);
            Assert.Equal(PatcherStatus.cancelled, progress.Status);
            Assert.Empty(progress.MatchingFiles);

            string first = Write(tree, "one/en.js", "1");
            string second = Write(tree, "two/en.js", "2");
            foreach (string file in new[] { first, second })
            {
                MatchingFile match = new MatchingFile(MatchingFileStatus.needsUpdating, file, TestEnv.Good("EN", "en.js"));
                match.DoUpdate = true;
                progress.AddMatchingFile(match);
            }
            // Cancelling on the first progress change stops the update before the second file,
            // which keeps its text "2".
            progress.OnUpdateProgressChanged += (s, e) => progress.CancelUpdating = true;
            patcher.StartUpdate();
            TestEnv.WaitWhile(() => progress.Status == PatcherStatus.updating);
            Assert.Equal(PatcherStatus.cancelled, progress.Status);
            Assert.Equal("2", File.ReadAllText(second));
        }

        [Fact]
        public void ZipHelpersRoundTripAFolder()
        {
            string dir = TestEnv.NewTree();
            // The source path is joined with a backslash, so this test assumes Windows paths.
            string source = dir + "\\source";
            Write(dir, "source/a.txt", "a");
            Write(dir, "source/sub/b.txt", "b");
            Write(dir, "source/sub/deep/c.txt", "c");
            string zip = Path.Combine(dir, "out.zip");
            Assert.True(ZipRename.Zip.ZipDirectory(source, ref zip));

            // Listing and reading work while another reader has the archive open.
            using (File.OpenRead(zip))
            {
                // GetFiles lists only entries directly in the given folder, so the root gives
                // a.txt but not the deeper files. Entry names use forward slashes.
                Assert.Equal(new[] { "a.txt" }, ZipRename.Zip.GetFiles(zip, "", "*.txt"));
                Assert.Equal(new[] { "sub/b.txt" }, ZipRename.Zip.GetFiles(zip, "sub", "*.txt"));
                Assert.Equal(new[] { "sub/deep/c.txt" }, ZipRename.Zip.GetFiles(zip, "sub/deep", "*.txt"));
                using (Stream entry = ZipRename.Zip.GetStream(zip, "sub/b.txt"))
                {
                    Assert.Equal("b", new StreamReader(entry).ReadToEnd());
                }
            }

            string withFolder = Path.Combine(dir, "folder.zip");
            using (ZipFile created = ZipRename.Zip.Create(withFolder))
            {
                created.BeginUpdate();
                // An explicit folder entry sits before the file entry, which UnZipFiles must
                // handle when it extracts.
                created.AddDirectory("sub");
                created.Add(Path.Combine(dir, "source", "sub", "b.txt"), "sub/b.txt");
                created.CommitUpdate();
            }
            string target = Path.Combine(dir, "target");
            // The target folder does not exist beforehand, and extraction recreates the sub folder
            // under it.
            Assert.True(ZipRename.Zip.UnZipFiles(withFolder, target));
            Assert.Equal("b", File.ReadAllText(Path.Combine(target, "sub", "b.txt")));
        }
    }
}
