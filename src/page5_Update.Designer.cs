namespace Zaldaren.IEUpdater
{
    partial class page5_Update
    {
        private System.ComponentModel.IContainer components = null;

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
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.listUpdates = new System.Windows.Forms.ListView();
            this.lblProgress = new System.Windows.Forms.Label();
            this.btnStopClose = new System.Windows.Forms.Button();
            this.lblComplete = new System.Windows.Forms.Label();
            this.lblErrorHelp = new System.Windows.Forms.Label();
            this.linkScanAgain = new System.Windows.Forms.LinkLabel();
            this.lblScanAgain = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Tahoma", 12F);
            this.label2.Location = new System.Drawing.Point(163, 44);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(315, 19);
            this.label2.TabIndex = 4;
            this.label2.Text = "Files are being automatically being updated";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(232, 12);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(176, 19);
            this.label1.TabIndex = 3;
            this.label1.Text = "Step 3 - Update files";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // listUpdates
            // 
            this.listUpdates.Activation = System.Windows.Forms.ItemActivation.OneClick;
            this.listUpdates.FullRowSelect = true;
            this.listUpdates.GridLines = true;
            this.listUpdates.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.listUpdates.HideSelection = false;
            this.listUpdates.Location = new System.Drawing.Point(23, 101);
            this.listUpdates.MultiSelect = false;
            this.listUpdates.Name = "listUpdates";
            this.listUpdates.Size = new System.Drawing.Size(595, 293);
            this.listUpdates.TabIndex = 5;
            this.listUpdates.UseCompatibleStateImageBehavior = false;
            this.listUpdates.View = System.Windows.Forms.View.Details;
            this.listUpdates.DoubleClick += new System.EventHandler(this.listUpdates_DoubleClick);
            // 
            // lblProgress
            // 
            this.lblProgress.AutoSize = true;
            this.lblProgress.Location = new System.Drawing.Point(23, 85);
            this.lblProgress.Name = "lblProgress";
            this.lblProgress.Size = new System.Drawing.Size(143, 13);
            this.lblProgress.TabIndex = 6;
            this.lblProgress.Text = "57 files remain to be updated";
            // 
            // btnStopClose
            // 
            this.btnStopClose.Font = new System.Drawing.Font("Tahoma", 12F);
            this.btnStopClose.Location = new System.Drawing.Point(235, 451);
            this.btnStopClose.Name = "btnStopClose";
            this.btnStopClose.Size = new System.Drawing.Size(171, 31);
            this.btnStopClose.TabIndex = 7;
            this.btnStopClose.Text = "Stop Update";
            this.btnStopClose.UseVisualStyleBackColor = true;
            this.btnStopClose.Click += new System.EventHandler(this.btnStopClose_Click);
            // 
            // lblComplete
            // 
            this.lblComplete.AutoSize = true;
            this.lblComplete.Font = new System.Drawing.Font("Tahoma", 12F);
            this.lblComplete.Location = new System.Drawing.Point(253, 422);
            this.lblComplete.Name = "lblComplete";
            this.lblComplete.Size = new System.Drawing.Size(135, 19);
            this.lblComplete.TabIndex = 8;
            this.lblComplete.Text = "Update Complete!";
            // 
            // lblErrorHelp
            // 
            this.lblErrorHelp.AutoSize = true;
            this.lblErrorHelp.ForeColor = System.Drawing.Color.Red;
            this.lblErrorHelp.Location = new System.Drawing.Point(77, 397);
            this.lblErrorHelp.Name = "lblErrorHelp";
            this.lblErrorHelp.Size = new System.Drawing.Size(486, 13);
            this.lblErrorHelp.TabIndex = 9;
            this.lblErrorHelp.Text = "Errors were encountered during the update.  Double-click the files with errors to see what went wrong.";
            this.lblErrorHelp.Visible = false;
            // 
            // linkScanAgain
            // 
            this.linkScanAgain.AutoSize = true;
            this.linkScanAgain.Location = new System.Drawing.Point(289, 497);
            this.linkScanAgain.Name = "linkScanAgain";
            this.linkScanAgain.Size = new System.Drawing.Size(62, 13);
            this.linkScanAgain.TabIndex = 10;
            this.linkScanAgain.TabStop = true;
            this.linkScanAgain.Text = "Scan Again";
            this.linkScanAgain.Click += new System.EventHandler(this.linkScanAgain_Click);
            // 
            // lblScanAgain
            // 
            this.lblScanAgain.AutoSize = true;
            this.lblScanAgain.Location = new System.Drawing.Point(312, 482);
            this.lblScanAgain.Name = "lblScanAgain";
            this.lblScanAgain.Size = new System.Drawing.Size(16, 13);
            this.lblScanAgain.TabIndex = 11;
            this.lblScanAgain.Text = "or";
            // 
            // page5_Update
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lblScanAgain);
            this.Controls.Add(this.linkScanAgain);
            this.Controls.Add(this.lblErrorHelp);
            this.Controls.Add(this.lblComplete);
            this.Controls.Add(this.btnStopClose);
            this.Controls.Add(this.lblProgress);
            this.Controls.Add(this.listUpdates);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Name = "page5_Update";
            this.Size = new System.Drawing.Size(640, 520);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ListView listUpdates;
        private System.Windows.Forms.Label lblProgress;
        private System.Windows.Forms.Button btnStopClose;
        private System.Windows.Forms.Label lblComplete;
        private System.Windows.Forms.Label lblErrorHelp;
        private System.Windows.Forms.LinkLabel linkScanAgain;
        private System.Windows.Forms.Label lblScanAgain;
    }
}
