/*
 * Holds the online backup settings entered through the GUI and persists them as an XML file in a
 * Windows Home Server application folder. LoadSettings resolves the file path (or takes one as an
 * argument), writes an empty skeleton with CreateConfigFile and CreateNodes when the file is
 * missing, loads it, and copies its values into the fields through GetSettings. The properties
 * then read and change those fields, and SaveSettings writes them back into the same loaded
 * document. Loads and saves are serialized through a named mutex, so instances in other processes
 * that use the same name wait on each other. The secret key is stored encrypted on disk and held
 * decrypted in memory.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Xml;
using DrataNia;
using Microsoft.HomeServer.SDK.Interop.v1;

namespace HPOnlineBackupManager
{
    /// <summary>
    /// To hold online backup configuration settings, which user specifies through GUI
    /// </summary>
    [Serializable]
    public class BackupConfigSettings
    {
        #region consts_private_variables

        /// <summary>
        /// Document loaded by the last LoadSettings call; SaveSettings edits and saves this same
        /// instance, so it is null until a load has succeeded.
        /// </summary>
        private XmlDocument docConfig;
        /// <summary>
        /// Full path of the settings file; empty means no path could be resolved, and SaveSettings
        /// then returns without writing.
        /// </summary>
        private string configFile = string.Empty;
        /// <summary>
        /// Held in plain form: GetSettings decrypts it when reading the file, and SaveSettings
        /// encrypts it again before writing.
        /// </summary>
        private string amazonS3SecretKey = string.Empty;
        private string amazonS3AccessKey = string.Empty;
        private string bucketName=string.Empty;
        private string scheduleShares = string.Empty;
        private string scheduleStartTime = string.Empty;
        private string scheduleEndTime = string.Empty;
        private bool enableScheduleBackup = false;
        private bool overwriteFlag = false;
        private DrataNia.HpAppLog hpLog;

        /// <summary>
        /// Named OS mutex: every instance, in this process or another, that opens the same name
        /// shares one lock, which LoadSettings and SaveSettings hold while they touch the file.
        /// </summary>
        private System.Threading.Mutex mutex;

        #endregion

        #region Constructor
        public BackupConfigSettings()
        {
            hpLog = new HpAppLog("MediaSmart Server Online Backup");
            // initiallyOwned is false, so construction takes no lock; each load or save acquires
            // and releases it itself.
            mutex = new System.Threading.Mutex(false, BackupConfigSettingsConstatns.BACKUPCONFIG_SETTINGS);
        }
        #endregion

        #region properties

        public string ScheduleShares
        {
            get { return scheduleShares; }
            set { scheduleShares = value; }
        }

        public string ScheduleStartTime
        {
            get { return scheduleStartTime; }
            set { scheduleStartTime = value; }
        }

        public string ScheduleEndTime
        {
            get { return scheduleEndTime; }
            set { scheduleEndTime = value; }
        }

        public bool EnableScheduleBackup
        {
            get { return enableScheduleBackup; }
            set { enableScheduleBackup = value; }
        }

        public string BucketName
        {
            get { return bucketName; }
            set { bucketName = value; }
        }

        public string AmazonS3AccessKey
        {
            get { return amazonS3AccessKey; }
            set { amazonS3AccessKey = value; }
        }

        public string AmazonS3SecretKey
        {
            get { return amazonS3SecretKey; }
            set { amazonS3SecretKey = value; }
        }

        public bool OverwriteFlag
        {
            get { return overwriteFlag; }
            set { overwriteFlag = value; }
        }
        #endregion

        #region Configuration File Handling

        /// <summary>
        /// Gets HPOnlineBackup folder location and configuration file from the location
        /// </summary>
        /// <returns></returns>
        public string GetConfigFilePath()
        {
            try
            {
                // Cleared first, so a failure below leaves an empty path rather than one from an
                // earlier call.
                configFile = string.Empty;
                WHSInfoClass whsInfoClass = new WHSInfoClass();
                // Fixed GUID identifying the application folder requested from the Home Server
                // API.
                Guid onlineBackupStaticGUID = new Guid("6f8b59fa-07a0-46d2-b10c-034ea1b39ab0");
                IApplicationFolder appFolder = whsInfoClass.GetApplicationFolder(onlineBackupStaticGUID);
                string folderPath = appFolder.Path;
                // The folder constant begins with a backslash, so plain concatenation gives
                // <folder>\HPOnlineBackup, and the file name then adds
                // \HPOnlineBackupConfigSettings.config; the directory is created before the path
                // is returned so that CreateConfigFile or SaveSettings can write there.
                CreateHPOnlineBackupFolder(folderPath + BackupConfigSettingsConstatns.CONFIG_FILE_FOLDERNAME);
                configFile = folderPath + BackupConfigSettingsConstatns.CONFIG_FILE_FOLDERNAME + BackupConfigSettingsConstatns.CONFIG_FILE_NAME;
            }
            catch(Exception ex)
            {
                // Any failure (API call, folder lookup or directory creation) is logged and
                // reported as an empty path, which LoadSettings treats as nothing to load.
                hpLog.Error(Properties.Resources.configFilePathErrorMsg,ex);
                configFile = string.Empty;
            }
            return configFile;
        }

        /// <summary>
        /// Creates HPOnlineBackup folder to store config settings and last work status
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
        /// If configuration file doesn't exits at a specified location, Creates configuration file and
        /// defines configuration file schema
        /// </summary>
        /// <returns></returns>
        private bool CreateConfigFile()
        {
            try
            {
                // Writes the skeleton that GetSettings and SaveSettings later query: a
                // configuration root with appSettings holding four add elements (access key,
                // secret key, bucket name, overwrite flag) and scheduleSettings holding one
                // schedule element.
                XmlDocument doc = new XmlDocument();
                XmlNode docNode = doc.CreateNode(XmlNodeType.XmlDeclaration, Encoding.UTF8.ToString(), string.Empty);
                doc.AppendChild(docNode); 

                // Create the root element
                XmlElement rootNode = doc.CreateElement(BackupConfigSettingsConstatns.CONFIG_HEAD_NODE_NAME);
                doc.AppendChild(rootNode); 
                XmlElement appSettingsNode = doc.CreateElement(BackupConfigSettingsConstatns.CONFIG_APPSETTINGS_NODE_NAME);
                rootNode.AppendChild(appSettingsNode);

                // A null from CreateNodes leaves that entry out; its XPath then finds nothing, and
                // the matching field is neither read nor saved.
                XmlElement newNode = CreateNodes(doc, BackupConfigSettingsConstatns.CONFIG_ACCESSKEY_NODE_NAME);
                if (newNode != null)
                {
                    appSettingsNode.AppendChild(newNode);
                }

                newNode = CreateNodes(doc, BackupConfigSettingsConstatns.CONFIG_SECRETKEY_NODE_NAME);
                if (newNode != null)
                {
                    appSettingsNode.AppendChild(newNode);
                }

                newNode = CreateNodes(doc, BackupConfigSettingsConstatns.CONFIG_BUCKETNAME_NAME);
                if (newNode != null)
                {
                    appSettingsNode.AppendChild(newNode);
                }

                newNode = CreateNodes(doc, BackupConfigSettingsConstatns.CONFIG_OVERWRITE_NODE_NAME);
                if (newNode != null)
                {
                    appSettingsNode.AppendChild(newNode);
                }

                XmlElement scheduleSettingsNode = doc.CreateElement(BackupConfigSettingsConstatns.CONFIG_SCHEDULESETTINGS_NODE_NAME);
                rootNode.AppendChild(scheduleSettingsNode);

                XmlElement scheduleNode = doc.CreateElement(BackupConfigSettingsConstatns.CONFIG_SCHEDULE_NODE_NAME);

                // Attribute order matters: GetSettings and SaveSettings address these by position,
                // with shares at 0, startTime at 1, endTime at 2 and enableScheduleBackup at 3.
                XmlAttribute shareAttribute = doc.CreateAttribute(BackupConfigSettingsConstatns.CONFIG_SHARES_ATTRIBUTE_NAME);
                shareAttribute.Value = string.Empty;
                scheduleNode.Attributes.Append(shareAttribute);

                XmlAttribute starttimeAttribute = doc.CreateAttribute(BackupConfigSettingsConstatns.CONFIG_STARTTIME_ATTRIBUTE_NAME);
                starttimeAttribute.Value = string.Empty;
                scheduleNode.Attributes.Append(starttimeAttribute);

                XmlAttribute endtimeAttribute = doc.CreateAttribute(BackupConfigSettingsConstatns.CONFIG_ENDTIME_ATTRIBUTE_NAME);
                endtimeAttribute.Value = string.Empty;
                scheduleNode.Attributes.Append(endtimeAttribute);

                // Left without a value; GetSettings reads an empty value as false.
                XmlAttribute enableBackupAttribute = doc.CreateAttribute(BackupConfigSettingsConstatns.CONFIG_ENABLE_BACKUP);
                scheduleNode.Attributes.Append(enableBackupAttribute);
                scheduleSettingsNode.AppendChild(scheduleNode);

                // Saves to configFile, so the path must already be set; any exception propagates
                // to the caller of LoadSettings.
                doc.Save(configFile);
                return true;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Creates input parameter Node
        /// </summary>
        /// <param name="docConfig"></param>
        /// <param name="KeyName"></param>
        /// <returns></returns>
        private XmlElement CreateNodes(XmlDocument docConfig, string KeyName)
        {
            try
            {
                // Builds an add element with a key attribute set to KeyName and an empty value
                // attribute; key is appended before value, which is why readers take the value
                // from Attributes[1].
                XmlElement addElement = docConfig.CreateElement(BackupConfigSettingsConstatns.CONFIG_ADD_ATTRIBUTE_NAME);
                XmlAttribute keyAttribute = docConfig.CreateAttribute(BackupConfigSettingsConstatns.CONFIG_KEY_ATTRIBUTE_NAME);
                keyAttribute.Value = KeyName;
                addElement.Attributes.Append(keyAttribute);
                XmlAttribute valueAttribute = docConfig.CreateAttribute(BackupConfigSettingsConstatns.CONFIG_VALUE_ATTRIBUTE_NAME);
                valueAttribute.Value = string.Empty;
                addElement.Attributes.Append(valueAttribute);

                return addElement;
            }
            catch
            {
                // Failure is returned as null instead of thrown; CreateConfigFile checks for it
                // before appending.
                return null;
            }
        }

        /// <summary>
        /// Loads all config settings from application configuration file into this object
        /// </summary>
        public void LoadSettings()
        {
            try
            {
                // Blocks until no other holder of the named mutex is loading or saving; the
                // finally releases it on every path, including the early return below.
                mutex.WaitOne();
                GetConfigFilePath();// To get configuration file path
                // No path: the fields keep their current values and docConfig is left as it was.
                if (string.IsNullOrEmpty(configFile))
                {
                    return;
                }
                if (!File.Exists(configFile))
                {
                    CreateConfigFile();
                }
                docConfig = new XmlDocument();
                // With no resolver, Load does not fetch external DTDs or entities the file refers
                // to.
                docConfig.XmlResolver = null;
                docConfig.Load(configFile);
                GetSettings();
            }
            finally
            {
                mutex.ReleaseMutex();
            }
        }
        
        /// <summary>
        /// Same steps as LoadSettings() but with the given path instead of the Home Server folder;
        /// the path is stored in configFile, so a later SaveSettings writes back to it.
        /// </summary>
        public void LoadSettings(string confFile)
        {
            try
            {
                mutex.WaitOne();
                configFile = confFile;
                if (!File.Exists(configFile))
                {
                    CreateConfigFile();
                }
                docConfig = new XmlDocument();
                docConfig.XmlResolver = null;
                docConfig.Load(configFile);
                GetSettings();
            }
            finally
            {
                mutex.ReleaseMutex();
            }
        }

        private void GetSettings()
        {
            // Each lookup checks that the node exists and has enough attributes before indexing by
            // position; if not, the field keeps its current value, except the two flags, which are
            // handled below.
            XmlElement rootElement = docConfig.DocumentElement;

            XmlNode node = rootElement.SelectSingleNode(BackupConfigSettingsConstatns.CONFIG_ACCESSKEY_PATH);
            if (node != null && node.Attributes.Count > 1)
            {
                amazonS3AccessKey = node.Attributes[1].Value;// Access key
            }
            node = rootElement.SelectSingleNode(BackupConfigSettingsConstatns.CONFIG_SECRETKEY_PATH);
            if (node != null && node.Attributes.Count > 1)
            {
                // The stored value is the encrypted form that SaveSettings writes.
                amazonS3SecretKey = BackupUtils.DecryptSecretKey(node.Attributes[1].Value);
            }
            node = rootElement.SelectSingleNode(BackupConfigSettingsConstatns.CONFIG_BUCKETNAME_PATH);
            if (node != null && node.Attributes.Count > 1)
            {
                bucketName = node.Attributes[1].Value;
            }
            node = rootElement.SelectSingleNode(BackupConfigSettingsConstatns.CONFIG_OVERWRITE_PATH);
            // A missing or empty overwrite entry resets the flag to false; any other value goes
            // through Convert.ToBoolean, which accepts True or False in any letter case and throws
            // FormatException for anything else, such as yes.
            if (node != null && node.Attributes.Count > 1 && !string.IsNullOrEmpty(node.Attributes[1].Value))
            {
                overwriteFlag = Convert.ToBoolean(node.Attributes[1].Value);
            }
            else
            {
                overwriteFlag = false;
            }
            node = rootElement.SelectSingleNode(BackupConfigSettingsConstatns.CONFIG_SCHEDULE_PATH);
            // Needs all four attributes; with three or fewer, the schedule strings and the enable
            // flag keep their previous values.
            if (node != null && node.Attributes.Count > 3)
            {
                scheduleShares = node.Attributes[0].Value;
                scheduleStartTime = node.Attributes[1].Value;
                scheduleEndTime = node.Attributes[2].Value;
                if (!string.IsNullOrEmpty(node.Attributes[3].Value))
                {
                    enableScheduleBackup = Convert.ToBoolean(node.Attributes[3].Value);
                }
                else
                {
                    enableScheduleBackup = false;
                }
            }
        }

        /// <summary>
        /// Writes the current field values into the document from the last load and saves it to
        /// configFile; it must follow a LoadSettings that loaded a document, since docConfig is not
        /// created here.
        /// </summary>
        public void SaveSettings()
        {
            try
            {
                mutex.WaitOne();
                if (string.IsNullOrEmpty(configFile))
                {
                    return;
                }

                XmlElement rootElement = docConfig.DocumentElement;

                XmlNode node = rootElement.SelectSingleNode(BackupConfigSettingsConstatns.CONFIG_ACCESSKEY_PATH);
                if (node != null && node.Attributes.Count > 1)
                {
                    node.Attributes[1].Value = amazonS3AccessKey;
                }

                node = rootElement.SelectSingleNode(BackupConfigSettingsConstatns.CONFIG_SECRETKEY_PATH);
                if (node != null && node.Attributes.Count > 1)
                {
                    // Only the secret key is transformed; the other values are written as they
                    // are.
                    node.Attributes[1].Value = BackupUtils.EncryptSecretKey(amazonS3SecretKey);
                }

                node = rootElement.SelectSingleNode(BackupConfigSettingsConstatns.CONFIG_BUCKETNAME_PATH);
                if (node != null && node.Attributes.Count > 1)
                {
                    node.Attributes[1].Value = bucketName;
                }
                node = rootElement.SelectSingleNode(BackupConfigSettingsConstatns.CONFIG_OVERWRITE_PATH);
                if (node != null && node.Attributes.Count > 1)
                {
                    // bool.ToString gives True or False, which Convert.ToBoolean in GetSettings
                    // reads back.
                    node.Attributes[1].Value = overwriteFlag.ToString();
                }
                node = rootElement.SelectSingleNode(BackupConfigSettingsConstatns.CONFIG_SCHEDULE_PATH);
                // Nodes that are missing or short of attributes are skipped without error, so
                // their values are not persisted.
                if (node != null && node.Attributes.Count > 3)
                {
                    node.Attributes[0].Value = scheduleShares;
                    node.Attributes[1].Value = scheduleStartTime;
                    node.Attributes[2].Value = scheduleEndTime;
                    node.Attributes[3].Value = enableScheduleBackup.ToString();
                }
                // Saving the whole loaded document keeps any other elements present in the file.
                docConfig.Save(configFile);
            }
            finally
            {
                mutex.ReleaseMutex();
            }
        }
        #endregion
    }
    /// <summary>
    /// To hold constant values of BackupConfigSettings
    /// </summary>
    class BackupConfigSettingsConstatns
    {
        /// <summary>
        /// Both file constants begin with a backslash so they can be appended straight onto a
        /// folder path.
        /// </summary>
        public const string CONFIG_FILE_NAME = @"\HPOnlineBackupConfigSettings.config";
        public const string CONFIG_FILE_FOLDERNAME = @"\HPOnlineBackup";
        public const string CONFIG_HEAD_NODE_NAME = @"configuration";
        public const string CONFIG_APPSETTINGS_NODE_NAME = @"appSettings";
        public const string CONFIG_ACCESSKEY_NODE_NAME = @"amazonS3AccessKey";
        public const string CONFIG_SECRETKEY_NODE_NAME = @"amazonS3SecretKey";
        public const string CONFIG_BUCKETNAME_NAME = @"bucketName";
        public const string CONFIG_DEFAULT_BUCKETNAME = @"default";
        public const string CONFIG_SCHEDULESETTINGS_NODE_NAME = @"scheduleSettings";
        public const string CONFIG_SCHEDULE_NODE_NAME = @"schedule";
        public const string CONFIG_SHARES_ATTRIBUTE_NAME = @"shares";
        public const string CONFIG_STARTTIME_ATTRIBUTE_NAME = @"startTime";
        public const string CONFIG_ENDTIME_ATTRIBUTE_NAME = @"endTime";
        public const string CONFIG_ENABLE_BACKUP = @"enableScheduleBackup";
        public const string CONFIG_ADD_ATTRIBUTE_NAME = @"add";
        public const string CONFIG_KEY_ATTRIBUTE_NAME = @"key";
        public const string CONFIG_VALUE_ATTRIBUTE_NAME = @"value";
        public const string CONFIG_TYPE_ATTRIBUTE_NAME = @"type";
        public const string CONFIG_DEFAULTVALUE_ATTRIBUTE_NAME = @"defaultvalue";
        public const string CONFIG_CUSTOMVALUE_ATTRIBUTE_NAME = @"customvalue";
        public const string CONFIG_DEFAULT_NAME = @"default";
        public const string CONFIG_OVERWRITE_NODE_NAME = @"overwriteFlag";

        /// <summary>
        /// These XPath queries must match the element names and key values that CreateConfigFile
        /// writes; changing a node-name constant without its path leaves that setting unread and
        /// unsaved.
        /// </summary>
        public const string CONFIG_ACCESSKEY_PATH = @"//configuration//appSettings//add[@key='amazonS3AccessKey']";
        public const string CONFIG_SECRETKEY_PATH = @"//configuration//appSettings//add[@key='amazonS3SecretKey']";
        public const string CONFIG_BUCKETNAME_PATH = @"//configuration//appSettings//add[@key='bucketName']";
        public const string CONFIG_OVERWRITE_PATH = @"//configuration//appSettings//add[@key='overwriteFlag']";
        public const string CONFIG_SCHEDULE_PATH = @"//configuration//scheduleSettings//schedule";
        /// <summary>
        /// Name of the shared mutex opened in the BackupConfigSettings constructor.
        /// </summary>
        public const string BACKUPCONFIG_SETTINGS = @"BackupConfigSettings";
    }
}
