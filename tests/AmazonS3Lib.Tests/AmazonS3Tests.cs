/*
 * Exercises the AmazonS3 client against a running S3-compatible endpoint, each test starting from
 * the fresh bucket and temporary folder that S3TestBase creates and removes. The tests cover
 * buckets, uploads of files and folders with their size and write-time metadata, refusals carrying
 * resource messages, paging of key lists, downloads, restore decisions, deletion, a temporary
 * redirect, a wrong secret key, bucket name rules, request signing and the default host. Several
 * tests replace the client's fileTransferStatus callback to count bytes or to pause a transfer.
 * Two tests point the process-wide S3_ENDPOINT at a local TcpListener and restore it in finally.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using AmazonS3Lib;
using Xunit;

namespace AmazonS3Lib.Tests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own bucket and folder from
    /// the base constructor.
    /// </summary>
    public class AmazonS3Tests : S3TestBase
    {
        [Fact]
        public void BucketIsCreatedListedCheckedAndDeleted()
        {
            // The bucket already exists here because the base constructor created it.
            s3.Ping();
            Assert.True(s3.CheckBucket(bucket));
            Assert.Contains(bucket, s3.GetBuckets());
            // A suffixed name was never created, so CheckBucket must answer false rather than
            // throw.
            Assert.False(s3.CheckBucket(bucket + "-missing"));
            // Dispose still runs after this, with the bucket already gone.
            Assert.True(s3.DeleteBucket(bucket));
            Assert.False(s3.CheckBucket(bucket));
        }

        [Fact]
        public void FileAndFolderAreUploadedWithTheirMetadata()
        {
            // The key holds '+', spaces, parentheses and a non-ASCII letter, all of which need
            // encoding in a request path; the five-byte body is what Size is checked against.
            string file = WriteFile("docs/a+b (1) é.txt", "hello");
            // A fixed write time lets LastModified be compared as text below.
            File.SetLastWriteTime(file, new DateTime(2020, 5, 6, 7, 8, 9));
            // A trailing "/" on both the local path and the key marks a folder upload.
            string folder = Path.Combine(dir, "docs") + "/";

            Assert.False(string.IsNullOrEmpty(s3.UploadObject(bucket, file, "share/docs/a+b (1) é.txt")));
            Assert.False(string.IsNullOrEmpty(s3.UploadObject(bucket, folder, "share/docs/")));

            S3ObjectInfo fileInfo = s3.GetObjectMetaData(bucket, "share/docs/a+b (1) é.txt");
            Assert.Equal(5, fileInfo.Size);
            // LastModified is compared through DateTime.ToString, so the object carries the local
            // file's write time in the current culture's format rather than the server's upload
            // time.
            Assert.Equal(new DateTime(2020, 5, 6, 7, 8, 9).ToString(), fileInfo.LastModified);
            S3ObjectInfo folderInfo = s3.GetObjectMetaData(bucket, "share/docs/");
            // A folder object has size 0 and carries the folder's own write time.
            Assert.Equal(0, folderInfo.Size);
            Assert.Equal(Directory.GetLastWriteTime(folder).ToString(), folderInfo.LastModified);
        }

        [Fact]
        public void UploadIsRefusedWithTheResourceMessage()
        {
            string file = WriteFile("a.txt", "a");
            // Each refusal throws, and its Message must equal the library's resource text fetched
            // by Message. The cases are a missing file, an empty bucket name, an empty key, and a
            // missing folder behind a key ending in "/". Because dir ends in "/", the paths are
            // simply appended to it.
            Assert.Equal(Message("fileNotExistsMsg"), Assert.ThrowsAny<Exception>(() => s3.UploadObject(bucket, dir + "missing.txt", "k")).Message);
            Assert.Equal(Message("bucketNameNotNullMsg"), Assert.ThrowsAny<Exception>(() => s3.UploadObject("", file, "k")).Message);
            Assert.Equal(Message("keyNotNullMsg"), Assert.ThrowsAny<Exception>(() => s3.UploadObject(bucket, file, "")).Message);
            Assert.Equal(Message("dirNotExistsMsg"), Assert.ThrowsAny<Exception>(() => s3.UploadObject(bucket, dir + "nofolder/", "k/")).Message);
        }

        [Fact]
        public void GetKeysFollowsThePagesWithTheMarker()
        {
            string file = WriteFile("a.txt", "a");
            // All five keys share the "k/" prefix and the same one-byte file.
            string[] keys = { "k/1", "k/2", "k/3", "k/4", "k/5" };
            foreach (string key in keys)
                s3.UploadObject(bucket, file, key);

            // With at most 2 keys per page, the five keys come back as pages of 2, 2 and 1.
            BucketGetResponse[] pages = s3.GetKeys(bucket, "k/", null, 2, null);

            // Only the last page is untruncated, and the keys arrive in order across pages, so
            // each page must start where the previous one ended.
            Assert.Equal(new[] { true, true, false }, pages.Select(p => p.IsTruncated));
            Assert.Equal(keys, pages.SelectMany(p => p.KeyList).Select(o => o.Key));
        }

        [Fact]
        public void MetaDataOfAMissingKeyIsNull()
        {
            // A missing key gives null, not an exception.
            Assert.Null(s3.GetObjectMetaData(bucket, "no/such/key"));
        }

        [Fact]
        public void IsOldFileHoldsUntilTheFileChanges()
        {
            string file = WriteFile("old.txt", "one");
            s3.UploadObject(bucket, file, "old.txt");
            long reported = 0;
            s3.fileTransferStatus = bytes => reported += bytes;

            // An unchanged file counts as old, and the callback is still told its 3 bytes, as if
            // they had been transferred.
            Assert.True(s3.IsOldFile(bucket, file, "old.txt"));
            Assert.Equal(3, reported);
            File.WriteAllText(file, "two");
            // The new contents have the same length, so the write time is moved a minute ahead to
            // make the change visible to IsOldFile.
            File.SetLastWriteTime(file, DateTime.Now.AddMinutes(1));
            Assert.False(s3.IsOldFile(bucket, file, "old.txt"));
        }

        [Fact]
        public void DownloadMakesANewFileReplacesAnOldOneAndRestoresAFolder()
        {
            // 409600 bytes cycling through 0 to 255, so a dropped or misplaced chunk changes the
            // contents.
            byte[] data = Enumerable.Range(0, 400 * 1024).Select(i => (byte)i).ToArray();
            string file = Path.Combine(dir, "big.bin");
            File.WriteAllBytes(file, data);
            DateTime written = new DateTime(2019, 1, 2, 3, 4, 5);
            File.SetLastWriteTime(file, written);
            long sent = 0;
            s3.fileTransferStatus = bytes => sent += bytes;
            s3.UploadObject(bucket, file, "big.bin");
            // The upload callback's reports add up to the file length.
            Assert.Equal(data.Length, sent);
            Directory.CreateDirectory(dir + "photos");
            // An empty local folder is uploaded as a folder key.
            s3.UploadObject(bucket, dir + "photos/", "photos/");

            // The restore folder does not exist yet, so the download has to create it.
            string restore = dir + "restore/";
            long received = 0;
            s3.fileTransferStatus = bytes => received += bytes;
            s3.DownloadObject(bucket, "big.bin", restore + "big.bin");
            Assert.Equal(data, File.ReadAllBytes(restore + "big.bin"));
            Assert.Equal(data.Length, received);
            // The restored file takes its write time from the object's metadata.
            Assert.Equal(written.ToString(), File.GetLastWriteTime(restore + "big.bin").ToString());

            // The stale file is shorter, so any leftover tail would show in the comparison below.
            File.WriteAllText(restore + "big.bin", "older and shorter");
            s3.DownloadObject(bucket, "big.bin", restore + "big.bin");
            Assert.Equal(data, File.ReadAllBytes(restore + "big.bin"));
            // Only big.bin is left in the folder, so the replacement leaves no temporary file
            // behind.
            Assert.Equal(new[] { restore + "big.bin" }, Directory.GetFiles(restore));

            s3.DownloadObject(bucket, "photos/", restore + "photos/");
            Assert.True(Directory.Exists(restore + "photos"));
            // A folder key absent from the bucket raises no exception.
            s3.DownloadObject(bucket, "missing/", restore + "missing/");
        }

        [Fact]
        public void APausedDownloadKeepsTheOldFileAndLeavesNoPartOfTheNewOne()
        {
            string file = Path.Combine(dir, "big.bin");
            File.WriteAllBytes(file, new byte[400 * 1024]);
            s3.UploadObject(bucket, file, "big.bin");
            // From here on the local file differs from the uploaded object.
            File.WriteAllText(file, "old");
            // The first progress report pauses the transfer.
            s3.fileTransferStatus = bytes => s3.PauseTask = true;

            s3.DownloadObject(bucket, "big.bin", file);
            // The paused download leaves the existing file as it was.
            Assert.Equal("old", File.ReadAllText(file));
            s3.PauseTask = false;
            // The callback is still installed, so this download pauses at its first report as
            // well.
            s3.DownloadObject(bucket, "big.bin", dir + "new.bin");
            // The only file left in dir is the original, so the paused download to new.bin left
            // nothing behind.
            Assert.Equal(new[] { file }, Directory.GetFiles(dir));
        }

        [Fact]
        public void CheckFileForRestoreFollowsTheOverwriteFlag()
        {
            string file = WriteFile("r.txt", "r");
            s3.UploadObject(bucket, file, "r.txt");
            // The local file is now an hour older than its upload.
            File.SetLastWriteTime(file, DateTime.Now.AddHours(-1));

            s3.OverwriteFlag = false;
            // Without the overwrite flag, an existing file is not restored over, yet a key that is
            // absent from the bucket still gives true.
            Assert.False(s3.CheckFileForRestore(bucket, file, "r.txt"));
            Assert.True(s3.CheckFileForRestore(bucket, file, "not-there.txt"));
            s3.OverwriteFlag = true;
            // With the flag set, the older local file is restored, and so is a file that no longer
            // exists locally.
            Assert.True(s3.CheckFileForRestore(bucket, file, "r.txt"));
            Assert.True(s3.CheckFileForRestore(bucket, dir + "gone.txt", "r.txt"));
            s3.DownloadObject(bucket, "r.txt", file);
            // After a download gives the file the object's metadata, the answer is false even with
            // the flag set.
            Assert.False(s3.CheckFileForRestore(bucket, file, "r.txt"));
        }

        [Fact]
        public void DeletedObjectIsGone()
        {
            s3.UploadObject(bucket, WriteFile("d.txt", "d"), "d.txt");
            s3.DeleteObject(bucket, "d.txt");
            // Once deleted, the key's metadata is null.
            Assert.Null(s3.GetObjectMetaData(bucket, "d.txt"));
        }

        [Fact]
        public void AnUploadFollowsATemporaryRedirect()
        {
            string file = WriteFile("moved.txt", "moved");
            string endpoint = Environment.GetEnvironmentVariable("S3_ENDPOINT");
            // Port 0 lets the system choose a free port.
            TcpListener moved = new TcpListener(IPAddress.Loopback, 0);
            moved.Start();
            try
            {
                // The endpoint is pointed at the listener, which stands in for a server that
                // redirects.
                Environment.SetEnvironmentVariable("S3_ENDPOINT", "http://127.0.0.1:" + ((IPEndPoint)moved.LocalEndpoint).Port);
                Task answer = Task.Run(() =>
                {
                    using (TcpClient client = moved.AcceptTcpClient())
                    {
                        StreamReader reader = new StreamReader(client.GetStream());
                        // Reads the request headers up to the blank line, then the 5-byte body of
                        // moved.txt.
                        while (reader.ReadLine().Length > 0) { }
                        reader.Read(new char[5], 0, 5);
                        string body = "<Error><Code>TemporaryRedirect</Code><Message>Please re-send this request to the specified temporary endpoint.</Message></Error>";
                        // The 307 reply sends the client back to the real endpoint for the same
                        // bucket and key, along with an S3 XML error body.
                        byte[] reply = System.Text.Encoding.ASCII.GetBytes("HTTP/1.1 307 Temporary Redirect\r\nLocation: " + endpoint + "/" + bucket + "/moved.txt\r\nContent-Type: application/xml\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n" + body);
                        client.GetStream().Write(reply, 0, reply.Length);
                    }
                });

                // The upload has to succeed by resending to the Location address.
                Assert.False(string.IsNullOrEmpty(s3.UploadObject(bucket, file, "moved.txt")));
                // Waits for the listener task for at most 10 seconds.
                answer.Wait(10000);
            }
            finally
            {
                // Restoring the endpoint in finally keeps the redirect from leaking into later
                // tests.
                Environment.SetEnvironmentVariable("S3_ENDPOINT", endpoint);
                moved.Stop();
            }
            // The object stored at the real endpoint has the file's write time, so the resent
            // request carried the metadata.
            Assert.Equal(File.GetLastWriteTime(file).ToString(), s3.GetObjectMetaData(bucket, "moved.txt").LastModified);
        }

        [Fact]
        public void AWrongSecretKeyIsRefused()
        {
            // A client with the right access key and a different secret gets an AmazonException
            // whose code field holds the S3 code for a bad signature.
            AmazonException ex = Assert.Throws<AmazonException>(() => new AmazonS3(AccessKey, "wrong").CheckBucket(bucket));
            Assert.Equal("SignatureDoesNotMatch", ex.code);
        }

        [Theory]
        [InlineData("my-bucket-1", true)]
        [InlineData("abc", true)]
        [InlineData("ab", false)]
        [InlineData("My-Bucket", false)]
        [InlineData("my_bucket", false)]
        [InlineData("my.bucket", false)]
        [InlineData("-bucket", false)]
        [InlineData("bucket-", false)]
        [InlineData("aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa", false)]
        public void BucketNamesAreValidated(string name, bool valid)
        {
            // The names show the rules: 3 to 63 characters (two fail, 64 fail), lowercase letters,
            // digits and hyphens only, no hyphen at either end, no dots or underscores.
            Assert.Equal(valid, s3.validateBucketName(name));
            // CreateBucket refuses an invalid name with the invalidBucketMsg resource text.
            if (!valid)
                Assert.Equal(Message("invalidBucketMsg"), Assert.ThrowsAny<Exception>(() => s3.CreateBucket(name)).Message);
        }

        [Fact]
        public void RequestsAreSignedWithSignatureVersion2()
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1/johnsmith/photos/puppy%20dog.jpg");
            request.Method = "PUT";
            request.ContentType = "image/jpeg";
            request.Headers.Add("X-Amz-Meta-Owner", "bob");
            request.Headers.Add("x-amz-date", "Tue, 27 Mar 2007 21:15:45 +0000");
            // UrlEncode keeps "/" and "~", turns a space into %20 and '+' into %2B, and writes the
            // accented letter as its UTF-8 bytes.
            Assert.Equal("photos/puppy%20dog%2B%C3%A9~.jpg", AmazonS3Utils.UrlEncode("photos/puppy dog+\u00e9~.jpg"));
            // The canonical string is the verb, an empty Content-MD5 line, the content type, and
            // an empty Date line because x-amz-date is present. After them come the x-amz headers,
            // lowercased and sorted, and then "/bucket/key". The request's host plays no part in
            // it.
            Assert.Equal("PUT\n\nimage/jpeg\n\nx-amz-date:Tue, 27 Mar 2007 21:15:45 +0000\nx-amz-meta-owner:bob\n/johnsmith/photos/puppy%20dog.jpg",
                AmazonS3Utils.MakeCanonicalString("johnsmith", AmazonS3Utils.UrlEncode("photos/puppy dog.jpg"), new SortedList(), request));
            // Encode yields the Base64 signature of a string under a secret key, checked here
            // against a fixed expected value.
            Assert.Equal("bWq2s1WEIj+Ydj0vQ697zp+IXMU=", AmazonS3Utils.Encode("wJalrXUtnFEMI/K7MDENG/bPxRfiCYEXAMPLEKEY",
                "GET\n\n\nTue, 27 Mar 2007 19:36:42 +0000\n/johnsmith/photos/puppy.jpg", false));
        }

        [Theory]
        [InlineData(@"SERVER\bob", "bob")]
        [InlineData("bob", "bob")]
        public void OwnerNamesLoseTheirDomain(string account, string name)
        {
            // Everything up to the backslash is dropped, and a name without one is left unchanged.
            Assert.Equal(name, ACLUtils.GetUserName(account));
        }

        [Fact]
        public void WithoutTheEndpointSettingTheAmazonHostIsUsed()
        {
            string endpoint = Environment.GetEnvironmentVariable("S3_ENDPOINT");
            TcpListener proxy = new TcpListener(IPAddress.Loopback, 0);
            proxy.Start();
            try
            {
                // With no endpoint set, the client falls back to the S3 host.
                Environment.SetEnvironmentVariable("S3_ENDPOINT", null);
                // The extra host and port are the listener, which receives the proxy request.
                AmazonS3 direct = new AmazonS3(AccessKey, SecretKey, "127.0.0.1", ((IPEndPoint)proxy.LocalEndpoint).Port);
                // The call runs on another task and its failure is swallowed, because the listener
                // only reads one line and then closes.
                Task call = Task.Run(() => { try { direct.CheckBucket(bucket); } catch (Exception) { } });
                using (TcpClient client = proxy.AcceptTcpClient())
                using (StreamReader reader = new StreamReader(client.GetStream()))
                {
                    // The client tunnels to the bucket's virtual host on port 443, which means
                    // HTTPS to the public S3 host.
                    Assert.Equal("CONNECT " + bucket + ".s3.amazonaws.com:443 HTTP/1.1", reader.ReadLine());
                }
                // Waits for the call to finish for at most 10 seconds.
                call.Wait(10000);
            }
            finally
            {
                Environment.SetEnvironmentVariable("S3_ENDPOINT", endpoint);
                proxy.Stop();
            }
        }
    }
}
