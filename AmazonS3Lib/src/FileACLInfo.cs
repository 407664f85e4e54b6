using System;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Web;
using System.Text;
using System.IO;
using DrataNia;

namespace AmazonS3Lib
{
    /// <summary>
    /// Same text format as DirACLInfo, but access rules carry no inheritance or propagation flags.
    /// Dispose only drops references, so any member called after Dispose throws
    /// NullReferenceException.
    /// </summary>
    public class FileACLInfo : IDisposable, IAclInfo
    {
        #region Constructor & Destructor
        private FileInfo fileInfo;
        private HpAppLog hpLog;

        /// <summary>
        /// Create the FileACLInfo class
        /// </summary>
        /// <param name="fileName">the file name</param>
        public FileACLInfo(string fileName)
        {
            hpLog = new HpAppLog("MediaSmart Server Online Backup");

            fileInfo = new FileInfo(fileName);
        }

        /// <summary>
        /// Delete the object
        /// </summary>
        ~FileACLInfo()
        {
            // With disposing false nothing is released; only the disposed flag is set.
            Dispose(false);
        }
        #endregion

        #region property
        /// <summary>
        /// Gest or sets the file's creation time
        /// </summary>
        public DateTime CreationTime
        {
            get
            {
                return fileInfo.CreationTime;
            }
            set
            {
                fileInfo.CreationTime = value;
            }
        }

        /// <summary>
        /// Gest or sets the file's modified time
        /// </summary>
        public DateTime ModifiedTime
        {
            get
            {
                return fileInfo.LastWriteTime;
            }
            set
            {
                fileInfo.LastWriteTime = value;
            }
        }
        #endregion

        #region public method
        /// <summary>
        /// Change file owner
        /// </summary>
        /// <param name="userName">the owner name</param>
        public void ChangeOwner(string userName)
        {
            // The descriptor is read before the name check, so a missing file throws even when the
            // name is empty.
            FileSecurity fileAcl = GetAccessControl();
            if (fileAcl == null) return;

            if (!string.IsNullOrEmpty(userName))
            {
               NTAccount acc = new NTAccount(userName);
               try
               {
                  fileAcl.SetOwner(acc);
                  fileInfo.SetAccessControl(fileAcl);
               }
               catch (IdentityNotMappedException)
               {
                  // An account name that cannot be resolved is logged and the owner stays as it
                  // was; other failures propagate.
                  hpLog.Error(Properties.Resources.userNotExistsMsg + userName);
               }
               catch
               {
                  throw;
               }
            }
        }

        /// <summary>
        /// Gest owner information
        /// </summary>
        /// <returns>the owner name</returns>
        public string GetOwner()
        {
            string strOwner = null;

            try
            {
                FileSecurity fileAcl = fileInfo.GetAccessControl();
                // An owner SID with no mapped name throws IdentityNotMappedException, which is
                // logged, and null is returned.
                NTAccount owner = (NTAccount)fileAcl.GetOwner(typeof(NTAccount));

                strOwner = ACLUtils.GetUserName(owner.Value);
             }
            catch (Exception ex) when (ex is IdentityNotMappedException || ex is PlatformNotSupportedException)
            {
                hpLog.Error(ex.Message);
            }
            catch
            {
                throw;
            }

            return strOwner;
        }

        /// <summary>
        /// Returns all the acl information
        /// </summary>
        /// <param name="includeInherited">Indicates whether to return inherited</param>
        /// <returns>All acl information string, the seperator is ';'</returns>
        public string GetAcLInfo(bool includeInherited)
        {
            FileSecurity fileAcl = GetAccessControl();
            if (fileAcl == null) return string.Empty;
            // Explicit rules are always included, inherited ones only on request, with identities
            // as account names.
            AuthorizationRuleCollection rulecol = fileAcl.GetAccessRules(true, includeInherited, typeof(NTAccount));

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < rulecol.Count; i++)
            {
                FileSystemAccessRule dar = (FileSystemAccessRule)rulecol[i];
                // Each entry is only name:type:rights, for example "name:Allow:FullControl";
                // inheritance and propagation are not saved.
                sb.Append(ACLUtils.GetUserName(dar.IdentityReference.Value));
                sb.Append(":");
                sb.Append(dar.AccessControlType);
                sb.Append(":");
                sb.Append(dar.FileSystemRights);
                sb.Append(";");
            }

            // With no rules this returns an empty string.
            return sb.ToString().Trim(";".ToCharArray());
        }

        /// <summary>
        /// Gets file attributes
        /// </summary>
        /// <returns>returns the file attributes string</returns>
        public string GetFileAttributes()
        {
            // Flags come out as comma-joined names such as "ReadOnly, Archive", the form
            // SetFileAttributes parses.
            return fileInfo.Attributes.ToString();
        }

        /// <summary>
        /// Set file attributes according to the string value
        /// </summary>
        /// <param name="strAttributes">the attributes string value</param>
        public void SetFileAttributes(string strAttributes)
        {
            if (!string.IsNullOrEmpty(strAttributes))
            {
                try
                {
                    // This parse is case-sensitive; a string that fails to parse or apply leaves
                    // the attributes unchanged.
                    fileInfo.Attributes = (FileAttributes)Enum.Parse(typeof(FileAttributes), strAttributes);
                }
                catch
                {
                    //ignore an attributes string that cannot be applied
                }
            }
        }

        /// <summary>
        /// Sets  acl info
        /// </summary>
        /// <param name="aclInfo">acl string</param>
        public void SetAcL(string aclInfo)
        {
            // Rules are merged into the current descriptor; SetAccessRule replaces rules of the
            // same account and access type, and other accounts keep theirs.
            FileSecurity acl = GetAccessControl();
            if (acl == null) return;

            // Null or empty input writes nothing.
            if (string.IsNullOrEmpty(aclInfo))
            {
                return;
            }

            while (aclInfo.EndsWith(";"))
            {
                aclInfo = aclInfo.Substring(0, aclInfo.LastIndexOf(";"));
            }

            string[] users = aclInfo.Split(";".ToCharArray());

            foreach (string user in users)
            {
                if (string.IsNullOrEmpty(user))
                {
                    continue;
                }

                string[] accInfo = user.Split(":".ToCharArray());

                // Entries with fewer than three fields are skipped; extra fields, such as
                // directory inheritance flags, are ignored.
                if (accInfo.Length < 3)
                {
                    continue;
                }

                string strUserName = accInfo[0];
                string strControlType = accInfo[1];
                string strRights = accInfo[2];

                if (!string.IsNullOrEmpty(strUserName)
                    && !string.IsNullOrEmpty(strControlType)
                    && !string.IsNullOrEmpty(strRights))
                {

                    try
                    {
                         NTAccount account = new NTAccount(strUserName);
                        // Names match case-insensitively. An unknown name throws
                        // ArgumentException, which is rethrown and ends the call with nothing
                        // written.
                        System.Security.AccessControl.AccessControlType enumControlType = (System.Security.AccessControl.AccessControlType)Enum.Parse(typeof(System.Security.AccessControl.AccessControlType), strControlType, true);
                        System.Security.AccessControl.FileSystemRights rights = (System.Security.AccessControl.FileSystemRights)Enum.Parse(typeof(System.Security.AccessControl.FileSystemRights), strRights, true);
                        // This overload creates the rule with no inheritance and no propagation.
                        FileSystemAccessRule fileSystemRule = new FileSystemAccessRule(account, rights, enumControlType);
                        // Changes stay in memory until the single SetAccessControl after the loop.
                        acl.SetAccessRule(fileSystemRule);
                    }
                    catch (IdentityNotMappedException)
                    {
                        hpLog.Error(Properties.Resources.userNotExistsMsg + strUserName);
                    }
                    catch
                    {
                        throw;
                    }
                }
            }

            try
            {
                fileInfo.SetAccessControl(acl);
            }
            catch
            {
                throw;
            }
        }
        #endregion

        /// <summary>
        /// Make the resource free
        /// </summary>
        public void Close()
        {
            Dispose();
        }

        #region IDisposable
        /// <summary>
        /// Make the resources free
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Suppress finalization. 
            GC.SuppressFinalize(this);
        }
        #endregion

        #region protected method
        /// <summary>
        /// Implement the Dispose() method
        /// 
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Only references are dropped, so repeated calls do nothing more.
            if (!this.disposed)
            {
                if (disposing)
                {
                    if (null != hpLog)
                    {
                        hpLog = null;
                    }

                    if (null != fileInfo)
                    {
                        fileInfo = null;
                    }

                }
            }
            disposed = true;
        }
        #endregion

        #region private method
        /// <summary>
        /// Reads the security descriptor. Where the platform has no ACLs this is logged, as for an
        /// account that can't be mapped, and null is returned: owner and rules stay as they are.
        /// </summary>
        private FileSecurity GetAccessControl()
        {
            try
            {
                return fileInfo.GetAccessControl();
            }
            catch (PlatformNotSupportedException ex)
            {
                hpLog.Error(ex.Message);
                return null;
            }
        }
        #endregion

        #region field

        /// <summary>
        /// Indicates this object is disposed
        /// </summary>
        private bool disposed = false;
        #endregion

    }
}
