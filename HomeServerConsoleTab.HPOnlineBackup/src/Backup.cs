/*
 * Shows a dialog that lists the server's shares as checkboxes, returns the checked share names in
 * SelectedShares, and can total the size of the checked shares in the background. The constructor
 * reads the share list once and builds one checkbox per share in the panel. One CheckedChanged
 * handler, shared by all checkboxes, resets and re-enables the buttons after every change. The
 * size button starts a BackgroundWorker that reads the checked boxes through Invoke, turns them
 * into paths and sums their size. The completion handler shows the result in the label. The worker
 * field is shared state, because the check handler reads it to decide whether the size button may
 * come back on.
 */
#region USING DIRECTIVES
using System;
using System.Collections.Generic;
using System.Windows.Forms;
#endregion

namespace Microsoft.HomeServer.HomeServerConsoleTab.HPOnlineBackup
{
    /// <summary>
    /// Lists each shared folder as a checkbox named and labelled with the share name, and hands the
    /// checked names back in SelectedShares.
    /// </summary>
    public class Backup : Form
    {
        #region VARIABLES
        /// <summary>
        /// Filled once in the constructor; each entry becomes one checkbox in array order.
        /// </summary>
        private string[] shares;
        /// <summary>
        /// Holds the checked boxes' Name values in panel order.
        /// </summary>
        public string[] SelectedShares; 
        public string bucketName = String.Empty;
        #endregion

        #region CONTROLS
        private System.ComponentModel.IContainer components;
        private FlowLayoutPanel flpSharedFloders;
        private Microsoft.HomeServer.Controls.QButton qbtnBackup;
        private Microsoft.HomeServer.Controls.QButton qbtnCancel;
        private Microsoft.HomeServer.Controls.QButton qbBackupSize;
        private Label lblBackupSize;
        private Microsoft.HomeServer.Controls.QButton qbSelectAll;
        private Microsoft.HomeServer.Controls.QButton qbClearAll;
        private HPControls.HPLine hpLine3;
        #endregion

        #region CTOR.
        public Backup()
        {
            // Must run first, because it creates the panel and buttons that the lines below and
            // ShowWHSInfo use.
            InitializeComponent();

            HPOnlineBackupManager.WHSSharesInfo whsShareInfo = new HPOnlineBackupManager.WHSSharesInfo();
            shares = whsShareInfo.GetShares();

            // Select All starts enabled only when there is at least one share; with none, the
            // other buttons also stay off because no box can be checked.
            if (shares.Length > 0)
            {
                qbSelectAll.Enabled = true;
            }

            ShowWHSInfo();
        }
        #endregion

        #region PRIVATE METHODS
        /// <summary>
        /// Adds one checkbox per share, in array order, to the flow panel, which lays them out in
        /// sequence.
        /// </summary>
        private void ShowWHSInfo()
        {
            try
            {
                // Clear empties the panel on the first pass, so the loop body runs at most once.
                foreach (Control c in flpSharedFloders.Controls)
                {
                    flpSharedFloders.Controls.Clear();
                }

                foreach (string s in shares)
                {
                    System.Windows.Forms.CheckBox ckbox = new System.Windows.Forms.CheckBox();
                    // All boxes share this one handler, so Select All, Clear All and single clicks
                    // all go through the same button logic.
                    ckbox.CheckedChanged += new EventHandler(ckbox_CheckedChanged);
                    flpSharedFloders.Controls.Add(ckbox);
                    // With AutoSize off and a fixed 125x15 size, a long share name does not widen
                    // its box.
                    ckbox.AutoSize = false;
                    // Name and Text both hold the share string; the Backup button reads Name and
                    // the size worker reads Text.
                    ckbox.Name = s;
                    ckbox.Size = new System.Drawing.Size(125, 15);
                    ckbox.Text = s;
                    ckbox.FlatStyle = FlatStyle.Flat;
                    ckbox.UseVisualStyleBackColor = true;
                    
                }
            }
            catch
            {
                throw;
            }
        }
        #endregion

        #region EVENTS
        void ckbox_CheckedChanged(object sender, EventArgs e)
        {
            // Every button is first reset to its "nothing checked" state and then turned back on
            // by the loop below, so the result depends only on the current set of checks (and, for
            // the size button, on whether a size count still runs) and never on which box changed.
            qbtnBackup.Enabled = false;
            qbBackupSize.Enabled = false;
            qbClearAll.Enabled = false;
            qbSelectAll.Enabled = true;
            lblBackupSize.Text = String.Empty;
            // Counts every control in the panel; this works because the panel holds only share
            // checkboxes.
            int controlsCount = flpSharedFloders.Controls.Count;
            int checkedCount = 0;

            // The panel holds only the checkboxes added in ShowWHSInfo, so the cast in this loop
            // holds as long as nothing else is put in it.
            foreach (CheckBox ckbox in flpSharedFloders.Controls)
            {
                if (ckbox.Checked)
                {
                    qbtnBackup.Enabled = true;
                    // Stays off while a size count runs, and bw_RunWorkerCompleted turns it back
                    // on when the count ends.
                    qbBackupSize.Enabled = backGroundWorker == null || !backGroundWorker.IsBusy;
                     qbClearAll.Enabled = true;
                    checkedCount++;
                }
                
            }

            // With three shares and three checked, Select All turns off; with zero shares, both
            // counts are zero, so it turns off as well.
            if (checkedCount == controlsCount)
                qbSelectAll.Enabled = false;

            if (checkedCount == 0)
                qbClearAll.Enabled = false;
        }

        /// <summary>
        /// The designer gives this button DialogResult OK, so a modal caller sees OK after the list
        /// is stored and the form closes.
        /// </summary>
        private void qbtnBackup_Click(object sender, EventArgs e)
        {
            try
            {
                List<string> list = new List<string>();
                foreach (CheckBox ckBox in flpSharedFloders.Controls)
                {
                    if (ckBox.Checked)
                    {
                       list.Add(ckBox.Name);
                    }

                }

               // SelectedShares stays null until this button is clicked, so a cancelled dialog
               // leaves it null.
               SelectedShares = list.ToArray();
            }
            catch
            {
                throw;
            }

            this.Close();
        }

        private void qbtnCancel_Click(object sender, EventArgs e)
        {
            // The designer gives Cancel DialogResult Cancel, and SelectedShares is left untouched.
            this.Close();
        }

        /// <summary>
        /// Runs on the worker thread; Invoke blocks until the UI thread has read the checkboxes, so
        /// the list is complete before it is used below.
        /// </summary>
        private void bw_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            List<string> list = new List<string>();

            // Collects Text here, while the Backup button collects Name; both are set to the same
            // share string, so the two lists match. The checkboxes are read on the form's thread.
            Invoke(new MethodInvoker(delegate
            {
                foreach (CheckBox ckBox in flpSharedFloders.Controls)
                {
                    if (ckBox.Checked)
                    {
                        list.Add(ckBox.Text);
                    }
                }
            }));

            HPOnlineBackupManager.WHSSharesInfo whsShareInfo = new HPOnlineBackupManager.WHSSharesInfo();
            // Share names go in and paths come out; GetBackupSize then totals those paths into one
            // long.
            string[] sharePaths = whsShareInfo.GetSharePaths(list.ToArray());
            long backupFilesCount = 0;
            // The file count is discarded.
            long backupSize = HPOnlineBackupManager.BackupUtils.GetBackupSize(sharePaths, out backupFilesCount);
            // The long is boxed here and unboxed in bw_RunWorkerCompleted.
            e.Result = backupSize;

        }

        /// <summary>
        /// The worker is created on the UI thread, so this handler runs there and can touch the
        /// label and close the form.
        /// </summary>
        private void bw_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            long backupSize = 0;

            // A cancelled or failed size run closes the whole dialog rather than only clearing the
            // label.
            if (e.Cancelled)
            {
                lblBackupSize.Text = String.Empty;
                this.Close();

            }
            else if (e.Error != null)
            {
                lblBackupSize.Text = String.Empty;
                this.Close();
            }
            else
            {
                // On success with a result, the total is formatted into the label; for example,
                // 1048576 bytes goes through GetFormatedSize.
                if (e.Result != null)
                {
                    backupSize = (long)e.Result;
                    lblBackupSize.Text = HPOnlineBackupManager.BackupUtils.GetFormatedSize(backupSize);
                }
            }

            // Re-enabled in every branch, so a second size run can start only after this one has
            // finished.
            qbBackupSize.Enabled = true;
        }


        private void qbBackupSize_Click(object sender, EventArgs e)
        {
            // Disabled first so a second click cannot start another worker while one is already
            // running.
            qbBackupSize.Enabled = false;

            // A new worker is made on every click and replaces the field that ckbox_CheckedChanged
            // checks through IsBusy.
            backGroundWorker = new System.ComponentModel.BackgroundWorker();

            backGroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(bw_DoWork);
            backGroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);
            backGroundWorker.WorkerSupportsCancellation = true;
            backGroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Setting Checked raises ckbox_CheckedChanged once per box that changes. With three boxes,
        /// the last change makes checkedCount 3, equal to the control count, so Select All is
        /// already off before the explicit line below.
        /// </summary>
        private void qbSelectAll_Click(object sender, EventArgs e)
        {
            foreach (CheckBox ckBox in flpSharedFloders.Controls)
            {
                ckBox.Checked = true;
            }

            qbSelectAll.Enabled = false;

        }

        /// <summary>
        /// Each uncheck runs ckbox_CheckedChanged. After the last one, checkedCount is 0, so
        /// Backup, size and Clear All turn off and the label is emptied. Select All is then set on
        /// again here.
        /// </summary>
        private void qbClearAll_Click(object sender, EventArgs e)
        {
            foreach (CheckBox ckBox in flpSharedFloders.Controls)
            {
                ckBox.Checked = false;
            }
            qbSelectAll.Enabled = true;


        }

       
        #endregion
        /// <summary>
        /// Null until the first size click; ckbox_CheckedChanged treats null the same as an idle
        /// worker.
        /// </summary>
        private System.ComponentModel.BackgroundWorker backGroundWorker;

        #region DESIGNER
        /// <summary>
        /// Disposes the designer's component container, then lets the base form release its
        /// controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the controls, applies their layout and text from the form's resources, and wires
        /// each button's Click to its handler.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Backup));
            this.flpSharedFloders = new System.Windows.Forms.FlowLayoutPanel();
            this.qbtnBackup = new Microsoft.HomeServer.Controls.QButton();
            this.qbtnCancel = new Microsoft.HomeServer.Controls.QButton();
            this.qbBackupSize = new Microsoft.HomeServer.Controls.QButton();
            this.lblBackupSize = new System.Windows.Forms.Label();
            this.qbSelectAll = new Microsoft.HomeServer.Controls.QButton();
            this.qbClearAll = new Microsoft.HomeServer.Controls.QButton();
            this.hpLine3 = new HPControls.HPLine();
            this.SuspendLayout();
            // 
            // flpSharedFloders
            // 
            this.flpSharedFloders.AccessibleDescription = null;
            this.flpSharedFloders.AccessibleName = null;
            resources.ApplyResources(this.flpSharedFloders, "flpSharedFloders");
            this.flpSharedFloders.BackgroundImage = null;
            this.flpSharedFloders.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.flpSharedFloders.Font = null;
            this.flpSharedFloders.Name = "flpSharedFloders";
            // 
            // qbtnBackup
            // 
            this.qbtnBackup.AccessibleDescription = null;
            this.qbtnBackup.AccessibleName = null;
            resources.ApplyResources(this.qbtnBackup, "qbtnBackup");
            this.qbtnBackup.BackColor = System.Drawing.Color.Transparent;
            this.qbtnBackup.BackgroundImage = null;
            this.qbtnBackup.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.qbtnBackup.DisabledForeColor = System.Drawing.Color.FromArgb(153, 153, 153);
            this.qbtnBackup.FlatAppearance.BorderSize = 0;
            this.qbtnBackup.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.qbtnBackup.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.qbtnBackup.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
            this.qbtnBackup.IsHovered = false;
            this.qbtnBackup.IsPressed = false;
            this.qbtnBackup.Margins = 0;
            this.qbtnBackup.MaximumSize = new System.Drawing.Size(360, 21);
            this.qbtnBackup.MinimumSize = new System.Drawing.Size(72, 21);
            this.qbtnBackup.Name = "qbtnBackup";
            this.qbtnBackup.UseVisualStyleBackColor = true;
            this.qbtnBackup.Click += new System.EventHandler(this.qbtnBackup_Click);
            // 
            // qbtnCancel
            // 
            this.qbtnCancel.AccessibleDescription = null;
            this.qbtnCancel.AccessibleName = null;
            resources.ApplyResources(this.qbtnCancel, "qbtnCancel");
            this.qbtnCancel.BackColor = System.Drawing.Color.Transparent;
            this.qbtnCancel.BackgroundImage = null;
            this.qbtnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.qbtnCancel.DisabledForeColor = System.Drawing.Color.FromArgb(153, 153, 153);
            this.qbtnCancel.FlatAppearance.BorderSize = 0;
            this.qbtnCancel.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.qbtnCancel.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.qbtnCancel.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
            this.qbtnCancel.IsHovered = false;
            this.qbtnCancel.IsPressed = false;
            this.qbtnCancel.Margins = 0;
            this.qbtnCancel.MaximumSize = new System.Drawing.Size(360, 21);
            this.qbtnCancel.MinimumSize = new System.Drawing.Size(72, 21);
            this.qbtnCancel.Name = "qbtnCancel";
            this.qbtnCancel.UseVisualStyleBackColor = true;
            this.qbtnCancel.Click += new System.EventHandler(this.qbtnCancel_Click);
            // 
            // qbBackupSize
            // 
            this.qbBackupSize.AccessibleDescription = null;
            this.qbBackupSize.AccessibleName = null;
            resources.ApplyResources(this.qbBackupSize, "qbBackupSize");
            this.qbBackupSize.BackColor = System.Drawing.Color.Transparent;
            this.qbBackupSize.BackgroundImage = null;
            this.qbBackupSize.DisabledForeColor = System.Drawing.Color.FromArgb(153, 153, 153);
            this.qbBackupSize.FlatAppearance.BorderSize = 0;
            this.qbBackupSize.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.qbBackupSize.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.qbBackupSize.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
            this.qbBackupSize.IsHovered = false;
            this.qbBackupSize.IsPressed = false;
            this.qbBackupSize.Margins = 0;
            this.qbBackupSize.MaximumSize = new System.Drawing.Size(360, 21);
            this.qbBackupSize.MinimumSize = new System.Drawing.Size(72, 21);
            this.qbBackupSize.Name = "qbBackupSize";
            this.qbBackupSize.UseVisualStyleBackColor = true;
            this.qbBackupSize.Click += new System.EventHandler(this.qbBackupSize_Click);
            // 
            // lblBackupSize
            // 
            this.lblBackupSize.AccessibleDescription = null;
            this.lblBackupSize.AccessibleName = null;
            resources.ApplyResources(this.lblBackupSize, "lblBackupSize");
            this.lblBackupSize.Font = null;
            this.lblBackupSize.Name = "lblBackupSize";
            // 
            // qbSelectAll
            // 
            this.qbSelectAll.AccessibleDescription = null;
            this.qbSelectAll.AccessibleName = null;
            resources.ApplyResources(this.qbSelectAll, "qbSelectAll");
            this.qbSelectAll.BackColor = System.Drawing.Color.Transparent;
            this.qbSelectAll.BackgroundImage = null;
            this.qbSelectAll.DisabledForeColor = System.Drawing.Color.FromArgb(153, 153, 153);
            this.qbSelectAll.FlatAppearance.BorderSize = 0;
            this.qbSelectAll.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.qbSelectAll.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.qbSelectAll.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
            this.qbSelectAll.IsHovered = false;
            this.qbSelectAll.IsPressed = false;
            this.qbSelectAll.Margins = 0;
            this.qbSelectAll.MaximumSize = new System.Drawing.Size(360, 21);
            this.qbSelectAll.MinimumSize = new System.Drawing.Size(72, 21);
            this.qbSelectAll.Name = "qbSelectAll";
            this.qbSelectAll.UseVisualStyleBackColor = true;
            this.qbSelectAll.Click += new System.EventHandler(this.qbSelectAll_Click);
            // 
            // qbClearAll
            // 
            this.qbClearAll.AccessibleDescription = null;
            this.qbClearAll.AccessibleName = null;
            resources.ApplyResources(this.qbClearAll, "qbClearAll");
            this.qbClearAll.BackColor = System.Drawing.Color.Transparent;
            this.qbClearAll.BackgroundImage = null;
            this.qbClearAll.DisabledForeColor = System.Drawing.Color.FromArgb(153, 153, 153);
            this.qbClearAll.FlatAppearance.BorderSize = 0;
            this.qbClearAll.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.qbClearAll.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.qbClearAll.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
            this.qbClearAll.IsHovered = false;
            this.qbClearAll.IsPressed = false;
            this.qbClearAll.Margins = 0;
            this.qbClearAll.MaximumSize = new System.Drawing.Size(360, 21);
            this.qbClearAll.MinimumSize = new System.Drawing.Size(72, 21);
            this.qbClearAll.Name = "qbClearAll";
            this.qbClearAll.UseVisualStyleBackColor = true;
            this.qbClearAll.Click += new System.EventHandler(this.qbClearAll_Click);
            // 
            // hpLine3
            // 
            this.hpLine3.AccessibleDescription = null;
            this.hpLine3.AccessibleName = null;
            resources.ApplyResources(this.hpLine3, "hpLine3");
            this.hpLine3.BackgroundImage = null;
            this.hpLine3.CaptionMarginSpace = 0;
            this.hpLine3.ForeColor = System.Drawing.SystemColors.ActiveCaption;
            this.hpLine3.LineColor = System.Drawing.Color.SteelBlue;
            this.hpLine3.Name = "hpLine3";
            // 
            // Backup
            // 
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.BackColor = System.Drawing.Color.White;
            this.BackgroundImage = null;
            this.Controls.Add(this.hpLine3);
            this.Controls.Add(this.qbClearAll);
            this.Controls.Add(this.qbSelectAll);
            this.Controls.Add(this.lblBackupSize);
            this.Controls.Add(this.qbBackupSize);
            this.Controls.Add(this.qbtnCancel);
            this.Controls.Add(this.qbtnBackup);
            this.Controls.Add(this.flpSharedFloders);
            this.Font = null;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Backup";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
       
    }


}
