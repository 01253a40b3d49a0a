/*
 * Lets the user choose between scanning local or network folders and scanning a site over FTP. It
 * then loads that choice into the shared GetPatcher instance and asks the host to move on. Two
 * child controls, scanLocal and scanFtp, share one spot, and the radio buttons show one of them at
 * a time. The chosen mode is stored in the current user's registry and restored when the page is
 * built. Start Scan checks the inputs for the chosen mode and raises gotonextpage only when every
 * check passes.
 */
using System;
using System.Windows.Forms;
using Zaldaren.IEUpdater.FileScanner.Patcher.Design;
using System.IO;
using Microsoft.Win32;

namespace Zaldaren.IEUpdater
{
    public class page2_Scan : WizardPageBase
    {
        private scanFtp scanFtpCtrl;
        private scanLocal scanLocalCtrl;
        /// <summary>
        /// Set once the user clicks the zip checkbox. Until then, switching mode resets the
        /// checkbox to checked for local scans and unchecked for FTP.
        /// </summary>
        private bool scanZipsChanged = false;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.RadioButton radioScanLocal;
        private System.Windows.Forms.RadioButton radioScanFtp;
        private System.Windows.Forms.Panel panelPlaceholder;
        private System.Windows.Forms.GroupBox groupScanLocation;
        private System.Windows.Forms.Button btnDoScan;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.CheckBox checkBoxScanZipFiles;

        public page2_Scan()
        {
            InitializeComponent();
            // Both child controls sit at the placeholder's position. The local one is shown first,
            // to match the default radio choice.
            scanFtpCtrl = new scanFtp();
            scanLocalCtrl = new scanLocal();
            scanFtpCtrl.Top = panelPlaceholder.Top;
            scanFtpCtrl.Left = panelPlaceholder.Left;
            scanFtpCtrl.Visible = false;

            scanLocalCtrl.Top = panelPlaceholder.Top;
            scanLocalCtrl.Left = panelPlaceholder.Left;
            scanLocalCtrl.Visible = true;

            panelPlaceholder.Visible = false;

            this.Controls.Add(scanFtpCtrl);
            this.Controls.Add(scanLocalCtrl);

            // Setting these raises the CheckedChanged handlers, which swap the child controls and
            // the zip default. Serialize(false) below may then switch them to the saved choice.
            radioScanLocal.Checked = true;
            radioScanFtp.Checked = false;


            Serialize(false);
        }



        /// <summary>
        /// With persist true, writes the local/FTP choice as the string form of a bool ("True" or
        /// "False"). Otherwise it reads the choice back. A missing key or value leaves the radio
        /// buttons as they are.
        /// </summary>
        private void Serialize(bool persist)
        {
            if (persist)
            {
                RegistryKey k = Registry.CurrentUser.CreateSubKey("SOFTWARE\\Contoso\\FP10Updater\\1.0\\");
                if (k != null)
                {
                    k.SetValue("DoScanLocal", radioScanLocal.Checked.ToString());
                    k.Close();
                }
            }
            else
            {
                RegistryKey k = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Contoso\\FP10Updater\\1.0\\");
                if (k != null)
                {
                    object value = k.GetValue("DoScanLocal");
                    if (value != null)
                    {
                        bool doScanLocal = Convert.ToBoolean(value as string);
                        if (doScanLocal)
                        {
                            radioScanLocal.Checked = true;
                            radioScanFtp.Checked = false;
                        }
                        else
                        {
                            radioScanLocal.Checked = false;
                            radioScanFtp.Checked = true;
                        }
                    }
                    k.Close();
                }
            }
        }


        private void btnCompleteContinue_Click(object sender, EventArgs e)
        {
            WizardActionEventArgs args = new WizardActionEventArgs("gotonextpage", null);
            OnDoWizardAction(args);
        }

        private void radioScanLocal_CheckedChanged(object sender, EventArgs e)
        {
            if (radioScanLocal.Checked)
            {
                scanLocalCtrl.Visible = true;
                scanFtpCtrl.Visible = false;
                // Changes the zip default only while the user has not clicked the checkbox.
                if (!this.scanZipsChanged)
                {
                    checkBoxScanZipFiles.Checked = true;
                }
            }
        }

        private void radioScanFtp_CheckedChanged(object sender, EventArgs e)
        {
            if (radioScanFtp.Checked)
            {
                scanLocalCtrl.Visible = false;
                scanFtpCtrl.Visible = true;
                if (!this.scanZipsChanged)
                {
                    checkBoxScanZipFiles.Checked = false;
                }
            }
        }

        private void btnDoScan_Click(object sender, EventArgs e)
        {
            // The mode is saved before the checks below, so it is kept even when a check stops the
            // scan.
            Serialize(true);
            
            if (radioScanLocal.Checked)
            {
                GetPatcher.Instance.Progress.PatchType = PatcherType.Local;
                // Rebuilt on every click, so paths from an earlier attempt do not carry over.
                GetPatcher.Instance.PathsToScan.Clear();

                // Each DriveSpec supplies its root folder as Path, not the display text shown in
                // the list.
                foreach (DriveSpec ds in scanLocalCtrl.clbLocalDrives.CheckedItems)
                {
                    GetPatcher.Instance.PathsToScan.Add(ds.Path);
                }
                foreach (DriveSpec ds in scanLocalCtrl.clbNetworkDrives.CheckedItems)
                {
                    GetPatcher.Instance.PathsToScan.Add(ds.Path);
                }

                if (!String.IsNullOrEmpty(scanLocalCtrl.tbFolderToScan.Text))
                {
                    GetPatcher.Instance.PathsToScan.Add(scanLocalCtrl.tbFolderToScan.Text);
                }

                // Stops at the first path that does not exist, shows it, and stays on this page.
                // Paths already added remain in PathsToScan.
                bool missingFolder = false;
                foreach (String folder in GetPatcher.Instance.PathsToScan)
                {
                    if (!System.IO.Directory.Exists(folder))
                    {
                        MessageBox.Show("Folder not found.\n" + folder + "\n\nPlease verify the folder is correct.", StringConst.APPLICATION_NAME);
                        missingFolder = true;
                        break;
                    }
                }

                if (missingFolder)
                {
                    return;
                }
            }
            else   // doing FTP, so verify FTP info
            {
                // The checks run in order, and each failure shows one message and stays on this
                // page. A password without a username is refused, but a blank password is allowed.
                if (scanFtpCtrl.FtpServer.Length == 0)
                {
                    MessageBox.Show("Please enter an FTP server name.", StringConst.APPLICATION_NAME);
                    return;
                }
                if (scanFtpCtrl.FtpPort == 0)
                {
                    MessageBox.Show("Please enter an FTP port (usually 21 works).", StringConst.APPLICATION_NAME);
                    return;
                }
                if ((scanFtpCtrl.FtpPassword.Length != 0) && (scanFtpCtrl.FtpUsername.Length == 0))
                {
                    MessageBox.Show("You specified a password with no username.  Please enter a username.", StringConst.APPLICATION_NAME);
                    return;
                }

                // Called only after the field checks pass. A false result simply returns, with no
                // message from this method.
                if (!scanFtpCtrl.TestFtpConnection())
                {
                    return;
                }

                // The connection details reach the patcher only after the connection test
                // succeeds.
                GetPatcher.Instance.Progress.PatchType = PatcherType.Ftp;
                Ftp.FtpConnectionInfo info = new Ftp.FtpConnectionInfo(scanFtpCtrl.FtpServer, scanFtpCtrl.FtpPort,
                    scanFtpCtrl.FtpUsername, scanFtpCtrl.FtpPassword, scanFtpCtrl.FtpFolder);
                GetPatcher.Instance.FtpConnectionInfo = info;
            }

            WizardActionEventArgs args = new WizardActionEventArgs("gotonextpage", null);
            OnDoWizardAction(args);
        }


        /// <summary>
        /// Every change to the checked state, whether from the user or from the radio handlers, is
        /// copied to the patcher's ScanZips.
        /// </summary>
        private void checkBoxScanZipFiles_CheckedChanged(object sender, EventArgs e)
        {
            GetPatcher.Instance.ScanZips = checkBoxScanZipFiles.Checked;
        }

        /// <summary>
        /// Click fires when the user toggles the box, not when code sets Checked, so it marks a
        /// manual choice.
        /// </summary>
        private void checkBoxScanZipFiles_Click(object sender, EventArgs e)
        {
            this.scanZipsChanged = true;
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
        /// The zip checkbox is set to checked before its handlers are attached, so this starting
        /// state raises no CheckedChanged.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.radioScanLocal = new System.Windows.Forms.RadioButton();
            this.radioScanFtp = new System.Windows.Forms.RadioButton();
            this.panelPlaceholder = new System.Windows.Forms.Panel();
            this.groupScanLocation = new System.Windows.Forms.GroupBox();
            this.btnDoScan = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.checkBoxScanZipFiles = new System.Windows.Forms.CheckBox();
            this.groupScanLocation.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(213, 12);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(214, 19);
            this.label1.TabIndex = 0;
            this.label1.Text = "Step 1 - Scan for updates";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Tahoma", 12F);
            this.label2.Location = new System.Drawing.Point(134, 44);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(372, 19);
            this.label2.TabIndex = 1;
            this.label2.Text = "Scan this computer, a networked drive or a website";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // radioScanLocal
            // 
            this.radioScanLocal.AutoSize = true;
            this.radioScanLocal.Location = new System.Drawing.Point(6, 22);
            this.radioScanLocal.Name = "radioScanLocal";
            this.radioScanLocal.Size = new System.Drawing.Size(116, 17);
            this.radioScanLocal.TabIndex = 0;
            this.radioScanLocal.TabStop = true;
            this.radioScanLocal.Text = "Scan this computer";
            this.radioScanLocal.UseVisualStyleBackColor = true;
            this.radioScanLocal.CheckedChanged += new System.EventHandler(this.radioScanLocal_CheckedChanged);
            // 
            // radioScanFtp
            // 
            this.radioScanFtp.AutoSize = true;
            this.radioScanFtp.Location = new System.Drawing.Point(6, 45);
            this.radioScanFtp.Name = "radioScanFtp";
            this.radioScanFtp.Size = new System.Drawing.Size(149, 17);
            this.radioScanFtp.TabIndex = 1;
            this.radioScanFtp.TabStop = true;
            this.radioScanFtp.Text = "Scan a website using FTP";
            this.radioScanFtp.UseVisualStyleBackColor = true;
            this.radioScanFtp.CheckedChanged += new System.EventHandler(this.radioScanFtp_CheckedChanged);
            // 
            // panelPlaceholder
            // 
            this.panelPlaceholder.Location = new System.Drawing.Point(120, 232);
            this.panelPlaceholder.Name = "panelPlaceholder";
            this.panelPlaceholder.Size = new System.Drawing.Size(400, 200);
            this.panelPlaceholder.TabIndex = 3;
            // 
            // groupScanLocation
            // 
            this.groupScanLocation.Controls.Add(this.radioScanLocal);
            this.groupScanLocation.Controls.Add(this.radioScanFtp);
            this.groupScanLocation.Location = new System.Drawing.Point(120, 89);
            this.groupScanLocation.Name = "groupScanLocation";
            this.groupScanLocation.Size = new System.Drawing.Size(400, 74);
            this.groupScanLocation.TabIndex = 2;
            this.groupScanLocation.TabStop = false;
            this.groupScanLocation.Text = "What would you like to scan?";
            // 
            // btnDoScan
            // 
            this.btnDoScan.Font = new System.Drawing.Font("Tahoma", 12F);
            this.btnDoScan.Location = new System.Drawing.Point(235, 460);
            this.btnDoScan.Name = "btnDoScan";
            this.btnDoScan.Size = new System.Drawing.Size(171, 31);
            this.btnDoScan.TabIndex = 8;
            this.btnDoScan.Text = "Start Scan";
            this.btnDoScan.UseVisualStyleBackColor = true;
            this.btnDoScan.Click += new System.EventHandler(this.btnDoScan_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.checkBoxScanZipFiles);
            this.groupBox1.Location = new System.Drawing.Point(119, 169);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(400, 51);
            this.groupBox1.TabIndex = 9;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Zip Files";
            // 
            // checkBoxScanZipFiles
            // 
            this.checkBoxScanZipFiles.AutoSize = true;
            this.checkBoxScanZipFiles.Checked = true;
            this.checkBoxScanZipFiles.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxScanZipFiles.Location = new System.Drawing.Point(28, 19);
            this.checkBoxScanZipFiles.Name = "checkBoxScanZipFiles";
            this.checkBoxScanZipFiles.Size = new System.Drawing.Size(93, 17);
            this.checkBoxScanZipFiles.TabIndex = 0;
            this.checkBoxScanZipFiles.Text = "Scan Zip Files";
            this.checkBoxScanZipFiles.UseVisualStyleBackColor = true;
            this.checkBoxScanZipFiles.Click += new System.EventHandler(this.checkBoxScanZipFiles_Click);
            this.checkBoxScanZipFiles.CheckedChanged += new System.EventHandler(this.checkBoxScanZipFiles_CheckedChanged);
            // 
            // page2_Scan
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.btnDoScan);
            this.Controls.Add(this.panelPlaceholder);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.groupScanLocation);
            this.Name = "page2_Scan";
            this.Size = new System.Drawing.Size(640, 520);
            this.groupScanLocation.ResumeLayout(false);
            this.groupScanLocation.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
