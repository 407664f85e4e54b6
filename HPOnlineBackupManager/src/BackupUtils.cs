/*
 * Shared helpers for the backup manager. They map local paths under the server root to storage
 * keys and back, total share sizes in kilobytes, resolve or create the storage bucket, and tally
 * its objects per folder into an OnlineStorageList. They also format sizes and dates, protect and
 * unprotect the stored secret key, and register the IPC remoting channel. GenerateKey and
 * GetFileName mirror each other around Ddrive, and GetAmazonStorageInfo depends on that key layout
 * when it groups objects by folder. GetAmazonStorageInfo goes through GetBucketName, so reading
 * the storage summary can also create the bucket. The StatusInfo extension methods change the
 * status object in place.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;
using System.Security.Cryptography;
using System.Threading;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;

using System.Runtime.InteropServices;
using AmazonS3Lib;
using Microsoft.HomeServer.SDK.Interop.v1;
using System.Globalization;
using System.Security.Principal;

namespace HPOnlineBackupManager
{
    public static class BackupUtils
    {
        #region Public Variables
        /// <summary>
        /// Replaces the server root at the start of storage keys, and names the working subfolder
        /// under the application folder.
        /// </summary>
        public const string HpOnlineBackup = "HPOnlineBackup";
        /// <summary>
        /// Server root taken from HOMESERVER_ROOT, or D: when it is unset. Trailing slashes are
        /// trimmed, so D:\ becomes D: and the paths joined to it don't get a doubled separator.
        /// </summary>
        public static readonly string Ddrive = (Environment.GetEnvironmentVariable("HOMESERVER_ROOT") ?? "D:").TrimEnd('/', '\\');
        /// <summary>
        /// Prefix of the generated default bucket name; see GetBucketName.
        /// </summary>
        private const string hpmssHyphen = "hpmss-";
        private const string hyphen = "-";
        private const string hexaFormat = "x2";
        public const string SlashSymbol = "/";
        public const string BackSlash = "\\";
        /// <summary>
        /// Used only to derive the 3DES key that DecryptSecretKey falls back to when DPAPI can't
        /// read a stored key.
        /// </summary>
        private const string encryptionPassword = "hpMss";
        public const string LogSource = "MediaSmart Server Online Backup";
        public const string NewLine = "\n";
        public const string SchBackupTask = "IXVEVO Backup Scheduler";
        public const string SchBackupApp = "HPBackupSchedulingManager.exe";
        public const string ConfigExt = ".config";
        /// <summary>
        /// The one bucket name that GetBucketName expands into a per-account name; any other name
        /// is used as given.
        /// </summary>
        public const string DefaultBucket = "default";
        #endregion

        #region Remoting Variables
        public const string HPOnlineBackupUri = "HPOnlineBackup.rem";
        /// <summary>
        /// IPC URL of the service object: the channel port name followed by HPOnlineBackupUri.
        /// </summary>
        public const string ServerProxy = "ipc://HPOnlineBackupService/HPOnlineBackup.rem";
        public const string hpOnlineBackupServiceName = "HPOnlineBackup";
        #endregion

        /// <summary>
        /// Identifies the application folder through the home server SDK. OnlineSummaryInfo holds
        /// the same value, so RemoveConfigFiles deletes the folder that the summary file lives in.
        /// </summary>
        private const string applicationFolderGuid = "6f8b59fa-07a0-46d2-b10c-034ea1b39ab0";

        #region GetAmbiguousSID
        private enum SID_NAME_USE
        {
            SidTypeUser = 1,
            SidTypeGroup,
            SidTypeDomain,
            SidTypeAlias,
            SidTypeWellKnownGroup,
            SidTypeDeletedAccount,
            SidTypeInvalid,
            SidTypeUnknown,
            SidTypeComputer
        }

        /// <summary>
        /// Locate a local SID's name.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        static extern bool LookupAccountSid
        (
            string lpSystemName,
            [MarshalAs(UnmanagedType.LPArray)] byte[] Sid,
            StringBuilder lpName,
            ref uint cchName,
            StringBuilder ReferencedDomainName,
            ref uint cchReferencedDomainName,
            out SID_NAME_USE peUse
        );

        private const int NO_ERROR = 0;
        /// <summary>
        /// Win32 error code for a name buffer that is too small;
        /// GetTranslationForUserEveryoneFromSID retries the lookup once when it sees it.
        /// </summary>
        private const int ERROR_INSUFFICIENT_BUFFER = 122;

        #endregion  
        #region WorkStatus info

        /// <summary>
        /// Copies the last-backup, last-restore and schedule fields from the log into the status
        /// object in place; the current-work fields are left alone.
        /// </summary>
        public static void UpdateLastWorkStatus(this StatusInfo statusInfo, WorkStatusLog lastWorkStatus)
        {
            statusInfo.lastBackupTime = lastWorkStatus.LastBackupTime;
            statusInfo.lastRestoreTime = lastWorkStatus.LastRestoreTime;
            statusInfo.lastBackupSize = lastWorkStatus.LastBackupSize;
            statusInfo.lastBackupStatus = lastWorkStatus.LastBackupStatus;
            statusInfo.nextScheduledBackupTime = lastWorkStatus.NextScheduleBackupTime;
            statusInfo.lastScheduledBackupTime = lastWorkStatus.LastScheduledBackupTime;
            statusInfo.scheduledBackupStatus = lastWorkStatus.ScheduledBackupStatus;
            statusInfo.lastRestoreStatus = lastWorkStatus.LastRestoreStatus;
        }

        /// <summary>
        /// Overwrites the current-work fields of the status object in place.
        /// </summary>
        public static void UpdateCurrentStatus(this StatusInfo statusInfo,
            string processMessage,
            string statusMessage,
            WorkType workType,
            WorkStatus workStatus,
            int percentage,
            long estimatedtimeofcompletion,
            string filesTransferStatus
            )
        {
            statusInfo.statusMessage = statusMessage;
            // A negative percentage keeps the previous value, so passing -1 updates the messages
            // without moving the progress figure.
            if (percentage >= 0)
            {
                statusInfo.percentageComplete = percentage;
            }
            statusInfo.workStatus = workStatus;
            statusInfo.workType = workType;
            statusInfo.progressMessage = processMessage;
            statusInfo.estimatedTimeofCompletion = estimatedtimeofcompletion;
            statusInfo.filesTransferStatus = filesTransferStatus;
        }
        #endregion

        /// <summary>
        /// Uses the full date, short time pattern "f" in the UI culture, not in the thread's
        /// formatting culture.
        /// </summary>
        public static string GetFormatedDate(DateTime dateTime)
        {
            CultureInfo culInfo = CultureInfo.CurrentUICulture;
            return dateTime.ToString("f", culInfo);
        }

        /// <summary>
        /// With Ddrive as D:, the path D:\Music\a.mp3 first becomes D:/Music/a.mp3 and then
        /// HPOnlineBackup/Music/a.mp3. Replace acts on every occurrence of Ddrive in the path, not
        /// only the leading one.
        /// </summary>
        public static string GenerateKey(string fileName)
        {
            // This will convert \ to / 
            // Replace D: with HPOnlineBackup
            string key = fileName.Replace(BackSlash, SlashSymbol);
            key = key.Replace(Ddrive, HpOnlineBackup);
            return key;
        }

        /// <summary>
        /// Undoes GenerateKey only at the start of the key and keeps the forward slashes, so
        /// HPOnlineBackup/Music/a.mp3 becomes D:/Music/a.mp3. A key without the prefix is returned
        /// unchanged.
        /// </summary>
        public static string GetFileName(string key)
        {
            string fileName = key;
            if (key.StartsWith(HpOnlineBackup))
            {
                int len = HpOnlineBackup.Length;
                fileName = Ddrive + key.Substring(len, key.Length - len);
            }
            return fileName;
        }

        /// <summary>
        /// Sums GetDirSize over the share paths in KB and adds up the entry counts. A share that
        /// throws is skipped and adds nothing to either total.
        /// </summary>
        public static long GetBackupSize(string[] sharePaths, out long filesCount)
        {
            long backupSize = 0L;
            filesCount = 0L;
            foreach (string sharePath in sharePaths)
            {
                try
                {
                    long count = 0;
                    backupSize += GetDirSize(new DirectoryInfo(sharePath),out count);
                    filesCount += count;
                }
                catch { }
            }
            return backupSize;
        }

        /// <summary>
        /// Recursive walk that returns the total size in KB and, through dirFilesCount, the number
        /// of files plus subdirectories found at every depth.
        /// </summary>
        public static long GetDirSize(DirectoryInfo dir,out long dirFilesCount)
        {
            long backupSize = 0L;
            dirFilesCount = 0L;
            try
            {
                dirFilesCount = dir.GetFiles().Length;
                foreach (FileInfo file in dir.GetFiles())
                {
                    // Each file is rounded to KB on its own with Math.Round, which rounds half to
                    // even: 1536 bytes gives 2, 512 bytes gives 0 and 513 bytes gives 1. Many
                    // small files can therefore total less than their bytes suggest.
                    backupSize += Convert.ToInt64(Math.Round(file.Length / 1024.0)); // in KB
                }
                long count;
                foreach (DirectoryInfo subDir in dir.GetDirectories())
                {
                    // The subdirectory itself counts as one entry before its own contents are
                    // added.
                    ++dirFilesCount;
                    count = 0;
                    backupSize += GetDirSize(subDir,out count);
                    dirFilesCount += count;
                }
            }
            catch (DirectoryNotFoundException)
            {
                // Ignore error
            }
            catch (UnauthorizedAccessException)
            {
                // A folder that can't be read adds nothing; the rest of the share still counts
            }
            // If an exception stops the walk part way, the sizes and counts gathered up to that
            // point are still returned.
            return backupSize;
        }

        /// <summary>
        /// The name default becomes hpmss-, then the 32-character MD5 hex of the access key, a
        /// hyphen and default, so each access key gets its own default bucket. A missing bucket is
        /// an error for a restore; otherwise it is created.
        /// </summary>
        public static string GetBucketName(string accessKey, string secretKey, string bName,bool forRestore)
        {
            string bucketName = string.Empty;
            try
            {
                // Ordinal, case-sensitive match, so Default with a capital letter is used as a
                // literal bucket name.
                if (bName.Equals(DefaultBucket))
                {
                    string mdHash = getMD5Hash(accessKey);
                    bucketName = hpmssHyphen + mdHash + hyphen + bName;
                }
                else
                {
                    bucketName = bName;
                }
                AmazonS3 amazonS3 = new AmazonS3(accessKey, secretKey);
                if (!amazonS3.CheckBucket(bucketName))
                {
                    if (forRestore)
                    {
                        // A restore never creates a bucket; it fails with the resource message
                        // instead.
                        throw new Exception(Properties.Resources.bucketNotExist);
                    }
                    amazonS3.CreateBucket(bucketName);
                    // Joining the current thread only returns at the timeout, so the caller is
                    // blocked for 30 seconds after a bucket is created.
                    Thread.CurrentThread.Join(30 * 1000);
                }
                return bucketName;
            }
            catch (AmazonException)
            {
                throw;
            }
            catch (NetworkException)
            {
                throw;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Hex of the MD5 digest of the string's UTF-8 bytes. The x2 format gives two lowercase
        /// digits per byte, so the 16 bytes become 32 characters.
        /// </summary>
        private static string getMD5Hash(string strData)
        {
            StringBuilder hash = new StringBuilder();
            MD5 md5 = MD5.Create();
            Encoding enc = new UTF8Encoding();

            Byte[] result = md5.ComputeHash(enc.GetBytes(strData));
            for (int i = 0; i < result.Length; ++i)
                hash.Append(result[i].ToString(hexaFormat));
            return hash.ToString();
        }

        /// <summary>
        /// Resolves the bucket through GetBucketName with forRestore false, which means a missing
        /// bucket is created here. Each key is split on slashes, and
        /// HPOnlineBackup/shares/Music/a.mp3 is totalled under its third segment, Music. When the
        /// third segment matches the users resource text, ignoring case, the fourth segment is used
        /// instead. Keys with fewer than three segments are skipped.
        /// </summary>
        public static OnlineStorageList GetAmazonStorageInfo(string accessKey, string secretKey, string bucketName)
        {
            OnlineStorageList onlineStorageList = new OnlineStorageList();
            try
            {
                string key = string.Empty;
                long fileSize = 0;
                AmazonS3 amazonS3 = new AmazonS3(accessKey, secretKey);
                bucketName = GetBucketName(accessKey, secretKey, bucketName, false);
                // Get all keys & size & update the OnlineStorageList
                BucketGetResponse[] bucketGetResponse = amazonS3.GetKeys(bucketName, null, null, 0, null);
                List<S3ObjectInfo> keyList;
                string[] keyComponents;

                foreach (BucketGetResponse bgResp in bucketGetResponse)
                {
                    // Null entries in the response array are skipped.
                    if (null != bgResp)
                    {
                        keyList = bgResp.KeyList;
                        foreach (S3ObjectInfo keyObj in keyList)
                        {
                            key = keyObj.Key;
                            // Rounded to KB per object in the same way GetDirSize rounds local
                            // files.
                            fileSize = Convert.ToInt64(Math.Round(keyObj.Size / 1024.0));
                            try
                            {
                                // update the Folder with size
                                keyComponents = key.Split(SlashSymbol.ToCharArray());
                                if (keyComponents.Length > 3 && keyComponents[2].Equals(Properties.Resources.users,StringComparison.CurrentCultureIgnoreCase))
                                {
                                    onlineStorageList.AddtoList(keyComponents[3], fileSize);
                                }
                                else if (keyComponents.Length > 2)
                                {
                                    onlineStorageList.AddtoList(keyComponents[2], fileSize);
                                }
                            }
                            catch { } //Ignoring a key which with invalid format

                        }
                    }
                }
            }

            catch
            {
                throw;
            }
            return onlineStorageList;
        }

        /// <summary>
        /// Takes a size in KB, converts it to bytes and shows it in GB or MB with two decimals in
        /// the current culture, or else as the KB figure. For example, 1536 gives 1.5 with the
        /// megabyte suffix, 2097152 gives 2 with the gigabyte suffix, and 500 gives 500 with the
        /// kilobyte suffix. Any failure gives an empty string.
        /// </summary>
        public static string GetFormatedSize(long size)
        {
            double sizeInBytes;
            double giga;
            double mega;
            string strSize;
            try
            {
                sizeInBytes = (size * 1024.0);
                giga = Math.Pow(1024, 3);
                mega = Math.Pow(1024, 2);

                if (sizeInBytes >= giga)
                {
                    strSize = Math.Round(sizeInBytes / giga, 2).ToString() + Properties.Resources.gigaBytes;
                }
                else if (sizeInBytes >= mega)
                {
                    strSize = Math.Round(sizeInBytes / mega, 2).ToString() + Properties.Resources.megaBytes;
                }
                else
                {
                    strSize = size.ToString() + Properties.Resources.kiloBytes;
                }
            }
            catch
            {
                strSize = string.Empty;
            }
            return strSize;
        }

        /// <summary>
        /// Protects the UTF-16 bytes of the key with DPAPI at machine scope and returns them as
        /// Base64. Null or empty input is returned as is, and any failure returns the plain key
        /// unchanged.
        /// </summary>
        public static string EncryptSecretKey(string secretKey)
        {
            if (string.IsNullOrEmpty(secretKey))
            {
                return secretKey;
            }
            try
            {
                // Protected with this machine's key store, which the service and the console share
                Byte[] secretKeyBytes = ASCIIEncoding.Unicode.GetBytes(secretKey);
                string encryptedSecretKey = Convert.ToBase64String(
                    ProtectedData.Protect(secretKeyBytes, null, DataProtectionScope.LocalMachine));

                return encryptedSecretKey;
            }
            catch
            {
                return secretKey;
            }
        }

        /// <summary>
        /// Undoes EncryptSecretKey. If DPAPI rejects the data, it falls back to 3DES in ECB mode
        /// keyed with the MD5 digest of encryptionPassword. If that fails too, the input is
        /// returned unchanged.
        /// </summary>
        public static string DecryptSecretKey(string encryptedKey)
        {
            if (string.IsNullOrEmpty(encryptedKey))
            {
                return encryptedKey;
            }
            try
            {
                try
                {
                    // Text that isn't Base64 throws FormatException here, which the inner catch
                    // doesn't take. It goes to the outer catch and comes back unchanged.
                    return ASCIIEncoding.Unicode.GetString(ProtectedData.Unprotect(
                        Convert.FromBase64String(encryptedKey), null, DataProtectionScope.LocalMachine));
                }
                catch (CryptographicException)
                {
                    // A key saved with the former cipher is still read; the next save protects it
                }
                MD5CryptoServiceProvider MD5Provider = new MD5CryptoServiceProvider();
                byte[] byMD5Hash = MD5Provider.ComputeHash(ASCIIEncoding.Unicode.GetBytes(encryptionPassword));

                TripleDESCryptoServiceProvider TDESProvider = new TripleDESCryptoServiceProvider();
                // The 16-byte MD5 digest is used directly as a two-key 3DES key; padding stays at
                // the provider default.
                TDESProvider.Key = byMD5Hash;
                TDESProvider.Mode = CipherMode.ECB;

                Byte[] encryptedBytes = Convert.FromBase64String(encryptedKey);
                string decryptedSecretKey = ASCIIEncoding.Unicode.GetString(
                   TDESProvider.CreateDecryptor().TransformFinalBlock(encryptedBytes, 0, encryptedBytes.Length));

                return decryptedSecretKey;
            }
            catch
            {
                return encryptedKey;
            }
        }

        /// <summary>
        /// Recursively deletes the HpOnlineBackup folder under the application folder, including
        /// the summary file that OnlineSummaryInfo writes there. The path is logged first, and any
        /// error is logged and then rethrown.
        /// </summary>
        public static void RemoveConfigFiles()
        {
            DrataNia.HpAppLog hpLog = new DrataNia.HpAppLog(LogSource);
            try
            {
                WHSInfoClass whsInfo = new WHSInfoClass();
                Guid appGuid = new Guid(applicationFolderGuid);
                IApplicationFolder appfolder = whsInfo.GetApplicationFolder(appGuid);

                string workingPath = appfolder.Path + "\\" + BackupUtils.HpOnlineBackup;
                hpLog.Info(workingPath);
                if (Directory.Exists(workingPath))
                {
                    Directory.Delete(workingPath, true);
                }
            }
            catch (Exception e)
            {
                hpLog.Info(e.Message);
                throw;
            }
        }
        /// <summary>
        /// Help URL on this machine for the two-letter language of the thread's formatting culture,
        /// such as en. GetFormatedDate uses the UI culture instead.
        /// </summary>
        public static string HelpBaseUrl
        {
            get
            {
                return String.Format("http://{0}/OnlineBackupHelp/{1}/online_backup/", System.Environment.MachineName, Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName);
            }
        }


        #region Remoting

        /// <summary>
        /// Registers an IPC channel built from the first channel element in the client config file,
        /// which must carry a portName attribute. exclusiveAddressUse is copied when present. An
        /// authorizedGroup of Everyone is passed on only for non-scheduled callers, as the local
        /// name of the World SID. Any other authorizedGroup value, and every value for scheduled
        /// backups, is left out.
        /// </summary>
        public static void initRemoting(string clientConfig,bool isScheduleBackup)
        {
            DrataNia.HpAppLog hpLog = new DrataNia.HpAppLog(LogSource);
            try
            {
                IDictionary serverPropsAndSettings = new Hashtable();
                XmlDocument doc = new XmlDocument();
                doc.Load(clientConfig);
                XmlNode channelNode = doc.SelectSingleNode("//channel");

                serverPropsAndSettings["portName"] = channelNode.Attributes["portName"].Value;
                serverPropsAndSettings["typeFilterLevel"] = "Low";
                if (channelNode.Attributes["exclusiveAddressUse"] != null)
                {
                    serverPropsAndSettings["exclusiveAddressUse"] = channelNode.Attributes["exclusiveAddressUse"].Value;
                }

                if (channelNode.Attributes["authorizedGroup"] != null)
                {
                    if((channelNode.Attributes["authorizedGroup"].Value == "Everyone") && !isScheduleBackup)
                    {
                        // Group names are localized, so the literal name Everyone may not exist on
                        // a non-English system. An empty result is logged but still assigned.
                        string everyone = GetTranslationForUserEveryoneFromSID();
                        if(string.IsNullOrEmpty(everyone))
                            hpLog.Error("Unable to get translation for group \"Everyone\"");
                        serverPropsAndSettings["authorizedGroup"] = everyone;
                    }
                }

                BinaryServerFormatterSinkProvider baseServerProvider = new BinaryServerFormatterSinkProvider();
                // The service calls back with serializable status values only; Low refuses the rest
                baseServerProvider.TypeFilterLevel = TypeFilterLevel.Low;
                BinaryClientFormatterSinkProvider clientProvider = null;
                // Scheduled backups pass a null client provider; other callers get an explicit
                // binary client formatter.
                if (!isScheduleBackup)
                {
                    clientProvider = new BinaryClientFormatterSinkProvider();
                }

                // Creating the IpcServerChannel with properties and providers
                IpcChannel ipcChannel = new IpcChannel(serverPropsAndSettings, clientProvider, baseServerProvider);
                // Register the server channel.
                ChannelServices.RegisterChannel(ipcChannel, (object)ipcChannel is ISecurableChannel);
            }
            catch (System.Exception )
            {
                throw;
            }
        }

        /// <summary>
        /// Looks up the local account name of the World SID. The first call uses StringBuilders at
        /// their default capacity. On ERROR_INSUFFICIENT_BUFFER the builders grow to the sizes the
        /// API reported, and the lookup runs once more. There is no third attempt and no exception;
        /// the builder's text is returned either way.
        /// </summary>
        public static string GetTranslationForUserEveryoneFromSID()
        {
            StringBuilder sAccountName   = new StringBuilder();
            uint dwAcctName = (uint) sAccountName.Capacity;            

            StringBuilder sDomainName = new StringBuilder();
            uint dwDomainName = (uint) sDomainName.Capacity;
            
            DrataNia.HpAppLog hpLog = new DrataNia.HpAppLog(LogSource);
            
            SID_NAME_USE eUse;
            
            // "Everyone" is S-1-1-0, "World" also
            SecurityIdentifier sid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
            byte[] sidBytes = new byte[sid.BinaryLength];
            sid.GetBinaryForm(sidBytes, 0);

            int iRetVal = 0;
            // A null system name makes the lookup run on the local computer.
            if(!LookupAccountSid( null, sidBytes,sAccountName, ref dwAcctName, sDomainName, ref dwDomainName, out eUse))
            {
                iRetVal = Marshal.GetLastWin32Error();
                
                if(iRetVal == ERROR_INSUFFICIENT_BUFFER)
                {
                    sAccountName.EnsureCapacity((int)dwAcctName);
                    sDomainName.EnsureCapacity((int)dwDomainName);

                    iRetVal = 0;
                    if(!LookupAccountSid( null, sidBytes, sAccountName, ref dwAcctName, sDomainName, ref dwDomainName, out eUse)) 
                    {
                        iRetVal = Marshal.GetLastWin32Error();
                    }
                }
            }
            return sAccountName.ToString();
        }
        #endregion
    }
}
