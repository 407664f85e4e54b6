/*
 * Declares the operations a client calls on a backup server: connecting, starting, cancelling and
 * restoring backups, and querying status and online storage. Work is described by the WorkType and
 * WorkStatus carried in StatusInfo results, and progress flows back through the client set in the
 * BackupClient property.
 */
using System;

namespace HPOnlineBackupManager
{
    /// <summary>
    /// Enum for Server Work Type
    /// </summary>
    public enum WorkType { Backup, PauseBackup, ScheduleBackup, PauseScheduleBackup, Restore, CancelBackup, CancelScheduleBackup, CancelRestore, Error, None };
    /// <summary>
    /// Enum for Server Work Status
    /// </summary>
    public enum WorkStatus { Idle, Busy };

    public interface IBackupServer
    {
        StatusInfo Connect();
        OnlineStorageList DisplayAmazonSummaryInfo();
        void Disconnect();
        StatusInfo StartBackupNow(string[] ShareInfo);
        StatusInfo StartScheduledBackup();
        void CancelBackup();
        void CancelRestore();
        void CancelScheduledBackup();
        IBackupClient BackupClient
        {
            get;
            set;
        }
        StatusInfo RestoreBackup(string[] keysList, long size);
        StatusInfo GetStatus();
    }
}
