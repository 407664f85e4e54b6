using System;

namespace HPOnlineBackupManager
{
    /// <summary>
    /// Stores the Status Information for the client application.
    /// It is used for serialization as well as deserialization.
    /// </summary>
    [Serializable]
    public class StatusInfo
    {
        public WorkType workType;
        public WorkStatus workStatus;
        /// <summary>
        /// A percentage, expected to be from 0 to 100.
        /// </summary>
        public int percentageComplete;
        public long estimatedTimeofCompletion;
        /// <summary>
        /// The string fields start empty rather than null, so readers need no null checks for
        /// values never set.
        /// </summary>
        public string statusMessage = string.Empty;
        public string progressMessage = string.Empty;
        public string lastBackupTime = string.Empty;
        public string lastRestoreTime = string.Empty;
        public string lastBackupStatus = string.Empty;
        public string lastRestoreStatus = string.Empty;
        public string nextScheduledBackupTime = string.Empty;
        public string lastScheduledBackupTime = string.Empty;
        public string scheduledBackupStatus = string.Empty;
        public string lastBackupSize = string.Empty;
        public string filesTransferStatus = string.Empty;
    }
}
