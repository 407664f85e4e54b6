/*
 * Base class for the S3 tests. Its constructor defaults S3_ENDPOINT, builds a client, and creates
 * a bucket and a matching temporary folder for each instance; Dispose empties and deletes both.
 * The assembly attribute runs tests one at a time, so the tests that swap the process-wide
 * S3_ENDPOINT cannot affect tests running alongside them.
 */
using System;
using System.IO;
using AmazonS3Lib;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace AmazonS3Lib.Tests
{
    /// <summary>
    /// A fresh bucket on the S3 stand-in (S3_ENDPOINT, default http://127.0.0.1:4568) and a fresh
    /// local folder for each test class; both are removed afterwards.
    /// </summary>
    public abstract class S3TestBase : IDisposable
    {
        /// <summary>
        /// The credential every client signs with; AWrongSecretKeyIsRefused pairs AccessKey with a
        /// different secret.
        /// </summary>
        public const string AccessKey = "S3RVER";
        public const string SecretKey = "S3RVER";

        protected readonly AmazonS3 s3;
        protected readonly string bucket;
        protected readonly string dir;

        protected S3TestBase()
        {
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("S3_ENDPOINT")))
                Environment.SetEnvironmentVariable("S3_ENDPOINT", "http://127.0.0.1:4568");
            s3 = new AmazonS3(AccessKey, SecretKey);
            // "s3lib-" plus 16 lowercase hex digits makes a 22-character name that fits the bucket
            // name rules.
            bucket = "s3lib-" + Guid.NewGuid().ToString("N").Substring(0, 16);
            // The trailing "/" lets tests append names directly and gives folder uploads their
            // marking slash.
            dir = Path.Combine(Path.GetTempPath(), bucket) + "/";
            Directory.CreateDirectory(dir);
            s3.CreateBucket(bucket);
        }

        protected string WriteFile(string name, string text)
        {
            string path = Path.Combine(dir, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        protected static string Message(string name)
        {
            // Looks up the text in the library's own resources under the current culture, so it
            // matches the message the library throws.
            return new System.Resources.ResourceManager("AmazonS3Lib.Properties.Resources", typeof(AmazonS3).Assembly).GetString(name);
        }

        public void Dispose()
        {
            try
            {
                // S3 refuses to delete a bucket that still holds objects, so every listed key is
                // deleted first.
                foreach (BucketGetResponse page in s3.GetKeys(bucket, null, null, 0, null))
                    foreach (S3ObjectInfo info in page.KeyList)
                        s3.DeleteObject(bucket, info.Key);
                s3.DeleteBucket(bucket);
            }
            catch (AmazonException)
            {
            }
            // The AmazonException catch above lets the folder be removed even when the bucket is
            // already gone, as after BucketIsCreatedListedCheckedAndDeleted.
            Directory.Delete(dir, true);
        }
    }
}
