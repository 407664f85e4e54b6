/*
 * Serializable list of per-folder storage totals, with a bucket name and last-updated text.
 * BackupUtils.GetAmazonStorageInfo fills it, and OnlineSummaryInfo loads it from and saves it to
 * its XML file.
 */
using System;
using System.Collections;

namespace HPOnlineBackupManager
{
    [Serializable]
    public class OnlineStorageList
    {
        private string bucketName = string.Empty;
        public string LastUpdatedDate
        {
            get
            {
                return lastUpdatedDate;
            }
            set
            {
                lastUpdatedDate = value;
            }
        }
        public string BucketName
        {
            get
            {
                return bucketName;
            }
            set
            {
                bucketName = value;
            }
        }
        /// <summary>
        /// Holds OnlineStorageObject items only; AddtoList casts each element as it scans.
        /// </summary>
        public ArrayList StorageObjectList = new ArrayList();
        private string lastUpdatedDate = string.Empty;

        public OnlineStorageList()
        {
        }

        /// <summary>
        /// Adds the size to an existing entry, matching folder names case-insensitively in the
        /// current culture, or appends a new entry. The scan is linear. AddtoList("Music", 10)
        /// followed by AddtoList("music", 5) leaves one entry named Music with 15, keeping the
        /// first spelling.
        /// </summary>
        public void AddtoList(string folderName, long size)
        {
            foreach (OnlineStorageObject storageObject in StorageObjectList)
            {
                if (storageObject.FoderName.Equals(folderName,StringComparison.CurrentCultureIgnoreCase))
                {
                    storageObject.Size += size;
                    return;
                }
            }
            StorageObjectList.Add(new OnlineStorageObject(folderName, size));
        }
    }
    [Serializable]
    public class OnlineStorageObject
    {

        private string foderName = string.Empty;
        public string FoderName
        {
            get
            {
                return foderName;
            }
            set
            {
                foderName = value;
            }
        }
        private long size;
        public long Size
        {
            get
            {
                return size;
            }
            set
            {
                size = value;
            }
        }
        public OnlineStorageObject(string fName, long fsize)
        {
            foderName = fName;
            size = fsize;
        }
    }
}
