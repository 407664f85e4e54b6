/*
 * Runs BackupUtils against the S3 server that TestServer describes, using one shared AmazonS3
 * client. It covers how a bucket name is found or created, per-share storage sizes built from
 * uploaded keys, the mapping between local paths and object keys, local backup sizes, size
 * formatting, and the encryption of the secret key. Tests that create a bucket give it a random
 * name and delete it in a finally block, so a failed assertion leaves no bucket behind.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using AmazonS3Lib;
using Xunit;

namespace HPOnlineBackupManager.Tests
{
    public class BackupUtilsTests : ServerTest
    {
        /// <summary>
        /// Built once from the server's credentials and shared by every test in the class.
        /// </summary>
        private static readonly AmazonS3 s3 = new AmazonS3(TestServer.AccessKey, TestServer.SecretKey);

        private static string NewBucketName()
        {
            // The "N" format gives 32 hex digits with no dashes. Taking the first 16 after the
            // 6-character prefix gives a 22-character lowercase name, which keeps to S3
            // bucket-name rules and makes clashes between runs unlikely.
            return "hpobm-" + Guid.NewGuid().ToString("N").Substring(0, 16);
        }

        private static void DeleteBucket(string bucket)
        {
            // S3 will not delete a bucket that still holds objects, so every key on every page
            // from GetKeys is removed before the bucket itself.
            foreach (BucketGetResponse page in s3.GetKeys(bucket, null, null, 0, null))
                foreach (S3ObjectInfo info in page.KeyList)
                    s3.DeleteObject(bucket, info.Key);
            s3.DeleteBucket(bucket);
        }

        [Fact]
        public void GetBucketName_DefaultFromAccessKey_MissingBucketCreatedForBackupRefusedForRestore()
        {
            // "default" stands for hpmss-<md5 of the access key>-default (md5 of "S3RVER").
            string defaultBucket = "hpmss-1d3978196ee8d9f5e5fc2aebb3bb0f7c-default";
            if (!s3.CheckBucket(defaultBucket))
                s3.CreateBucket(defaultBucket); // spares the 30 s wait after a creation, tested below
            // With false (the backup case), the name "default" resolves to the hashed bucket name,
            // and that bucket exists afterwards.
            Assert.Equal(defaultBucket, BackupUtils.GetBucketName(TestServer.AccessKey, TestServer.SecretKey, "default", false));
            Assert.True(s3.CheckBucket(defaultBucket));

            string bucket = NewBucketName();
            // With true (the restore case), a bucket that does not exist is refused with the
            // bucketNotExist resource text, and the check that follows confirms it was not
            // created.
            Exception refused = Assert.Throws<Exception>(() => BackupUtils.GetBucketName(TestServer.AccessKey, TestServer.SecretKey, bucket, true));
            Assert.Equal(TestServer.Resource("bucketNotExist"), refused.Message);
            Assert.False(s3.CheckBucket(bucket));
            try
            {
                // The same name with false creates the bucket, and after that the restore case
                // accepts it.
                Assert.Equal(bucket, BackupUtils.GetBucketName(TestServer.AccessKey, TestServer.SecretKey, bucket, false));
                Assert.True(s3.CheckBucket(bucket));
                Assert.Equal(bucket, BackupUtils.GetBucketName(TestServer.AccessKey, TestServer.SecretKey, bucket, true));
            }
            finally
            {
                DeleteBucket(bucket);
            }
        }

        [Fact]
        public void GetAmazonStorageInfo_SizesPerShareAndPerUserFromBackedUpKeys()
        {
            string bucket = NewBucketName();
            s3.CreateBucket(bucket);
            try
            {
                // Each file under shares is uploaded under the key GenerateKey gives it, so the
                // summary sees the same keys a backup would make.
                foreach (string file in Directory.GetFiles(Path.Combine(TestServer.Root, "shares"), "*", SearchOption.AllDirectories))
                    s3.UploadObject(bucket, file, BackupUtils.GenerateKey(file));
                // A key outside any share is left out of the summary.
                s3.UploadObject(bucket, Path.Combine(TestServer.Root, "shares/Music/a.mp3"), "HPOnlineBackup/stray.mp3");

                OnlineStorageList list = BackupUtils.GetAmazonStorageInfo(TestServer.AccessKey, TestServer.SecretKey, bucket);
                Dictionary<string, long> sizes = new Dictionary<string, long>();
                foreach (OnlineStorageObject item in list.StorageObjectList)
                    sizes.Add(item.FoderName, item.Size);
                // Music adds a.mp3 (2 KB) and sub/b.txt (1 KB) to get 3. The user folder is listed
                // as alice, not Users, with x.txt's 3 KB. The stray key adds no entry, so there
                // are exactly two.
                Assert.Equal(2, sizes.Count);
                Assert.Equal(3L, sizes["Music"]);
                Assert.Equal(3L, sizes["alice"]);
            }
            finally
            {
                DeleteBucket(bucket);
            }
        }

        [Fact]
        public void GenerateKeyAndGetFileName_MapLocalPathsToKeysAndBack()
        {
            string path = TestServer.Root + "/shares/Music/a.mp3";
            // The root part of the path is dropped and HPOnlineBackup/ is put in front.
            // Backslashes become forward slashes, so both kinds of separator give the same key.
            Assert.Equal("HPOnlineBackup/shares/Music/a.mp3", BackupUtils.GenerateKey(path));
            Assert.Equal("HPOnlineBackup/shares/Music/a.mp3", BackupUtils.GenerateKey(TestServer.Root + "\\shares\\Music\\a.mp3"));
            Assert.Equal(path, BackupUtils.GetFileName("HPOnlineBackup/shares/Music/a.mp3"));
            // A key without the HPOnlineBackup/ prefix comes back unchanged instead of being
            // placed under the root.
            Assert.Equal("Other/shares/Music/a.mp3", BackupUtils.GetFileName("Other/shares/Music/a.mp3"));
        }

        [Fact]
        public void GetBackupSize_CountsKilobytesAndEntriesOfShares_MissingShareAddsNothing()
        {
            string[] paths = new WHSSharesInfo().GetSharePaths(new string[] { "Music", "Users" });
            long count;
            // Music: a.mp3 (2 KB), sub, sub/b.txt (1 KB); Users: alice, alice/x.txt (3 KB).
            Assert.Equal(6L, BackupUtils.GetBackupSize(paths, out count));
            Assert.Equal(5L, count);

            Assert.Equal(0L, BackupUtils.GetBackupSize(new string[] { TestServer.Root + "/shares/Missing" }, out count));
            Assert.Equal(0L, count);
        }

        /// <summary>
        /// The input is in kilobytes. Below 1024 it stays in KB, from 1024 it is divided by 1024
        /// into MB, and from 1048576 it becomes GB. For example 1536 / 1024 = 1.5 MB and 1310720 /
        /// 1048576 = 1.25 GB, and whole values are shown without decimals.
        /// </summary>
        [Theory]
        [InlineData(0L, "0 KB")]
        [InlineData(1023L, "1023 KB")]
        [InlineData(1024L, "1 MB")]
        [InlineData(1536L, "1.5 MB")]
        [InlineData(1048576L, "1 GB")]
        [InlineData(1310720L, "1.25 GB")]
        public void GetFormatedSize_PicksUnitFromKilobytes(long kiloBytes, string expected)
        {
            // The decimal separator follows the current culture, so the expected text is adjusted
            // before the comparison.
            Assert.Equal(expected.Replace(".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator), BackupUtils.GetFormatedSize(kiloBytes));
        }

        [Fact]
        public void EncryptAndDecryptSecretKey_RoundTrip_EmptyAndForeignTextPassThrough()
        {
            // The result is Base64 of the string's UTF-16 bytes, protected with the LocalMachine
            // scope, which the direct Unprotect call below confirms.
            string encrypted = BackupUtils.EncryptSecretKey("wJuaoMHzmHKAO/D6ANUZS+yTwIjjVP");
            Assert.NotEqual("wJuaoMHzmHKAO/D6ANUZS+yTwIjjVP", encrypted);
            Assert.Equal("wJuaoMHzmHKAO/D6ANUZS+yTwIjjVP", BackupUtils.DecryptSecretKey(encrypted));
            // Protected by the machine's key store, not by a key that the program carries
            Assert.Equal("wJuaoMHzmHKAO/D6ANUZS+yTwIjjVP", Encoding.Unicode.GetString(ProtectedData.Unprotect(
                Convert.FromBase64String(encrypted), null, DataProtectionScope.LocalMachine)));
            // A settings file saved before that still loads
            Assert.Equal("S3RVER", BackupUtils.DecryptSecretKey("NsJJWhzHc95ExYtbDzON9n=="));
            // Empty text stays empty, null stays null, and text that is in neither encrypted form
            // comes back as it is.
            Assert.Equal("", BackupUtils.EncryptSecretKey(""));
            Assert.Null(BackupUtils.DecryptSecretKey(null));
            Assert.Equal("not encrypted", BackupUtils.DecryptSecretKey("not encrypted"));
        }
    }
}
