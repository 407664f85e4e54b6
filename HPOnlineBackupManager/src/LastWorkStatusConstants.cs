/*
 * Holds the file names, element and attribute names, and XPath queries for two XML files in the
 * HPOnlineBackup folder: one holding action elements for the last backup, last restore, next and
 * last scheduled backup times, and one with a sharesInfo root holding share and bucket elements.
 */
namespace HPOnlineBackupManager
{
    internal class LastWorkStatusConstants
    {
        /// <summary>
        /// Starts with a backslash so it appends directly to a folder path, as the folder constant
        /// below does.
        /// </summary>
        public const string CONFIG_FILE_NAME = @"\HPOnlieBackupLastWorkStatus.config";
        public const string CONFIG_FILE_FOLDERNAME = @"\HPOnlineBackup";
        public const string CONFIG_HEAD_NODE_NAME = @"statusInfo";
        public const string CONFIG_LASTBACKUP_NODE_NAME = @"lastBackupTime";
        public const string CONFIG_LASTRESTORE_NODE_NAME = @"lastRestoreTime";
        public const string CONFIG_NEXTSCHEDULEBACKUP_NODE_NAME = @"nextSheduleBackupTime";
        public const string CONFIG_LASTSCHEDULEBACKUP_NODE_NAME = @"lastScheduleBackupTime";
        public const string CONFIG_SCHEDULEBACKUPSTATUS_NODE_NAME = @"scheduleBackupStatus";
        public const string CONFIG_ACTION_NODE_NAME = @"action";
        public const string CONFIG_NAME_ATTRIBUTE_NAME = @"name";
        public const string CONFIG_VALUE_ATTRIBUTE_NAME = @"value";
        public const string CONFIG_STATUS_ATTRIBUTE_NAME = @"status";
        public const string CONFIG_SIZE_ATTRIBUTE_NAME = @"size";

        /// <summary>
        /// Each query picks the action element whose name attribute equals one of the node-name
        /// constants above, so the two sets must change together.
        /// </summary>
        public const string CONFIG_LASTBACKUP_PATH = @"//statusInfo//action[@name='lastBackupTime']";
        public const string CONFIG_LASTRESTORE_PATH = @"//statusInfo//action[@name='lastRestoreTime']";
        public const string CONFIG_NEXTSCHEDULEBACKUP_PATH = @"//statusInfo//action[@name='nextSheduleBackupTime']";
        public const string CONFIG_LASTSCHEDULEBACKUP_PATH = @"//statusInfo//action[@name='lastScheduleBackupTime']";
        public const string WORKSTATUS_LOG = @"WorkStatusLog";

        /// <summary>
        /// Also begins with a backslash for appending to a folder path; its queries use the
        /// sharesInfo and bucket names defined below.
        /// </summary>
        public const string SHARES_INFO_FILE_NAME = @"\OnlineStorageInfo.xml";
        public const string CONFIG_SHARES_HEAD_NODE_PATH = @"//sharesInfo";
        public const string CONFIG_BUCKET_NODE_PATH = @"//sharesInfo//bucket";

        public const string CONFIG_SHARES_HEAD_NODE_NAME = @"sharesInfo";
        public const string CONFIG_SHARE_NODE_NAME = @"share";
        public const string CONFIG_BUCKET_NODE_NAME = @"bucket";
        public const string CONFIG_LUDATE_ATTRIBUTE_NAME = @"lastUpdated";
        public const string CONFIG_SHARE_SIZE_ATTRIBUTE_NAME = @"size";

        public const string ONLINE_SUMMARY_INFO = @"OnlineSummaryInfo";
    }
}
