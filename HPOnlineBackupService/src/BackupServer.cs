/*
 * Exposes a remoting object through which a client starts, cancels and queries backup,
 * scheduled-backup and restore work run by a BackupServerManager. The constructor points the
 * manager's status, progress and storage-summary delegates at this object's Send methods, which
 * forward each report to the client set through BackupClient, if there is one. The start methods
 * take a fresh snapshot from getCurrentStatus, start work only when it reports idle, and then mark
 * the returned snapshot busy. Disconnect clears the client reference, so later reports are
 * dropped.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;
using HPOnlineBackupManager;
using System.ServiceProcess;

namespace HPOnlineBackupService
{
    public class BackupServer : MarshalByRefObject, IBackupServer
    {
        /// <summary>
        /// Callback target for pushed reports; null means no client is attached, and Connect,
        /// DisplayAmazonSummaryInfo and the Send methods all check it.
        /// </summary>
        private IBackupClient iBackupClient;
        private BackupServerManager backupServerManager;

        public BackupServer()
        {
            // Each manager delegate is bound to this instance, so every report the manager raises
            // passes through the matching Send method below.
            backupServerManager = new BackupServerManager();
            backupServerManager.clientStatusInfo =
                new BackupServerManager.ClientStatusInfoEventHandler(SendStatus);
            backupServerManager.clientProgressInfo =
                new BackupServerManager.ClientProgressInfoEventHandler(SendProgress);
            backupServerManager.clientStorageSummaryInfo =
                new BackupServerManager.ClientStorageSummaryInfoEventHandler(SendOnlineSummaryInfo);
        }

        public IBackupClient BackupClient
        {
            get { return iBackupClient; }
            set { iBackupClient = value; }
        }

        /// <summary>
        /// Returns null both when no client has been set and when the manager throws, so a caller
        /// cannot tell the two apart; BackupClient must be set first to get a status.
        /// </summary>
        public StatusInfo Connect()
        {
            try
            {
                if (iBackupClient != null)
                {
                    return backupServerManager.SendStatusInfo();
                }
                return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Unlike Connect, exceptions from the manager are not caught here and reach the caller.
        /// </summary>
        public OnlineStorageList DisplayAmazonSummaryInfo()
        {
            if (iBackupClient != null)
            {
                return backupServerManager.SendOnlineStorageSummaryInfo();
            }
            return null;
        }

        /// <summary>
        /// Works without a registered client, and any manager exception becomes a null result.
        /// </summary>
        public StatusInfo GetStatus()
        {
            try
            {
                return backupServerManager.SendStatusInfo();
            }
            catch
            {
                return null;
            }
        }

        public void Disconnect()
        {
            iBackupClient = null;            
        }

        /// <summary>
        /// When work is already running, nothing starts and the snapshot describing that work is
        /// returned as is.
        /// </summary>
        public StatusInfo StartBackupNow(string[] ShareInfo)
        {
            try
            {
                StatusInfo statusInfo = getCurrentStatus();
                if (statusInfo.workStatus == WorkStatus.Idle)
                {
                    // The manager is started before the snapshot is marked busy, so if StartBackup
                    // throws, the rethrow hands the exception to the caller with no status
                    // returned.
                    backupServerManager.StartBackup(ShareInfo);
                    SetStatusBusy(statusInfo, Properties.Resources.checkRequestMsg,WorkType.Backup);
                }
                return statusInfo;
            }
            catch
            {                
                throw;
            }
        }

       public void CancelBackup()
        {
            backupServerManager.CancelProcess(WorkType.CancelBackup);
        }

        public void CancelScheduledBackup()
        {
            backupServerManager.CancelProcess(WorkType.CancelScheduleBackup);
        }

        /// <summary>
        /// A busy server does not reject the request: it sets the manager's static pending flag,
        /// which is shared across all instances, and reports it instead.
        /// </summary>
        public StatusInfo StartScheduledBackup()
        {
            try
            {
                StatusInfo statusInfo = getCurrentStatus();
                if (statusInfo.workStatus == WorkStatus.Idle)
                {
                    backupServerManager.StartScheduledBackup();

                    SetStatusBusy(statusInfo, Properties.Resources.checkRequestMsg, WorkType.ScheduleBackup);
                    BackupServerManager.isScheduleBackupPending = false;
                    
                }
                else
                {
                    BackupServerManager.isScheduleBackupPending = true;
                    // The work type stays that of the running job; for example, during a restore
                    // the result carries WorkType.Restore with the pending message.
                    SetStatusBusy(statusInfo, Properties.Resources.schBackupPendingMsg, backupServerManager.workType);
                }
                return statusInfo;
            }
            catch (Exception)
            {                
                return null;
            }
        }

        public StatusInfo RestoreBackup(string[] keysList, long size)
        {
            // This call sits outside the try, so a failure in IsBusy reaches the caller, while a
            // failure in StartRestore returns null.
            StatusInfo statusInfo = getCurrentStatus();
            try
            {
                if (statusInfo.workStatus == WorkStatus.Idle)
                {
                    backupServerManager.StartRestore(keysList, size);
                    SetStatusBusy(statusInfo, Properties.Resources.checkRequestMsg, WorkType.Restore);
                    
                }
                return statusInfo;          
            }
            catch
            {              
                return null; 
            }
        }

        /// <summary>
        /// Builds a fresh snapshot each call. Only Backup, ScheduleBackup and Restore fill in
        /// busy details; any other busy work type (paused, cancelling) is marked busy only.
        /// </summary>
        private StatusInfo getCurrentStatus()
        {
            StatusInfo statusInfo = new StatusInfo();

            if (! backupServerManager.IsBusy())
            {
                statusInfo.workStatus = WorkStatus.Idle;
            }
            else
            {
                statusInfo.workStatus = WorkStatus.Busy;
                WorkType workType = backupServerManager.workType;

                if (workType == WorkType.Backup)
                {
                    SetStatusBusy(statusInfo, Properties.Resources.backupInProgressMsg, workType);
                }
                else if (workType == WorkType.ScheduleBackup)
                {
                    SetStatusBusy(statusInfo, Properties.Resources.schBackupInProgressMsg, workType);
                }
                else if (workType == WorkType.Restore)
                {
                    SetStatusBusy(statusInfo, Properties.Resources.restoreInProgressMsg, workType);
                }

            }
            
            return statusInfo;
        }

        /// <summary>
        /// Writes the same text to both the progress and status messages and overwrites the work
        /// type; used both to describe running work and to mark newly started work.
        /// </summary>
        private void SetStatusBusy(StatusInfo statusInfo, String processMessage, WorkType workType)
        {
                     
            statusInfo.progressMessage = processMessage;
            statusInfo.statusMessage = processMessage;
            statusInfo.workStatus = WorkStatus.Busy;
            statusInfo.workType = workType;
        }


        public void CancelRestore()
        {
            backupServerManager.CancelProcess(WorkType.CancelRestore);
        }

        /// <summary>
        /// A null lease never expires under .NET Remoting, so the server object is not discarded
        /// while clients hold references to it.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// Any exception from the client call is swallowed so a broken client cannot disrupt the
        /// manager's reporting; the client reference is kept even after a failure.
        /// </summary>
        public void SendStatus(StatusInfo statusInfo)
        {
            try
            {
                if (iBackupClient != null)
                {
                    iBackupClient.SendStatus(statusInfo);
                }
            }
            catch
            {
                
            }
        }

        public void SendOnlineSummaryInfo(OnlineStorageList onlineStorageList)
        {
            try
            {
                if (iBackupClient != null)
                {
                    iBackupClient.SendOnlineStorageSummaryInfo(onlineStorageList);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Values are forwarded unchanged; with no client set the report is silently dropped.
        /// </summary>
        public void SendProgress(int percentage, long estimatedCompletionTime, String filesTransferStatus)
        {
            try
            {
                if (iBackupClient != null)
                {
                    iBackupClient.SendProgress(percentage, estimatedCompletionTime, filesTransferStatus);
                }
            }
            catch
            {                
            }
        }

    }
}
