/*
 * Lists the machine's ready drives in two checkable lists, one for local drives and one for
 * network drives. It also offers a free-text folder with a browse button. page2_Scan reads all
 * three through public fields. Each drive's readiness is tested on a background thread with a
 * five-second limit, so a drive that hangs on IsReady is skipped instead of holding up
 * construction. Each DriveSpec keeps a display name for the list and a root path for scanning.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace Zaldaren.IEUpdater
{
    public class scanLocal : UserControl
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button btnBrowseFolder;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog;
        public System.Windows.Forms.TextBox tbFolderToScan;
        public System.Windows.Forms.CheckedListBox clbLocalDrives;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        public System.Windows.Forms.CheckedListBox clbNetworkDrives;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.GroupBox groupBox1;

        public scanLocal()
        {
            InitializeComponent();
            // Local drives start checked and network drives unchecked. With a debugger attached, a
            // preset folder is filled in and no drive is checked.
            bool scanLocalDrivesByDefault = true;
            bool scanNetworkDrivesByDefault = false;

            if (System.Diagnostics.Debugger.IsAttached)
            {
                this.tbFolderToScan.Text = @"C:\Users\sampleuser\Documents\EmailProjects\Studio9 Projects\UpdateTest";
                scanLocalDrivesByDefault = false;
                scanNetworkDrivesByDefault = false;
            }

            // find drives connected to this PC and populate the drive lists
            DriveInfo[] di = null;
            try
            {
                di = DriveInfo.GetDrives();
            }
            catch (Exception ex)
            {
                ActivityLog.LogActivity("GetDrives: EXCEPTION - " + ex.Message);
            }

            // If GetDrives failed, both lists stay empty and construction ends here.
            if (di == null)
            {
                return;
            }

            foreach (DriveInfo dInfo in di)
            {
                // Each drive has its own try, so a failing drive is logged and the rest are still
                // listed.
                try
                {
                    if (SafeCheckIsDriveReady(dInfo))
                    {                        
                        ActivityLog.LogActivity("GetDriveInfo: found " + dInfo.Name + " type " + dInfo.DriveType);
                        // Only fixed, removable and network drives are listed. Other types, such
                        // as optical drives, are passed over.
                        switch (dInfo.DriveType)
                        {
                            case DriveType.Fixed:   // hard drives
                            case DriveType.Removable:   // things like CF/SD readers and USB drives
                                {
                                    if (String.IsNullOrEmpty(dInfo.VolumeLabel))
                                    {
                                        clbLocalDrives.Items.Add(new DriveSpec(dInfo.Name, dInfo.RootDirectory.ToString()), scanLocalDrivesByDefault);
                                    }
                                    else
                                    {
                                        // A labelled drive shows as its label plus its name, for
                                        // example "Data (D:\)". Its path stays the root folder.
                                        clbLocalDrives.Items.Add(new DriveSpec(dInfo.VolumeLabel + " (" + dInfo.Name + ")", dInfo.RootDirectory.ToString()), scanLocalDrivesByDefault);
                                    }

                                    break;
                                }

                            case DriveType.Network:
                                {
                                    clbNetworkDrives.Items.Add(new DriveSpec(dInfo.Name, dInfo.RootDirectory.ToString()), scanNetworkDrivesByDefault);
                                    break;
                                }
                        }
                    }
                }
                catch (Exception ex)
                {
                    ActivityLog.LogActivity("GetDriveInfo: EXCEPTION - " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Runs IsReady on a worker thread and polls every 100 ms, up to 50 times, which is about 5
        /// seconds. Example: a drive that answers in 250 ms ends the loop after three sleeps. A
        /// drive that never answers makes this return false, and the worker is left running.
        /// </summary>
        private bool SafeCheckIsDriveReady(DriveInfo driveInfo)
        {
            SafeCheckData data = new SafeCheckData();
            data.driveInfo = driveInfo;
            Thread checkThread = new Thread(new ParameterizedThreadStart(ThreadCheckIsDriveReady));
            // A worker left behind on a hung drive must not keep the program from ending.
            checkThread.IsBackground = true;
            checkThread.Start(data);

            // wait for up to 5 seconds
            int i = 0;
            while (!data.isComplete && (i < 50))
            {
                i++;
                Thread.Sleep(100);
            }
            if (!data.isComplete)
            {
                ActivityLog.LogActivity("Bailing on drive ready check");
                return false;
            }

            return data.isReady;
        }

        /// <summary>
        /// Writes isReady before isComplete, which is the flag the polling loop waits on.
        /// </summary>
        private void ThreadCheckIsDriveReady(Object obj)
        {
            SafeCheckData data = obj as SafeCheckData;
            ActivityLog.LogActivity("Checking if drive ready");
            data.isReady = data.driveInfo.IsReady;
            data.isComplete = true;
        }

        private void btnBrowseFolder_Click(object sender, EventArgs e)
        {
            DialogResult r = this.folderBrowserDialog.ShowDialog();
            // Cancelling the dialog keeps whatever folder text is already there.
            if (r == DialogResult.OK)
            {
                tbFolderToScan.Text = this.folderBrowserDialog.SelectedPath;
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
        /// CheckOnClick on both lists lets a single click toggle a drive.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnBrowseFolder = new System.Windows.Forms.Button();
            this.folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            this.tbFolderToScan = new System.Windows.Forms.TextBox();
            this.clbLocalDrives = new System.Windows.Forms.CheckedListBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.clbNetworkDrives = new System.Windows.Forms.CheckedListBox();
            this.label5 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnBrowseFolder
            // 
            this.btnBrowseFolder.Location = new System.Drawing.Point(366, 160);
            this.btnBrowseFolder.Name = "btnBrowseFolder";
            this.btnBrowseFolder.Size = new System.Drawing.Size(25, 23);
            this.btnBrowseFolder.TabIndex = 4;
            this.btnBrowseFolder.Text = "...";
            this.btnBrowseFolder.UseVisualStyleBackColor = true;
            this.btnBrowseFolder.Click += new System.EventHandler(this.btnBrowseFolder_Click);
            // 
            // folderBrowserDialog
            // 
            this.folderBrowserDialog.Description = "Select a folder to scan";
            this.folderBrowserDialog.RootFolder = System.Environment.SpecialFolder.MyComputer;
            // 
            // tbFolderToScan
            // 
            this.tbFolderToScan.Location = new System.Drawing.Point(6, 162);
            this.tbFolderToScan.Name = "tbFolderToScan";
            this.tbFolderToScan.Size = new System.Drawing.Size(354, 20);
            this.tbFolderToScan.TabIndex = 2;
            // 
            // clbLocalDrives
            // 
            this.clbLocalDrives.CheckOnClick = true;
            this.clbLocalDrives.FormattingEnabled = true;
            this.clbLocalDrives.Location = new System.Drawing.Point(6, 36);
            this.clbLocalDrives.Name = "clbLocalDrives";
            this.clbLocalDrives.Size = new System.Drawing.Size(178, 94);
            this.clbLocalDrives.TabIndex = 1;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(3, 20);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(117, 13);
            this.label3.TabIndex = 0;
            this.label3.Text = "Scan these local drives";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(210, 20);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(133, 13);
            this.label4.TabIndex = 2;
            this.label4.Text = "Scan these network drives";
            // 
            // clbNetworkDrives
            // 
            this.clbNetworkDrives.CheckOnClick = true;
            this.clbNetworkDrives.FormattingEnabled = true;
            this.clbNetworkDrives.Location = new System.Drawing.Point(213, 36);
            this.clbNetworkDrives.Name = "clbNetworkDrives";
            this.clbNetworkDrives.Size = new System.Drawing.Size(178, 94);
            this.clbNetworkDrives.TabIndex = 3;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(3, 145);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(123, 13);
            this.label5.TabIndex = 1;
            this.label5.Text = "Additional folder to scan:";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.clbNetworkDrives);
            this.groupBox1.Controls.Add(this.btnBrowseFolder);
            this.groupBox1.Controls.Add(this.clbLocalDrives);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Location = new System.Drawing.Point(0, 0);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(400, 200);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Select what drives and folders to scan";
            // 
            // scanLocal
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.label5);
            this.Controls.Add(this.tbFolderToScan);
            this.Controls.Add(this.groupBox1);
            this.Name = "scanLocal";
            this.Size = new System.Drawing.Size(400, 200);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }


    /// <summary>
    /// Shared by SafeCheckIsDriveReady and its worker thread, with one instance per check. Both
    /// flags start false, so an unfinished check reads as not ready.
    /// </summary>
    public class SafeCheckData
    {
        public System.IO.DriveInfo driveInfo;
        public bool isReady;
        public bool isComplete;

        public SafeCheckData()
        {
            isReady = false;
            isComplete = false;
        }
    }


    /// <summary>
    /// Item type for the drive lists. ToString returns Name, so the list shows the label, while
    /// page2_Scan reads Path.
    /// </summary>
    public class DriveSpec
    {
        public DriveSpec(String name, String path)
        {
            this.Name = name;
            this.Path = path;
        }

        public String Name
        {
            get;
            set;
        }
        public String Path
        {
            get;
            set;
        }
        public override string ToString()
        {
            return Name;
        }
    }

    
}
