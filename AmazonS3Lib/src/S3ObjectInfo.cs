using System;

namespace AmazonS3Lib
{
    /// <summary>
    /// One object of a bucket as S3 lists it or as its HEAD response describes it.
    /// </summary>
    public class S3ObjectInfo
    {
        private string bucketName;
        private string key;
        private DateTime lastModified;
        private string eTag;
        private long size;
        private string lastWriteTime;
        private string owner;

        public S3ObjectInfo(string bucketName, string key, DateTime lastModified, string eTag, long size)
            : this(bucketName, key, lastModified, eTag, size, null, null)
        {
        }

        public S3ObjectInfo(string bucketName, string key, DateTime lastModified, string eTag, long size, string lastWriteTime, string owner)
        {
            this.bucketName = bucketName;
            this.key = key;
            this.lastModified = lastModified;
            this.eTag = eTag;
            this.size = size;
            this.lastWriteTime = lastWriteTime;
            this.owner = owner;
        }

        public string Key
        {
            get { return key; }
        }

        public long Size
        {
            get { return size; }
        }

        /// <summary>
        /// The stored last write time of the local file (x-amz-meta-lastwritetime, written by
        /// DateTime.ToString()) where the object has one, else the time S3 stored the object.
        /// It is compared as a string with the local file's LastWriteTime.ToString().
        /// </summary>
        public string LastModified
        {
            get { return lastWriteTime != null ? lastWriteTime : lastModified.ToString(); }
        }
    }
}
