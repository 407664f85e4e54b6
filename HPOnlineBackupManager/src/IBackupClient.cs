/*
 * Declares the callbacks a backup server uses to push status, transfer progress and online storage
 * summaries to a client, with delegate types whose signatures match these three methods.
 */
namespace HPOnlineBackupManager
{
    public delegate void UpdateProgressHandler(int percentage, long estimatedCompletionTime, string filesTransferStatus);
    public delegate void UpdateUIwithStatusHandler(StatusInfo statusInfo);
    public delegate void UpdateOnlineSummayListHandler(OnlineStorageList onlineStorageList);

    /// <summary>
    /// Client interface.
    /// </summary>
    public interface IBackupClient
    {
        void SendStatus(StatusInfo statusInfo);
        void SendProgress(int percentage, long estimatedCompletionTime, string fileTransferStatus);
        void SendOnlineStorageSummaryInfo(OnlineStorageList onlineStorageList);
    }
}
