/*
 * Runs the update step of a wizard: activating the page resets its controls, sets IsUpdating and
 * asks the shared patcher to start. The patcher's progress object raises status, progress and
 * error events, and each handler uses Invoke to run its UI work on the control's thread before
 * adding list rows. IsUpdating decides what the button and closing do: while it is true they
 * request cancellation through CancelUpdating. Once a complete or cancelled status arrives it
 * turns false, the button closes the wizard, and error rows can be inspected by double-click.
 */
using System;
using System.Windows.Forms;
using Zaldaren.IEUpdater.FileScanner.Patcher.Design;

namespace Zaldaren.IEUpdater
{
    public partial class page5_Update : WizardPageBase
    {
        /// <summary>
        /// True from ActivatePage until a complete or cancelled status is handled; StatusChanged
        /// ignores status events while it is false.
        /// </summary>
        public bool IsUpdating { get; set; }

        public page5_Update()
        {
            IsUpdating = false;

            InitializeComponent();
            // The header is hidden, so one column spans the list width; with only this column, the
            // error text stored later as a second subitem is not shown in the row and is read back
            // on double-click.
            ColumnHeader ch = new ColumnHeader();
            ch.Width = listUpdates.Width;

            listUpdates.Columns.Add(ch);
            lblScanAgain.Visible = false;
            linkScanAgain.Visible = false;

            // Subscribed once per page instance to the shared patcher's progress events, so every
            // later update run reports to this page.
            GetPatcher.Instance.Progress.OnStatusChanged += new EventHandler(Progress_OnStatusChanged);
            GetPatcher.Instance.Progress.OnUpdateError += new EventHandler<UpdateErrorEventArgs>(Progress_OnUpdateError);
            GetPatcher.Instance.Progress.OnUpdateProgressChanged += new EventHandler<UpdateProgressEventArgs>(Progress_OnUpdateProgressChanged);
        }

        private delegate void StatusChangedCallback();
        private void Progress_OnStatusChanged(object sender, EventArgs e)
        {
            // Invoke blocks the raising thread until StatusChanged has run on the thread that owns
            // the controls.
            if (lblProgress.InvokeRequired)
            {
                StatusChangedCallback d = new StatusChangedCallback(this.StatusChanged);
                this.Invoke(d);
            }
            else
            {
                this.StatusChanged();
            }
        }

        /// <summary>
        /// During an update, answering Yes sets the cancel flag and allows closing at once, without
        /// waiting for the cancelled status; No keeps the wizard open.
        /// </summary>
        public override bool CanClose()
        {
            if (IsUpdating)
            {
                DialogResult dr = MessageBox.Show("Files are being updated.  Are you sure you want to cancel?",
                    StringConst.APPLICATION_NAME, MessageBoxButtons.YesNo);

                if (dr == DialogResult.Yes)
                {
                    GetPatcher.Instance.Progress.CancelUpdating = true;
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return true;
            }
        }

        public override void ActivatePage()
        {
            base.ActivatePage();

            lblErrorHelp.Visible = false;
            btnStopClose.Text = "Stop Update";
            lblComplete.Visible = false;
            lblProgress.Text = "Initializing update...";
            // Set before StartUpdate so that status events raised once the update starts are not
            // dropped by the guard in StatusChanged.
            IsUpdating = true;
            listUpdates.Items.Clear();

            GetPatcher.Instance.StartUpdate();
        }

        private void StatusChanged()
        {
            // Drops status events that arrive before activation or after a complete or cancelled
            // status has already been handled, such as a repeated complete.
            if (IsUpdating == false)
            {
                return;
            }

            // Statuses other than complete and cancelled leave the page unchanged.
            switch (GetPatcher.Instance.Progress.Status)
            {
                case PatcherStatus.complete:
                    ListViewItem item = new ListViewItem();
                    item.Text = "Update Complete!";
                    item.Font = new System.Drawing.Font("Tahoma", 8, System.Drawing.FontStyle.Bold);
                    listUpdates.Items.Add(item);
                    item.Selected = true;
                    item.EnsureVisible();

                    btnStopClose.Text = "Close";
                    lblComplete.Visible = true;
                    IsUpdating = false;
                    lblScanAgain.Visible = true;
                    linkScanAgain.Visible = true;
                    break;

                case PatcherStatus.cancelled:
                    ListViewItem item2 = new ListViewItem();
                    item2.Text = "Update Cancelled!";
                    listUpdates.Items.Add(item2);
                    item2.Selected = true;
                    item2.EnsureVisible();

                    btnStopClose.Text = "Close";
                    // Cancelling shows the Scan Again link like completion, but not the completion
                    // label.
                    lblComplete.Visible = false;
                    IsUpdating = false;
                    lblScanAgain.Visible = true;
                    linkScanAgain.Visible = true;
                    break;
            }
        }

        private delegate void UpdateProgressCallback(UpdateProgressEventArgs e);
        private void Progress_OnUpdateProgressChanged(object sender, UpdateProgressEventArgs e)
        {
            if (lblProgress.InvokeRequired)
            {
                UpdateProgressCallback d = new UpdateProgressCallback(this.UpdateProgress);
                this.Invoke(d, new object[] { e });
            }
            else
            {
                this.UpdateProgress(e);
            }
        }

        /// <summary>
        /// Adds one row per progress event; the Tag keeps the bare file name. With Complete 3 and
        /// Total 57 the label reads "3 of 57 files have been updated."
        /// </summary>
        private void UpdateProgress(UpdateProgressEventArgs e)
        {
            ListViewItem item = new ListViewItem();
            item.Tag = e.Filename;
            item.Text = "Updating file --> " + e.Filename + "...";
            listUpdates.Items.Add(item);
            item.Selected = true;
            item.EnsureVisible();
            lblProgress.Text = e.Complete + " of " + e.Total + " files have been updated.";
        }

        private delegate void UpdateErrorCallback(UpdateErrorEventArgs e);
        private void Progress_OnUpdateError(object sender, UpdateErrorEventArgs e)
        {
            if (lblProgress.InvokeRequired)
            {
                UpdateErrorCallback d = new UpdateErrorCallback(this.UpdateError);
                this.Invoke(d, new object[] { e });
            }
            else
            {
                this.UpdateError(e);
            }
        }

        /// <summary>
        /// Error rows are red and carry the message as a second subitem; listUpdates_DoubleClick
        /// recognises error rows by that subitem count of two.
        /// </summary>
        private void UpdateError(UpdateErrorEventArgs e)
        {
            lblErrorHelp.Visible = true;

            ListViewItem item = new ListViewItem();

            item.Tag = e.Filename;
            item.Text = "ERROR updating: " + e.Filename;
            item.ForeColor = System.Drawing.Color.Red;

            string sErr;

            // Permission failures get a fixed explanation; any other exception shows its own
            // Message.
            if (e.Ex is System.UnauthorizedAccessException)
            {
                sErr = "This file could not be replaced because the file is marked as " +
                    "read-only or you do not have sufficient permissions to replace it.";
            }
            else
            {
                sErr = e.Ex.Message;
            }

            item.SubItems.Add(sErr);
            listUpdates.Items.Add(item);
            item.EnsureVisible();
        }

        /// <summary>
        /// While updating, the button only sets the cancel flag; the page switches to Close once
        /// the patcher reports the cancelled status.
        /// </summary>
        private void btnStopClose_Click(object sender, EventArgs e)
        {
            if (IsUpdating)
            {
                GetPatcher.Instance.Progress.CancelUpdating = true;
            }
            else
            {
                this.OnDoWizardAction(new WizardActionEventArgs("closewizard", null));
            }
        }

        private void listUpdates_DoubleClick(object sender, EventArgs e)
        {
            // Only after the run ends; a single selected row with two subitems is an error row
            // built by UpdateError, whose Tag holds the file name.
            if (!IsUpdating)
            {
                if (listUpdates.SelectedItems.Count == 1)
                {
                    ListViewItem item = listUpdates.SelectedItems[0];

                    if (item.SubItems.Count == 2)
                    {
                        ListViewItem.ListViewSubItem subItem = item.SubItems[1];
                        string sMsg = "An error was encountered updating this file: \r\n" +
                            item.Tag.ToString() + "\r\n\r\n" + subItem.Text;

                        MessageBox.Show(sMsg, StringConst.APPLICATION_NAME);
                    }
                }
            }
        }

        private void linkScanAgain_Click(object sender, EventArgs e)
        {
            // Asks the wizard host to go back to the start for a new scan.
            this.OnDoWizardAction(new WizardActionEventArgs("startover", null));
        }
    }
}
