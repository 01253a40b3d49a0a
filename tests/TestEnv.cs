/*
 * Provides shared fixtures for the patcher tests. The static constructor wipes the work folder
 * once per run and points the Mono registry at a fresh temp folder. NewTree hands out unique
 * folders under work, CourseTree fills one with a known bad script, an old page and a zip of both,
 * and AssertCourseUpdated checks the patched result, including backups and the zip's contents.
 * StartFtp launches a Python FTP server once per run and then uses WaitWhile, which pumps window
 * messages under a 60-second limit, to poll until the server accepts connections.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

// The wizard's patcher is one for the whole program, so tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Test trees outside the temp folder (which LocalPatcher skips), HKLM in a folder of this run,
    /// and a real FTP server on the loopback address.
    /// </summary>
    static class TestEnv
    {
        /// <summary>
        /// Bad and Good resolve under this folder beside the test binaries, so Bad("EN", "en.js")
        /// gives ReplacementFiles/Bad/EN/en.js.
        /// </summary>
        public static readonly string Replacements = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ReplacementFiles");

        /// <summary>
        /// AssertCourseUpdated expects a chosen page to contain "var IE6 = IE6Above;" afterwards,
        /// so the IE6 line here is the one a patch must rewrite.
        /// </summary>
        public const string OldPage =
            "<html>\n<!-- Created using Zaldaren Presenter 5.0.0 (Dev) -->\n<script>\n// Browser\n" +
            "var IE6 = ((document.all)&&(navigator.appVersion.indexOf(\"MSIE 6.\")!=-1)) ? true : false;\n" +
            "if(NS4) { x(); }\n</script>\n</html>\n";

        /// <summary>
        /// Non-null once StartFtp has run, which makes later calls return early and keeps one
        /// server for the whole run.
        /// </summary>
        private static Process ftp;
        public static int FtpPort;
        public static string FtpRoot;

        static TestEnv()
        {
            // A static constructor runs before any member is first used, so trees left by an
            // earlier run are gone before NewTree creates new ones.
            ZipRename.FileHelper.DeleteDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "work"), true);
            // A GUID-named folder gives each run its own registry store, so registry writes from
            // separate runs never meet.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "ieupdater-registry-" + Guid.NewGuid().ToString("N")));
        }

        public static string Bad(string set, string name) { return Path.Combine(Replacements, "Bad", set, name); }
        public static string Good(string set, string name) { return Path.Combine(Replacements, "Good", set, name); }

        public static string NewTree()
        {
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "work", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// course/en.js (a known bad copy), course/player.html (an older page) and both.zip holding
        /// the two.
        /// </summary>
        public static string CourseTree(string root)
        {
            string course = Path.Combine(root, "course");
            Directory.CreateDirectory(course);
            File.Copy(Bad("EN", "en.js"), Path.Combine(course, "en.js"));
            File.WriteAllText(Path.Combine(course, "player.html"), OldPage);
            // The false argument makes the zip non-recursive, so it holds only the two files
            // directly in course, under bare names.
            new FastZip().CreateZip(Path.Combine(root, "both.zip"), course, false, null);
            return root;
        }

        public static void AssertCourseUpdated(string root, bool pageChosen = true)
        {
            string course = Path.Combine(root, "course");
            Assert.Equal(File.ReadAllText(Good("EN", "en.js")), File.ReadAllText(Path.Combine(course, "en.js")));
            Assert.Equal(File.ReadAllText(Bad("EN", "en.js")), File.ReadAllText(Path.Combine(course, "en_backup.js")));
            // With pageChosen false, the page must lack the new line and have no backup; with
            // true, both must be present.
            Assert.Equal(pageChosen, File.ReadAllText(Path.Combine(course, "player.html")).Contains("var IE6 = IE6Above;"));
            Assert.Equal(pageChosen, File.Exists(Path.Combine(course, "player_backup.html")));
            Assert.True(File.Exists(Path.Combine(root, "both_backupIE11.zip")));
            using (ZipFile zip = new ZipFile(Path.Combine(root, "both.zip")))
            {
                // Names are sorted before comparing, so entry order inside the archive does not
                // matter.
                Assert.Equal(new[] { "en.js", "player.html" }, zip.Cast<ZipEntry>().Select(e => e.Name).OrderBy(n => n));
                using (StreamReader r = new StreamReader(zip.GetInputStream(zip.GetEntry("en.js"))))
                {
                    Assert.Equal(File.ReadAllText(Good("EN", "en.js")), r.ReadToEnd());
                }
                using (StreamReader r = new StreamReader(zip.GetInputStream(zip.GetEntry("player.html"))))
                {
                    Assert.Contains("var IE6 = IE6Above;", r.ReadToEnd());
                }
            }
        }

        /// <summary>
        /// Pumps the window messages that the patcher's threads wait on until busy turns false.
        /// </summary>
        public static void WaitWhile(Func<bool> busy)
        {
            DateTime deadline = DateTime.Now.AddSeconds(60);
            while (busy())
            {
                // Fails the test instead of hanging when the patcher never finishes.
                Assert.True(DateTime.Now < deadline, "timed out");
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Starts Debian's pyftpdlib on a free loopback port, user "tester", password "secret".
        /// </summary>
        public static void StartFtp()
        {
            if (ftp != null)
            {
                return;
            }
            FtpRoot = NewTree();
            // Binding to port 0 lets the system pick a free port; the listener is stopped at once
            // so the server can bind that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            FtpPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            ProcessStartInfo info = new ProcessStartInfo("/usr/bin/python3",
                "-m pyftpdlib -i 127.0.0.1 -p " + FtpPort + " -d \"" + FtpRoot + "\" -w -u tester -P secret");
            info.UseShellExecute = false;
            info.RedirectStandardError = true;
            info.RedirectStandardOutput = true;
            ftp = Process.Start(info);
            // Reading both redirected streams asynchronously with empty handlers keeps draining
            // them, so the server never stalls on a full pipe.
            ftp.ErrorDataReceived += delegate { };
            ftp.OutputDataReceived += delegate { };
            ftp.BeginErrorReadLine();
            ftp.BeginOutputReadLine();
            // Stops the server when the test domain unloads or the process exits, so no stray
            // server outlives the run.
            AppDomain.CurrentDomain.DomainUnload += delegate { ftp.Kill(); };
            AppDomain.CurrentDomain.ProcessExit += delegate { ftp.Kill(); };
            // Keeps trying to connect; a SocketException means the server is not listening yet, so
            // waiting continues.
            WaitWhile(() =>
            {
                try
                {
                    new TcpClient("127.0.0.1", FtpPort).Close();
                    return false;
                }
                catch (SocketException)
                {
                    return true;
                }
            });
        }
    }
}
