/*
 * Keeps the storage summary in OnlineStorageInfo.xml, inside the HpOnlineBackup subfolder of the
 * application folder, and mirrors it in an OnlineStorageList. A load finds or takes the file path,
 * creates an empty file if needed, parses it and rebuilds the list. SaveSummaryInfo writes the
 * list back through the document and path that the last load left behind, so a load must come
 * first. A named mutex wraps each load and save so that other instances opening the same name
 * don't touch the file at the same time.
 */
using System;
using System.Xml;
using System.IO;
using System.Collections;
using System.Threading;
using Microsoft.HomeServer.SDK.Interop.v1;
namespace HPOnlineBackupManager
{
    public class OnlineSummaryInfo
    {
        #region Public Variables
        
        /// <summary>
        /// Same application-folder id as in BackupUtils, so both classes work in the same folder.
        /// </summary>
        private const string applicationFolderGuid = "6f8b59fa-07a0-46d2-b10c-034ea1b39ab0";
        private string configFile = string.Empty;
        /// <summary>
        /// Set by a load or by CreateSummaryFile; SaveSummaryInfo writes this document back.
        /// </summary>
        private XmlDocument docSummary;
        private DrataNia.HpAppLog hpLog;
        private OnlineStorageList onlineStorageListInfo;
        public OnlineStorageList OnlineStorageListInfo
        {
            get
            {
                return onlineStorageListInfo;
            }
            set
            {
                onlineStorageListInfo = value;
            }
        }
        /// <summary>
        /// Opened by name in every instance, so all instances that use this name share one lock.
        /// </summary>
        private readonly Mutex mutex;
        #endregion

        /// <summary>
        /// configure OnlineSummaryInfo
        /// </summary>
        public OnlineSummaryInfo()
        {
            hpLog = new DrataNia.HpAppLog(BackupUtils.LogSource);
            OnlineStorageListInfo = new OnlineStorageList();
            // Not owned on creation. Each public load or save takes it with WaitOne and releases
            // it in finally.
            mutex = new Mutex(false,"OnlineSummaryInfo");
        }

        /// <summary>
        /// Get config file names
        /// </summary>
        /// <returns></returns>
        public string GetConfigFilePath()
        {
            try
            {
                // Cleared first, so after a failure configFile stays empty and LoadSummaryInfo
                // returns without loading.
                configFile = string.Empty;
                WHSInfoClass whsInfo = new WHSInfoClass();
                Guid appGuid = new Guid(applicationFolderGuid);
                IApplicationFolder appfolder = whsInfo.GetApplicationFolder(appGuid);

                // Get config file
                string workingPath = appfolder.Path;
                // Creates the subfolder if needed before the path of the file inside it is
                // returned.
                CreateHPOnlineBackupFolder(workingPath + "\\" + BackupUtils.HpOnlineBackup);
                configFile = workingPath + "\\" + BackupUtils.HpOnlineBackup + "\\OnlineStorageInfo.xml";
                
            }
            catch (Exception e)
            {
                hpLog.Error(Properties.Resources.configFilePathErrorMsg,e);
                return string.Empty;
            }
            return configFile;
        }

        private void CreateHPOnlineBackupFolder(string folderPath)
        {
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }
        }

        /// <summary>
        /// Writes a new file holding only an XML declaration and an empty sharesInfo root. Errors
        /// are logged and reported as false.
        /// </summary>
        private bool CreateSummaryFile()
        {
            try
            {
                docSummary = new XmlDocument();
                XmlNode declarationNode = docSummary.CreateNode(XmlNodeType.XmlDeclaration, System.Text.Encoding.UTF8.ToString(), "");
                docSummary.AppendChild(declarationNode);
                XmlElement root = docSummary.CreateElement("sharesInfo");
                docSummary.AppendChild(root);
                docSummary.Save(configFile);
                return true;
            }
            catch (Exception e)
            {
                hpLog.Error(Properties.Resources.configFilePathErrorMsg,e);
                return false;
            }
        }
        /// <summary>
        /// Load the Summary Info from the file, if does not exist create it.
        /// </summary>
        public void LoadSummaryInfo()
        {
            try
            {
                mutex.WaitOne();
                GetConfigFilePath();
                // Without a path nothing is loaded, and the previous OnlineStorageListInfo stays
                // as it was.
                if (string.IsNullOrEmpty(configFile))
                {
                    return;
                }
                if (!File.Exists(configFile))
                {
                    CreateSummaryFile();
                }
                docSummary = new XmlDocument();
                docSummary.Load(configFile);
                GetSummaryInfo();
            }
            finally
            {
                mutex.ReleaseMutex();
            }
        }
        /// <summary>
        /// Load the Summary Info from the file, if does not exist create it.
        /// </summary>
        public void LoadSummaryInfo(string confFile)
        {
            try
            {
                mutex.WaitOne();
                // The caller's path replaces the application-folder path, and a later save writes
                // to it too.
                configFile = confFile;
                if (!File.Exists(configFile))
                {
                    CreateSummaryFile();
                }
                docSummary = new XmlDocument();
                docSummary.Load(configFile);
                GetSummaryInfo();
            }
            finally
            {
                mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Replaces the list with a fresh one, then reads the first bucket element. Attributes are
        /// read by position, name first and lastUpdated second, which is the order
        /// UpdateOnlineStorageSummary writes them. A bucket with fewer than two attributes leaves
        /// the list empty.
        /// </summary>
        private void GetSummaryInfo()
        {
            XmlElement root = docSummary.DocumentElement;
            XmlNode bucketNode = root.SelectSingleNode("//sharesInfo//bucket");
            onlineStorageListInfo = new OnlineStorageList();
            if (null != bucketNode && bucketNode.Attributes.Count > 1)
            {
                GetOnlineStorageSummary(bucketNode);
                onlineStorageListInfo.BucketName = bucketNode.Attributes[0].Value;
                onlineStorageListInfo.LastUpdatedDate = bucketNode.Attributes[1].Value;
            }
        }
        /// <summary>
        /// Save Summary Info
        /// </summary>

        public void SaveSummaryInfo()
        {
            try
            {
                mutex.WaitOne();
                // The document is rebuilt from the list before it is written, so changes made to
                // OnlineStorageListInfo reach the file.
                UpdateOnlineStorageSummary();
                // configFile and docSummary come from the last load; before any load, neither is
                // set.
                docSummary.Save(configFile);
            }
            finally
            {
                mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Each child with at least two attributes gives a folder name and a size parsed as Int64.
        /// A size that isn't a number throws out of the load, after the mutex has been released.
        /// </summary>
        private void GetOnlineStorageSummary(XmlNode bucketNode)
        {
            string folderName = string.Empty;
            long size = 0;
            foreach (XmlNode nodeShare in bucketNode)
            {
                if (null != nodeShare && nodeShare.Attributes.Count > 1)
                {
                    folderName = nodeShare.Attributes[0].Value;
                    size = Convert.ToInt64(nodeShare.Attributes[1].Value);
                    onlineStorageListInfo.AddtoList(folderName, size);
                }
            }
        }

        /// <summary>
        /// RemoveAll clears the root's children and attributes. Then one bucket element is written
        /// with name and lastUpdated, plus a share element for each list entry with its name and
        /// its size in KB. Errors are logged, and the save still writes whatever the document then
        /// holds.
        /// </summary>
        private void UpdateOnlineStorageSummary()
        {
            try
            {
                /*<sharesInfo>
                 *          <bucket name="bucketName" lastUpdated="lastUpdatedDate">
                 *              <share name=sharePath size=sharePathSize>
                 *              <share name=sharePath size=sharePathSize>
                 *              <share name=sharePath size=sharePathSize>
                 *          </bucket>
                 * </sharesInfo>
                */
                XmlElement root = docSummary.DocumentElement;
                XmlNode sharesNode = root.SelectSingleNode("//sharesInfo");
                if (null != sharesNode)
                {
                    sharesNode.RemoveAll();
                }

                XmlElement bucketNode = docSummary.CreateElement("bucket");
                XmlAttribute bucketAttribute = docSummary.CreateAttribute("name");
                bucketAttribute.Value = onlineStorageListInfo.BucketName;
                bucketNode.Attributes.Append(bucketAttribute);
                bucketAttribute = docSummary.CreateAttribute("lastUpdated");
                bucketAttribute.Value = onlineStorageListInfo.LastUpdatedDate;
                bucketNode.Attributes.Append(bucketAttribute);
                sharesNode.AppendChild(bucketNode);

                ArrayList stObjectList = onlineStorageListInfo.StorageObjectList;
                XmlElement shareNode;
                XmlAttribute shareAttribute;
                foreach (OnlineStorageObject stObject in stObjectList)
                {
                    shareNode = docSummary.CreateElement("share");
                    shareAttribute = docSummary.CreateAttribute("name");
                    shareAttribute.Value = stObject.FoderName;
                    shareNode.Attributes.Append(shareAttribute);
                    
                    shareAttribute = docSummary.CreateAttribute("size");
                    shareAttribute.Value = stObject.Size.ToString();
                    shareNode.Attributes.Append(shareAttribute);
                    bucketNode.AppendChild(shareNode);
                }

            }
            catch(Exception e)
            {
                hpLog.Error(e.Message);
            }
        }
    }
}
