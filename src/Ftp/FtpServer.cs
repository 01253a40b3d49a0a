/*
 * Talks to one FTP server, with every request built by CreateRequest from the host, port and login
 * set in the constructor. GetListRecords reads a detailed listing line by line, parses each line
 * as Unix or DOS style and drops lines that fit neither. BackupFile uses that listing to see which
 * names are taken, renames the remote file to a free one, and a following UploadFile to the same
 * path then writes the new content while the old copy stays beside it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using Zaldaren.IEUpdater.FileScanner.Patcher;

namespace Zaldaren.IEUpdater.Ftp
{
    /// <summary>
    /// Lists, downloads, backs up and uploads files on an FTP server through FtpWebRequest. An
    /// empty username logs in anonymously.
    /// </summary>
    public class FtpServer
    {
        // "drwxr-xr-x 1 owner group 0 Jan 01 12:00 name" (Unix) or "01-01-20 12:00PM <DIR> name" (DOS)
        private static readonly Regex UnixLine = new Regex(@"^([\-dl])\S*\s+\S+\s+\S+\s+\S+\s+\d+\s+\S+\s+\S+\s+\S+\s(.+)$");
        /// <summary>
        /// Group 1 is "&lt;DIR&gt;" or the size and group 2 the rest of the line; for "01-01-20
        /// 12:00PM 1234 en.js" they are "1234" and "en.js".
        /// </summary>
        private static readonly Regex DosLine = new Regex(@"^\d+-\d+-\d+\s+\S+\s+(<DIR>|\d+)\s+(.+)$", RegexOptions.IgnoreCase);

        private string Server { get; set; }
        private int Port { get; set; }
        private string Username { get; set; }
        private string Password { get; set; }

        public FtpServer(string server, int port, string username, string password)
        {
            Server = server;
            Port = port;
            Username = username;
            Password = password;
        }

        private FtpWebRequest CreateRequest(string path, string method)
        {
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(new UriBuilder("ftp", Server, Port, path).Uri);
            request.Method = method;
            // Binary mode moves the bytes unchanged, where ASCII mode could rewrite line endings
            // in the scripts.
            request.UseBinary = true;
            if (!string.IsNullOrEmpty(Username))
            {
                request.Credentials = new NetworkCredential(Username, Password);
            }
            return request;
        }

        public IEnumerable<FtpListRecord> GetListRecords(string folder)
        {
            List<FtpListRecord> records = new List<FtpListRecord>();
            // A null folder means the root, and a trailing slash is trimmed so the folder stored
            // in each record has none: "site/" becomes "site" and is listed as "site/", while null
            // is listed as "/".
            string folderPath = (folder ?? "").TrimEnd('/');
            FtpWebRequest request = CreateRequest(folderPath + "/", WebRequestMethods.Ftp.ListDirectoryDetails);
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // The Unix pattern skips permissions, link count, owner, group, size and three
                    // date fields, then takes everything after one space as the name, so
                    // "-rw-r--r-- 1 o g 120 Jan 01 12:00 my file.js" gives type "-" and name "my
                    // file.js".
                    Match unix = UnixLine.Match(line);
                    Match dos;
                    if (unix.Success)
                    {
                        string name = unix.Groups[2].Value;
                        // A link reads "name -> target"; it is listed under its own name.
                        if (unix.Groups[1].Value == "l" && name.Contains(" -> "))
                        {
                            name = name.Substring(0, name.IndexOf(" -> "));
                        }
                        // Only "d" marks a folder, so a link is recorded as a file even when it
                        // points at one.
                        records.Add(new FtpListRecord(folderPath, name, unix.Groups[1].Value == "d"));
                    }
                    else if ((dos = DosLine.Match(line)).Success)
                    {
                        records.Add(new FtpListRecord(folderPath, dos.Groups[2].Value, dos.Groups[1].Value.ToUpper() == "<DIR>"));
                    }
                }
            }
            return records;
        }

        /// <summary>
        /// Returns a local temp file holding the remote one; the caller deletes it.
        /// </summary>
        public string DownloadFile(string path)
        {
            string tempFile = Path.GetTempFileName();
            FtpWebRequest request = CreateRequest(path, WebRequestMethods.Ftp.DownloadFile);
            using (WebResponse response = request.GetResponse())
            using (Stream input = response.GetResponseStream())
            using (Stream output = File.Create(tempFile))
            {
                input.CopyTo(output);
            }
            return tempFile;
        }

        /// <summary>
        /// Renames the remote file to the first free backup name in its folder, named as
        /// LocalPatcher names local backups, so the upload that follows leaves the original there.
        /// </summary>
        public void BackupFile(string path)
        {
            // The folder is everything before the last slash: "site/js/en.js" lists "site/js", and
            // a bare "en.js" lists the root.
            int slash = path.LastIndexOf('/');
            List<string> names = new List<string>();
            foreach (FtpListRecord record in GetListRecords(slash < 0 ? "" : path.Substring(0, slash)))
            {
                names.Add(record.Filename);
            }
            // Listing entries are bare names, so each candidate is cut to its file name before the
            // case-sensitive List.Contains lookup; a null result means no name was free, and the
            // check below stops before any rename.
            string backup = LocalPatcher.GetBackupFilename(path, name => names.Contains(Path.GetFileName(name)));
            if (backup == null)
            {
                throw new IOException("No free backup name for " + path);
            }
            FtpWebRequest request = CreateRequest(path, WebRequestMethods.Ftp.Rename);
            request.RenameTo = Path.GetFileName(backup);
            request.GetResponse().Close();
        }

        public void UploadFile(string localPath, string path)
        {
            FtpWebRequest request = CreateRequest(path, WebRequestMethods.Ftp.UploadFile);
            using (Stream input = File.OpenRead(localPath))
            using (Stream output = request.GetRequestStream())
            {
                input.CopyTo(output);
            }
            // The using block has already closed the request stream, so the whole file has been
            // sent when GetResponse reads the server's reply.
            request.GetResponse().Close();
        }
    }
}
