using System;

namespace AmazonS3Lib
{
    /// <summary>
    /// The owner, access rules, attributes and times of a file or folder, as they travel with its
    /// object in S3 (FileACLInfo, DirACLInfo).
    /// </summary>
    public interface IAclInfo
    {
        DateTime CreationTime { get; set; }
        DateTime ModifiedTime { get; set; }
        void ChangeOwner(string userName);
        string GetOwner();
        string GetAcLInfo(bool includeInherited);
        string GetFileAttributes();
        void SetFileAttributes(string strAttributes);
        void SetAcL(string aclInfo);
        void Close();
    }
}
