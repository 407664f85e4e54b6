/*
 * Reads and writes one directory's timestamps, attributes, owner and access rules, turning the
 * rules into a text form and back. GetAcLInfo writes each rule as
 * "user:type:rights:inheritance:propagation" and joins the entries with ';'. SetAcL parses that
 * same form, puts every usable entry into one security descriptor and writes it to disk once at
 * the end. Owner and rule changes read the descriptor through the private GetAccessControl, which
 * logs and yields null on platforms without ACLs, so those methods then do nothing or return
 * empty. Accounts that cannot be mapped are logged, not thrown, while other exceptions reach the
 * caller.
 */
using System;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Web;
using System.Text;
using System.IO;
using DrataNia;

namespace AmazonS3Lib
{
    public class DirACLInfo : IDisposable, IAclInfo
    {
        #region Constructor & Destructor
        /// <summary>
        /// The directory that every property and method acts on; building it from the path does not
        /// check that the directory exists.
        /// </summary>
        private DirectoryInfo dirInfo;
        private HpAppLog hpLog;

        /// <summary>
        /// Create the DirACLInfo class
        /// </summary>
        /// <param name="path">the directory path</param>
        public DirACLInfo(string path)
        {
            hpLog = new HpAppLog("MediaSmart Server Online Backup");

            dirInfo = new DirectoryInfo(path);
        }

        /// <summary>
        /// Delete the object
        /// </summary>
        ~DirACLInfo()
        {
            // Passes false, so the finalizer only marks the object disposed and leaves the
            // references alone.
            Dispose(false);
        }
        #endregion

        #region property
        /// <summary>
        /// Gest or sets the directory creation time
        /// </summary>
        public DateTime CreationTime
        {
            get
            {
                return dirInfo.CreationTime;
            }
            set
            {
                // The new time is written to the directory at once, not buffered in this object.
                dirInfo.CreationTime = value;
            }
        }

        /// <summary>
        /// Gest or sets the directory modified time
        /// </summary>
        public DateTime ModifiedTime
        {
            get
            {
                return dirInfo.LastWriteTime;
            }
            set
            {
                dirInfo.LastWriteTime = value;
            }
        }
        #endregion

        #region public method
        /// <summary>
        /// Change directory owner
        /// </summary>
        /// <param name="userName">the owner name</param>
        public void ChangeOwner(string userName)
        {
            DirectorySecurity directoryAcl = GetAccessControl();
            // Null means the platform has no ACLs (already logged), so the owner stays unchanged.
            if (directoryAcl == null) return;
            // A null or empty name leaves the owner as it is.
            if (!string.IsNullOrEmpty(userName))
            {
                NTAccount acc = new NTAccount(userName);
                try
                {
                    // The account name is resolved to a security identifier here, so an unknown
                    // name raises IdentityNotMappedException before anything is written.
                    directoryAcl.SetOwner (acc);
                    // Other failures, such as lacking the right to set this owner, reach the
                    // caller.
                    dirInfo.SetAccessControl(directoryAcl);
                }
                catch (IdentityNotMappedException)
                {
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
            // Stays null when the owner cannot be read or mapped, and that null is what the caller
            // gets.
            string strOwner = null;

            try
            {
                // Reads the descriptor directly rather than through GetAccessControl, so
                // PlatformNotSupportedException is caught by the handler below.
                DirectorySecurity directoryAcl = dirInfo.GetAccessControl();
                // Translates the owner's security identifier to an account name, which throws
                // IdentityNotMappedException if no account matches.
                NTAccount owner = (NTAccount)directoryAcl.GetOwner(typeof(NTAccount));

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
        /// Gets all directory acl information
        /// </summary>
        /// <param name="includeInherited">Inherited or not</param>
        /// <returns>All acl information string, the seperator is ';'</returns>
        public string GetAcLInfo(bool includeInherited)
        {
            DirectorySecurity directoryAcl = GetAccessControl();
            if (directoryAcl == null) return string.Empty;
            // Explicit rules are always listed and inherited ones only when asked. An identifier
            // that cannot be mapped to an account throws here, and that exception is not caught.
            AuthorizationRuleCollection rulecol = directoryAcl.GetAccessRules( true,includeInherited,typeof(NTAccount) );

            StringBuilder sb = new StringBuilder();
            // Each rule becomes one entry, for example "Users:Allow:ReadAndExecute,
            // Synchronize:ContainerInherit, ObjectInherit:None;". Combined flags print with
            // commas, never colons, so SetAcL can split the entry on ':'.
            for (int i = 0; i < rulecol.Count; i++)
            {
                 FileSystemAccessRule dar = (FileSystemAccessRule)rulecol[i];
                 sb.Append( ACLUtils.GetUserName (dar.IdentityReference.Value)); 
                 sb.Append (":");
                 sb.Append( dar.AccessControlType );
                 sb.Append (":");
                 sb.Append( dar.FileSystemRights.ToString() );
                 sb.Append(":");
                 sb.Append(dar.InheritanceFlags);
                 sb.Append(":");
                 sb.Append(dar.PropagationFlags);
                 sb.Append (";");
            }

            // Removes the ';' after the last entry, and gives an empty string when there are no
            // rules.
            return sb.ToString().Trim(";".ToCharArray());
         }

        /// <summary>
        /// Gets directory attributes
        /// </summary>
        /// <returns>returns the directory attributes string</returns>
        public string GetFileAttributes()
        {
            // Combined flags print as comma-separated names, such as "ReadOnly, Directory", which
            // SetFileAttributes parses back.
            return dirInfo.Attributes.ToString();
        }

        /// <summary>
        /// Set directory attributes according to the string value
        /// </summary>
        /// <param name="strAttributes">the attributes string value</param>
        public void SetFileAttributes(string strAttributes)
        {
            if (!string.IsNullOrEmpty(strAttributes))
            {
                try
                {
                    // This parse is case-sensitive, unlike the ones in SetAcL. Bad text or a
                    // failed write is swallowed and the attributes stay as they were.
                    dirInfo.Attributes = (FileAttributes)Enum.Parse(typeof(FileAttributes), strAttributes);
                }
                catch
                {
                    //ignore an attributes string that cannot be applied
                }
            }
        }

        /// <summary>
        /// Sets all the acl info
        /// </summary>
        /// <param name="aclInfo">acl string</param>
        public void SetAcL(string aclInfo)
        {
            DirectorySecurity acl = GetAccessControl();
            // The descriptor is read before the input is checked, so a platform without ACLs logs
            // even for empty input.
            if (acl == null) return;

            if (string.IsNullOrEmpty (aclInfo))
            {
                return;
            }

            // Removes every trailing ';'. Empty entries in the middle, as in "a;;b", still reach
            // the loop and are skipped there.
            while (aclInfo.EndsWith(";"))
            {
                aclInfo = aclInfo.Substring(0, aclInfo.LastIndexOf(";"));
            }

            string[] users = aclInfo.Split(";".ToCharArray() );

            foreach (string user in users)
            {
                if (string.IsNullOrEmpty (user))
                {
                    continue;
                }

                string[] accInfo = user.Split(":".ToCharArray());

                // Entries with fewer than three fields are skipped, so "Users:Allow" has no
                // effect.
                if (accInfo.Length < 3)
                {
                       continue;
                }

                string strUserName = accInfo[0];
                string strControlType = accInfo[1];
                string strRights = accInfo[2];
                string _inheritanceFlags = null;
                string _propagationFlags = null;

                // An entry with an empty name, type or rights field is skipped quietly.
                if (!string.IsNullOrEmpty(strUserName)
                    && !string.IsNullOrEmpty(strControlType)
                    && !string.IsNullOrEmpty(strRights))
                {
                   try
                   {
                        NTAccount account = new NTAccount(strUserName);
                        // A type or rights name that does not parse throws ArgumentException,
                        // which reaches the caller before anything is written.
                        System.Security.AccessControl.AccessControlType enumControlType = (System.Security.AccessControl.AccessControlType)Enum.Parse(typeof(System.Security.AccessControl.AccessControlType), strControlType, true);
                        System.Security.AccessControl.FileSystemRights rights = (System.Security.AccessControl.FileSystemRights)Enum.Parse(typeof(System.Security.AccessControl.FileSystemRights), strRights, true);
                        InheritanceFlags inheritanceFlags = InheritanceFlags.None;
                        PropagationFlags propagationFlags = PropagationFlags.None;
                        // Flags are read only when both extra fields are present.
                        // "Users:Allow:Read:ContainerInherit" has four fields, so both flags stay
                        // None.
                        if (accInfo.Length >= 5)
                        {
                            _inheritanceFlags = accInfo[3];
                            _propagationFlags = accInfo[4];
                        }
                        if (!string.IsNullOrEmpty(_inheritanceFlags))
                        {
                            inheritanceFlags = (InheritanceFlags)Enum.Parse(typeof(InheritanceFlags), _inheritanceFlags, true);
                        }
                        if (!string.IsNullOrEmpty(_propagationFlags))
                        {
                            propagationFlags = (PropagationFlags)Enum.Parse(typeof(PropagationFlags), _propagationFlags, true);
                        }

                        FileSystemAccessRule fileSystemRule = new FileSystemAccessRule(account,
                            rights,
                            inheritanceFlags,
                            propagationFlags,
                            enumControlType);

                        // SetAccessRule replaces any rules for the same account and allow/deny
                        // type rather than adding to them, so each entry sets the whole grant for
                        // that pair.
                        acl.SetAccessRule(fileSystemRule);
                    }
                    catch (IdentityNotMappedException)
                    {
                        // Only this entry is dropped, and the loop goes on with the others.
                        hpLog.Error(Properties.Resources.userNotExistsMsg + strUserName);
                    }
                    catch (ArgumentOutOfRangeException ex)
                    {
                        // Logged with the entry text, and the loop continues. A plain
                        // ArgumentException is not caught here and still ends the call.
                        hpLog.Error(user + ex.ToString());
                    }
                    catch
                    {
                        throw;
                    }
                }
            }

            try
            {
                // The directory is written once, after all entries, so an exception thrown during
                // the loop leaves the directory's rules unchanged.
                dirInfo.SetAccessControl(acl);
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
            // Same as Dispose, so both can be called and either order is harmless.
            Dispose();
        }

        #region IDisposable
        /// <summary>
        /// Make the resource free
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
            // Only drops references, because no handle is held between calls. After disposal the
            // fields are null and no method can be used.
            if (!this.disposed)
            {
                if (disposing)
                {
                    if (null != hpLog)
                    {
                        hpLog = null;
                    }

                    if (null != dirInfo)
                    {
                        dirInfo = null;
                    }
                }
            }
            // Set on every call, including from the finalizer, so later calls skip the clean-up.
            disposed = true;
        }
        #endregion

        #region private method
        /// <summary>
        /// Reads the security descriptor. Where the platform has no ACLs this is logged, as for an
        /// account that can't be mapped, and null is returned: owner and rules stay as they are.
        /// </summary>
        private DirectorySecurity GetAccessControl()
        {
            try
            {
                return dirInfo.GetAccessControl();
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
