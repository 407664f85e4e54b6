/*
 * Runs as a Windows service that publishes a BackupServer object to local clients over a .NET
 * Remoting IPC channel and resumes scheduled backups. On start it creates the server and the log,
 * registers the channel from settings in the executable's .config file, and publishes the server
 * under HPOnlineBackup.rem. Once the registry marks OOBE as completed, it also makes sure the
 * scheduler task exists and starts that task if a pending backup falls inside the configured time
 * window. On stop it sends a failed status to clients and withdraws the published object.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ServiceProcess;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using System.Xml;
using System.Collections.Generic;

using HPOnlineBackupManager;

using AmazonS3Lib;
using DrataNia;


namespace HPOnlineBackupService
{
    public class BackupService : System.ServiceProcess.ServiceBase
    {

        /// <summary>
        /// The remoted server object: StartService creates it, CreateConnection publishes it, and
        /// OnStop uses it to notify clients and disconnect, so OnStop depends on StartService
        /// having created it.
        /// </summary>
        private BackupServer backupServer;

        private HpAppLog hpLog;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        public BackupService()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            StartService();
        }

        void StartService()
        {
            try
            {
                // The server and the log are created first because CreateConnection marshals
                // backupServer and every error path writes through hpLog.
                backupServer = new BackupServer();
                hpLog = new HpAppLog("MediaSmart Server Online Backup");
                CreateConnection();
                // Scheduled backup work is skipped until the OOBE registry value, read with a
                // default of 0, equals the completed status.
                if (RegistryHelper.GetIntValue("OOBE", 0) == (int)Enum_OOBE_STATUS.OOBE_COMPLETED)
                {
                    CreateScheduledBackup();
                    CheckForPendingScheduledBackup();
                }
                ACLUtils.EnableChangeOwner();
            }
            catch (Exception ex)
            {
                // Only the message is logged and nothing is rethrown, so OnStart returns normally
                // and the service keeps running even if remoting or scheduling failed.
                hpLog.Error(ex.Message);
            }
        }

        protected override void OnStop()
        {

            // The status is sent before Disconnect, while the published object can still be
            // reached remotely.
            StatusInfo info = new StatusInfo();
            string message = Properties.Resources.connFailedMsg;
            info.statusMessage = message;
            info.progressMessage = message;
            info.workStatus = (HPOnlineBackupManager.WorkStatus)Enum_Work_Status.WORK_STATUS_FAILED;
            info.workType = (HPOnlineBackupManager.WorkType)Enum_Work_Type.WORK_TYPE_NONE;
            backupServer.SendStatus(info);
            hpLog.Info(message);

            RemotingServices.Disconnect(this.backupServer);
        }

        public void CreateConnection()
        {
            try
            {

                // The channel has to be registered before Marshal so the object is published on
                // the IPC port. A missing config file or channel element throws here and is only
                // logged.
                initRemoting();

                RemotingServices.Marshal(backupServer, "HPOnlineBackup.rem");

            }
            catch (Exception ex)
            {
                hpLog.Error(ex.Message);
            }
        }

        void initRemoting()
        {

            // Settings come from the first channel element in the .config file beside the
            // executing assembly, which is loaded as plain XML.
            string configPath = Assembly.GetExecutingAssembly().Location + ".config";

            IDictionary props = new Hashtable();
            XmlDocument doc = new XmlDocument();
            doc.Load(configPath);
            XmlNode channelNode = doc.SelectSingleNode("//channel");
            // The portName attribute is required: if it is absent this line throws, and the
            // channel is never registered.
            props["portName"] = channelNode.Attributes["portName"].Value;
            props["typeFilterLevel"] = "Full";

            if (channelNode.Attributes["exclusiveAddressUse"] != null)
            {
                props["exclusiveAddressUse"] = channelNode.Attributes["exclusiveAddressUse"].Value.ToString();
            }

            // The literal value Everyone is replaced by the name that the group's SID translates
            // to on this machine. An empty result is logged but is still assigned.
            if (channelNode.Attributes["authorizedGroup"] != null && channelNode.Attributes["authorizedGroup"].Value.ToString() == "Everyone")
            {
                string groupName = BackupUtils.GetTranslationForUserEveryoneFromSID();
                if (string.IsNullOrEmpty(groupName))
                {
                    hpLog.Error("Unable to get translation for group \"Everyone\"");
                }
                props["authorizedGroup"] = groupName;
            }

            BinaryServerFormatterSinkProvider serverProv = new BinaryServerFormatterSinkProvider();
            // The server sink uses the Full type filter level, matching the property set above, so
            // calls can carry full serializable types.
            serverProv.TypeFilterLevel = TypeFilterLevel.Full;
            BinaryClientFormatterSinkProvider clientProv = new BinaryClientFormatterSinkProvider();

            IpcChannel serverChannel = new IpcChannel(props, clientProv, serverProv);
            // The ensureSecurity argument evaluates to true because IpcChannel implements
            // ISecurableChannel.
            ChannelServices.RegisterChannel(serverChannel, (object)serverChannel is ISecurableChannel);
        }

        private void CreateScheduledBackup()
        {
            BackupConfigSettings backupSettings = new BackupConfigSettings();
            backupSettings.LoadSettings();

            if (!string.IsNullOrEmpty(backupSettings.EnableScheduleBackup.ToString()) && backupSettings.EnableScheduleBackup)
            {
                // A task is created only when scheduling is enabled and no task with that name
                // exists, so a restart does not create a second one.
                if (!ScheduledTaskUtils.ScheduledTaskExists("IXVEVO Backup Scheduler"))
                {
                    string hr, min, ampm;

                    hr = min = ampm = string.Empty;

                    if (!string.IsNullOrEmpty(backupSettings.ScheduleStartTime))
                    {
                        // Example: "9:30 PM" splits into "9" and "30 PM", then "30 PM" splits into
                        // "30" and "PM", giving hr 9, min 30 and ampm PM. "9:30" has no space, so
                        // min stays empty.
                        string[] timeParts = backupSettings.ScheduleStartTime.Split(":".ToCharArray());

                        if (timeParts.Length > 0)
                        {
                            hr = timeParts[0];
                        }
                        if (timeParts.Length > 1)
                        {

                            string[] minuteParts = timeParts[1].Split(" ".ToCharArray());
                            if (minuteParts.Length > 1)
                            {
                                min = minuteParts[0];
                                ampm = minuteParts[1];
                            }
                        }
                    }

                    // All three parts must be non-empty; otherwise no task is created and nothing
                    // is logged.
                    if (!string.IsNullOrEmpty(hr) && !string.IsNullOrEmpty(min) && !string.IsNullOrEmpty(ampm))
                    {
                        ScheduledTaskUtils.BackupScheduler(hr, min, ampm);
                    }
                }
            }

        }

        public void CheckForPendingScheduledBackup()
        {
            WorkStatusLog workStatus = new WorkStatusLog();
            workStatus.LoadStatusInfo();

            // The logged status is compared case-insensitively with the pending resource text, and
            // the time window is checked only after that.
            if (workStatus.ScheduledBackupStatus.Equals(Properties.Resources.pending, StringComparison.InvariantCultureIgnoreCase))
            {
                StartScheduledBackup();
            }
        }

        private void StartScheduledBackup()
        {
            BackupConfigSettings backupSettings = new BackupConfigSettings();
            backupSettings.LoadSettings();

            if (!string.IsNullOrEmpty(backupSettings.ScheduleEndTime.Trim()) && !string.IsNullOrEmpty(backupSettings.ScheduleStartTime.Trim()))
            {
                // A time-only string parses onto today's date, so both values are times today
                // until the overnight adjustment below.
                DateTime scheduleStartDate = Convert.ToDateTime(backupSettings.ScheduleStartTime.Trim());
                DateTime scheduleEndDate = Convert.ToDateTime(backupSettings.ScheduleEndTime.Trim());

                // Example: start 10:00 PM, end 2:00 AM. At 1:00 AM the start moves to yesterday
                // and now is inside the window. At 11:00 PM the end moves to tomorrow and now is
                // inside. At 3:00 PM now is still before the start.
                if (scheduleStartDate > scheduleEndDate)
                {
                    // A window that crosses midnight began yesterday while today's end is still ahead
                    if (DateTime.Now <= scheduleEndDate)
                        scheduleStartDate = scheduleStartDate.AddDays(-1);
                    else
                        scheduleEndDate = scheduleEndDate.AddDays(1);
                }

                // The start bound is exclusive and the end bound is inclusive.
                if (DateTime.Now > scheduleStartDate && DateTime.Now <= scheduleEndDate)
                {
                    ScheduledTaskUtils.StartScheduledTask("IXVEVO Backup Scheduler");
                }
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.ServiceName = "Service1";
        }

        #endregion

    }
}
