/*
 * Keeps the last backup, restore and scheduled-backup times and statuses in memory, and persists
 * them as attributes of action elements in an XML file under the Home Server application folder.
 * LoadStatusInfo resolves or takes the file path, writes a skeleton file when none exists, loads
 * it into docStatusConfig and copies attribute values into the fields. Callers then read or set
 * the fields through the properties, and SaveStatusInfo writes them back into the same loaded
 * document and saves it. Loading and saving hold a named mutex, so instances opening that name do
 * not touch the file at once.
 */
using System;
using System.Text;
using System.Threading;
using System.Xml;
using System.IO;

namespace HPOnlineBackupManager
{
    public class WorkStatusLog
    {
        /// <summary>
        /// SaveStatusInfo dereferences this document directly, so one of the LoadStatusInfo
        /// overloads must have run first on this instance.
        /// </summary>
        private XmlDocument docStatusConfig;
        private DrataNia.HpAppLog hpLog;
        /// <summary>
        /// Named mutex that serialises load and save; each acquire is paired with a release in a
        /// finally block.
        /// </summary>
        private Mutex mutex;

        #region Instance Variable Declarations

        /// <summary>
        /// Set by GetConfigFilePath or by the LoadStatusInfo overload taking a path, and
        /// SaveStatusInfo writes to whatever it holds. The fields below start empty, are filled by
        /// GetStatusInfo and written back by SaveStatusInfo; the property setters only change
        /// memory until then.
        /// </summary>
        private string configFile = string.Empty;
        private string lastBackupTime = string.Empty;
        private string lastBackupStatus = string.Empty;
        private string lastBackupSize = string.Empty;
        private string lastRestoreStatus = string.Empty;
        private string lastRestoreTime = string.Empty;
        private string nextScheduleBackupTime = string.Empty;
        private string lastScheduleBackupTime = string.Empty;
        private string scheduledBackupStatus = string.Empty;

        #endregion Instance Variable Declarations

        #region Properties
        /// <summary>
        /// Gets and Sets the Last Backup Status
        /// </summary>
        public string LastBackupStatus
        {
            get
            {
                return lastBackupStatus;
            }
            set
            {
                lastBackupStatus = value;
            }
        }

        /// <summary>
        /// Gets and Sets the Last Restore Status
        /// </summary>
        public string LastRestoreStatus
        {
            get
            {
                return lastRestoreStatus;
            }
            set
            {
                lastRestoreStatus = value;
            }
        }

        /// <summary>
        /// Gets and Sets the Last Backup size
        /// </summary>
        public string LastBackupSize
        {
            get
            {
                return lastBackupSize;
            }
            set
            {
                lastBackupSize = value;
            }
        }

        /// <summary>
        /// Gets and Sets the Last Restore time
        /// </summary>
        public string LastRestoreTime
        {
            get
            {
                return lastRestoreTime;
            }
            set
            {
                lastRestoreTime = value;
            }
        }

        /// <summary>
        /// Gets and Sets the next Scheduled Backup time
        /// </summary>
        public string NextScheduleBackupTime
        {
            get
            {
                return nextScheduleBackupTime;
            }
            set
            {
                nextScheduleBackupTime = value;
            }
        }

        /// <summary>
        /// Gets and Sets the Last Backup time
        /// </summary>
        public string LastBackupTime
        {
            get
            {
                return lastBackupTime;
            }
            set
            {
                lastBackupTime = value;
            }
        }

        /// <summary>
        /// Gets and Sets the Last Scheduled Backup time
        /// </summary>
        public string LastScheduledBackupTime
        {
            get
            {
                return lastScheduleBackupTime;
            }

            set
            {
                lastScheduleBackupTime = value;
            }
        }

        /// <summary>
        /// Gets and Sets the Last Scheduled Backup Status.
        /// </summary>
        public string ScheduledBackupStatus
        {
            get
            {
                return scheduledBackupStatus;
            }

            set
            {
                scheduledBackupStatus = value;
            }
        }
        #endregion

        public WorkStatusLog()
        {
            hpLog = new DrataNia.HpAppLog("MediaSmart Server Online Backup");
            // Passing false means the constructing thread does not own the mutex; opening an
            // existing mutex of the same name shares it rather than creating a new one.
            mutex = new Mutex(false, "WorkStatusLog");
        }
        /// <summary>
        /// Gets the Onlinebackup config file path by reading the application folder path from the Home Server SDK.
        /// </summary>
        /// <returns></returns>
        public string GetConfigFilePath()
        {
            try
            {
                // Cleared first so that any failure below leaves it empty, which LoadStatusInfo
                // checks in order to skip loading.
                configFile = string.Empty;

                Microsoft.HomeServer.SDK.Interop.v1.WHSInfoClass whsInfo = new Microsoft.HomeServer.SDK.Interop.v1.WHSInfoClass();
                // Fixed GUID passed to GetApplicationFolder; the returned folder's path is the
                // base for the status file.
                System.Guid appGuid = new System.Guid("6f8b59fa-07a0-46d2-b10c-034ea1b39ab0");
                Microsoft.HomeServer.SDK.Interop.v1.IApplicationFolder appFolder = whsInfo.GetApplicationFolder(appGuid);
                string appFolderPath = appFolder.Path;

                // Ensures the subfolder exists before a file path inside it is used for loading or
                // saving.
                CreateHPOnlineBackupFolder(appFolderPath + "\\HPOnlineBackup");

                configFile = appFolderPath + "\\HPOnlineBackup\\HPOnlieBackupLastWorkStatus.config";
            }
            catch (System.Exception ex)
            {
                // Any failure in the SDK calls or the folder creation is logged and reported to
                // the caller as an empty path instead of an exception.
                hpLog.Error(HPOnlineBackupManager.Properties.Resources.configFilePathErrorMsg, ex);
                return string.Empty;
            }

            return configFile;
        }
        /// <summary>
        /// Create HPOnlinebackup Folder if there is no HPOnlinebackup Folder
        /// </summary>
        /// <param name="folderPath"></param>
        private void CreateHPOnlineBackupFolder(string folderPath)
        {
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }
        }
        /// <summary>
        /// If Docconfig file is not found then it creates new doc config with empty status
        /// </summary>
        /// <returns></returns>
        private bool CreateStatusConfig()
        {
            try
            {
                // Builds the skeleton in a fresh document: a declaration, the statusInfo root and
                // one action element per tracked item, all with empty values. It is then saved to
                // configFile, which must already be set.
                docStatusConfig = new XmlDocument();

                // The name argument is ignored for a declaration, which is written as version 1.0 with no encoding.
                XmlNode docNode = docStatusConfig.CreateNode(XmlNodeType.XmlDeclaration, System.Text.Encoding.UTF8.ToString(), "");
                docStatusConfig.AppendChild(docNode);

                XmlElement rootNode = docStatusConfig.CreateElement("statusInfo");
                docStatusConfig.AppendChild(rootNode);

                XmlElement actionNode = this.CreateNodes(docStatusConfig, "lastBackupTime");
                if (actionNode != null)
                    rootNode.AppendChild(actionNode);

                actionNode = this.CreateNodes(docStatusConfig, "lastRestoreTime");
                if (actionNode != null)
                    rootNode.AppendChild(actionNode);

                // The key is spelled nextSheduleBackupTime here and in both XPath queries;
                // changing one spelling without the others leaves that entry unread and unsaved.
                actionNode = this.CreateNodes(docStatusConfig, "nextSheduleBackupTime");
                if (actionNode != null)
                    rootNode.AppendChild(actionNode);

                actionNode = this.CreateNodes(docStatusConfig, "lastScheduleBackupTime");
                if (actionNode != null)
                    rootNode.AppendChild(actionNode);

                docStatusConfig.Save(configFile);

                return true;
            }
            catch (System.Exception ex)
            {
                // Rethrows to the LoadStatusInfo caller, whose finally block still releases the
                // mutex.
                throw ex;
            }
        }
        /// <summary>
        /// Create Status Config file Structure
        /// </summary>
        /// <param name="docConfig"></param>
        /// <returns></returns>
        private XmlElement CreateNodes(XmlDocument docConfig, string KeyName)
        {
            try
            {
                // Attributes are appended in a fixed order: name, value, status and, only for
                // lastBackupTime, size. GetStatusInfo and SaveStatusInfo address them by positions
                // 0 to 3, so this order is the file format.
                XmlElement actionElement = docConfig.CreateElement("action");
                XmlAttribute nameAttrib = docConfig.CreateAttribute("name");
                nameAttrib.Value = KeyName;
                actionElement.Attributes.Append(nameAttrib);

                XmlAttribute valueAttrib = docConfig.CreateAttribute("value");
                valueAttrib.Value = string.Empty;
                actionElement.Attributes.Append(valueAttrib);

                XmlAttribute statusAttrib = docConfig.CreateAttribute("status");
                statusAttrib.Value = string.Empty;
                actionElement.Attributes.Append(statusAttrib);

                // The match ignores case, so any casing of lastBackupTime gets the size attribute;
                // the four keys passed by CreateStatusConfig yield one element with four
                // attributes and three with three.
                if (KeyName.Equals("lastBackupTime", StringComparison.CurrentCultureIgnoreCase))
                {
                    XmlAttribute sizeAttrib = docConfig.CreateAttribute("size");
                    sizeAttrib.Value = string.Empty;
                    actionElement.Attributes.Append(sizeAttrib);
                }
                return actionElement;
            }
            catch
            {
                // Any failure yields null, and CreateStatusConfig then skips that element instead
                // of stopping.
                return null;
            }
        }
        /// <summary>
        /// Loads Status information
        /// </summary>
        public void LoadStatusInfo()
        {
            try
            {
                mutex.WaitOne();
                // Called for its side effect of setting configFile; the return value is not
                // needed.
                this.GetConfigFilePath();

                // A return inside try still runs the finally, so the mutex is released when no
                // path could be found.
                if (string.IsNullOrEmpty(configFile)) return;

                if (!File.Exists(configFile))
                {
                    // A missing file is first written as an empty skeleton, so the Load below has
                    // something to parse.
                    this.CreateStatusConfig();
                }

                // Reloads from disk even right after creation, so the fields always come from the
                // saved file.
                docStatusConfig = new XmlDocument();
                docStatusConfig.Load(configFile);

                GetStatusInfo();
            }
            finally
            {
                mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Same as the parameterless overload but with a caller-supplied path, and without the
        /// empty-path check or folder creation.
        /// </summary>
        public void LoadStatusInfo(string confFile)
        {
            try
            {
                mutex.WaitOne();
                configFile = confFile;
                if (!File.Exists(configFile))
                {
                    this.CreateStatusConfig();
                }

                docStatusConfig = new XmlDocument();
                docStatusConfig.Load(configFile);

                GetStatusInfo();
            }
            finally
            {
                mutex.ReleaseMutex();
            }
        }
        /// <summary>
        /// Reads the Xml configfile and load Status information
        /// </summary>
        private void GetStatusInfo()
        {
            // Values are picked by attribute position, not by name: index 1 is value, 2 is status
            // and 3 is size. The Count guards skip an element with too few attributes and leave
            // its fields as they were. For example, a fresh lastBackupTime element has name,
            // value, status and size, so Count is 4 and passes the > 3 test, and all three backup
            // fields are read as empty strings.
            XmlElement rootElement = docStatusConfig.DocumentElement;

            // The XPath returns only the first matching action, so any later action elements with
            // the same name are ignored.
            XmlNode actionNode = rootElement.SelectSingleNode("//statusInfo//action[@name='lastBackupTime']");
            if (actionNode != null && actionNode.Attributes.Count > 3)
            {
                lastBackupTime = actionNode.Attributes[1].Value;
                lastBackupStatus = actionNode.Attributes[2].Value;
                lastBackupSize = actionNode.Attributes[3].Value;
            }

            actionNode = rootElement.SelectSingleNode("//statusInfo//action[@name='lastRestoreTime']");
            if (actionNode != null && actionNode.Attributes.Count > 2)
            {
                lastRestoreTime = actionNode.Attributes[1].Value;
                lastRestoreStatus = actionNode.Attributes[2].Value;
            }

            // Only the value is read for the next scheduled time; its status attribute is not
            // used.
            actionNode = rootElement.SelectSingleNode("//statusInfo//action[@name='nextSheduleBackupTime']");
            if (actionNode != null && actionNode.Attributes.Count > 1)
            {
                nextScheduleBackupTime = actionNode.Attributes[1].Value;
            }

            actionNode = rootElement.SelectSingleNode("//statusInfo//action[@name='lastScheduleBackupTime']");
            if (actionNode != null && actionNode.Attributes.Count > 2)
            {
                lastScheduleBackupTime = actionNode.Attributes[1].Value;
                scheduledBackupStatus = actionNode.Attributes[2].Value;
            }
        }

        /// <summary>
        /// Write the Status values in to .config
        /// </summary>
        public void SaveStatusInfo()
        {
            try
            {
                mutex.WaitOne();
                // Writes each field back to the attribute position it was read from, under the
                // same Count guards, so an element skipped on load is also left untouched here.
                XmlElement rootElement = docStatusConfig.DocumentElement;

                XmlNode actionNode = rootElement.SelectSingleNode("//statusInfo//action[@name='lastBackupTime']");
                if (actionNode != null && actionNode.Attributes.Count > 3)
                {
                    actionNode.Attributes[1].Value = lastBackupTime;
                    actionNode.Attributes[2].Value = lastBackupStatus;
                    actionNode.Attributes[3].Value = lastBackupSize;
                }

                actionNode = rootElement.SelectSingleNode("//statusInfo//action[@name='lastRestoreTime']");
                if (actionNode != null && actionNode.Attributes.Count > 2)
                {
                    actionNode.Attributes[1].Value = lastRestoreTime;
                    actionNode.Attributes[2].Value = lastRestoreStatus;
                }

                actionNode = rootElement.SelectSingleNode("//statusInfo//action[@name='nextSheduleBackupTime']");
                if (actionNode != null && actionNode.Attributes.Count > 1)
                {
                    actionNode.Attributes[1].Value = nextScheduleBackupTime;
                }

                actionNode = rootElement.SelectSingleNode("//statusInfo//action[@name='lastScheduleBackupTime']");
                if (actionNode != null && actionNode.Attributes.Count > 2)
                {
                    actionNode.Attributes[1].Value = lastScheduleBackupTime;
                    actionNode.Attributes[2].Value = scheduledBackupStatus;
                }

                // The whole in-memory document is written, so the file ends up as what this
                // instance loaded, with the current field values in place.
                docStatusConfig.Save(configFile);
            }
            finally
            {
                mutex.ReleaseMutex();
            }
        }
    }
}
