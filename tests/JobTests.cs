/*
 * End-to-end xUnit tests that drive whole jobs through the program's own objects. The jobs are
 * fixing a registered Studio install, local and FTP scans through the shared PatcherController,
 * and clicking through the wizard form. The tests depend on TestEnv for fresh folders, known good
 * and bad scripts, a standard course tree and a local FTP server. GetPatcher.Instance is one
 * shared patcher, so each test resets it or configures it before use. ScanAndUpdate is the common
 * path: scan, wait, check that exactly three files need updating, tick them, update, and wait
 * again.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;
using Zaldaren.IEUpdater;
using Zaldaren.IEUpdater.FileScanner.Patcher;
using Zaldaren.IEUpdater.FileScanner.Patcher.Design;

namespace Tests
{
    /// <summary>
    /// One test a job, through the program's own wiring.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// The machine-wide registry key that FixStudio looks up. Creating and deleting it needs
        /// write access to HKLM.
        /// </summary>
        private const string AddinKey = "SOFTWARE\\Microsoft\\Office\\10.0\\PowerPoint\\AddIns\\zaldaren";

        private static void ScanAndUpdate(PatcherController patcher)
        {
            patcher.StartScan();
            // The scan runs in the background, so the test polls the status until it leaves
            // scanning.
            TestEnv.WaitWhile(() => patcher.Progress.Status == PatcherStatus.scanning);
            Assert.Equal(PatcherStatus.complete, patcher.Progress.Status);
            MatchingFile[] found = patcher.Progress.MatchingFiles.Where(f => f.Status == MatchingFileStatus.needsUpdating).ToArray();
            // Names are sorted so the order in which files are found does not matter. A course
            // tree must yield exactly one zip, one script and one page that need updating.
            Assert.Equal(new[] { "both.zip", "en.js", "player.html" }, found.Select(f => Path.GetFileName(f.Filename)).OrderBy(n => n));
            foreach (MatchingFile file in found)
            {
                // Only files with DoUpdate set are expected to be changed by StartUpdate.
                file.DoUpdate = true;
            }
            patcher.StartUpdate();
            TestEnv.WaitWhile(() => patcher.Progress.Status == PatcherStatus.updating);
            Assert.Equal(PatcherStatus.complete, patcher.Progress.Status);
        }

        [Fact]
        public void FixStudioReplacesBadScriptsOfTheRegisteredAddinOnly()
        {
            // Builds a fake install: a player folder with a bad en.js, a good install.js and an
            // unknown ap.js, plus a pkg.zip at the root that holds a bad lms.js.
            string studio = TestEnv.NewTree();
            string scripts = Path.Combine(studio, "player");
            Directory.CreateDirectory(scripts);
            Directory.CreateDirectory(Path.Combine(studio, "addin"));
            File.Copy(TestEnv.Bad("EN", "en.js"), Path.Combine(scripts, "en.js"));
            File.Copy(TestEnv.Good("QM", "install.js"), Path.Combine(scripts, "install.js"));
            File.WriteAllText(Path.Combine(scripts, "ap.js"), "// not one of ours\n");
            string zipped = TestEnv.NewTree();
            File.Copy(TestEnv.Bad("LMS", "lms.js"), Path.Combine(zipped, "lms.js"));
            new ICSharpCode.SharpZipLib.Zip.FastZip().CreateZip(Path.Combine(studio, "pkg.zip"), zipped, false, null);
            // A snapshot of every file's text, taken in enumeration order, to compare against
            // after a run without the registry key.
            string[] before = Directory.GetFiles(studio, "*", SearchOption.AllDirectories).Select(File.ReadAllText).ToArray();

            // With the key absent, FixStudio must leave every file as it was. Passing false makes
            // the delete quiet when the key does not exist.
            Registry.LocalMachine.DeleteSubKeyTree(AddinKey, false);
            new ZaldarenAppFixer().FixStudio();
            Assert.Equal(before, Directory.GetFiles(studio, "*", SearchOption.AllDirectories).Select(File.ReadAllText).ToArray());

            // The Path value points at a file inside addin. The assertions below show that the fix
            // reaches both the player folder and the root zip of that tree.
            Registry.LocalMachine.CreateSubKey(AddinKey).SetValue("Path", Path.Combine(studio, "addin", "zaldaren.ppa"));
            try
            {
                new ZaldarenAppFixer().FixStudio();
            }
            finally
            {
                // Removing the key in finally keeps a failing FixStudio from leaving the key
                // behind for later tests.
                Registry.LocalMachine.DeleteSubKeyTree(AddinKey, false);
            }

            Assert.Equal(File.ReadAllText(TestEnv.Good("EN", "en.js")), File.ReadAllText(Path.Combine(scripts, "en.js")));
            // The replaced script is kept beside it as en_backup.js. The good install.js and the
            // unknown ap.js stay unchanged, and no other files appear.
            Assert.Equal(File.ReadAllText(TestEnv.Bad("EN", "en.js")), File.ReadAllText(Path.Combine(scripts, "en_backup.js")));
            Assert.Equal(File.ReadAllText(TestEnv.Good("QM", "install.js")), File.ReadAllText(Path.Combine(scripts, "install.js")));
            Assert.Equal("// not one of ours\n", File.ReadAllText(Path.Combine(scripts, "ap.js")));
            Assert.Equal(new[] { "ap.js", "en.js", "en_backup.js", "install.js" }, Directory.GetFiles(scripts).Select(Path.GetFileName).OrderBy(n => n));
            // A zip is backed up under the _backupIE11 name, and its entry is patched inside the
            // archive.
            Assert.True(File.Exists(Path.Combine(studio, "pkg_backupIE11.zip")));
            using (Stream entry = ZipRename.Zip.GetStream(Path.Combine(studio, "pkg.zip"), "lms.js"))
            {
                Assert.Equal(File.ReadAllText(TestEnv.Good("LMS", "lms.js")), new StreamReader(entry).ReadToEnd());
            }
        }

        [Fact]
        public void LocalScanFindsAndUpdatesScriptPageAndZip()
        {
            string tree = TestEnv.CourseTree(TestEnv.NewTree());
            PatcherController patcher = GetPatcher.Instance;
            // Reset clears whatever earlier tests left on the shared patcher. ScanZips makes the
            // course tree's zip count as one of the three files.
            patcher.Reset();
            patcher.Progress.PatchType = PatcherType.Local;
            patcher.ScanZips = true;
            patcher.PathsToScan.Add(tree);

            ScanAndUpdate(patcher);

            TestEnv.AssertCourseUpdated(tree);
        }

        [Fact]
        public void FtpScanFindsAndUploadsScriptPageAndZip()
        {
            TestEnv.StartFtp();
            // The course tree is built inside the FTP server's root, under the folder name that is
            // later given as the site folder.
            string site = TestEnv.CourseTree(Path.Combine(TestEnv.FtpRoot, "site1"));
            PatcherController patcher = GetPatcher.Instance;
            patcher.Reset();
            patcher.Progress.PatchType = PatcherType.Ftp;
            patcher.ScanZips = true;
            // With no site to scan the scan still ends, and says it could not scan.
            patcher.FtpConnectionInfo = null;
            patcher.StartScan();
            TestEnv.WaitWhile(() => patcher.Progress.Status == PatcherStatus.scanning);
            Assert.Equal(PatcherStatus.complete, patcher.Progress.Status);
            // The finished scan reports the missing connection details through ErrorEncountered
            // and not by hanging or throwing.
            Assert.True(patcher.Progress.ErrorEncountered);

            // Connection details for the local test server: the loopback address, TestEnv's port,
            // the test account, and the folder built above.
            patcher.FtpConnectionInfo = new Zaldaren.IEUpdater.Ftp.FtpConnectionInfo("127.0.0.1", TestEnv.FtpPort, "tester", "secret", "site1");

            ScanAndUpdate(patcher);

            TestEnv.AssertCourseUpdated(site);
        }

        private static T Find<T>(Control root, string name) where T : Control
        {
            // Searches all descendants by control name. Single throws when there are no matches or
            // more than one, so a renamed or duplicated control fails the test.
            return (T)root.Controls.Find(name, true).Single();
        }

        private static T Page<T>(Form form) where T : WizardPageBase
        {
            // Only direct children of the form are considered, which is where the wizard pages
            // sit.
            return form.Controls.OfType<T>().Single();
        }

        private static void ClickLink(LinkLabel link)
        {
            // LinkLabel offers no PerformClick, so the protected Control.OnClick is invoked by
            // reflection. The invocation dispatches virtually, so the link's own override and
            // Click handlers run.
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(link, new object[] { EventArgs.Empty });
        }

        [Fact]
        public void WizardWalksLocalAndFtpScansAndRemembersTheChoice()
        {
            string tree = TestEnv.CourseTree(TestEnv.NewTree());
            // Enough rows for the update list to scroll.
            for (int i = 0; i < 40; i++)
            {
                // Forty extra bad scripts, in more/0 to more/39, together with the course tree's
                // three files give the 43 ticked rows checked below.
                File.Copy(TestEnv.Bad("EN", "en.js"), Path.Combine(Directory.CreateDirectory(Path.Combine(tree, "more", i.ToString())).FullName, "en.js"));
            }
            TestEnv.StartFtp();
            TestEnv.CourseTree(Path.Combine(TestEnv.FtpRoot, "site2"));
            try
            {
                WalkWizard(tree);
            }
            finally
            {
                // The closed pages stay subscribed to the one patcher's events; later scans must
                // not reach them.
                foreach (string name in new[] { "OnStatusChanged", "OnScanningNewFolder", "OnReplacementFound", "OnUpdateError", "OnUpdateProgressChanged" })
                {
                    // Sets the private backing fields of these events to null by name, which drops
                    // every handler. This relies on the events being field-like and on these exact
                    // field names.
                    typeof(PatcherProgress).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(GetPatcher.Instance.Progress, null);
                }
            }
        }

        private static void WalkWizard(string tree)
        {
            using (MainForm form = new MainForm())
            {
                // The form must be shown for the Visible checks on its pages to be true.
                form.Show();
                Assert.True(Page<page1_Welcome>(form).Visible);
                Find<Button>(form, "btnNext").PerformClick();
                page2_Scan scan = Page<page2_Scan>(form);
                Assert.True(scan.Visible, "page 2");

                // Checking each radio button in turn shows that it reveals its own input box.
                Find<RadioButton>(scan, "radioScanFtp").Checked = true;
                Assert.True(scan.Controls.OfType<scanFtp>().Single().Visible, "ftp box");
                Find<RadioButton>(scan, "radioScanLocal").Checked = true;
                scanLocal local = scan.Controls.OfType<scanLocal>().Single();
                Assert.True(local.Visible, "local box");
                // Unticking every drive leaves the typed folder as the only place to scan.
                for (int i = 0; i < local.clbLocalDrives.Items.Count; i++)
                {
                    local.clbLocalDrives.SetItemChecked(i, false);
                }
                local.tbFolderToScan.Text = tree;
                Find<Button>(scan, "btnDoScan").PerformClick();
                // Starting a scan stores the choice under the current user as the string "True".
                Assert.Equal("True", Registry.CurrentUser.OpenSubKey("SOFTWARE\\Contoso\\FP10Updater\\1.0\\").GetValue("DoScanLocal"));

                page4_Choose choose = Page<page4_Choose>(form);
                // The choose page becomes visible once the background scan ends, so the test waits
                // for it.
                TestEnv.WaitWhile(() => !choose.Visible);
                ListView files = Find<ListView>(choose, "listFiles");
                Assert.Equal(43, files.Items.Cast<ListViewItem>().Count(item => item.Checked));
                // Unticking the page excludes it from the update, which is why AssertCourseUpdated
                // is called with false afterwards.
                files.Items.Cast<ListViewItem>().Single(item => item.Text.EndsWith("player.html")).Checked = false;
                Find<Button>(choose, "btnUpdate").PerformClick();

                page5_Update update = Page<page5_Update>(form);
                ListView rows = Find<ListView>(update, "listUpdates");
                TestEnv.WaitWhile(() => update.IsUpdating);
                // The last row of the update list carries the completion text once updating stops.
                Assert.Equal("Update Complete!", rows.Items[rows.Items.Count - 1].Text);
                TestEnv.AssertCourseUpdated(tree, false);

                // Scan again returns to the welcome page. The same scan page instance is then
                // reused, which is why `scan` still works.
                ClickLink(Find<LinkLabel>(update, "linkScanAgain"));
                Assert.True(Page<page1_Welcome>(form).Visible);
                Find<Button>(form, "btnNext").PerformClick();
                Find<RadioButton>(scan, "radioScanFtp").Checked = true;
                Find<TextBox>(scan, "tbServer").Text = "127.0.0.1";
                Find<TextBox>(scan, "tbPort").Text = TestEnv.FtpPort.ToString();
                Find<TextBox>(scan, "tbUsername").Text = "tester";
                Find<TextBox>(scan, "tbPassword").Text = "secret";
                Find<TextBox>(scan, "tbFolder").Text = "site2";
                Find<Button>(scan, "btnDoScan").PerformClick();
                TestEnv.WaitWhile(() => !choose.Visible);
                // The list is refilled by the FTP scan and now holds two rows.
                Assert.Equal(2, files.Items.Count);
                // A new scan page reads the stored choice when it is built, so FTP starts out
                // checked after an FTP scan.
                using (page2_Scan again = new page2_Scan())
                {
                    Assert.True(Find<RadioButton>(again, "radioScanFtp").Checked);
                }
                form.Close();
            }
        }
    }
}
