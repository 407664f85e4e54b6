/*
 * Shows the state of an online backup service inside a server console tab and lets the user start
 * a backup or restore, cancel running work and refresh a storage summary. When the tab loads it
 * starts the "HPOnlineBackup" Windows service if that service is stopped, checks that both storage
 * keys are saved, then gets a BackupClient and registers three callbacks before logging on. Status
 * callbacks can arrive on other threads, so they are moved to the tab's thread before the labels,
 * progress bar and toolbar are set. The shared isCriticalError flag makes these callbacks be
 * ignored while the keys are missing. An Error work type drops the client and starts a timer that
 * polls the service and calls LoadClient again. The storage summary is fetched on a
 * BackgroundWorker, saved through OnlineSummaryInfo and then shown in the list view.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Microsoft.HomeServer.Extensibility;
using Microsoft.HomeServer.Controls;
using HPOnlineBackupManager;
using System.Resources;
using System.Threading;
using Microsoft.HomeServer.HomeServerConsoleTab.HPOnlineBackupSettingsExtender;
using System.Security.Cryptography;
using System.ServiceProcess;
using System.Timers;
using Microsoft.HomeServer.HomeServerConsoleTab.HPOnlineBackup;


namespace Microsoft.HomeServer.HomeServerConsoleTab.HPOnlineBackup
{
    /// <summary>
    /// Console Tab extender
    /// </summary>

    public class HomeServerTabExtender : UserControl, IConsoleTab
    {
        #region SettingsGuid
        /// <summary>
        /// This identifies the tab's settings to the console and is returned through SettingsGuid.
        /// </summary>
        public static Guid GUID = new Guid("{429E580E-E60B-4443-A39A-C2F6C6FE2510}");
        #endregion

        #region Percentage Symbol
        /// <summary>
        /// Appended to the whole percentage in UpdateProgressBar, so 42 is shown as "42%".
        /// </summary>
        private const string percentageSymbol = "%";
        #endregion

        #region Ui Reference
        /// <summary>
        /// Read from resources once for each instance. UpdateCancelStatus writes these values into
        /// lnkStop, and lnkStop_LinkClicked compares the link text against the same fields.
        /// </summary>
        private readonly string stopBackup = Properties.Resources.stopBackup;
        /// <summary>
        /// Shown in lblWorkType by UpdateCurrentActivity for the PauseBackup work type.
        /// </summary>
        private readonly string pauseBackup = Properties.Resources.pauseBackup;
        private readonly string stopRestore = Properties.Resources.stopRestore;
        /// <summary>
        /// Shown in lblWorkType by UpdateCurrentActivity for the PauseScheduleBackup work type.
        /// </summary>
        private readonly string pauseSchBackup = Properties.Resources.pauseSchBackup;
        private readonly string stopSchBackup = Properties.Resources.stopSchBackup;
        private readonly string schBackup = Properties.Resources.schBackup;
        #endregion

        #region Private Fields
        /// <summary>
        /// Set only by the three-argument constructor. The settings button, the configure link and
        /// GetHelp use it to open pages in the console.
        /// </summary>
        private IConsoleServices conSvc;
        /// <summary>
        /// Assigned in LoadClient. It is set to null when an Error work type arrives and in the
        /// finalizer, and it is replaced when the reconnect timer calls LoadClient again.
        /// </summary>
        private BackupClient backupClient;
        /// <summary>
        /// Holds the worker from the most recent summary refresh. Each refresh creates a new one.
        /// </summary>
        BackgroundWorker backGroundWorker = null;
        /// <summary>
        /// True while the storage keys are missing. UpdateUI, UpdateProgressBar and
        /// UpdateStorageSummary do nothing while it is set, and EnableControls is the only method
        /// that clears it.
        /// </summary>
        bool isCriticalError = false;
        /// <summary>
        /// Stays null until the first Error work type. Each error then replaces it with a new 5000
        /// ms timer.
        /// </summary>
        private System.Timers.Timer timer;
        #endregion

        #region Designer Fields
        /// <summary>
        /// Owns imageList1 and is disposed in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel pnlOnlineBackup;
        private System.Windows.Forms.Panel pnlSharedFolders;
        private System.Windows.Forms.Panel pnlWorkInfo;
        private Microsoft.HomeServer.Controls.ConsoleToolBar consoleToolBar1;
        private Microsoft.HomeServer.Controls.ConsoleToolBarButton contbbtnSettings;
        private Microsoft.HomeServer.Controls.ConsoleToolBarButton contbbtnBackup;
        private Microsoft.HomeServer.Controls.ConsoleToolBarButton contbbtnRestore;
        private System.Windows.Forms.Label lblStorageSummary;
        private System.Windows.Forms.ImageList imageList1;
        private Microsoft.HomeServer.Controls.TextImageLabel textImageLabel1;
        private Microsoft.HomeServer.Controls.PropertyPageSectionLabel propertyPageSectionLabel1;
        private Microsoft.HomeServer.Controls.PropertyPageTitleLabel propertyPageTitleLabel1;
        private System.Windows.Forms.Label lblBackupStatus;
        private System.Windows.Forms.LinkLabel lnkShowLogs;
        private Microsoft.HomeServer.Controls.QPanel qPanel1;
        private System.Windows.Forms.Label lblFilesTransferStatus;
        private System.Windows.Forms.Label lblLastBackupSize;
        private System.Windows.Forms.LinkLabel lnkStop;
        private System.Windows.Forms.Label lblEstimatedTimeofCompletion;
        private System.Windows.Forms.Label lblPercentage;
        private System.Windows.Forms.ProgressBar pbProgress;
        private System.Windows.Forms.Label lblWorkType;
        private System.Windows.Forms.Label lblCurrnetActivity;
        private System.Windows.Forms.Label lblBackupSize;
        private System.Windows.Forms.Label lblLastBackupStatus;
        private System.Windows.Forms.Label lblLastBackupTime;
        private System.Windows.Forms.Label lblBackupTime;
        private System.Windows.Forms.Label lblBackupSatusName;
        private System.Windows.Forms.Label lblLastBackup;
        private System.Windows.Forms.LinkLabel lnkConfigure;
        private Microsoft.HomeServer.Controls.QPanel qPanel3;
        private System.Windows.Forms.Label lblLoading;
        private System.Windows.Forms.Label lblTotal;
        private System.Windows.Forms.Label lblTotalName;
        private System.Windows.Forms.LinkLabel lnkLblSummaryLastUpdated;
        private System.Windows.Forms.Label lblLastUpdated;
        private System.Windows.Forms.Label lblColon;
        private Microsoft.HomeServer.Controls.QPanel qPanel4;
        private Microsoft.HomeServer.Controls.LowPerformListView lvStorageSummaryList;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.ColumnHeader columnHeader3;
        private Microsoft.HomeServer.Controls.LowPerformListView lstLogs;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        #endregion

        #region Constructors
        /// <summary>
        /// The console calls this constructor with the tab's size and its services. It also
        /// connects the settings page to this instance through two static delegates.
        /// </summary>
        public HomeServerTabExtender(int width, int height, IConsoleServices svc)
        {
            Height = height;
            Width = width;
            InitializeComponent();

            conSvc = svc;

            //Register Events from Configure UI
            HomeServerSettingsExtender.changeinBucketName = new ChangedBucketChangedStatus(UpdateAmazonsummaryLogonBucketChange);
            // When settings are saved, the settings page calls EnableControls, which can unlock a
            // tab that ConfigureSettings locked.
            HomeServerSettingsExtender.onConfigure = new UpdateOnConfigure(EnableControls);
        }
        #endregion

        #region UI Events
        /// <summary>
        /// The service is started before the settings are checked and the client logs on, so LogOn
        /// has a running service to reach.
        /// </summary>
        private void HomeServerTabExtender_Load(object sender, EventArgs e)
        {
            StartService();
            // ConfigureSettings runs before LoadClient, so isCriticalError is already set when
            // LogOn raises its first callbacks. While the keys are missing, those callbacks are
            // dropped.
            ConfigureSettings();
            LoadClient();
        }

        /// <summary>
        /// Decides from the stored keys whether the tab starts locked. It is called once, from the
        /// Load handler.
        /// </summary>
        private void ConfigureSettings()
        {
            // A fresh settings object is read each time, so the check sees whatever keys are
            // stored at that moment.
            BackupConfigSettings bs = new BackupConfigSettings();
            bs.LoadSettings();

            // Without both keys the tab stays locked and shows the not-configured message until
            // the settings page calls EnableControls.
            if (string.IsNullOrEmpty(bs.AmazonS3AccessKey) || string.IsNullOrEmpty(bs.AmazonS3SecretKey))
            {
                isCriticalError = true;
                EnableControls(false);
                lblLastBackupStatus.Text = HPOnlineBackup.Properties.Resources.notConfiguredMsg;
            }
            else{
                // With both keys present, the flag is cleared and the controls keep the state the
                // designer gave them.
                isCriticalError = false;
            }
        }

        /// <summary>
        /// Example: a tab locked at load has isCriticalError true. EnableControls(true) enables the
        /// three toolbar buttons, shows the log and refresh links, hides the configure link and
        /// clears the flag. A second EnableControls(true) then finds the flag false and changes
        /// nothing.
        /// </summary>
        private void EnableControls(bool enable)
        {
            // Disabling always applies. Enabling applies only while the tab is in the
            // critical-error state, so a repeated enable does not overwrite state set elsewhere.
            // isCriticalError always ends up as the opposite of the value passed in.
            if (!enable || (enable && isCriticalError))
            {
                contbbtnSettings.Enabled = enable;
                contbbtnBackup.Enabled = enable;
                contbbtnRestore.Enabled = enable;

                lnkShowLogs.Visible = enable;
                // The configure link is the inverse of the other controls, so it is visible
                // exactly when the tab is locked.
                lnkConfigure.Visible = !enable;
                lblWorkType.Visible = enable;
                lnkLblSummaryLastUpdated.Visible = enable;

                // The not-configured text is replaced whenever the controls are toggled, so the
                // message no longer shows once settings are saved.
                if (lblLastBackupStatus.Text.Equals(HPOnlineBackup.Properties.Resources.notConfiguredMsg,StringComparison.CurrentCultureIgnoreCase))
                    lblLastBackupStatus.Text = Properties.Resources.noBackupMsg;

                // UpdateUI and UpdateProgressBar ignore service callbacks while this flag is true.
                isCriticalError = !enable;
            }
        }

        /// <summary>
        /// Makes sure the backup service is running before the client logs on. It is called only
        /// from the Load handler.
        /// </summary>
        private void StartService()
        {
            try
            {
                // Every service on the machine is listed and matched by exact service name. If the
                // service is not found, nothing is started.
                ServiceController[] scList = ServiceController.GetServices(Environment.MachineName); 
                foreach (ServiceController sc in scList)
                {
                    // String.Equals compares ordinally, so the service name must match exactly,
                    // including case.
                    if (sc.ServiceName.Equals("HPOnlineBackup"))
                    {
                        if (sc.Status != ServiceControllerStatus.Running)
                        {
                            // Start only sends the start request. Readiness is not checked again
                            // after the wait that follows.
                            sc.Start();
                            // Blocks the calling thread for up to 5 seconds to give the service
                            // time to start before the client tries to log on.
                            Thread.CurrentThread.Join(5000);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure to list or start services is only logged, and loading goes on to
                // ConfigureSettings and LoadClient anyway.
                AddToActivityLog(ex.Message);
            }
        }       

       
        /// <summary>
        /// Connects the tab to the backup client. It runs at load and from timer_Elapsed after an
        /// error, and each call registers the same three callbacks on the instance that getInstance
        /// returns.
        /// </summary>
        private void LoadClient()
        {
            try
            {
                // The progress bar stays hidden until UpdateUI receives a Busy status.
                pbProgress.Visible = false;             
              
                // A null instance is logged as a connection failure in the else branch, and
                // backupClient is left null.
                backupClient = BackupClient.getInstance();

                if (backupClient != null)
                {
                    // The callbacks are assigned before LogOn, so status raised during logon
                    // reaches this tab.
                    backupClient.UpdateUIwithStatus = new UpdateUIwithStatusHandler(UpdateUI);
                    backupClient.UpdateProgress = new UpdateProgressHandler(UpdateProgressBar);
                    backupClient.UpdateOnlineSummayList = new UpdateOnlineSummayListHandler(UpdateStorageSummary);

                    // Any exception from LogOn is caught below and logged as the generic
                    // connection failure message, and its own message is dropped.
                    backupClient.LogOn();
             
                }
                else
                {
                    AddToActivityLog(Properties.Resources.connectionFailedMsg);   
                }
            }
            catch (Exception)
            {
                AddToActivityLog(Properties.Resources.connectionFailedMsg); 
            }
        }
        #endregion

        #region Default Constructor
        /// <summary>
        /// This constructor leaves the console services null. GetHelp checks for that before using
        /// them.
        /// </summary>
        public HomeServerTabExtender() 
            : base()
        {
            InitializeComponent();
        }
        #endregion

        #region Destructor
        /// <summary>
        /// The finalizer logs the client out if the tab is collected while still connected.
        /// </summary>
        ~HomeServerTabExtender()
        {
            // After an Error work type backupClient is already null, so LogOut is skipped in that
            // case.
            if (backupClient != null)
                backupClient.LogOut();
            backupClient = null;
        }
        #endregion

        #region Backup Manager Events
        /// <summary>
        /// Callback for client status. Once on the tab's thread it updates the busy or idle
        /// display, then the current activity and then the last-backup details, in that order.
        /// </summary>
        private void UpdateUI(StatusInfo statusInfo)
        {
            // The service calls back on its own threads: the controls are set on the tab's thread.
            if (InvokeRequired) { BeginInvoke(new UpdateUIwithStatusHandler(UpdateUI), statusInfo); return; }
            // The flag is read after the call has been moved to the tab's thread, so it is
            // compared with the value that EnableControls last set there.
            if (!isCriticalError)
            {
                // While work runs, the progress bar is shown and Backup and Restore are locked.
                // Otherwise the progress display is reset to empty.
                if (statusInfo.workStatus == WorkStatus.Busy)
                {
                    pbProgress.Visible = true;
                    EnableBackup(false);
                    UpdateCancelStatus(statusInfo.workType);
                    // The status values are passed through unchanged, so the range and zero rules
                    // of UpdateProgressBar and UpdateEstimatedTime apply to them.
                    UpdateProgressBar(statusInfo.percentageComplete, statusInfo.estimatedTimeofCompletion, statusInfo.filesTransferStatus);
                }
                else
                {
                    EnableBackup(true);
                    // With empty text, lnkStop_LinkClicked matches none of the stop strings even
                    // if the link were clicked.
                    lnkStop.Enabled = false;
                    lnkStop.Text = string.Empty;
                    UpdateProgressBar(0, 0, string.Empty);
                    pbProgress.Visible = false;
                }
                // This runs after the busy branch. For a work type that none of its cases names,
                // it enables Backup and Restore again, even when the status is Busy.
                UpdateCurrentActivity(statusInfo.workType);
                UpdateLastBackupStatus(statusInfo);
            }
        }

        
        /// <summary>
        /// Called only from the Busy branch of UpdateUI. Example: PauseBackup enables the link and
        /// sets the stopBackup text, CancelBackup keeps the stopBackup text but disables the link,
        /// and a type that none of the cases names, such as Error, leaves the text as it was.
        /// </summary>
        private void UpdateCancelStatus(WorkType workType)
        {
            // The stop link is clickable only while work is running or paused. For the "stopped"
            // types it keeps its text but is disabled.
            if ((workType == WorkType.Backup) || (workType == WorkType.ScheduleBackup) || (workType == WorkType.Restore) || (workType == WorkType.PauseBackup) || (workType == WorkType.PauseScheduleBackup))
                lnkStop.Enabled = true;
            else
                lnkStop.Enabled = false;


            // lnkStop_LinkClicked chooses which cancel call to make by comparing this text. The
            // text set here and the comparisons there must use the same resource strings.
            if ((workType == WorkType.Backup) || (workType == WorkType.CancelBackup) || (workType == WorkType.PauseBackup))
            {
                lnkStop.Text = stopBackup;
                return;
            }

            if ((workType == WorkType.ScheduleBackup) || (workType == WorkType.CancelScheduleBackup) || (workType == WorkType.PauseScheduleBackup))
            {
                lnkStop.Text = stopSchBackup;
                return;
            }

            if ((workType == WorkType.Restore) || (workType == WorkType.CancelRestore))
            {
                lnkStop.Text = stopRestore;
                return;
            }
        }
        
        /// <summary>
        /// Writes the last-backup time, size and status from one callback and logs any status
        /// message it carries.
        /// </summary>
        private void UpdateLastBackupStatus(StatusInfo statusInfo)
        {
            // The message is logged on each callback that carries one, so a message repeated by
            // the service shows up again in the log.
            if (!string.IsNullOrEmpty(statusInfo.statusMessage))
                AddToActivityLog(statusInfo.statusMessage);

            // The time string is shown exactly as the service formats it.
            lblLastBackupTime.Text = statusInfo.lastBackupTime; 
            
            if (!string.IsNullOrEmpty(statusInfo.lastBackupSize))
            {
                try{
                    // The size arrives as a string. If it is not numeric or overflows a long, the
                    // conversion throws and the size label is left empty.
                    lblLastBackupSize.Text = BackupUtils.GetFormatedSize(Convert.ToInt64(statusInfo.lastBackupSize));
                }
                catch{
                    lblLastBackupSize.Text = string.Empty;
                }

            }
            else
                lblLastBackupSize.Text = string.Empty;

            // The no-backup message is shown only when size, time and status are all empty.
            if (string.IsNullOrEmpty(statusInfo.lastBackupSize) && string.IsNullOrEmpty(statusInfo.lastBackupTime) && string.IsNullOrEmpty(statusInfo.lastBackupStatus))
                lblLastBackupStatus.Text = Properties.Resources.noBackupMsg;
            else
                lblLastBackupStatus.Text = (statusInfo.lastBackupStatus ?? string.Empty).Trim();
        }

        /// <summary>
        /// Turns the work type into the activity label text. For Error it also tears down the
        /// client connection and starts polling for the service.
        /// </summary>
        private void UpdateCurrentActivity(WorkType workType)
        {
            // Any status callback that reaches this method stops the reconnect timer and
            // re-enables Settings and the refresh link, because receiving a callback means a
            // client is connected again.
            if (timer != null)
            {
                contbbtnSettings.Enabled = true;
                lnkLblSummaryLastUpdated.Enabled = true;
                // The field still refers to the closed timer, so later callbacks go through this
                // block again and enable Settings and the refresh link each time.
                timer.Stop();
                timer.Close();

            }
            if (workType == WorkType.Backup)
            {
                lblWorkType.Text = HPOnlineBackup.Properties.Resources.backupRunning;
                return;
            }

            if (workType == WorkType.ScheduleBackup)
            {
                lblWorkType.Text = Properties.Resources.schBackupRunning;
                return;
            }

            if (workType == WorkType.Restore)
            {
                lblWorkType.Text = Properties.Resources.restoreRunning;
                return;
            }

            if (workType == WorkType.CancelBackup)
            {
                lblWorkType.Text = Properties.Resources.stoppingBackup;
                return;
            }

            if (workType == WorkType.CancelScheduleBackup)
            {
                lblWorkType.Text = Properties.Resources.stoppingSchBackup;
                return;
            }

            if (workType == WorkType.CancelRestore)
            {
                lblWorkType.Text = Properties.Resources.stoppingRestore;
                return;
            }

            if (workType == WorkType.PauseBackup)
            {
                lblWorkType.Text = pauseBackup;
                return;
            }

            if (workType == WorkType.PauseScheduleBackup)
            {
                lblWorkType.Text = pauseSchBackup;
                return;
            }

            // On an error the client is logged out and dropped, the toolbar is locked and the
            // panels are cleared. A timer then checks every 5000 ms for the service to be running
            // again.
            if (workType == WorkType.Error)
            {
                // The client is dropped here, so LogOn is called again only through LoadClient
                // from the timer.
                backupClient.LogOut();
                backupClient = null;
                contbbtnBackup.Enabled = false;
                contbbtnSettings.Enabled = false;
                contbbtnRestore.Enabled = false;
                lnkLblSummaryLastUpdated.Enabled = false;
                lblWorkType.Text = Properties.Resources.error;
                // Only the summary and progress labels are cleared. The last-backup labels keep
                // their values.
                ClearControls();
                // A new timer is created for each error. UpdateCurrentActivity stops and closes it
                // on the next status callback.
                timer = new System.Timers.Timer();
                timer.Interval = 5000;
                timer.Elapsed += new ElapsedEventHandler(timer_Elapsed);
                timer.Start();
                return;
            }            

            // All other work types end here. They show the "none" text and enable Backup and
            // Restore.
            lblWorkType.Text = Properties.Resources.none;
            contbbtnRestore.Enabled = true;
            contbbtnBackup.Enabled = true;
        }

        /// <summary>
        /// Empties the storage list, the total, the update date, the percentage, the time estimate
        /// and the transfer text. The progress bar value itself is not reset here.
        /// </summary>
        private void ClearControls()
        {
            lvStorageSummaryList.Items.Clear();
            lblLastUpdated.Text = string.Empty;
            lblTotal.Text       = string.Empty;
            lblPercentage.Text  = string.Empty;
            lblEstimatedTimeofCompletion.Text = string.Empty;
            lblFilesTransferStatus.Text = string.Empty;
        }
       
        /// <summary>
        /// This runs on a timer thread. Once the service reports Running, it logs the reconnect and
        /// calls LoadClient on the tab's thread, which creates the client again and re-registers
        /// the callbacks.
        /// </summary>
        private void timer_Elapsed(object sender, ElapsedEventArgs e)
        {            
            // Any exception during the check is swallowed, and the timer tries again at its next
            // interval.
            try
            {
                ServiceController[] scList = ServiceController.GetServices(Environment.MachineName);
                foreach (ServiceController sc in scList)
                {   
                    if (sc.ServiceName.Equals("HPOnlineBackup"))
                    {
                        if (sc.Status == ServiceControllerStatus.Running)
                        {
                            // Invoke blocks the timer thread until LoadClient has run on the tab's
                            // thread. The timer keeps firing until a status callback reaches
                            // UpdateCurrentActivity and stops it, so if no status arrives within 5
                            // seconds, the reconnect message and LoadClient can repeat.
                            Invoke(new MethodInvoker(delegate
                            {
                                AddToActivityLog(Properties.Resources.serviceConnectMsg);
                                LoadClient();
                            }));
                        }
                    }
                }
            }
            catch
            {

            }
        }

           
        /// <summary>
        /// Called from UpdateUI with the values of a status and also registered as a separate
        /// client callback, so it does its own move to the tab's thread.
        /// </summary>
        private void UpdateProgressBar(int percentage, long estimatedTimeofCompletion, string filesTransferStatus)
        {
            if (InvokeRequired) { BeginInvoke(new UpdateProgressHandler(UpdateProgressBar), percentage, estimatedTimeofCompletion, filesTransferStatus); return; }
            if (!isCriticalError)
            {
                // ProgressBar.Value throws ArgumentOutOfRangeException outside Minimum..Maximum,
                // so the percentage must stay within that range.
                pbProgress.Value = percentage;
                // Zero percent shows no text rather than "0%".
                if (percentage != 0)
                    lblPercentage.Text = percentage.ToString() + percentageSymbol;
                else
                    lblPercentage.Text = string.Empty;

                // The estimate and the transfer text are set even when the percentage is zero.
                UpdateEstimatedTime(estimatedTimeofCompletion);
                lblFilesTransferStatus.Text = filesTransferStatus;
            }
        }

        /// <summary>
        /// Example: 90061 seconds is 1 day, 1 hour, 1 minute and 1 second. The single second rounds
        /// to 0, so minutes is 1 and the label reads the estimate prefix followed by the day, hour
        /// and minute parts.
        /// </summary>
        private void UpdateEstimatedTime(long estimatedTimeofCompletion)
        {
            if (estimatedTimeofCompletion > 0)
            {
                // The estimate arrives in whole seconds and TimeSpan counts 100-nanosecond ticks,
                // so it is multiplied by 10,000,000. For example, 3725 seconds gives 1 hour, 2
                // minutes and 5 seconds.
                TimeSpan ts = new TimeSpan(estimatedTimeofCompletion * TimeSpan.TicksPerSecond);
                // Leftover seconds are rounded into the minute count. Math.Round on a decimal
                // rounds halves to even, so 90 seconds (1 min 30 s) shows 1 minute and 150 seconds
                // (2 min 30 s) shows 2 minutes. At 59 min 45 s this gives 60, which is not carried
                // into the hours.
                int minutes = (int)(ts.Minutes + Math.Round((decimal)ts.Seconds / 60));

                // Each part puts the number straight in front of its resource text. Any spacing
                // has to come from the resource strings.
                string days = ts.Days != 0 ? ts.Days + Properties.Resources.days : string.Empty;
                string hours = ts.Hours != 0 ? ts.Hours + Properties.Resources.hours : string.Empty;
                string mins = minutes != 0 ? minutes + Properties.Resources.minutes : string.Empty;

                // The label changes when there is a day, hour or minute part. An estimate of
                // 30 seconds or less has none and leaves the previous text in place.
                if (!string.IsNullOrEmpty(mins) || !string.IsNullOrEmpty(hours) || !string.IsNullOrEmpty(days))
                {
                    // The estimate prefix comes first, followed by the non-empty parts from
                    // largest to smallest.
                    StringBuilder sb = new StringBuilder(Properties.Resources.estimatedTimeMsg);
                    sb.Append(days);
                    sb.Append(hours);
                    sb.Append(mins);
                    lblEstimatedTimeofCompletion.Text = sb.ToString();
                }
            }
            else
            {
                // Zero means no estimate, so the label is cleared.
                if (estimatedTimeofCompletion == 0)
                {    
                     lblEstimatedTimeofCompletion.Text = string.Empty;
                    return;
                }

                // -1 means the remaining time is unknown. Any other negative value leaves the
                // label as it was.
                if (estimatedTimeofCompletion == -1)
                    lblEstimatedTimeofCompletion.Text = Properties.Resources.estimatedTimeMsg + Properties.Resources.unknownMsg;

            }
        }

        /// <summary>
        /// Toggles Backup and Restore together. The Settings button is not changed here.
        /// </summary>
        private void EnableBackup(bool enable)
        {
            contbbtnBackup.Enabled = enable;
            contbbtnRestore.Enabled = enable;
        }

        #endregion

        #region Button Events
        /// <summary>
        /// Opens the share selection dialog. Cancelling it starts nothing, and an exception from
        /// the dialog or from Backup is logged together with the backup error prefix.
        /// </summary>
        private void contbbtnBackup_Click(object sender, EventArgs e)
        {
            try
            {
                Backup backupForm = new Backup();

                if (backupForm.ShowDialog() == DialogResult.OK)
                {
                    // The progress display is reset before the new job starts, so values from the
                    // previous job are not shown.
                    lblPercentage.Text = string.Empty;
                    pbProgress.Value = 0;
                    // Only the shares selected in the dialog are passed. Later status callbacks
                    // update the progress display.
                    backupClient.Backup(backupForm.SelectedShares);
                }
               
            }
            catch (Exception ex)
            {
                AddToActivityLog(Properties.Resources.backupErrorMsg + " " + ex.Message);
            }

        }

        /// <summary>
        /// Opens this tab's settings page by its GUID. That page reports back through the delegates
        /// registered in the constructor.
        /// </summary>
        private void contbbtnSettings_Click(object sender, EventArgs e)
        {
            conSvc.OpenSettings(HomeServerSettingsExtender.GUID);        
        }

        /// <summary>
        /// Checks the client with PingService, then opens the restore dialog and passes the
        /// selected files and their total size to the client.
        /// </summary>
        private void contbbtnRestore_Click(object sender, EventArgs e)
        {
            // The client is checked before the restore dialog opens. On failure the log is shown,
            // and nothing else happens.
            if (PingService())
            {
                RestoreBackup restoreForm = new RestoreBackup();

                if (restoreForm.ShowDialog() == DialogResult.OK)
                {
                    string[] nodesSelected = restoreForm.SelectedFiles;
                    // An empty file selection starts no restore.
                    if (nodesSelected.Length > 0)
                    {
                            lblPercentage.Text = string.Empty;                            
                            pbProgress.Value = 0;
                        
                        try
                        {
                            AddToActivityLog(Properties.Resources.restoreWarningMsg);
                            backupClient.Restore(nodesSelected, restoreForm.TotalRestoreSize);
                        }
                        catch (Exception ex)
                        {
                            // A restore error is shown in a message box, while backup errors go
                            // only to the activity log.
                            QMessageBox.Show(Properties.Resources.restoreErrorMsg + ex.Message, Properties.Resources.msgBoxTitle,
                                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                }               
            }
        }

        /// <summary>
        /// Starts a summary refresh off the tab's thread. Each call creates a new worker, so a
        /// refresh still running is not cancelled, and both completion handlers will run.
        /// </summary>
        private void ShowAmazonSummaryLog()
        {
            try
            {
                backGroundWorker = new BackgroundWorker();
                backGroundWorker.DoWork += bw_DoWork;
                backGroundWorker.RunWorkerCompleted += bw_RunWorkerCompleted;
                backGroundWorker.WorkerSupportsCancellation = true;
                backGroundWorker.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                AddToActivityLog(ex.Message);
            }
        }        


        /// <summary>
        /// This runs on a worker thread. The list travels back through e.Result. If the keys are
        /// missing, an empty list is returned. If an exception is caught, null is returned and an
        /// empty list is saved.
        /// </summary>
        private void bw_DoWork(object sender, DoWorkEventArgs e)
        {            
            // Stays empty unless a bucket name is found, so the list may come back without a
            // bucket name.
            string bucketName      = string.Empty;
            OnlineStorageList onlineStorageList = new OnlineStorageList();

            try
            {                
                // The settings are loaded again on the worker thread, so the refresh uses the keys
                // saved most recently.
                BackupConfigSettings configSetting = new BackupConfigSettings();
                configSetting.LoadSettings();

                string accessKey = configSetting.AmazonS3AccessKey;
                string secreteKey = configSetting.AmazonS3SecretKey;

                if (!string.IsNullOrEmpty(accessKey) && !string.IsNullOrEmpty(secreteKey))
                {
                    
                    // The final argument is passed as false. If no bucket name comes back, the
                    // empty list is returned unchanged.
                    bucketName = BackupUtils.GetBucketName(accessKey, secreteKey, configSetting.BucketName,false);
                    if (!string.IsNullOrEmpty(bucketName))
                    {
                        // The fetched list replaces the empty one and is stamped with the bucket
                        // name and the local time of this refresh.
                        onlineStorageList = BackupUtils.GetAmazonStorageInfo(accessKey, secreteKey, bucketName);
                        onlineStorageList.BucketName = bucketName;
                        onlineStorageList.LastUpdatedDate = BackupUtils.GetFormatedDate(DateTime.Now);
                    }
                }
                else
                    Invoke(new MethodInvoker(delegate { lblLoading.Visible = false; }));
            }
            catch (Exception ex)
            {
                // The controls are set on the tab's thread.
                Invoke(new MethodInvoker(delegate
                {
                    AddToActivityLog(ex.Message);
                    SaveEmptyListonError();
                    lblLoading.Visible = false;
                }));
                // With a null result and no error, the completed handler takes neither branch,
                // because the catch above has already saved and cleaned up.
                onlineStorageList = null;
            }
            finally
            {
                // Setting Result in finally means the completed handler always receives a value,
                // or null after a caught exception.
                e.Result = onlineStorageList;
            }
        }

        /// <summary>
        /// BackgroundWorker raises this on the thread that started the worker, which here is the
        /// tab's thread, so controls are set directly.
        /// </summary>
        private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A non-null result is saved and displayed. Result rethrows a set error, so the error
            // is checked first.
            if (e.Error == null && e.Result != null)
            {
                OnlineStorageList onlineStorageList = (OnlineStorageList)e.Result;
                if (onlineStorageList != null)
                    SaveOnlineSummaryInfo(onlineStorageList, false);
            }
            else if (e.Error != null)
            {
                // This branch runs only if DoWork itself threw, for example from the Invoke in its
                // catch block, so the empty-list save may then happen twice.
                AddToActivityLog(e.Error.Message);
                SaveEmptyListonError();
                lblLoading.Visible = false;
            }
        }

        /// <summary>
        /// Stores an empty list with the current time, so the saved summary records when the
        /// refresh failed. Nothing new is displayed.
        /// </summary>
        private void SaveEmptyListonError()
        {
            // Uses an empty bucket name and the current time, and passes onError as true so the
            // list view keeps what it showed.
            OnlineStorageList onlineStorageList = new OnlineStorageList();
            onlineStorageList.BucketName = string.Empty;
            onlineStorageList.LastUpdatedDate = BackupUtils.GetFormatedDate(DateTime.Now);
            SaveOnlineSummaryInfo(onlineStorageList,true);
        }

        /// <summary>
        /// The stored summary is loaded first, and only its storage list is replaced before it is
        /// saved, so the other stored fields are kept. When onError is true the list view is left
        /// as it was.
        /// </summary>
        private void SaveOnlineSummaryInfo(OnlineStorageList onlineStorageList,bool onError)
        {
            OnlineSummaryInfo onlineSummaryInfo = new OnlineSummaryInfo();
            onlineSummaryInfo.LoadSummaryInfo();
            onlineSummaryInfo.OnlineStorageListInfo = onlineStorageList;
            // The date label is set even when onError is true, so after a failed refresh it shows
            // the time of that failure.
            if (!string.IsNullOrEmpty(onlineStorageList.LastUpdatedDate))
                lblLastUpdated.Text = onlineStorageList.LastUpdatedDate;
            onlineSummaryInfo.SaveSummaryInfo();
            if (!onError)
                DisplayOnlineSummaryInfo(onlineStorageList);

            // The loading label is hidden on both the success path and the error path.
            lblLoading.Visible = false;
        }

        /// <summary>
        /// Rebuilds the list view from one storage list. Example: folders of 1024 and 2048 bytes
        /// add two rows and a total of 3072, both formatted by GetFormatedSize.
        /// </summary>
        private void DisplayOnlineSummaryInfo(OnlineStorageList onlineStorageList)
        {
            lvStorageSummaryList.Items.Clear();
            long totalSize = 0;
            // Each folder's size is added to the total. When the total is zero, no total is shown,
            // including for an empty list.
            foreach (OnlineStorageObject storageObject in onlineStorageList.StorageObjectList)
            {
                // The first column holds the trimmed folder name, and the formatted size is added
                // as a sub-item for the second column.
                ListViewItem item = new ListViewItem(storageObject.FoderName.Trim());

                string formatedsize = BackupUtils.GetFormatedSize(storageObject.Size);
                totalSize = totalSize + storageObject.Size;
                item.SubItems.Add(formatedsize);
                lvStorageSummaryList.Items.Add(item);

            }
            if (totalSize != 0)
                lblTotal.Text = BackupUtils.GetFormatedSize(totalSize);
            else
                lblTotal.Text = string.Empty;
        }

        /// <summary>
        /// Callbacks with a null list, or that arrive while the tab is locked, are ignored.
        /// </summary>
        private void UpdateStorageSummary(OnlineStorageList onlineStorageList)
        {
            // Unlike the background refresh, this callback path only displays the list. Nothing is
            // saved through OnlineSummaryInfo.
            if (InvokeRequired) { BeginInvoke(new UpdateOnlineSummayListHandler(UpdateStorageSummary), onlineStorageList); return; }
            if (onlineStorageList != null)
                if (!isCriticalError)
                {
                    DisplayOnlineSummaryInfo(onlineStorageList);
                    if (!string.IsNullOrEmpty(onlineStorageList.LastUpdatedDate))
                        lblLastUpdated.Text = onlineStorageList.LastUpdatedDate;
                }
        }

        #endregion

        #region Linklabel Events

        /// <summary>
        /// Sends the cancel request that matches the work now shown on the stop link.
        /// </summary>
        private void lnkStop_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
             // The buttons and the link are disabled first so the user cannot click twice while
             // the cancel request is pending. The next status callback enables them again.
             contbbtnRestore.Enabled = false; 
             contbbtnBackup.Enabled = false;
             
             lnkStop.Enabled = false;

            // The link text, trimmed, decides whether a manual backup, a scheduled backup or a
            // restore is cancelled. Text that matches none of them does nothing, and the link
            // stays disabled.
            if (lnkStop.Text.Trim() == stopBackup)
            {
                try
                {
                    backupClient.CancelBackup();
                    // The activity label is set right away, before a status callback confirms that
                    // the work is stopping.
                    lblWorkType.Text = Properties.Resources.stoppingBackup;
                    AddToActivityLog(Properties.Resources.stopBackupMsg);
                }
                catch (Exception ex)
                {
                    AddToActivityLog(ex.Message);
                }
            }
            else
                if (lnkStop.Text.Trim() == stopSchBackup)
                {
                    try
                    {
                        backupClient.CancelScheduledBackup();
                        lblWorkType.Text = Properties.Resources.stoppingSchBackup;
                        AddToActivityLog(Properties.Resources.stopSchBackupErrorMsg);
                    }
                    catch (Exception ex)
                    {
                        AddToActivityLog(ex.Message);
                    }
                }
                else
                    if (lnkStop.Text.Trim() == stopRestore)
                    {
                        try
                        {
                            // A failed cancel is only logged. The buttons and the link stay
                            // disabled until the next status callback.
                            backupClient.CancelRestore();
                            lblWorkType.Text = Properties.Resources.stoppingRestore;
                            AddToActivityLog(Properties.Resources.stopRestoreErrorMsg);
                        }
                        catch (Exception ex)
                        {
                            AddToActivityLog(ex.Message);
                        }
                    }
        }

        /// <summary>
        /// Opens the log and sets the link to its hide text. It never hides the log, so PingService
        /// can call it repeatedly.
        /// </summary>
        private void ShowActivityLog()
        {

            if (!lstLogs.Visible)
            {
                lstLogs.Visible = true;
                lnkShowLogs.Text = Properties.Resources.hideLog;
            }
        }

        #endregion

         
        /// <summary>
        /// New entries are inserted at index 0, so the newest message is always at the top of the
        /// log.
        /// </summary>
        private void AddToActivityLog(string logMessage)
        {
            // Each entry is the formatted local time, five spaces and the message.
            string message = BackupUtils.GetFormatedDate(DateTime.Now) + "     " + logMessage;
            lstLogs.Items.Insert(0, message);                        
        }

        /// <summary>
        /// Shows or hides the log and keeps the link text matched to the new state.
        /// </summary>
        private void lnkShowLogs_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            bool visible = lstLogs.Visible;
            if (visible)
            {
                lnkShowLogs.Text = Properties.Resources.showLog;
            }
            else
            {
                lnkShowLogs.Text = Properties.Resources.hideLog;
            }
            lstLogs.Visible = !visible;

        }

        /// <summary>
        /// Both list views draw their headers the same way, with white header text on a dark blue
        /// fill.
        /// </summary>
        private void lstLogs_DrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e)
        {
            e.Graphics.FillRectangle(Brushes.DarkBlue, e.Bounds);
            e.Graphics.DrawString(e.Header.Text, lstLogs.Font, Brushes.White, e.Bounds);
        }

        private void lvStorageSummaryList_DrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e)
        {
            e.Graphics.FillRectangle(Brushes.DarkBlue, e.Bounds);
            e.Graphics.DrawString(e.Header.Text, lvStorageSummaryList.Font, Brushes.White, e.Bounds);
        }

        /// <summary>
        /// Target of the changeinBucketName delegate, so a bucket change starts the same refresh as
        /// the refresh link.
        /// </summary>
        private void UpdateAmazonsummaryLogonBucketChange()
        {
            UpdateAmazonsummaryLog();           
        }

        /// <summary>
        /// Any non-null status counts as reachable. A null status and an exception are both logged
        /// as a connection failure, and the log is opened.
        /// </summary>
        private bool PingService()
        {
            try
            {
                // If backupClient is null after an error, this call throws, and the catch reports
                // a connection failure like any other.
                StatusInfo statusInfo = backupClient.GetStatus();
                if (statusInfo != null)
                    return true;

            }
            catch
            {

            }
            AddToActivityLog(Properties.Resources.connectionFailedMsg);
            ShowActivityLog();
            return false;
        }

        /// <summary>
        /// The list and total are cleared and the loading label is shown before the background
        /// refresh starts.
        /// </summary>
        private void UpdateAmazonsummaryLog()
        {
            // The old list and total are cleared before the worker starts, so stale values are not
            // shown while the loading label is visible.
            lblLoading.Visible = true;
            lblTotal.Text = string.Empty;
            lvStorageSummaryList.Items.Clear();
            ShowAmazonSummaryLog();
        }

        /// <summary>
        /// Owner drawing fills each cell with a gray or white-smoke background by row index, then
        /// draws the sub-item text in the control's font.
        /// </summary>
        private void lvStorageSummaryList_DrawSubItem(object sender, DrawListViewSubItemEventArgs e)
        {
            // Odd and even rows get alternating backgrounds.
            if (e.ItemIndex % 2 != 0) // The modulo is needed to color the item of each row.
            {
                e.Graphics.FillRectangle(Brushes.LightGray, e.Bounds);
            }
            else
            {
                e.Graphics.FillRectangle(Brushes.WhiteSmoke, e.Bounds);
            }
             e.Graphics.DrawString(e.SubItem.Text, lvStorageSummaryList.Font, SystemBrushes.ControlText, e.Bounds);
            
        }

        private void lnkConfigure_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            conSvc.OpenSettings(HomeServerSettingsExtender.GUID);
        }


        /// <summary>
        /// The summary is refreshed only after the client answers a status request. Otherwise the
        /// failure is logged and the log is opened.
        /// </summary>
        private void lnkLblSummaryLastUpdated_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if(PingService())
                UpdateAmazonsummaryLog();
        }

        private void lstLogs_DrawSubItem(object sender, DrawListViewSubItemEventArgs e)
        {
            if (e.ItemIndex % 2 != 0) // The modulo is needed to color the item of each row.
            {
                e.Graphics.FillRectangle(Brushes.LightGray, e.Bounds);
            }
            else
            {
                e.Graphics.FillRectangle(Brushes.WhiteSmoke, e.Bounds);
            }
            // The row text is drawn for each cell. The log has one column, so the text appears
            // once per row.
            e.Graphics.DrawString(e.Item.Text, lstLogs.Font, SystemBrushes.ControlText, e.Bounds);

        }


        #region Implementation of IConsoleTab
        /// <summary>
        /// Returns the static GUID so the console can connect this tab to its settings.
        /// </summary>
        public Guid SettingsGuid//.Returns the settings guid for the console tab   
        {
            get { return GUID; }
        }

        /// <summary>
        /// The control itself is the tab content.
        /// </summary>
        public Control TabControl//.Returns the control that implements the console tab content
        {
            get { return this; }
        }

        public Bitmap TabImage//. Returns the image to display in the tab's button
        {
            get { return Properties.Resources.online_backup; }
        }

        public string TabText//. Returns the text to display on the tab's button
        {
            get { return Properties.Resources.tabText; }
        }


        public bool GetHelp()
        {
            if (conSvc != null)
            {
                // The help address is the base address from BackupUtils followed by a page name
                // from the resources, with no separator added here.
                string url = BackupUtils.HelpBaseUrl + Properties.Resources.settingsHelp_online_backup_dashboard;

                // Change the mouse cursor while the page is opening
                Cursor previousCursor = Cursor.Current;
                Cursor.Current = Cursors.WaitCursor;
                // Open the web browser          
                conSvc.OpenUrl(url);
                // Restore the previously selected mouse cursor
                Cursor.Current = previousCursor;
            }
            // Returns false even after the help page has been opened.
            return false;
        }
        #endregion

        #region Component Designer generated code
        /// <summary>
        /// Disposes the components container, which holds imageList1, and then the base control.
        /// The backup client is logged out in the finalizer.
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
        /// Builds the control tree and applies the localized resources to each control by name.
        /// Layout is suspended while the controls are added and resumed at the end. It also
        /// connects the click, draw and Load handlers, so the Load handler runs the startup
        /// sequence when the tab is shown.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HomeServerTabExtender));
            this.pnlOnlineBackup = new System.Windows.Forms.Panel();
            this.pnlSharedFolders = new System.Windows.Forms.Panel();
            this.lstLogs = new Microsoft.HomeServer.Controls.LowPerformListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.pnlWorkInfo = new System.Windows.Forms.Panel();
            this.lnkShowLogs = new System.Windows.Forms.LinkLabel();
            this.qPanel3 = new Microsoft.HomeServer.Controls.QPanel();
            this.lblLoading = new System.Windows.Forms.Label();
            this.lvStorageSummaryList = new Microsoft.HomeServer.Controls.LowPerformListView();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.qPanel4 = new Microsoft.HomeServer.Controls.QPanel();
            this.lnkLblSummaryLastUpdated = new System.Windows.Forms.LinkLabel();
            this.lblColon = new System.Windows.Forms.Label();
            this.lblLastUpdated = new System.Windows.Forms.Label();
            this.lblTotal = new System.Windows.Forms.Label();
            this.lblTotalName = new System.Windows.Forms.Label();
            this.qPanel1 = new Microsoft.HomeServer.Controls.QPanel();
            this.lblFilesTransferStatus = new System.Windows.Forms.Label();
            this.lblLastBackupSize = new System.Windows.Forms.Label();
            this.lnkStop = new System.Windows.Forms.LinkLabel();
            this.lblEstimatedTimeofCompletion = new System.Windows.Forms.Label();
            this.lblPercentage = new System.Windows.Forms.Label();
            this.pbProgress = new System.Windows.Forms.ProgressBar();
            this.lblWorkType = new System.Windows.Forms.Label();
            this.lblCurrnetActivity = new System.Windows.Forms.Label();
            this.lblBackupSize = new System.Windows.Forms.Label();
            this.lblLastBackupStatus = new System.Windows.Forms.Label();
            this.lblLastBackupTime = new System.Windows.Forms.Label();
            this.lblBackupTime = new System.Windows.Forms.Label();
            this.lblBackupSatusName = new System.Windows.Forms.Label();
            this.lblLastBackup = new System.Windows.Forms.Label();
            this.lnkConfigure = new System.Windows.Forms.LinkLabel();
            this.lblBackupStatus = new System.Windows.Forms.Label();
            this.propertyPageTitleLabel1 = new Microsoft.HomeServer.Controls.PropertyPageTitleLabel();
            this.propertyPageSectionLabel1 = new Microsoft.HomeServer.Controls.PropertyPageSectionLabel();
            this.textImageLabel1 = new Microsoft.HomeServer.Controls.TextImageLabel();
            this.lblStorageSummary = new System.Windows.Forms.Label();
            this.consoleToolBar1 = new Microsoft.HomeServer.Controls.ConsoleToolBar();
            this.contbbtnSettings = new Microsoft.HomeServer.Controls.ConsoleToolBarButton();
            this.contbbtnBackup = new Microsoft.HomeServer.Controls.ConsoleToolBarButton();
            this.contbbtnRestore = new Microsoft.HomeServer.Controls.ConsoleToolBarButton();
            this.pnlOnlineBackup.SuspendLayout();
            this.pnlSharedFolders.SuspendLayout();
            this.pnlWorkInfo.SuspendLayout();
            this.qPanel3.SuspendLayout();
            this.qPanel4.SuspendLayout();
            this.qPanel1.SuspendLayout();
            this.consoleToolBar1.SuspendLayout();
            this.SuspendLayout();

            this.pnlOnlineBackup.AccessibleDescription = null;
            this.pnlOnlineBackup.AccessibleName = null;
            resources.ApplyResources(this.pnlOnlineBackup, "pnlOnlineBackup");
            this.pnlOnlineBackup.BackgroundImage = null;
            this.pnlOnlineBackup.Controls.Add(this.pnlSharedFolders);
            this.pnlOnlineBackup.Font = null;
            this.pnlOnlineBackup.Name = "pnlOnlineBackup";

            this.pnlSharedFolders.AccessibleDescription = null;
            this.pnlSharedFolders.AccessibleName = null;
            resources.ApplyResources(this.pnlSharedFolders, "pnlSharedFolders");
            this.pnlSharedFolders.BackColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.pnlSharedFolders.BackgroundImage = null;
            this.pnlSharedFolders.Controls.Add(this.lstLogs);
            this.pnlSharedFolders.Controls.Add(this.pnlWorkInfo);
            this.pnlSharedFolders.Font = null;
            this.pnlSharedFolders.Name = "pnlSharedFolders";

            this.lstLogs.AccessibleDescription = null;
            this.lstLogs.AccessibleName = null;
            resources.ApplyResources(this.lstLogs, "lstLogs");
            this.lstLogs.BackgroundImage = null;
            this.lstLogs.BitmapList = null;
            this.lstLogs.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lstLogs.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            this.lstLogs.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lstLogs.FullRowSelect = true;
            this.lstLogs.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.lstLogs.MultiSelect = false;
            this.lstLogs.Name = "lstLogs";
            this.lstLogs.OwnerDraw = true;
            this.lstLogs.SmallImageList = this.imageList1;
            this.lstLogs.UseCompatibleStateImageBehavior = false;
            this.lstLogs.View = System.Windows.Forms.View.Details;
            this.lstLogs.DrawColumnHeader += new System.Windows.Forms.DrawListViewColumnHeaderEventHandler(this.lstLogs_DrawColumnHeader);
            this.lstLogs.DrawSubItem += new System.Windows.Forms.DrawListViewSubItemEventHandler(this.lstLogs_DrawSubItem);

            resources.ApplyResources(this.columnHeader1, "columnHeader1");

            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "help.ico");

            this.pnlWorkInfo.AccessibleDescription = null;
            this.pnlWorkInfo.AccessibleName = null;
            resources.ApplyResources(this.pnlWorkInfo, "pnlWorkInfo");
            this.pnlWorkInfo.BackgroundImage = null;
            this.pnlWorkInfo.Controls.Add(this.lnkShowLogs);
            this.pnlWorkInfo.Controls.Add(this.qPanel3);
            this.pnlWorkInfo.Controls.Add(this.qPanel1);
            this.pnlWorkInfo.Controls.Add(this.lblBackupStatus);
            this.pnlWorkInfo.Controls.Add(this.propertyPageTitleLabel1);
            this.pnlWorkInfo.Controls.Add(this.propertyPageSectionLabel1);
            this.pnlWorkInfo.Controls.Add(this.textImageLabel1);
            this.pnlWorkInfo.Controls.Add(this.lblStorageSummary);
            this.pnlWorkInfo.Controls.Add(this.consoleToolBar1);
            this.pnlWorkInfo.Font = null;
            this.pnlWorkInfo.Name = "pnlWorkInfo";

            this.lnkShowLogs.AccessibleDescription = null;
            this.lnkShowLogs.AccessibleName = null;
            resources.ApplyResources(this.lnkShowLogs, "lnkShowLogs");
            this.lnkShowLogs.Name = "lnkShowLogs";
            this.lnkShowLogs.TabStop = true;
            this.lnkShowLogs.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkShowLogs_LinkClicked);

            this.qPanel3.AccessibleDescription = null;
            this.qPanel3.AccessibleName = null;
            resources.ApplyResources(this.qPanel3, "qPanel3");
            this.qPanel3.BackgroundImage = null;
            this.qPanel3.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.qPanel3.Controls.Add(this.lblLoading);
            this.qPanel3.Controls.Add(this.lvStorageSummaryList);
            this.qPanel3.Controls.Add(this.qPanel4);
            this.qPanel3.Controls.Add(this.lblTotal);
            this.qPanel3.Controls.Add(this.lblTotalName);
            this.qPanel3.Font = null;
            this.qPanel3.Name = "qPanel3";

            this.lblLoading.AccessibleDescription = null;
            this.lblLoading.AccessibleName = null;
            resources.ApplyResources(this.lblLoading, "lblLoading");
            this.lblLoading.ForeColor = System.Drawing.Color.Blue;
            this.lblLoading.Name = "lblLoading";

            this.lvStorageSummaryList.AccessibleDescription = null;
            this.lvStorageSummaryList.AccessibleName = null;
            resources.ApplyResources(this.lvStorageSummaryList, "lvStorageSummaryList");
            this.lvStorageSummaryList.BackgroundImage = null;
            this.lvStorageSummaryList.BitmapList = null;
            this.lvStorageSummaryList.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lvStorageSummaryList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader2,
            this.columnHeader3});
            this.lvStorageSummaryList.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lvStorageSummaryList.FullRowSelect = true;
            this.lvStorageSummaryList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.lvStorageSummaryList.MultiSelect = false;
            this.lvStorageSummaryList.Name = "lvStorageSummaryList";
            this.lvStorageSummaryList.OwnerDraw = true;
            this.lvStorageSummaryList.UseCompatibleStateImageBehavior = false;
            this.lvStorageSummaryList.View = System.Windows.Forms.View.Details;
            this.lvStorageSummaryList.DrawColumnHeader += new System.Windows.Forms.DrawListViewColumnHeaderEventHandler(this.lvStorageSummaryList_DrawColumnHeader);
            this.lvStorageSummaryList.DrawSubItem += new System.Windows.Forms.DrawListViewSubItemEventHandler(this.lvStorageSummaryList_DrawSubItem);

            resources.ApplyResources(this.columnHeader2, "columnHeader2");
            resources.ApplyResources(this.columnHeader3, "columnHeader3");

            this.qPanel4.AccessibleDescription = null;
            this.qPanel4.AccessibleName = null;
            resources.ApplyResources(this.qPanel4, "qPanel4");
            this.qPanel4.BackgroundImage = null;
            this.qPanel4.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.qPanel4.Controls.Add(this.lnkLblSummaryLastUpdated);
            this.qPanel4.Controls.Add(this.lblColon);
            this.qPanel4.Controls.Add(this.lblLastUpdated);
            this.qPanel4.Font = null;
            this.qPanel4.Name = "qPanel4";

            this.lnkLblSummaryLastUpdated.AccessibleDescription = null;
            this.lnkLblSummaryLastUpdated.AccessibleName = null;
            resources.ApplyResources(this.lnkLblSummaryLastUpdated, "lnkLblSummaryLastUpdated");
            this.lnkLblSummaryLastUpdated.Name = "lnkLblSummaryLastUpdated";
            this.lnkLblSummaryLastUpdated.TabStop = true;
            this.lnkLblSummaryLastUpdated.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkLblSummaryLastUpdated_LinkClicked);

            this.lblColon.AccessibleDescription = null;
            this.lblColon.AccessibleName = null;
            resources.ApplyResources(this.lblColon, "lblColon");
            this.lblColon.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblColon.Name = "lblColon";

            this.lblLastUpdated.AccessibleDescription = null;
            this.lblLastUpdated.AccessibleName = null;
            resources.ApplyResources(this.lblLastUpdated, "lblLastUpdated");
            this.lblLastUpdated.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblLastUpdated.Name = "lblLastUpdated";

            this.lblTotal.AccessibleDescription = null;
            this.lblTotal.AccessibleName = null;
            resources.ApplyResources(this.lblTotal, "lblTotal");
            this.lblTotal.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblTotal.Name = "lblTotal";

            this.lblTotalName.AccessibleDescription = null;
            this.lblTotalName.AccessibleName = null;
            resources.ApplyResources(this.lblTotalName, "lblTotalName");
            this.lblTotalName.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblTotalName.Name = "lblTotalName";

            this.qPanel1.AccessibleDescription = null;
            this.qPanel1.AccessibleName = null;
            resources.ApplyResources(this.qPanel1, "qPanel1");
            this.qPanel1.BackgroundImage = null;
            this.qPanel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.qPanel1.Controls.Add(this.lblFilesTransferStatus);
            this.qPanel1.Controls.Add(this.lblLastBackupSize);
            this.qPanel1.Controls.Add(this.lnkStop);
            this.qPanel1.Controls.Add(this.lblEstimatedTimeofCompletion);
            this.qPanel1.Controls.Add(this.lblPercentage);
            this.qPanel1.Controls.Add(this.pbProgress);
            this.qPanel1.Controls.Add(this.lblWorkType);
            this.qPanel1.Controls.Add(this.lblCurrnetActivity);
            this.qPanel1.Controls.Add(this.lblBackupSize);
            this.qPanel1.Controls.Add(this.lblLastBackupStatus);
            this.qPanel1.Controls.Add(this.lblLastBackupTime);
            this.qPanel1.Controls.Add(this.lblBackupTime);
            this.qPanel1.Controls.Add(this.lblBackupSatusName);
            this.qPanel1.Controls.Add(this.lblLastBackup);
            this.qPanel1.Controls.Add(this.lnkConfigure);
            this.qPanel1.Font = null;
            this.qPanel1.Name = "qPanel1";

            this.lblFilesTransferStatus.AccessibleDescription = null;
            this.lblFilesTransferStatus.AccessibleName = null;
            resources.ApplyResources(this.lblFilesTransferStatus, "lblFilesTransferStatus");
            this.lblFilesTransferStatus.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblFilesTransferStatus.Name = "lblFilesTransferStatus";

            this.lblLastBackupSize.AccessibleDescription = null;
            this.lblLastBackupSize.AccessibleName = null;
            resources.ApplyResources(this.lblLastBackupSize, "lblLastBackupSize");
            this.lblLastBackupSize.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblLastBackupSize.Name = "lblLastBackupSize";

            this.lnkStop.AccessibleDescription = null;
            this.lnkStop.AccessibleName = null;
            resources.ApplyResources(this.lnkStop, "lnkStop");
            this.lnkStop.Name = "lnkStop";
            this.lnkStop.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkStop_LinkClicked);

            this.lblEstimatedTimeofCompletion.AccessibleDescription = null;
            this.lblEstimatedTimeofCompletion.AccessibleName = null;
            resources.ApplyResources(this.lblEstimatedTimeofCompletion, "lblEstimatedTimeofCompletion");
            this.lblEstimatedTimeofCompletion.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblEstimatedTimeofCompletion.Name = "lblEstimatedTimeofCompletion";

            this.lblPercentage.AccessibleDescription = null;
            this.lblPercentage.AccessibleName = null;
            resources.ApplyResources(this.lblPercentage, "lblPercentage");
            this.lblPercentage.ForeColor = System.Drawing.SystemColors.ActiveCaption;
            this.lblPercentage.Name = "lblPercentage";

            this.pbProgress.AccessibleDescription = null;
            this.pbProgress.AccessibleName = null;
            resources.ApplyResources(this.pbProgress, "pbProgress");
            this.pbProgress.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.pbProgress.BackgroundImage = null;
            this.pbProgress.Font = null;
            this.pbProgress.Name = "pbProgress";
            this.pbProgress.Step = 1;
            this.pbProgress.Style = System.Windows.Forms.ProgressBarStyle.Continuous;

            this.lblWorkType.AccessibleDescription = null;
            this.lblWorkType.AccessibleName = null;
            resources.ApplyResources(this.lblWorkType, "lblWorkType");
            this.lblWorkType.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblWorkType.Name = "lblWorkType";

            this.lblCurrnetActivity.AccessibleDescription = null;
            this.lblCurrnetActivity.AccessibleName = null;
            resources.ApplyResources(this.lblCurrnetActivity, "lblCurrnetActivity");
            this.lblCurrnetActivity.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblCurrnetActivity.Name = "lblCurrnetActivity";

            this.lblBackupSize.AccessibleDescription = null;
            this.lblBackupSize.AccessibleName = null;
            resources.ApplyResources(this.lblBackupSize, "lblBackupSize");
            this.lblBackupSize.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblBackupSize.Name = "lblBackupSize";

            this.lblLastBackupStatus.AccessibleDescription = null;
            this.lblLastBackupStatus.AccessibleName = null;
            resources.ApplyResources(this.lblLastBackupStatus, "lblLastBackupStatus");
            this.lblLastBackupStatus.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblLastBackupStatus.Name = "lblLastBackupStatus";

            this.lblLastBackupTime.AccessibleDescription = null;
            this.lblLastBackupTime.AccessibleName = null;
            resources.ApplyResources(this.lblLastBackupTime, "lblLastBackupTime");
            this.lblLastBackupTime.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblLastBackupTime.Name = "lblLastBackupTime";

            this.lblBackupTime.AccessibleDescription = null;
            this.lblBackupTime.AccessibleName = null;
            resources.ApplyResources(this.lblBackupTime, "lblBackupTime");
            this.lblBackupTime.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblBackupTime.Name = "lblBackupTime";

            this.lblBackupSatusName.AccessibleDescription = null;
            this.lblBackupSatusName.AccessibleName = null;
            resources.ApplyResources(this.lblBackupSatusName, "lblBackupSatusName");
            this.lblBackupSatusName.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblBackupSatusName.Name = "lblBackupSatusName";

            this.lblLastBackup.AccessibleDescription = null;
            this.lblLastBackup.AccessibleName = null;
            resources.ApplyResources(this.lblLastBackup, "lblLastBackup");
            this.lblLastBackup.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblLastBackup.Name = "lblLastBackup";

            this.lnkConfigure.AccessibleDescription = null;
            this.lnkConfigure.AccessibleName = null;
            resources.ApplyResources(this.lnkConfigure, "lnkConfigure");
            this.lnkConfigure.Name = "lnkConfigure";
            this.lnkConfigure.TabStop = true;
            this.lnkConfigure.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkConfigure_LinkClicked);

            this.lblBackupStatus.AccessibleDescription = null;
            this.lblBackupStatus.AccessibleName = null;
            resources.ApplyResources(this.lblBackupStatus, "lblBackupStatus");
            this.lblBackupStatus.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblBackupStatus.Name = "lblBackupStatus";

            this.propertyPageTitleLabel1.AccessibleDescription = null;
            this.propertyPageTitleLabel1.AccessibleName = null;
            resources.ApplyResources(this.propertyPageTitleLabel1, "propertyPageTitleLabel1");
            this.propertyPageTitleLabel1.BackColor = System.Drawing.Color.Transparent;
            this.propertyPageTitleLabel1.ForeColor = System.Drawing.SystemColors.ControlText;
            this.propertyPageTitleLabel1.Name = "propertyPageTitleLabel1";

            this.propertyPageSectionLabel1.AccessibleDescription = null;
            this.propertyPageSectionLabel1.AccessibleName = null;
            resources.ApplyResources(this.propertyPageSectionLabel1, "propertyPageSectionLabel1");
            this.propertyPageSectionLabel1.BackColor = System.Drawing.Color.Transparent;
            this.propertyPageSectionLabel1.ForeColor = System.Drawing.SystemColors.ControlText;
            this.propertyPageSectionLabel1.Name = "propertyPageSectionLabel1";

            this.textImageLabel1.AccessibleDescription = null;
            this.textImageLabel1.AccessibleName = null;
            resources.ApplyResources(this.textImageLabel1, "textImageLabel1");
            this.textImageLabel1.BackColor = System.Drawing.Color.Transparent;
            this.textImageLabel1.BackgroundImage = null;
            this.textImageLabel1.FlatAppearance.BorderSize = 0;
            this.textImageLabel1.Font = null;
            this.textImageLabel1.ForeColor = System.Drawing.SystemColors.ControlText;
            this.textImageLabel1.Image = Properties.Resources.online_backup64;
            this.textImageLabel1.Name = "textImageLabel1";
            this.textImageLabel1.TabStop = false;
            this.textImageLabel1.UseVisualStyleBackColor = false;

            this.lblStorageSummary.AccessibleDescription = null;
            this.lblStorageSummary.AccessibleName = null;
            resources.ApplyResources(this.lblStorageSummary, "lblStorageSummary");
            this.lblStorageSummary.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblStorageSummary.Name = "lblStorageSummary";

            this.consoleToolBar1.AccessibleDescription = null;
            this.consoleToolBar1.AccessibleName = null;
            resources.ApplyResources(this.consoleToolBar1, "consoleToolBar1");
            this.consoleToolBar1.Font = null;
            this.consoleToolBar1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.consoleToolBar1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.contbbtnSettings,
            this.contbbtnBackup,
            this.contbbtnRestore});
            this.consoleToolBar1.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.HorizontalStackWithOverflow;
            this.consoleToolBar1.Name = "consoleToolBar1";
            this.consoleToolBar1.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
            this.consoleToolBar1.Stretch = true;

            this.contbbtnSettings.AccessibleDescription = null;
            this.contbbtnSettings.AccessibleName = null;
            resources.ApplyResources(this.contbbtnSettings, "contbbtnSettings");
            this.contbbtnSettings.BackgroundImage = null;
            this.contbbtnSettings.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(251)))), ((int)(((byte)(255)))));
            this.contbbtnSettings.Image = Properties.Resources.ScheduleBackupGlyph;
            this.contbbtnSettings.Name = "contbbtnSettings";
            this.contbbtnSettings.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
            this.contbbtnSettings.Click += new System.EventHandler(this.contbbtnSettings_Click);

            this.contbbtnBackup.AccessibleDescription = null;
            this.contbbtnBackup.AccessibleName = null;
            resources.ApplyResources(this.contbbtnBackup, "contbbtnBackup");
            this.contbbtnBackup.BackgroundImage = null;
            this.contbbtnBackup.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(251)))), ((int)(((byte)(255)))));
            this.contbbtnBackup.Image = Properties.Resources.BackupNowGlyph;
            this.contbbtnBackup.Name = "contbbtnBackup";
            this.contbbtnBackup.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
            this.contbbtnBackup.Click += new System.EventHandler(this.contbbtnBackup_Click);

            this.contbbtnRestore.AccessibleDescription = null;
            this.contbbtnRestore.AccessibleName = null;
            resources.ApplyResources(this.contbbtnRestore, "contbbtnRestore");
            this.contbbtnRestore.BackgroundImage = null;
            this.contbbtnRestore.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(251)))), ((int)(((byte)(255)))));
            this.contbbtnRestore.Image = Properties.Resources.BrowseRestoreGlyph;
            this.contbbtnRestore.Name = "contbbtnRestore";
            this.contbbtnRestore.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
            this.contbbtnRestore.Click += new System.EventHandler(this.contbbtnRestore_Click);

            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.BackgroundImage = null;
            this.Controls.Add(this.pnlOnlineBackup);
            this.Name = "HomeServerTabExtender";
            this.Load += new System.EventHandler(this.HomeServerTabExtender_Load);
            this.pnlOnlineBackup.ResumeLayout(false);
            this.pnlSharedFolders.ResumeLayout(false);
            this.pnlWorkInfo.ResumeLayout(false);
            this.pnlWorkInfo.PerformLayout();
            this.qPanel3.ResumeLayout(false);
            this.qPanel3.PerformLayout();
            this.qPanel4.ResumeLayout(false);
            this.qPanel4.PerformLayout();
            this.qPanel1.ResumeLayout(false);
            this.qPanel1.PerformLayout();
            this.consoleToolBar1.ResumeLayout(false);
            this.consoleToolBar1.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion

    }
}
