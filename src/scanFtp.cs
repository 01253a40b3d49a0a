/*
 * A Windows Forms control that collects an FTP server, port, username, password and folder and
 * hands them out as read-only properties that read the text boxes at each call. TestFtpConnection
 * asks TestConnection for a verdict and turns every failure verdict into a message box and a false
 * result. TestConnection does a real login and folder listing, and sorts any exception it catches
 * into one FtpTestResponse value. InitializeComponent builds the fixed layout, starts the port box
 * at 21 and masks the password box.
 */
using System;
using System.Net;
using System.Windows.Forms;

namespace Zaldaren.IEUpdater
{
    /// <summary>
    /// Takes the FTP site to scan. page2_Scan reads the boxes through the properties and tests the
    /// connection before the scan starts.
    /// </summary>
    public class scanFtp : UserControl
    {
        /// <summary>
        /// Dispose releases this container only when it has been set.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label labelServer;
        private System.Windows.Forms.Label labelPort;
        private System.Windows.Forms.Label labelUsername;
        private System.Windows.Forms.Label labelPassword;
        private System.Windows.Forms.Label labelFolder;
        private System.Windows.Forms.TextBox tbServer;
        private System.Windows.Forms.TextBox tbPort;
        private System.Windows.Forms.TextBox tbUsername;
        private System.Windows.Forms.TextBox tbPassword;
        private System.Windows.Forms.TextBox tbFolder;

        public scanFtp()
        {
            InitializeComponent();
        }

        public string FtpServer { get { return tbServer.Text.Trim(); } }

        /// <summary>
        /// 0 when the box holds no number.
        /// </summary>
        public int FtpPort
        {
            get
            {
                int port;
                // Parses the trimmed text, so " 2121 " gives 2121 and an empty box or "abc" gives
                // 0. Any other integer is returned as typed, including negative numbers and
                // numbers above 65535.
                return int.TryParse(tbPort.Text.Trim(), out port) ? port : 0;
            }
        }

        public string FtpUsername { get { return tbUsername.Text.Trim(); } }
        /// <summary>
        /// Unlike the other boxes, this one is not trimmed, so leading and trailing spaces count as
        /// part of the password.
        /// </summary>
        public string FtpPassword { get { return tbPassword.Text; } }
        public string FtpFolder { get { return tbFolder.Text.Trim(); } }

        /// <summary>
        /// Logs in and lists the folder; tells the user what went wrong and returns false when that
        /// fails.
        /// </summary>
        public bool TestFtpConnection()
        {
            // The message stays null for noErrors and for any response the switch does not list,
            // and that null leads to a true result.
            string message = null;
            switch (TestConnection())
            {
                case FtpTestResponse.loginFailed:
                    message = "Could not log in to the FTP server.  Please check the username and password.";
                    break;
                case FtpTestResponse.serverDoesNotExist:
                    // The port shown here comes from FtpPort, so a box that holds no number is
                    // reported as port 0.
                    message = "Could not reach the FTP server " + FtpServer + " on port " + FtpPort + ".  Please check the server name and port.";
                    break;
                case FtpTestResponse.folderDoesNotExist:
                    message = "The folder " + FtpFolder + " was not found on the FTP server.  Please check the folder.";
                    break;
                case FtpTestResponse.generalError:
                    message = "The FTP server could not be scanned.  Please check the FTP settings.";
                    break;
            }
            if (message != null)
            {
                MessageBox.Show(message, StringConst.APPLICATION_NAME);
                return false;
            }
            return true;
        }

        private FtpTestResponse TestConnection()
        {
            try
            {
                // The listing itself is the test, since it needs both a successful login and an
                // existing folder. Its result is thrown away, and each property is read fresh from
                // its box at this moment.
                new Ftp.FtpServer(FtpServer, FtpPort, FtpUsername, FtpPassword).GetListRecords(FtpFolder);
                return FtpTestResponse.noErrors;
            }
            catch (WebException ex)
            {
                // A status code from the server response is checked first: a refused login, then a
                // missing folder. ex.Status is only consulted when neither matches, for example
                // when no response arrived because the name did not resolve or the connection
                // failed.
                ActivityLog.LogActivity("TestFtpConnection: " + ex.Status + " " + ex.Message);
                FtpWebResponse response = ex.Response as FtpWebResponse;
                if (response != null && response.StatusCode == FtpStatusCode.NotLoggedIn)
                {
                    return FtpTestResponse.loginFailed;
                }
                if (response != null && response.StatusCode == FtpStatusCode.ActionNotTakenFileUnavailable)
                {
                    return FtpTestResponse.folderDoesNotExist;
                }
                if (ex.Status == WebExceptionStatus.NameResolutionFailure || ex.Status == WebExceptionStatus.ConnectFailure)
                {
                    return FtpTestResponse.serverDoesNotExist;
                }
                return FtpTestResponse.generalError;
            }
            catch (Exception ex)
            {
                // Any exception that is not a WebException, including one thrown while building
                // the server object, is logged and reported as a general error instead of reaching
                // TestFtpConnection.
                ActivityLog.LogActivity("TestFtpConnection: " + ex.Message);
                return FtpTestResponse.generalError;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The tests look up tbServer, tbPort, tbUsername, tbPassword and tbFolder by these Name
        /// values, so renaming a control breaks them.
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.labelServer = new System.Windows.Forms.Label();
            this.labelPort = new System.Windows.Forms.Label();
            this.labelUsername = new System.Windows.Forms.Label();
            this.labelPassword = new System.Windows.Forms.Label();
            this.labelFolder = new System.Windows.Forms.Label();
            this.tbServer = new System.Windows.Forms.TextBox();
            this.tbPort = new System.Windows.Forms.TextBox();
            this.tbUsername = new System.Windows.Forms.TextBox();
            this.tbPassword = new System.Windows.Forms.TextBox();
            this.tbFolder = new System.Windows.Forms.TextBox();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelServer
            // 
            this.labelServer.AutoSize = true;
            this.labelServer.Location = new System.Drawing.Point(6, 28);
            this.labelServer.Name = "labelServer";
            this.labelServer.Size = new System.Drawing.Size(63, 13);
            this.labelServer.TabIndex = 0;
            this.labelServer.Text = "FTP server:";
            // 
            // tbServer
            // 
            this.tbServer.Location = new System.Drawing.Point(100, 25);
            this.tbServer.Name = "tbServer";
            this.tbServer.Size = new System.Drawing.Size(200, 20);
            this.tbServer.TabIndex = 1;
            // 
            // labelPort
            // 
            this.labelPort.AutoSize = true;
            this.labelPort.Location = new System.Drawing.Point(310, 28);
            this.labelPort.Name = "labelPort";
            this.labelPort.Size = new System.Drawing.Size(29, 13);
            this.labelPort.TabIndex = 2;
            this.labelPort.Text = "Port:";
            // 
            // tbPort
            // 
            this.tbPort.Location = new System.Drawing.Point(345, 25);
            this.tbPort.Name = "tbPort";
            this.tbPort.Size = new System.Drawing.Size(45, 20);
            this.tbPort.TabIndex = 3;
            this.tbPort.Text = "21";
            // 
            // labelUsername
            // 
            this.labelUsername.AutoSize = true;
            this.labelUsername.Location = new System.Drawing.Point(6, 64);
            this.labelUsername.Name = "labelUsername";
            this.labelUsername.Size = new System.Drawing.Size(58, 13);
            this.labelUsername.TabIndex = 4;
            this.labelUsername.Text = "Username:";
            // 
            // tbUsername
            // 
            this.tbUsername.Location = new System.Drawing.Point(100, 61);
            this.tbUsername.Name = "tbUsername";
            this.tbUsername.Size = new System.Drawing.Size(200, 20);
            this.tbUsername.TabIndex = 5;
            // 
            // labelPassword
            // 
            this.labelPassword.AutoSize = true;
            this.labelPassword.Location = new System.Drawing.Point(6, 100);
            this.labelPassword.Name = "labelPassword";
            this.labelPassword.Size = new System.Drawing.Size(56, 13);
            this.labelPassword.TabIndex = 6;
            this.labelPassword.Text = "Password:";
            // 
            // tbPassword
            // 
            this.tbPassword.Location = new System.Drawing.Point(100, 97);
            this.tbPassword.Name = "tbPassword";
            this.tbPassword.PasswordChar = '*';
            this.tbPassword.Size = new System.Drawing.Size(200, 20);
            this.tbPassword.TabIndex = 7;
            // 
            // labelFolder
            // 
            this.labelFolder.AutoSize = true;
            this.labelFolder.Location = new System.Drawing.Point(6, 136);
            this.labelFolder.Name = "labelFolder";
            this.labelFolder.Size = new System.Drawing.Size(39, 13);
            this.labelFolder.TabIndex = 8;
            this.labelFolder.Text = "Folder:";
            // 
            // tbFolder
            // 
            this.tbFolder.Location = new System.Drawing.Point(100, 133);
            this.tbFolder.Name = "tbFolder";
            this.tbFolder.Size = new System.Drawing.Size(290, 20);
            this.tbFolder.TabIndex = 9;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.labelServer);
            this.groupBox1.Controls.Add(this.tbServer);
            this.groupBox1.Controls.Add(this.labelPort);
            this.groupBox1.Controls.Add(this.tbPort);
            this.groupBox1.Controls.Add(this.labelUsername);
            this.groupBox1.Controls.Add(this.tbUsername);
            this.groupBox1.Controls.Add(this.labelPassword);
            this.groupBox1.Controls.Add(this.tbPassword);
            this.groupBox1.Controls.Add(this.labelFolder);
            this.groupBox1.Controls.Add(this.tbFolder);
            this.groupBox1.Location = new System.Drawing.Point(0, 0);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(400, 200);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Enter the FTP site to scan";
            // 
            // scanFtp
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox1);
            this.Name = "scanFtp";
            this.Size = new System.Drawing.Size(400, 200);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
