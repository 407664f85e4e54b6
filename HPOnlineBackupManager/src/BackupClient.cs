using System;
using System.Security.Cryptography;
using DrataNia;

namespace HPOnlineBackupManager
{
    /// <summary>
    /// Derives from MarshalByRefObject so the backup service receives a reference, not a copy. Its
    /// calls to SendStatus and SendProgress then run in this process and reach the UI delegates.
    /// </summary>
    public class BackupClient : MarshalByRefObject, IBackupClient
    {

        private IBackupServer iBackupServer;
        private StatusInfo statusInfo;
        private HpAppLog hpLog = new HpAppLog("MediaSmart Server Online Backup");

        #region UI delegates

        public UpdateUIwithStatusHandler UpdateUIwithStatus;
        public UpdateProgressHandler UpdateProgress;
        public UpdateOnlineSummayListHandler UpdateOnlineSummayList;
        #endregion

        private static BackupClient backupClient;

        /// <summary>
        /// Creates BackupClient object so that GUI and Backup Server can talk each other
        /// </summary>
        private BackupClient()
        {
            try
            {
                // Remoting channels are configured from this assembly's .config file before the
                // proxy is created.
                BackupUtils.initRemoting(System.Reflection.Assembly.GetExecutingAssembly().Location + ".config", false);
                // Activator.GetObject only builds a proxy and sends nothing to the service. An
                // unreachable service therefore shows up on the first remote call, not in this
                // constructor.
                iBackupServer = (IBackupServer)Activator.GetObject(typeof(IBackupServer), "ipc://HPOnlineBackupService/HPOnlineBackup.rem");
            }
            catch (Exception ex)
            {
                hpLog.Error(ex.Message);
                iBackupServer = null;				
            }
        }


        /// <summary>
        /// Returns BackupClient object so that GUI and Backup logic can communicate
        /// </summary>
        /// <returns>returns single instance of BackupClient( which is singleton class</returns>
        public static BackupClient getInstance()
        {
            try
            {
                if (backupClient == null)
                {
                    backupClient = new BackupClient();
                }
                // When the constructor failed, iBackupServer stays null and callers get null
                // rather than an unusable client. That instance stays cached, so later calls keep
                // returning null without trying to connect again.
                if (backupClient.iBackupServer == null)
                {
                    return null;
                }
                return backupClient;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Does communication with Backup service and sends Amazon S3 information summary for GUI display
        /// </summary>
        public void LogOn()
        {
            OnlineStorageList onlineStorageSummaryList = null;
            try
            {
                // The server must hold this client before Connect, so that status and progress it
                // pushes during the session have somewhere to go.
                iBackupServer.BackupClient = backupClient;
                statusInfo = iBackupServer.Connect();
                onlineStorageSummaryList = iBackupServer.DisplayAmazonSummaryInfo();
            }
            catch (Exception)
            {
                // Any failure while connecting or fetching the summary becomes a locally built
                // error status with the resource message, so the UI always receives exactly one
                // status.
                statusInfo = new StatusInfo();
                statusInfo.workType = WorkType.Error;
                statusInfo.workStatus = WorkStatus.Idle;
                statusInfo.statusMessage = Properties.Resources.connectionErrorMsg;
            }
            finally
            {
                // Runs in finally so the UI is updated on both success and failure. The summary
                // list is null when the fetch failed or never ran.
                SendStatus(statusInfo);
                SendOnlineStorageSummaryInfo(onlineStorageSummaryList);
            }
        }

        /// <summary>
        /// Does client logout and disconnects the communication with Backup service
        /// </summary>
        public void LogOut()
        {
            try
            {
                iBackupServer.Disconnect();
            }
            catch
            {
                // The singleton is cleared only when Disconnect throws, so the next getInstance
                // builds a fresh proxy. A successful logout keeps the same instance.
                backupClient = null;
            }
        }

        /// <summary>
        /// Does backup of selected shares to Amazon S3 immediately
        /// </summary>
        /// <param name="ShareInfo">selected shares to be backed up</param>
        public void Backup(string[] ShareInfo)
        {
            try
            {
                // With no proxy the request is ignored and no status is sent to the UI.
                if (iBackupServer != null)
                {
                    // Registers this client as the callback target if the server holds none, so
                    // the operation's status and progress still reach the UI.
                    if (iBackupServer.BackupClient == null)
                    {
                        iBackupServer.BackupClient = backupClient;
                    }
                    statusInfo = iBackupServer.StartBackupNow(ShareInfo);
                    SendStatus(statusInfo);
                }
            }
            catch 
            {
                throw;
            }            
        }

        /// <summary>
        /// Does schedule backup of already selected shares based on schedule provided
        /// </summary>
        public void ScheduleBackup()
        {
            try
            {
                if (iBackupServer != null)
                {
                    if (iBackupServer.BackupClient == null)
                    {
                        iBackupServer.BackupClient = backupClient;
                    }
                    statusInfo = iBackupServer.StartScheduledBackup();
                    SendStatus(statusInfo);
                }
            }
            catch (Exception ex) 
            {
                // Only the inner message survives, appended to the schedule error text. The
                // original exception is not attached as an inner exception.
                throw new Exception(Properties.Resources.schBackupErrorMsg+ ex.Message);
            }
        }

        ///<summary>
        /// Starts Restore the shares
        /// </summary>
        /// <param name="keysList">shares to be restored</param>
        /// <param name="size">Total restore size</param>
        public void Restore(string[] keysList, long size)
        {
            try
            {
               
                if (iBackupServer != null)
                {
                    if (iBackupServer.BackupClient == null)
                    {
                        iBackupServer.BackupClient = backupClient;
                    }
                    statusInfo = iBackupServer.RestoreBackup(keysList,size);
                    SendStatus(statusInfo);
                }
            }
            catch 
            {
                throw;
            }
        }

        /// <summary>
        /// Cancels restore when the user requests cancellation during restore
        /// </summary>
        public void CancelRestore()
        {
            try
            {
                if (iBackupServer != null)
                {
                    iBackupServer.CancelRestore();
                }
            }
            catch
            {
                throw;
            }
        }

        #region SendStatus/UIUpdate

        /// <summary>
        /// Sends status to GUI for display
        /// </summary>
        /// <param name="statusInfo">Status to be sent to GUI</param>
        public void SendStatus(StatusInfo statusInfo)
        {
            // The delegates are null while no UI is attached, and each Send method then drops the
            // update.
            if (UpdateUIwithStatus != null)
            {
                UpdateUIwithStatus(statusInfo);
            }
        }

        /// <summary>
        ///Sends Amazon S3 information summary for GUI display
        /// </summary>
        /// <param name="onlineStorageList"></param>
        public void SendOnlineStorageSummaryInfo(OnlineStorageList onlineStorageList)
        {
            if (UpdateOnlineSummayList != null)
            {
                UpdateOnlineSummayList(onlineStorageList);
            }
        }

        #endregion
        /// <summary>
        /// Provides present status information from Backup service(server)
        /// </summary>
        /// <returns>returns Current status information from Backup service</returns>
        public StatusInfo GetStatus()
        {
            if (iBackupServer != null)
            {
                // Keeps the last status fetched. Returns null when there is no proxy.
                statusInfo = iBackupServer.GetStatus();
                return statusInfo;
            }
            return null;
        } 

        /// <summary>
        /// Receives progress information of backup/restore from Backup service process
        /// </summary>
        /// <param name="percentage"> current progress percentage</param>
        /// <param name="estimatedcompletiontime">estimated time to complition</param>
        /// <param name="filesTransferStatus">count of files transferred</param>
        public void SendProgress(int percentage,long estimatedcompletiontime,string filesTransferStatus)
        {
            // Invoked by the service through remoting, so the handler runs on a remoting thread
            // rather than the UI thread.
            if (UpdateProgress != null)
            {
                UpdateProgress(percentage,estimatedcompletiontime,filesTransferStatus);
            }
        }

        /// <summary>
        /// Cancelles backup of shares when user requests cancellation of backup 
        /// </summary>
        public void CancelBackup()
        {
            try
            {
                if (iBackupServer != null)
                {
                    iBackupServer.CancelBackup();
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Cancelles scheduled backup when user requests cancellation of schedule backup by
        /// configuring schedule settings
        /// </summary>
        public void CancelScheduledBackup()
        {
            try
            {
                if (iBackupServer != null)
                {
                    iBackupServer.CancelScheduledBackup();
                }
            }
            catch
            {
                throw;
            }
        }            

        /// <summary>
        /// Returning null gives this remoting object an unlimited lease. The service can keep
        /// calling back with status and progress however long the client sits idle, without the
        /// reference expiring.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
