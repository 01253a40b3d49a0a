/*
 * Lists the files that the scan flagged as needing an update and lets the user untick some. Each
 * list item's Tag holds its MatchingFile, so the Update button writes each tick straight back into
 * DoUpdate on the objects held by the progress and moves on; Scan Again asks the wizard to start
 * over.
 */
using System;
using System.Windows.Forms;
using Zaldaren.IEUpdater.FileScanner.Patcher.Design;

namespace Zaldaren.IEUpdater
{
    public class page4_Choose : WizardPageBase
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label lblFound;
        private System.Windows.Forms.Label lblScanErrors;
        private System.Windows.Forms.ListView listFiles;
        private System.Windows.Forms.Button btnUpdate;
        private System.Windows.Forms.LinkLabel linkScanAgain;

        public page4_Choose()
        {
            InitializeComponent();
            // One headerless column as wide as the list, as on the update page.
            ColumnHeader ch = new ColumnHeader();
            // Set after InitializeComponent, so the column takes the list's designed width of 595.
            ch.Width = listFiles.Width;
            listFiles.Columns.Add(ch);
        }

        /// <summary>
        /// Lists every file that the scan found needing an update, each ticked.
        /// </summary>
        public override void ActivatePage()
        {
            base.ActivatePage();

            listFiles.BeginUpdate();
            // Cleared first, so coming back to this page after another scan shows no duplicate
            // entries.
            listFiles.Items.Clear();
            foreach (MatchingFile file in GetPatcher.Instance.Progress.MatchingFiles)
            {
                if (file.Status == MatchingFileStatus.needsUpdating)
                {
                    ListViewItem item = new ListViewItem(file.Filename);
                    item.Tag = file;
                    item.Checked = true;
                    listFiles.Items.Add(item);
                }
            }
            listFiles.EndUpdate();

            if (listFiles.Items.Count == 0)
            {
                lblFound.Text = "No files were found that need updating.";
            }
            else
            {
                lblFound.Text = listFiles.Items.Count + " file(s) need updating.  Untick any you do not want updated.";
            }
            lblScanErrors.Visible = GetPatcher.Instance.Progress.ErrorEncountered;
        }

        private void btnUpdate_Click(object sender, EventArgs e)
        {
            int chosen = 0;
            foreach (ListViewItem item in listFiles.Items)
            {
                MatchingFile file = (MatchingFile)item.Tag;
                // Unticked files get false, so a tick from an earlier visit does not carry over;
                // files not listed keep their DoUpdate.
                file.DoUpdate = item.Checked;
                if (item.Checked)
                {
                    chosen++;
                }
            }

            // Zero ticks, which includes an empty list, keep the user on this page.
            if (chosen == 0)
            {
                MessageBox.Show("No files are ticked.  Please tick the files to update.", StringConst.APPLICATION_NAME);
                return;
            }

            OnDoWizardAction(new WizardActionEventArgs("gotonextpage", null));
        }

        private void linkScanAgain_Click(object sender, EventArgs e)
        {
            OnDoWizardAction(new WizardActionEventArgs("startover", null));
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
            this.lblFound = new System.Windows.Forms.Label();
            this.lblScanErrors = new System.Windows.Forms.Label();
            this.listFiles = new System.Windows.Forms.ListView();
            this.btnUpdate = new System.Windows.Forms.Button();
            this.linkScanAgain = new System.Windows.Forms.LinkLabel();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(196, 12);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(248, 19);
            this.label1.TabIndex = 0;
            this.label1.Text = "Step 2 - Choose files to update";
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
            this.label2.Text = "These files can be updated for Internet Explorer";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblFound
            // 
            this.lblFound.AutoSize = true;
            this.lblFound.Location = new System.Drawing.Point(23, 85);
            this.lblFound.Name = "lblFound";
            this.lblFound.Size = new System.Drawing.Size(150, 13);
            this.lblFound.TabIndex = 2;
            this.lblFound.Text = "No files were found that need updating.";
            // 
            // listFiles
            // 
            this.listFiles.CheckBoxes = true;
            this.listFiles.FullRowSelect = true;
            this.listFiles.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.listFiles.HideSelection = false;
            this.listFiles.Location = new System.Drawing.Point(23, 101);
            this.listFiles.Name = "listFiles";
            this.listFiles.Size = new System.Drawing.Size(595, 293);
            this.listFiles.TabIndex = 3;
            this.listFiles.UseCompatibleStateImageBehavior = false;
            this.listFiles.View = System.Windows.Forms.View.Details;
            // 
            // lblScanErrors
            // 
            this.lblScanErrors.AutoSize = true;
            this.lblScanErrors.ForeColor = System.Drawing.Color.Red;
            this.lblScanErrors.Location = new System.Drawing.Point(77, 400);
            this.lblScanErrors.Name = "lblScanErrors";
            this.lblScanErrors.Size = new System.Drawing.Size(486, 13);
            this.lblScanErrors.TabIndex = 4;
            this.lblScanErrors.Text = "Some folders or files could not be scanned.  You may need to update those by hand.";
            this.lblScanErrors.Visible = false;
            // 
            // btnUpdate
            // 
            this.btnUpdate.Font = new System.Drawing.Font("Tahoma", 12F);
            this.btnUpdate.Location = new System.Drawing.Point(235, 451);
            this.btnUpdate.Name = "btnUpdate";
            this.btnUpdate.Size = new System.Drawing.Size(171, 31);
            this.btnUpdate.TabIndex = 5;
            this.btnUpdate.Text = "Update Files";
            this.btnUpdate.UseVisualStyleBackColor = true;
            this.btnUpdate.Click += new System.EventHandler(this.btnUpdate_Click);
            // 
            // linkScanAgain
            // 
            this.linkScanAgain.AutoSize = true;
            this.linkScanAgain.Location = new System.Drawing.Point(289, 497);
            this.linkScanAgain.Name = "linkScanAgain";
            this.linkScanAgain.Size = new System.Drawing.Size(62, 13);
            this.linkScanAgain.TabIndex = 6;
            this.linkScanAgain.TabStop = true;
            this.linkScanAgain.Text = "Scan Again";
            this.linkScanAgain.Click += new System.EventHandler(this.linkScanAgain_Click);
            // 
            // page4_Choose
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.linkScanAgain);
            this.Controls.Add(this.btnUpdate);
            this.Controls.Add(this.listFiles);
            this.Controls.Add(this.lblScanErrors);
            this.Controls.Add(this.lblFound);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Name = "page4_Choose";
            this.Size = new System.Drawing.Size(640, 520);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
