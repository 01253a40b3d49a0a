/*
 * Hosts a five-step wizard in one form, showing one page at a time. Each page raises
 * DoWizardAction with a command string. HandleDoWizardAction reads that string to close the form,
 * move to the next or previous page in list order, or go back to the first page. Any attempt to
 * close, by Escape or otherwise, first asks the visible page's CanClose. Before any page is built,
 * the constructor calls Reset on the shared GetPatcher instance.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Zaldaren.IEUpdater
{
    public class MainForm : Form
    {
        /// <summary>
        /// Pages in navigation order. The next and previous moves walk this list by index. The
        /// constructor leaves only the first page visible, and each move hides one page and shows
        /// another.
        /// </summary>
        private List<WizardPageBase> wizardPages = null;

        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Marks where the pages go. The constructor copies its position to every page and then
        /// hides it.
        /// </summary>
        private System.Windows.Forms.Panel panelPlaceholder;
        
        public MainForm()
        {
            InitializeComponent();
            this.Text = StringConst.APPLICATION_NAME;
            GetPatcher.Instance.Reset();

            wizardPages = new List<WizardPageBase>();

            page1_Welcome p1 = new page1_Welcome();
            p1.DoWizardAction += new EventHandler<WizardActionEventArgs>(HandleDoWizardAction);
            wizardPages.Add(p1);

            page2_Scan p2 = new page2_Scan();
            p2.DoWizardAction += new EventHandler<WizardActionEventArgs>(HandleDoWizardAction);
            wizardPages.Add(p2);

            page3_ScanProgress p3 = new page3_ScanProgress();
            p3.DoWizardAction += new EventHandler<WizardActionEventArgs>(HandleDoWizardAction);
            wizardPages.Add(p3);

            page4_Choose p4 = new page4_Choose();
            p4.DoWizardAction += new EventHandler<WizardActionEventArgs>(HandleDoWizardAction);
            wizardPages.Add(p4);

            page5_Update p5 = new page5_Update();
            p5.DoWizardAction += new EventHandler<WizardActionEventArgs>(HandleDoWizardAction);
            wizardPages.Add(p5);

            // Only the first page starts visible. The flag turns false after the first pass, so
            // pages two to five start hidden.
            bool isVisible = true;
            foreach (UserControl ctrl in wizardPages)
            {
                ctrl.Left = panelPlaceholder.Left;
                ctrl.Top = panelPlaceholder.Top;
                ctrl.Visible = isVisible;
                isVisible = false;

                this.Controls.Add(ctrl);
            }


            panelPlaceholder.Visible = false;
        }

        

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Escape closes the form only if the visible page agrees. Close then raises
            // FormClosing, which asks CanClose again.
            if (keyData == (Keys.Escape))
            {
                foreach (WizardPageBase page in wizardPages)
                {
                    if (page.Visible)
                    {
                        if (page.CanClose())
                        {
                            Close();
                        }
                    }
                }
            }

            // The key is still passed to the base class, so normal key handling is kept.
            return base.ProcessCmdKey(ref msg, keyData);
        }



        private void HandleDoWizardAction(object sender, WizardActionEventArgs args)
        {
            if (args.Action == "closewizard")
            {
                this.Close();
            }

            // Hides the visible page and shows the page after it in the list, calling ActivatePage
            // on it. Example: with page 2 visible at index 1, index 1 is hidden and found is set,
            // so index 2 is shown and the loop stops.
            if (args.Action == "gotonextpage")
            {
                bool found = false;
                for (int i = 0; i < wizardPages.Count; i++)
                {
                    WizardPageBase page = wizardPages[i];
                    if (page.Visible)
                    {
                        page.Visible = false;
                        found = true;
                        continue;
                    }
                    else if (found)
                    {
                        page.Visible = true;
                        page.ActivatePage();
                        break;
                    }
                }
                return;
            }

            // Tracks the last hidden page before the visible one. When the first page is visible,
            // prevPage is still null, so nothing changes.
            if (args.Action == "gotoprevpage")
            {
                WizardPageBase prevPage = null;
                for (int i = 0; i < wizardPages.Count; i++)
                {
                    WizardPageBase page = wizardPages[i];
                    if (page.Visible)
                    {
                        if (prevPage != null)
                        {
                            prevPage.Visible = true;
                            prevPage.ActivatePage();
                            page.Visible = false;
                        }
                        break;
                    }
                    else
                    {
                        prevPage = page;
                    }
                }
                return;
            }

            // Shows only the first page and hides the rest. Unlike the moves above, this does not
            // call ActivatePage.
            if (args.Action == "startover")
            {
                bool isVisible = true;
                foreach (UserControl ctrl in wizardPages)
                {
                    ctrl.Visible = isVisible;
                    isVisible = false;
                }
            }
        }

        /// <summary>
        /// Cancels any close, however it started, when the visible page's CanClose returns false.
        /// </summary>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            foreach (WizardPageBase page in wizardPages)
            {
                if (page.Visible)
                {
                    if (!page.CanClose())
                    {
                        e.Cancel = true;
                        break;
                    }
                }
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
        /// The title set here is replaced by StringConst.APPLICATION_NAME in the constructor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.panelPlaceholder = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // panelPlaceholder
            // 
            this.panelPlaceholder.Location = new System.Drawing.Point(12, 12);
            this.panelPlaceholder.Name = "panelPlaceholder";
            this.panelPlaceholder.Size = new System.Drawing.Size(640, 520);
            this.panelPlaceholder.TabIndex = 0;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(666, 548);
            this.Controls.Add(this.panelPlaceholder);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "MainForm";
            this.Text = "Contoso Updater for Internet Explorer";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.ResumeLayout(false);
        }
    }
}
