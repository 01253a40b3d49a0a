/*
 * Shows a scan's live progress and moves the wizard on when it ends. The constructor subscribes
 * three events of the shared progress object to one handler, which switches to the UI thread and
 * refreshes every label from the progress object's current values. ActivatePage resets the labels
 * and starts the scan; a complete status goes to the next page and a cancelled one back to the
 * previous one. Both the Stop button and CanClose only set CancelScanning and leave navigation to
 * the cancelled status.
 */
using System;
using System.Windows.Forms;
using Zaldaren.IEUpdater.FileScanner.Patcher.Design;

namespace Zaldaren.IEUpdater
{
    public class page3_ScanProgress : WizardPageBase
    {
        /// <summary>
        /// True from ActivatePage until a complete or cancelled status arrives, so an update's
        /// status changes are ignored here.
        /// </summary>
        public bool IsScanning { get; set; }

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label lblCurrentFolder;
        private System.Windows.Forms.Label lblFoldersScanned;
        private System.Windows.Forms.Label lblFilesFound;
        private System.Windows.Forms.Button btnStopScan;

        public page3_ScanProgress()
        {
            // Starts false so that progress events arriving before the first ActivatePage are
            // ignored by ProgressChanged.
            IsScanning = false;
            InitializeComponent();

            GetPatcher.Instance.Progress.OnStatusChanged += new EventHandler(Progress_Changed);
            GetPatcher.Instance.Progress.OnScanningNewFolder += new EventHandler(Progress_Changed);
            GetPatcher.Instance.Progress.OnReplacementFound += new EventHandler(Progress_Changed);
        }

        public override void ActivatePage()
        {
            base.ActivatePage();

            btnStopScan.Enabled = true;
            lblCurrentFolder.Text = "Starting scan...";
            lblFoldersScanned.Text = "Folders scanned: 0";
            lblFilesFound.Text = "Files found that need updating: 0";
            // Set before StartScan so that no status event of this scan is dropped.
            IsScanning = true;

            GetPatcher.Instance.StartScan();
        }

        public override bool CanClose()
        {
            // Answering No keeps the page open; Yes sets the cancel flag and lets it close without
            // waiting for the scan, and IsScanning stays true until the cancelled status arrives.
            if (IsScanning)
            {
                DialogResult dr = MessageBox.Show("A scan is running.  Are you sure you want to cancel?",
                    StringConst.APPLICATION_NAME, MessageBoxButtons.YesNo);
                if (dr != DialogResult.Yes)
                {
                    return false;
                }
                GetPatcher.Instance.Progress.CancelScanning = true;
            }
            return true;
        }

        private delegate void ProgressChangedCallback();
        private void Progress_Changed(object sender, EventArgs e)
        {
            // The scan raises these on its own thread.
            if (lblCurrentFolder.InvokeRequired)
            {
                // Invoke runs the refresh on the UI thread and blocks the calling thread until it
                // is done.
                this.Invoke(new ProgressChangedCallback(this.ProgressChanged));
            }
            else
            {
                this.ProgressChanged();
            }
        }

        private void ProgressChanged()
        {
            // Events can also come from work that is not this page's scan, as the summary on
            // IsScanning says, and these leave the labels alone.
            if (!IsScanning)
            {
                return;
            }

            PatcherProgress progress = GetPatcher.Instance.Progress;
            lblCurrentFolder.Text = "Scanning: " + progress.CurrentFolder;
            lblFoldersScanned.Text = "Folders scanned: " + progress.FoldersScanned;
            lblFilesFound.Text = "Files found that need updating: " + progress.ReplacementsFound;

            switch (progress.Status)
            {
                case PatcherStatus.complete:
                    // Cleared before navigating, so that a further complete or cancelled event
                    // can't move the wizard a second time.
                    IsScanning = false;
                    OnDoWizardAction(new WizardActionEventArgs("gotonextpage", null));
                    break;

                case PatcherStatus.cancelled:
                    IsScanning = false;
                    OnDoWizardAction(new WizardActionEventArgs("gotoprevpage", null));
                    break;
            }
        }

        private void btnStopScan_Click(object sender, EventArgs e)
        {
            // Disabled so repeated clicks do nothing; the page stays until the cancelled status
            // sends the wizard back.
            btnStopScan.Enabled = false;
            lblCurrentFolder.Text = "Stopping scan...";
            GetPatcher.Instance.Progress.CancelScanning = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.lblCurrentFolder = new System.Windows.Forms.Label();
            this.lblFoldersScanned = new System.Windows.Forms.Label();
            this.lblFilesFound = new System.Windows.Forms.Label();
            this.btnStopScan = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(250, 12);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(140, 19);
            this.label1.TabIndex = 0;
            this.label1.Text = "Scanning...";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Tahoma", 12F);
            this.label2.Location = new System.Drawing.Point(150, 44);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(340, 19);
            this.label2.TabIndex = 1;
            this.label2.Text = "Looking for files that need to be updated";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblCurrentFolder
            // 
            this.lblCurrentFolder.AutoEllipsis = true;
            this.lblCurrentFolder.Location = new System.Drawing.Point(23, 120);
            this.lblCurrentFolder.Name = "lblCurrentFolder";
            this.lblCurrentFolder.Size = new System.Drawing.Size(595, 40);
            this.lblCurrentFolder.TabIndex = 2;
            this.lblCurrentFolder.Text = "Starting scan...";
            // 
            // lblFoldersScanned
            // 
            this.lblFoldersScanned.AutoSize = true;
            this.lblFoldersScanned.Location = new System.Drawing.Point(23, 180);
            this.lblFoldersScanned.Name = "lblFoldersScanned";
            this.lblFoldersScanned.Size = new System.Drawing.Size(96, 13);
            this.lblFoldersScanned.TabIndex = 3;
            this.lblFoldersScanned.Text = "Folders scanned: 0";
            // 
            // lblFilesFound
            // 
            this.lblFilesFound.AutoSize = true;
            this.lblFilesFound.Location = new System.Drawing.Point(23, 205);
            this.lblFilesFound.Name = "lblFilesFound";
            this.lblFilesFound.Size = new System.Drawing.Size(170, 13);
            this.lblFilesFound.TabIndex = 4;
            this.lblFilesFound.Text = "Files found that need updating: 0";
            // 
            // btnStopScan
            // 
            this.btnStopScan.Font = new System.Drawing.Font("Tahoma", 12F);
            this.btnStopScan.Location = new System.Drawing.Point(235, 460);
            this.btnStopScan.Name = "btnStopScan";
            this.btnStopScan.Size = new System.Drawing.Size(171, 31);
            this.btnStopScan.TabIndex = 5;
            this.btnStopScan.Text = "Stop Scan";
            this.btnStopScan.UseVisualStyleBackColor = true;
            this.btnStopScan.Click += new System.EventHandler(this.btnStopScan_Click);
            // 
            // page3_ScanProgress
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.btnStopScan);
            this.Controls.Add(this.lblFilesFound);
            this.Controls.Add(this.lblFoldersScanned);
            this.Controls.Add(this.lblCurrentFolder);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Name = "page3_ScanProgress";
            this.Size = new System.Drawing.Size(640, 520);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
