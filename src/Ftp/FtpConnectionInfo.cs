/*
 * Holds the settings for one FTP connection and derives an ftp Uri from them.
 */
using System;

namespace Zaldaren.IEUpdater.Ftp
{
    public class FtpConnectionInfo
    {
        /// <summary>
        /// A new Uri is built on each read from Server, Port and Folder; the username and password
        /// are not part of it.
        /// </summary>
        public Uri Uri { get { UriBuilder builder = new UriBuilder("ftp", this.Server, this.Port, this.Folder); return builder.Uri; } }
        public string Server { get; set; }
        public int Port { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Folder { get; set; }

        public FtpConnectionInfo(string server, int port, string username, string password, string folder)
        {
            this.Server = server;
            this.Port = port;
            this.Username = username;
            this.Password = password;
            this.Folder = folder;
        }
    }
}
