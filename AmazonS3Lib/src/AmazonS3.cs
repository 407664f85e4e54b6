/*
 * Wraps the Amazon S3 REST interface in blocking HttpWebRequest calls that list, check, create and
 * delete buckets, and upload, download, inspect and delete objects. Every operation takes the same
 * path: CreateURL builds the address, CreateWebRequest makes the request, AddAuthorizationHeader
 * signs it, and GetWebResponse sends it, with CheckForErrors turning S3 error bodies into
 * AmazonException. File bodies stream through TransferData, which updates the shared byte counter
 * and speed and reports progress through the fileTransferStatus delegate. A caller, including the
 * progress callback, can set FileTransferCanceled or PauseTask to stop a transfer between buffer
 * copies. Uploads store file times, owner, ACL and attributes as x-amz-meta headers, and downloads
 * apply them back to the local file or directory.
 */
using System;
using System.IO;
using System.Net;
using System.Xml;
using System.Text;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Web;
using AmazonS3Lib.Properties;



namespace AmazonS3Lib
{
    public class AmazonS3
    {
        /// <summary>
        /// Receives the bytes moved since the previous report, not a running total;
        /// CheckFileForRestore and IsOldFile also pass the whole size of an object they decide to
        /// skip.
        /// </summary>
        public delegate void FileTransferStatusHandler(long bytesTransfered);
        private const string HeaderLocation = "Location";
        private const string HeaderAuthorization = "Authorization";
        private const string HeaderAmzDate = "x-amz-date";

        private const string QueryParamPrefix = "prefix";
        private const string QueryParamMarker = "marker";
        private const string QueryParamMaxKeys = "max-keys";
        private const string QueryParamDelimiter = "delimiter";

        private const string HeaderEtag = "ETag";
        /// <summary>
        /// Host used when S3_ENDPOINT is unset; the explicit port 443 is written into every URL
        /// built from it, after the bucket name and a dot for bucket requests.
        /// </summary>
        private const string AmazonS3Url = "s3.amazonaws.com:443";
        /// <summary>
        /// Name of the environment variable CreateURL reads on each call; when set, its value
        /// replaces the S3 host and the bucket moves into the path.
        /// </summary>
        private const string EndpointVariable = "S3_ENDPOINT";
        private const string HttpGet = "GET";
        private const string HttpPut = "PUT";
        private const string HttpDelete = "DELETE";
        private const string HttpHead = "HEAD";
        private string awsAccessKeyId;
        private string awsSecretAccessKey;
        private string proxyServer;
        private int proxyPort;
        /// <summary>
        /// Cancellation flag checked by TransferData between buffers and by the upload and download
        /// methods, which set it back to false when they stop for it, so one cancel normally stops
        /// one transfer.
        /// </summary>
        private bool fileTransferCanceled;
        /// <summary>
        /// Last speed from CalculateSpeed in KB per second; it holds whole numbers only because the
        /// value passes through Convert.ToInt64.
        /// </summary>
        private double dataTransferSpeedKBPS;
        /// <summary>
        /// Count for the current stream copy; TransferData resets it, so during an upload it counts
        /// only the body sent on the current attempt.
        /// </summary>
        private long totalBytesTransfered;
        /// <summary>
        /// Pause flag; unlike the cancel flag it is never cleared in this class, so while it stays
        /// true file uploads and downloads stop early until the caller resets it.
        /// </summary>
        private bool pauseTask;
        /// <summary>
        /// Seconds taken by the last CheckFileForRestore or IsOldFile call, including its metadata
        /// request; no other method writes it.
        /// </summary>
        private double requestProcessSec;
        /// <summary>
        /// Read only by CheckFileForRestore: when false, any object that exists is reported as not
        /// to be downloaded, whatever the local file's time.
        /// </summary>
        private bool overwriteFlag;
        /// <summary>
        /// Optional callback; every call site checks it for null first, so no progress is reported
        /// and no speed is measured when it is unset.
        /// </summary>
        public FileTransferStatusHandler fileTransferStatus;

        public bool OverwriteFlag
        {
            get { return overwriteFlag; }
            set { overwriteFlag = value; }
        }
        public double RequestProcessSec
        {
            get { return requestProcessSec; }
        }
        public bool PauseTask
        {
            get { return pauseTask; }
            set { pauseTask = value; }
        }
        public long TotalBytesTransfered
        {
            get { return totalBytesTransfered; }
        }
        public double DataTransferSpeedKBPS
        {
            get { return dataTransferSpeedKBPS; }
        }
        public bool FileTransferCanceled
        {
            get { return fileTransferCanceled; }
            set { fileTransferCanceled = value; }
        }
        /// <summary>
        /// 5 × 1024 × 1024 × 1024 = 5,368,709,120 bytes; FileValidation rejects any larger file
        /// before an upload sends a request.
        /// </summary>
        long maxSize = (1024 * 1024) * 1024L * 5L; // AmazonS3 max object size is 5Gb
        
        /// <summary>
        /// Progress threshold of 307,200 bytes: with TransferData's 51,200-byte reads, a report
        /// fires after every sixth full buffer.
        /// </summary>
        int fileTransferCompletedSize = 300 * 1024; // 300kb

        public AmazonS3(string awsAccessKeyId, string awsSecretAccessKey)
        {
            this.awsAccessKeyId = awsAccessKeyId;
            this.awsSecretAccessKey = awsSecretAccessKey;
        }


        /// <summary>
        /// The proxy takes effect only when proxyServer is non-empty and proxyPort is non-zero, as
        /// checked in CreateWebRequest.
        /// </summary>
        public AmazonS3(string awsAccessKeyId, string awsSecretAccessKey, string proxyServer, int proxyPort)
        {
            this.awsAccessKeyId = awsAccessKeyId;
            this.awsSecretAccessKey = awsSecretAccessKey;
            this.proxyServer = proxyServer;
            this.proxyPort = proxyPort;
        }

        /// <summary>
        /// Get the raw XML that AmazonS3 sends back.  You probably want the GetKeys function.
        /// </summary>
        /// <param name="bucketName"></param>
        /// <param name="prefix"></param>
        /// <param name="marker"></param>
        /// <param name="maxKeys"></param>
        /// <param name="delimiter"></param>
        /// <returns></returns>
        public string GetKeysAsRawXML(string bucketName, string prefix, string marker, int maxKeys, string delimiter)
        {
            CheckBucketNameForNull(bucketName);
            CheckConnection();
            string amazonResponse = null;
            HttpWebRequest httpWebRequest = null;
            HttpWebResponse httpWebResponse = null;
            try
            {
                // SortedList orders parameters by name, so the query comes out as delimiter,
                // marker, max-keys, prefix for those present; for example prefix "a b" with
                // maxKeys 100 gives ?max-keys=100&prefix=a+b. A maxKeys of 0 leaves the limit to
                // the server, and with no parameters at all CreateURL still appends a bare "?".
                SortedList queryParams = new SortedList();

                if (prefix != null) queryParams.Add(QueryParamPrefix, HttpUtility.UrlEncode(prefix));
                if (marker != null) queryParams.Add(QueryParamMarker, HttpUtility.UrlEncode(marker));
                if (maxKeys != 0) queryParams.Add(QueryParamMaxKeys, "" + maxKeys);
                if (delimiter != null) queryParams.Add(QueryParamDelimiter, HttpUtility.UrlEncode(delimiter));

                string url = CreateURL(bucketName, null, queryParams);
                httpWebRequest = CreateWebRequest(url, HttpGet);
                AddAuthorizationHeader(httpWebRequest, bucketName, null);
                httpWebResponse = GetWebResponse(httpWebRequest);
                // The whole body is read into a string here, before the finally block closes the
                // response.
                amazonResponse = AmazonS3Utils.StreamResponseToString(httpWebResponse.GetResponseStream());
            }
            catch (AmazonException)
            {
                throw;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (httpWebResponse != null) httpWebResponse.Close();
            }

            return amazonResponse;
        }

        /// <summary>
        /// Gets the logical hierarchy of Buckets and Objects inside of buckets.
        /// </summary>
        /// <param name="bucketName"></param>
        /// <param name="prefix"></param>
        /// <param name="marker"></param>
        /// <param name="maxKeys"></param>
        /// <param name="delimiter"></param>
        /// <returns></returns>
        public BucketGetResponse[] GetKeys(string bucketName, string prefix, string marker, int maxKeys, string delimiter)
        {
            CheckBucketNameForNull(bucketName);
            CheckConnection();

            List<BucketGetResponse> responseList = new List<BucketGetResponse>();

            try
            {
                XmlDocument xmlDocument = null;
                BucketGetResponse bucketResponse = null;

                // Each pass fetches one page and keeps it as its own entry, so the result holds
                // one BucketGetResponse per request; for example 2,500 keys with maxKeys 1000 and
                // no delimiter give three entries, the second request starting after the 1,000th
                // key.
                do
                {
                    xmlDocument = new System.Xml.XmlDocument();
                    xmlDocument.LoadXml(this.GetKeysAsRawXML(bucketName, prefix, marker, maxKeys, delimiter));

                    bucketResponse = GetKeysFromXML(xmlDocument);
                    responseList.Add(bucketResponse);

                    if (bucketResponse.IsTruncated)
                    {
                        // A delimiter acts as a grouping operator, so we need to use the NextMarker if it was set
                        if (delimiter != null)
                        {
                            marker = bucketResponse.NextMarker;
                        }
                        // We don't have a delimiter, so the last key shown is the next marker
                        else
                        {
                            // Without a delimiter S3 returns no NextMarker, and keys are listed in
                            // order, so the last key of this page is where the next request
                            // resumes.
                            marker = bucketResponse.KeyList[bucketResponse.KeyList.Count - 1].Key;
                        }
                    }
                }
                while (bucketResponse.IsTruncated);

                return responseList.ToArray();
            }
            catch (AmazonException)
            {
                throw;
            }
            catch (Exception)
            {
                throw;
            }
        }



        /// <summary>
        /// Get the meta data of an S3 Object.
        /// </summary>
        /// <param name="bucketName"></param>
        /// <param name="key"></param>
        /// <returns> S3ObjectInfo </returns>
        public S3ObjectInfo GetObjectMetaData(string bucketName, string key)
        {
            CheckBucketNameForNull(bucketName);
            S3ObjectInfo s3ObjectInfo = null;
            HttpWebResponse httpWebResponse = null;
            HttpWebRequest httpWebRequest = null;
            try
            {
                // The encoded key is used for the URL, for the signature and in the returned
                // S3ObjectInfo.
                if (!string.IsNullOrEmpty(key)) key = AmazonS3Utils.UrlEncode(key);
                string url = CreateURL(bucketName, key, null);
                // HEAD returns the headers a GET would send but no body, so no object data is
                // transferred.
                httpWebRequest = CreateWebRequest(url, HttpHead);
                AddAuthorizationHeader(httpWebRequest, bucketName, key);
                httpWebResponse = GetWebResponse(httpWebRequest);
                if (httpWebResponse != null)
                {
                    string lastModifiedDateString = httpWebResponse.Headers["Last-Modified"];
                    // DateTime.Parse reads the GMT Last-Modified header and yields local time in
                    // the current culture.
                    DateTime lastModified = DateTime.Parse(lastModifiedDateString);
                    string lastWriteTime = httpWebResponse.Headers["x-amz-meta-lastwritetime"];
                    // Convert.ToInt64 turns a missing Content-Length (null) into 0.
                    long size = Convert.ToInt64(httpWebResponse.Headers["Content-Length"]);
                    string eTag = httpWebResponse.Headers[HeaderEtag];
                    string owner = httpWebResponse.Headers["owner"];
                    s3ObjectInfo = new S3ObjectInfo(bucketName, key, lastModified, eTag, size, lastWriteTime, owner);
                    return s3ObjectInfo;
                }
            }
            catch (AmazonException awsException)
            {
                // CheckForErrors turns a bodiless 404, as a HEAD reply gives, into NoSuchKey; this
                // method answers it with null so callers can test for a missing object without
                // catching.
                if (awsException.code == "NoSuchKey")
                {
                    return s3ObjectInfo;
                }
                else
                {
                    throw;
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (httpWebResponse != null)
                    httpWebResponse.Close();
            }
            return s3ObjectInfo;
        }


        /// <summary>
        /// Gets a list of your Amazon S3 buckets.
        /// </summary>
        /// <returns></returns>
        public string[] GetBuckets()
        {
            CheckConnection();
            List<string> bucketList = new List<string>();
            HttpWebResponse httpWebResponse = null;
            try
            {
                // With no bucket the URL is the service root, whose GET lists the buckets of the
                // signing account.
                string url = CreateURL(null, null, null);
                HttpWebRequest httpWebRequest = CreateWebRequest(url, HttpGet);
                AddAuthorizationHeader(httpWebRequest, null, null);
                httpWebResponse = GetWebResponse(httpWebRequest);
                if (httpWebResponse != null)
                {
                    XmlDocument xmlDocument = new XmlDocument();
                    xmlDocument.LoadXml(AmazonS3Utils.StreamResponseToString(httpWebResponse.GetResponseStream()));
                    // local-name() ignores the namespace of the listing, so every element named
                    // Name at any depth becomes one entry in document order.
                    XmlNodeList xmlNodeList = xmlDocument.SelectNodes("//*[local-name()='Name']");

                    foreach (XmlNode node in xmlNodeList)
                    {
                        bucketList.Add(node.InnerXml);
                    }
                }
            }
            catch (AmazonException)
            {
                throw;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (httpWebResponse != null)
                    httpWebResponse.Close();
            }

            return bucketList.ToArray();

        }

        /// <summary>
        /// Ping to check the Amazon S3 is accessible.
        /// </summary>
        /// <returns></returns>
        public void Ping()
        {

            // Sends the same signed service-root GET as GetBuckets but discards the body; it skips
            // CheckConnection, so a network failure surfaces as the request's WebException and
            // rejected credentials as an AmazonException.
            HttpWebResponse httpWebResponse = null;
            try
            {
                string url = CreateURL(null, null, null);
                HttpWebRequest httpWebRequest = CreateWebRequest(url, HttpGet);
                AddAuthorizationHeader(httpWebRequest, null, null);
                httpWebResponse = GetWebResponse(httpWebRequest);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (httpWebResponse != null)
                    httpWebResponse.Close();
            }
        }

        /// <summary>
        /// Check the bucket exists in the Amazon S3.
        /// </summary>
        /// <param name="bucketName"></param>
        /// <returns></returns>
        public bool CheckBucket(string bucketName)
        {
            CheckBucketNameForNull(bucketName);
            CheckConnection();
            HttpWebResponse httpWebResponse = null;
            try
            {
                // A GET on the bucket lists its keys; reaching the end without an exception means
                // the bucket exists and these credentials can read it.
                string url = CreateURL(bucketName, null, null);
                HttpWebRequest httpWebRequest = CreateWebRequest(url, HttpGet);
                AddAuthorizationHeader(httpWebRequest, bucketName, null);
                httpWebResponse = GetWebResponse(httpWebRequest);
            }
            catch (AmazonException awsException)
            {
                // During CreateWebRequest or CheckForErrors if we get any errors
                if (awsException.code.Equals("NoSuchBucket") || awsException.code.Equals("AccessDenied"))
                {
                    // AccessDenied also yields false, so a bucket that exists but belongs to
                    // another account is reported the same as a missing one.
                    return false;
                }
                else
                {
                    throw awsException;
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (httpWebResponse != null)
                    httpWebResponse.Close();
            }
            return true;
        }

        /// <summary>
        /// Delete bucket from the Amazon S3.
        /// </summary>
        /// <param name="bucketName"></param>
        /// <returns></returns>
        public bool DeleteBucket(string bucketName)
        {
            CheckBucketNameForNull(bucketName);
            CheckConnection();
            HttpWebRequest httpWebRequest = null;
            HttpWebResponse httpWebResponse = null;

            bool deleted = false;
            try
            {
                string url = CreateURL(bucketName, null, null);
                httpWebRequest = CreateWebRequest(url, HttpDelete);
                AddAuthorizationHeader(httpWebRequest, bucketName, null);
                httpWebResponse = GetWebResponse(httpWebRequest);
                if (httpWebResponse != null)
                {
                    // S3 answers a successful bucket delete with 204 No Content; error statuses
                    // throw from GetWebResponse, and any other success status leaves the result
                    // false.
                    if (httpWebResponse.StatusCode == HttpStatusCode.NoContent)
                    {
                        deleted = true;
                    }
                }
            }
            catch (AmazonException)
            {
                throw;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (httpWebResponse != null)
                    httpWebResponse.Close();
            }
            return deleted;
        }

        /// <summary>
        /// Create bucket in the Amazon S3.
        /// </summary>
        /// <param name="bucketName"></param>
        /// <returns></returns>
        public void CreateBucket(string bucketName)
        {
            CheckBucketNameForNull(bucketName);
            CheckConnection();
            // The name is checked locally first, so an invalid name fails with invalidBucketMsg
            // before any request is made.
            bool isValid = validateBucketName(bucketName);
            if (!isValid)
            {
                throw new Exception(Resources.invalidBucketMsg);
            }

            HttpWebRequest httpWebRequest = null;
            HttpWebResponse httpWebResponse = null;
            try
            {
                string url = CreateURL(bucketName, null, null);
                // A PUT with no body on the bucket URL asks S3 to create the bucket; success is
                // shown only by the absence of an exception.
                httpWebRequest = CreateWebRequest(url, HttpPut);
                AddAuthorizationHeader(httpWebRequest, bucketName, null);
                httpWebResponse = GetWebResponse(httpWebRequest);
            }
            catch (AmazonException)
            {
                throw;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (httpWebResponse != null)
                    httpWebResponse.Close();
            }
        }

        #region Object Operations
        /// <summary>
        /// This function checks for null or empty variable bucketName
        /// </summary>
        /// <param name="bucketName"></param>
        /// <exception cref="Exception"></exception>
        private void CheckBucketNameForNull(string bucketName)
        {
            if (string.IsNullOrEmpty(bucketName))
            {
                throw new Exception(Resources.bucketNameNotNullMsg);
            }
        }

        /// <summary>
        /// This function checks for null or empty variable key.
        /// </summary>
        /// <param name="key"></param>
        /// <exception cref="Exception"></exception>
        private void CheckKeyForNull(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new Exception(Resources.keyNotNullMsg);
            }

        }
        /// <summary>
        /// Deletes the object from the aws bucket.
        /// </summary>
        /// <param name="bucketName"></param>
        /// <param name="key"></param>
        /// <exception cref="Exception"></exception>
        /// <returns></returns>
        public void DeleteObject(string bucketName, string key)
        {
            CheckBucketNameForNull(bucketName);
            CheckKeyForNull(key);
            CheckConnection();
            HttpWebResponse httpWebResponse = null;
            try
            {
                // As in the other object methods, the same encoded key goes into the URL and into
                // the signature.
                if (!string.IsNullOrEmpty(key)) key = AmazonS3Utils.UrlEncode(key);
                string url = CreateURL(bucketName, key, null);
                HttpWebRequest httpWebRequest = CreateWebRequest(url, HttpDelete);
                AddAuthorizationHeader(httpWebRequest, bucketName, key);
                httpWebResponse = GetWebResponse(httpWebRequest);
                return;
            }
            catch (AmazonException)
            {
                throw;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (httpWebResponse != null)
                    httpWebResponse.Close();

            }
        }

        /// <summary>
        /// Downloads the object from the aws bucket.
        /// </summary>
        /// <param name="bucketName"></param>
        /// <param name="key"></param>
        /// <param name="destination"></param>
        /// <exception cref="Exception"></exception>
        /// <returns></returns>
        public void DownloadObject(string bucketName, string key, string destination)
        {
            string tempDestination = null;
            totalBytesTransfered = 0;
            bool directoryFlag = false;
            IAclInfo fileWrapper = null;

            CheckBucketNameForNull(bucketName);
            CheckKeyForNull(key);
            if (string.IsNullOrEmpty(destination))
            {
                throw new Exception(Resources.fileNotNullMsg);
            }
            CheckConnection();
            // A destination ending in a slash or backslash treats the key as a folder marker: a
            // local directory is created, the response body is not read and only the metadata
            // headers are applied.
            if (destination.EndsWith("/") ||
                destination.EndsWith("\\"))
            {
                directoryFlag = true;
            }
            HttpWebResponse httpWebResponse = null;
            HttpWebRequest httpWebRequest = null;
            try
            {
                if (!string.IsNullOrEmpty(key)) key = AmazonS3Utils.UrlEncode(key);
                string url = CreateURL(bucketName, key, null);
                httpWebRequest = CreateWebRequest(url, HttpGet);
                AddAuthorizationHeader(httpWebRequest, bucketName, key);
                // A cancel set before the request is sent is consumed here and no request goes
                // out.
                if (fileTransferCanceled)
                {
                    fileTransferCanceled = false;
                    return;
                }
                httpWebResponse = GetWebResponse(httpWebRequest);
                if (httpWebResponse != null)
                {
                    if (directoryFlag)
                    {
                        if (!Directory.Exists(destination))
                        {
                            Directory.CreateDirectory(destination);
                        }
                        fileWrapper = new DirACLInfo(destination);
                    }
                    else
                    {
                        //prepare temp destination
                        if (File.Exists(destination))
                        {
                            // An existing file is kept until a complete copy exists: the body goes
                            // to the name GetRandomFileName returns and replaces the destination
                            // only after the copy finishes.
                            tempDestination = AmazonS3Utils.GetRandomFileName(destination);
                            try
                            {
                                CopyStreamToFile(httpWebResponse.GetResponseStream(), tempDestination);
                                // On cancel or pause the partial temporary file is removed in the
                                // finally block below, and the original file is kept.
                                if (fileTransferCanceled || pauseTask)
                                {
                                    fileTransferCanceled = false;
                                    return;
                                }
                                // File.Move fails when the target exists, so the old file is
                                // deleted first; between these two calls the destination briefly
                                // does not exist.
                                File.Delete(destination);
                                File.Move(tempDestination, destination);
                            }
                            catch
                            {
                                throw;
                            }
                            finally
                            {
                                if (File.Exists(tempDestination))
                                {
                                    File.Delete(tempDestination);
                                }
                            }
                        }
                        else
                        {
                            try
                            {
                                CopyStreamToFile(httpWebResponse.GetResponseStream(), destination);
                                // With no earlier file to preserve, a cancelled, paused or failed
                                // download deletes the partial file.
                                if (fileTransferCanceled || pauseTask)
                                {
                                    if (File.Exists(destination))
                                    {
                                        File.Delete(destination);
                                    }
                                    fileTransferCanceled = false;
                                    return;
                                }
                            }
                            catch
                            {
                                if (File.Exists(destination))
                                {
                                    File.Delete(destination);
                                }
                                throw;
                            }
                        }
                        fileWrapper = new FileACLInfo(destination);
                    }
                    if (fileWrapper != null)
                    {
                        try
                        {
                            // These are the x-amz-meta headers UploadObject writes, so an object
                            // uploaded by this class comes back with its owner, ACL, times and
                            // attributes; each is applied only when the header is present.
                            if (httpWebResponse.Headers["x-amz-meta-owner"] != null)
                            {
                                string owner = httpWebResponse.Headers["x-amz-meta-owner"];
                                fileWrapper.ChangeOwner(owner);
                            }
                            if (httpWebResponse.Headers["x-amz-meta-acl"] != null)
                            {
                                string acl = httpWebResponse.Headers["x-amz-meta-acl"];
                                fileWrapper.SetAcL(acl);
                            }
                            if (httpWebResponse.Headers["x-amz-meta-creationtime"] != null)
                            {
                                // Convert.ToDateTime parses, in the current culture, text that
                                // UploadObject wrote with DateTime.ToString, so both ends need
                                // matching culture settings for the times to round-trip.
                                DateTime creationTime = Convert.ToDateTime(httpWebResponse.Headers["x-amz-meta-creationtime"]);
                                fileWrapper.CreationTime = creationTime;
                            }
                            if (httpWebResponse.Headers["x-amz-meta-lastwritetime"] != null)
                            {
                                DateTime lastWriteTime = Convert.ToDateTime(httpWebResponse.Headers["x-amz-meta-lastwritetime"]);
                                fileWrapper.ModifiedTime = lastWriteTime;
                            }
                            if (httpWebResponse.Headers["x-amz-meta-attributes"] != null)
                            {
                                string fileAttributes = httpWebResponse.Headers["x-amz-meta-attributes"];
                                fileWrapper.SetFileAttributes(fileAttributes);
                            }
                        }
                        catch (IOException)
                        {
                            //Folders will throw IO Exception while changing creation and last write time
                            if (!directoryFlag)
                                throw;
                        }
                        catch
                        {
                            throw;
                        }
                        fileWrapper.Close();
                    }
                }
            }
            catch (AmazonException awsException)
            {
                // For a directory destination a missing folder-marker object is not an error; the
                // call returns before any directory is created.
                if (directoryFlag && awsException.code == "NoSuchKey")
                {
                    return;
                }
                throw;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (httpWebResponse != null)
                    httpWebResponse.Close();

                // Removes any temporary file still present when the method exits, whichever path
                // led here.
                if (!string.IsNullOrEmpty(tempDestination))
                {
                    if (File.Exists(tempDestination))
                    {
                        File.Delete(tempDestination);
                    }
                }
            }
        }

        /// <summary>
        /// Decides whether a download should run for a key. It returns false, after reporting the
        /// object's size so progress totals still advance, when the local time text equals
        /// LastModified or OverwriteFlag is false; it returns true when they differ or the object
        /// is missing. The local time text stays empty when the path does not exist, and
        /// requestProcessSec receives the elapsed seconds in the finally block.
        /// </summary>
        public bool CheckFileForRestore(string bucketName, string path, string key)
        {
            DateTime startTime = DateTime.Now;
            CheckBucketNameForNull(bucketName);
            CheckKeyForNull(key);
            string fileLastModified = string.Empty;
            S3ObjectInfo s3ObjectInfo;
            if (path.EndsWith("/") ||
                path.EndsWith("\\"))
            {
                if (Directory.Exists(path))
                {
                    DateTime fileTime = Directory.GetLastWriteTime(path);
                    fileLastModified = fileTime.ToString();
                }
            }
            else
            {
                if (File.Exists(path))
                {
                    DateTime fileTime = File.GetLastWriteTime(path);
                    fileLastModified = fileTime.ToString();
                }
            }
            try
            {
                s3ObjectInfo = GetObjectMetaData(bucketName, key);
                if (s3ObjectInfo != null)
                {
                    if (fileLastModified.Equals(s3ObjectInfo.LastModified) || !OverwriteFlag)
                    {
                        //don't download
                        if (fileTransferStatus != null)
                        {
                            fileTransferStatus(s3ObjectInfo.Size);
                        }
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            catch (AmazonException)
            {
                throw;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                TimeSpan processTime = DateTime.Now.Subtract(startTime);
                requestProcessSec = processTime.TotalSeconds;
            }
            return true;
        }

        /// <summary>
        /// Copies Stream to File. Corrects the destination path automatically
        /// </summary>
        /// <param name="dataStream"></param>
        /// <param name="destination"></param>
        private void CopyStreamToFile(Stream dataStream, string destination)
        {
            //correct destination directory
            FileInfo fi = new FileInfo(destination);
            // FileInfo.Directory is the parent folder; it is created when missing so a key with
            // nested folders can be written into a new tree.
            if (!fi.Directory.Exists)
            {
                Directory.CreateDirectory(fi.DirectoryName);
            }
            // File.OpenWrite opens an existing file without truncating it; DownloadObject calls
            // this only for a destination it found missing or for the name GetRandomFileName
            // returns.
            using (FileStream fileStream = File.OpenWrite(destination))
            {
                TransferData(dataStream, fileStream);
            }
            // The response stream is closed after the file handle is released; the caller still
            // closes the response itself.
            dataStream.Close();
        }

        /// <summary>
        /// Uploads the object from the aws bucket.
        /// </summary>
        /// <param name="bucketName"></param>
        /// <param name="path"></param>
        /// <param name="key"></param>
        /// <exception cref="Exception"></exception>
        /// <returns></returns>
        public string UploadObject(string bucketName, string path, string key)
        {
            totalBytesTransfered = 0;
            IAclInfo fileWrapper = null;
            bool directoryFlag = false;
            CheckBucketNameForNull(bucketName);
            CheckKeyForNull(key);
            if (path.EndsWith("/") ||
                path.EndsWith("\\"))
            {
                directoryFlag = true;
            }
            // Validation runs before any request: a file must exist and be at most maxSize, and a
            // directory must exist. The wrapper then supplies the local owner, ACL, times and
            // attributes for the metadata headers.
            if (!directoryFlag)
            {
                FileValidation(path);
                fileWrapper = new FileACLInfo(path);
            }
            else
            {
                DirValidation(path);
                fileWrapper = new DirACLInfo(path);
            }

            if (!string.IsNullOrEmpty(key)) key = AmazonS3Utils.UrlEncode(key);

            // The URL is built once and replaced only by a redirect's Location, so each attempt
            // after the first goes straight to the address S3 named.
            string url = CreateURL(bucketName, key, null);
            Stream fileStream = null;
            HttpWebResponse httpWebResponse = null;
            HttpWebRequest httpWebRequest = null;
            string eTag = null;
            int redirectCount = 0;
            // Each pass is one attempt with a new request; only a Redirect or TemporaryRedirect
            // leads to another pass, and because redirectCount is tested after it is incremented,
            // at most six attempts run before tooManyRedirectsMsg is thrown.
            do
            {
                try
                {
                    //Get the response from Amazon S3 link
                    httpWebRequest = CreateWebRequest(url, HttpPut); //Create the request for the link provided
                    string contentType = AmazonS3Utils.GetContentType(path);
                    httpWebRequest.ContentType = contentType;
                    // Metadata headers are added before AddAuthorizationHeader, so they are
                    // included in the signature. The wrapper is closed after each attempt, and a
                    // redirect opens a new one for the next.
                    if (fileWrapper != null)
                    {
                        string owner = fileWrapper.GetOwner();
                        string acl = fileWrapper.GetAcLInfo(false);
                        string fileAttributes = fileWrapper.GetFileAttributes();
                        httpWebRequest.Headers.Add("x-amz-meta-lastwritetime", fileWrapper.ModifiedTime.ToString());
                        httpWebRequest.Headers.Add("x-amz-meta-creationtime", fileWrapper.CreationTime.ToString());
                        httpWebRequest.Headers.Add("x-amz-meta-owner", owner);
                        httpWebRequest.Headers.Add("x-amz-meta-acl", acl);
                        httpWebRequest.Headers.Add("x-amz-meta-attributes", fileAttributes);
                        fileWrapper.Close();
                    }

                    if (directoryFlag)
                    {
                        // A directory is uploaded as an empty object that carries only the
                        // metadata headers.
                        httpWebRequest.ContentLength = 0;
                        AddAuthorizationHeader(httpWebRequest, bucketName, key);
                    }
                    else
                    {
                        // Pause and cancel are checked before the file is opened, so a stopped
                        // task reads nothing; only the cancel flag is cleared.
                        if (pauseTask)
                        {
                            return null;
                        }
                        if (fileTransferCanceled)
                        {
                            fileTransferCanceled = false;
                            return null;
                        }
                        fileStream = File.OpenRead(path);//Get the stream from the complete file path
                        long fileLength = fileStream.Length;//Get the length of the file
                        httpWebRequest.ContentLength = fileLength;//Set the content length of the request so that Amazon can confirm that we have submitted the complete data
                        // Above 1024 bytes the request waits for 100 Continue before sending the
                        // body, so a rejection such as a redirect or a bad signature arrives
                        // before the file is streamed. The setting lives on the ServicePoint
                        // shared by requests to the same host, so it stays on for later requests
                        // there.
                        if (fileLength > 1024)
                        {
                            httpWebRequest.ServicePoint.Expect100Continue = true;
                        }
                        // Timeout covers the whole request and is made infinite so large files are
                        // not cut off; ReadWriteTimeout, derived from the file length by
                        // AmazonS3Utils, still bounds each stalled read or write.
                        httpWebRequest.Timeout = Timeout.Infinite;
                        httpWebRequest.ReadWriteTimeout = AmazonS3Utils.ReadWriteTimeout(fileLength);
                        AddAuthorizationHeader(httpWebRequest, bucketName, key);
                        // The body streams straight to the connection because CreateWebRequest
                        // turns off write buffering, which is why ContentLength is set before this
                        // call.
                        AddDataToRequest(httpWebRequest, fileStream);
                        if (fileStream != null)
                        {
                            fileStream.Close();
                            fileStream = null;
                        }
                        // A pause during TransferData leaves the body short of ContentLength; the
                        // method returns null without waiting for a response.
                        if (pauseTask)
                        {
                            return null;
                        }
                    }
                    try
                    {
                        if (fileTransferCanceled)
                        {
                            fileTransferCanceled = false;
                            return null;
                        }
                        httpWebResponse = GetWebResponse(httpWebRequest);
                        if (httpWebResponse != null)
                        {
                            // The ETag S3 gives for the stored object is returned as the mark of a
                            // finished upload; stopped uploads return null instead.
                            eTag = httpWebResponse.Headers[HeaderEtag].ToString();
                        }
                        return eTag;
                    }
                    catch (AmazonException awsException)
                    {
                        if ("Redirect".Equals(awsException.code, StringComparison.OrdinalIgnoreCase) ||
                            "TemporaryRedirect".Equals(awsException.code, StringComparison.OrdinalIgnoreCase))
                        {
                            // The next attempt goes to the Location header of the redirect
                            // response, which CheckForErrors keeps in the exception's Data.
                            url = (string)awsException.Data[HeaderLocation];
                            fileWrapper = directoryFlag ? (IAclInfo)new DirACLInfo(path) : new FileACLInfo(path);
                        }
                        else
                        {
                            if ("PermanentRedirect".Equals(awsException.code, StringComparison.OrdinalIgnoreCase))
                            {
                                throw awsException;
                            }
                            else
                            {
                                throw awsException;
                            }
                        }
                    }
                }
                catch (AmazonException)
                {
                    throw;
                }
                catch (WebException)
                {
                    // A WebException raised while the cancel or pause flag is set is taken as the
                    // end of a stopped transfer and returns null instead of an error.
                    if (fileTransferCanceled)
                    {
                        fileTransferCanceled = false;
                        return null;
                    }
                    if (pauseTask)
                    {
                        return null;
                    }
                    throw;
                }
                catch
                {
                    throw;
                }
                finally
                {
                    if (fileStream != null)
                    {
                        fileStream.Close();
                        fileStream = null;
                    }
                    if (httpWebResponse != null)
                    {
                        httpWebResponse.Close();
                    }
                }
                redirectCount++;
            }
            while (redirectCount <= 5);
            throw new Exception(Resources.tooManyRedirectsMsg);
        }

        /// <summary>
        /// Unlike CheckFileForRestore, this requires the local path to exist (validation throws
        /// otherwise) and ignores OverwriteFlag. It returns true, after reporting the object's
        /// size, only when the local time text equals the object's LastModified, and false when
        /// they differ or the object is missing; requestProcessSec again receives the elapsed
        /// seconds.
        /// </summary>
        public bool IsOldFile(string bucketName, string path, string key)
        {
            DateTime startTime = DateTime.Now;
            CheckBucketNameForNull(bucketName);
            CheckKeyForNull(key);
            string fileLastModified = string.Empty;
            S3ObjectInfo s3ObjectInfo;
            if (path.EndsWith("/") ||
                path.EndsWith("\\"))
            {
                DirValidation(path);
                DateTime fileTime = Directory.GetLastWriteTime(path);
                fileLastModified = fileTime.ToString();
            }
            else
            {
                FileValidation(path);
                DateTime fileTime = File.GetLastWriteTime(path);
                fileLastModified = fileTime.ToString();
            }
            try
            {
                s3ObjectInfo = GetObjectMetaData(bucketName, key);
                if (s3ObjectInfo != null)
                {
                    if (fileLastModified.Equals(s3ObjectInfo.LastModified))
                    {
                        //don't download
                        if (fileTransferStatus != null)
                        {
                            fileTransferStatus(s3ObjectInfo.Size);
                        }
                        return true;
                    }
                }
            }
            catch (AmazonException)
            {
                throw;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                TimeSpan processTime = DateTime.Now.Subtract(startTime);
                requestProcessSec = processTime.TotalSeconds;
            }
            return false;
        }

        /// <summary>
        /// To check the bucket name for validation.
        /// </summary>
        /// <param name="bucketName"></param>
        /// <returns></returns>
        public bool validateBucketName(string bucketName)
        {
            Regex regexBucketName = new Regex("^[a-z0-9]([a-z0-9\\-]*[a-z0-9])?(\\.[a-z0-9]([a-z0-9\\-]*[a-z0-9])?)*$", RegexOptions.CultureInvariant);
            Regex regexIPAddress = new Regex("^[0-9]+\\.[0-9]+\\.[0-9]+\\.[0-9]+$", RegexOptions.CultureInvariant);
            bool isValid = false;
            // Accepted names are 3 to 63 characters of lowercase letters, digits and hyphens that
            // start and end with a letter or digit; dots and underscores are refused before the
            // patterns run. For example my-bucket-01 passes, while My-Bucket, ab, -abc and a.b.c
            // fail.
            if (bucketName != null && !(bucketName.Contains(".")) && !(bucketName.Contains("_")) && bucketName.Length >= 3 && bucketName.Length <= 63 && !regexIPAddress.IsMatch(bucketName) && regexBucketName.IsMatch(bucketName))
            {
                isValid = true;
            }
            return isValid;
        }
        #endregion

        /// <summary>
        /// function to get the required keys from the xml
        /// </summary>
        /// <param name="doc"></param>
        /// <returns>bucketGetResponse</returns>
        private BucketGetResponse GetKeysFromXML(XmlDocument doc)
        {
            List<S3ObjectInfo> s3ObjectInfoList = new List<S3ObjectInfo>();
            List<string> commonPrefixList = new List<string>();

            string name = null, prefix = null, marker = null, delimiter = null;
            int maxKeys = 0;
            bool isTruncated = false;
            string nextMarker = null;

            // Only a top-level element named ListBucketResult is read; its children are matched by
            // name in any order, and unknown elements are skipped.
            foreach (XmlNode n in doc.ChildNodes)
            {
                if (n.Name.Equals("ListBucketResult"))
                {
                    foreach (XmlNode node in n.ChildNodes)
                    {
                        if (node.Name.Equals("Name"))
                        {
                            name = AmazonS3Utils.GetXmlChildText(node);
                        }
                        else if (node.Name.Equals("Prefix"))
                        {
                            prefix = AmazonS3Utils.GetXmlChildText(node);
                        }
                        else if (node.Name.Equals("Marker"))
                        {
                            marker = AmazonS3Utils.GetXmlChildText(node);
                        }
                        else if (node.Name.Equals("Delimiter"))
                        {
                            delimiter = AmazonS3Utils.GetXmlChildText(node);
                        }
                        else if (node.Name.Equals("MaxKeys"))
                        {
                            maxKeys = int.Parse(AmazonS3Utils.GetXmlChildText(node));
                        }
                        else if (node.Name.Equals("IsTruncated"))
                        {
                            isTruncated = bool.Parse(AmazonS3Utils.GetXmlChildText(node));
                        }
                        else if (node.Name.Equals("NextMarker"))
                        {
                            nextMarker = AmazonS3Utils.GetXmlChildText(node);
                        }
                        else if (node.Name.Equals("CommonPrefixes"))
                        {
                            foreach (XmlNode cNode in node.ChildNodes)
                            {
                                if (cNode.Name.Equals("Prefix"))
                                {
                                    commonPrefixList.Add(AmazonS3Utils.GetXmlChildText(cNode));
                                }
                            }
                        }
                        else if (node.Name.Equals("Contents"))
                        {
                            // Fields missing from a Contents entry keep these defaults, so an
                            // entry without LastModified gets the current local time and one
                            // without Size gets 0.
                            string key = null;
                            DateTime lastModified = DateTime.Now;
                            string eTag = null;
                            long size = 0;
                            foreach (XmlNode cNode in node.ChildNodes)
                            {
                                if (cNode.Name.Equals("Key"))
                                {
                                    key = AmazonS3Utils.GetXmlChildText(cNode);
                                }
                                else if (cNode.Name.Equals("LastModified"))
                                {
                                    string modificationTime = AmazonS3Utils.GetXmlChildText(cNode);
                                    lastModified = DateTime.Parse(modificationTime);
                                }
                                else if (cNode.Name.Equals(HeaderEtag))
                                {
                                    eTag = AmazonS3Utils.GetXmlChildText(cNode);
                                }
                                else if (cNode.Name.Equals("Size"))
                                {
                                    size = long.Parse(AmazonS3Utils.GetXmlChildText(cNode));
                                }
                            }
                            // The bucket name is whatever Name element came earlier in the
                            // document; a Contents entry that precedes Name would carry null.
                            s3ObjectInfoList.Add(new S3ObjectInfo(name, key, lastModified, eTag, size));
                        }
                    }
                }
            }

            return new BucketGetResponse(name, prefix, marker, delimiter,
               maxKeys, isTruncated, nextMarker, s3ObjectInfoList, commonPrefixList);
        }
        /// <summary>
        /// Creates the url for the request.
        /// </summary>
        /// <param name="bucket"></param>
        /// <param name="key"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        private string CreateURL(string bucket, string key, SortedList query)
        {
            StringBuilder uri;
            // The variable is read on every call, so changing it affects the next request without
            // a new instance.
            string endpoint = Environment.GetEnvironmentVariable(EndpointVariable);
            if (!string.IsNullOrEmpty(endpoint))
            {
                // Another S3 endpoint (e.g. http://127.0.0.1:4568): path-style, the bucket goes into the path.
                uri = new StringBuilder(endpoint.TrimEnd('/') + "/" + (string.IsNullOrEmpty(bucket) ? "" : bucket + "/"));
            }
            else if (!string.IsNullOrEmpty(bucket))
            {
                // Without an override the bucket becomes part of the host name, and the key
                // follows the first slash of the path.
                uri = new StringBuilder("https://" + bucket + "." + AmazonS3Url + "/");
            }
            else
            {
                uri = new StringBuilder("https://" + AmazonS3Url + "/");
            }

            // The key is appended as given; the object methods pass it already URL-encoded.
            if (!string.IsNullOrEmpty(key)) uri.Append(key);

            // Query values are appended as stored, which is why GetKeysAsRawXML encodes them
            // before adding them.
            if (query != null)
            {
                uri.Append("?");
                bool first = true;
                foreach (string s in query.Keys)
                {
                    if (!first)
                    {
                        uri.Append("&");
                    }
                    else
                    {
                        first = false;
                    }
                    string val = (string)query[s];
                    uri.Append(s);
                    uri.Append("=");
                    uri.Append(val);
                }
            }
            return uri.ToString();
        }

        /// <summary>
        /// Check for the Internet/Network connection
        /// </summary>
        private void CheckConnection()
        {
            // Called before building a request in most public operations so a missing network
            // fails at once with NetworkException; UploadObject, Ping and GetObjectMetaData, and
            // the checks built on it, do not call it.
            if (!AmazonS3Utils.ConnectionExists())
            {
                throw new NetworkException(Resources.internetDownMsg);
            }
        }


        /// <summary>
        /// Check the file for validation.
        /// </summary>
        /// <param name="path"></param>
        private void FileValidation(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new Exception(Resources.fileNotNullMsg);
            }
            if (!File.Exists(path))
            {
                throw new Exception(Resources.fileNotExistsMsg);
            }
            Stream fileStream = null;
            try
            {
                // The file is opened once to read its length, which also fails early on a file
                // that cannot be read; any failure here, including the size limit, is rethrown as
                // a plain Exception carrying only the message.
                fileStream = File.OpenRead(path);

                if (fileStream.Length > maxSize)
                {
                    throw new Exception(Resources.fileExceedsLimitMsg);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                if (fileStream != null)
                    fileStream.Close();
            }
        }

        /// <summary>
        /// check the directory for validation
        /// </summary>
        /// <param name="path"></param>
        private void DirValidation(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new Exception(Resources.dirNotNullMsg);
            }
            if (!Directory.Exists(path))
            {
                throw new Exception(Resources.dirNotExistsMsg);
            }
        }

        /// <summary>
        /// Gets the web response for the given httpWebRequest from AmazonS3.
        /// </summary>
        /// <param name="httpWebRequest"></param>
        /// <returns></returns>
        private HttpWebResponse GetWebResponse(HttpWebRequest httpWebRequest)
        {
            HttpWebResponse httpWebResponse = null;
            try
            {
                // Successful replies also pass through CheckForErrors, so a 204 or other non-200
                // status is inspected; for error statuses HttpWebRequest throws WebException, and
                // the error response is inspected in the catch instead.
                httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                CheckForErrors(httpWebResponse);
            }
            catch (WebException webException)
            {
                using (HttpWebResponse response = (HttpWebResponse)webException.Response)
                {
                    if (response != null)
                    {
                        // CheckForErrors throws an AmazonException when the body holds an S3
                        // error; otherwise the original WebException is rethrown, and the using
                        // block closes the error response either way.
                        CheckForErrors(response);
                    }
                    throw webException;
                }
            }
            return httpWebResponse;
        }

        /// <summary>
        /// Check for the error from the AmazonS3 and get the exact error.
        /// </summary>
        /// <param name="httpWebResponse"></param>
        private void CheckForErrors(HttpWebResponse httpWebResponse)
        {
            // Any status other than 200 has its body read; when it holds an Error element, the
            // Code and Message become an AmazonException, so
            // <Error><Code>NoSuchBucket</Code><Message>…</Message> gives code NoSuchBucket. The
            // groups are greedy, so with repeated tags they run to the last </Code> and
            // </Message>.
            if (httpWebResponse.StatusCode != HttpStatusCode.OK)
            {
                StreamReader myStreamReader = new StreamReader(httpWebResponse.GetResponseStream());
                string amazonResponseString = myStreamReader.ReadToEnd();
                if (amazonResponseString.IndexOf("<Error>") != -1)
                {
                    Match m = Regex.Match(amazonResponseString, "(<Error><Code>(.*)</Code><Message>(.*)</Message>).*(</Error>)?");

                    if (m.Success)
                    {
                        string bucketErrorCode = m.Groups[2].Value;
                        string bucketErrorMessage = m.Groups[3].Value;
                        AmazonException ex = new AmazonException(bucketErrorCode, bucketErrorMessage);
                        // The Location header travels in Data so UploadObject can resend to the
                        // address a Redirect or TemporaryRedirect names.
                        ex.Data[HeaderLocation] = httpWebResponse.Headers[HeaderLocation];
                        throw ex;
                    }
                }
            }
            // A 404 whose body reads as empty, as a HEAD reply's does, carries no error element,
            // so it is reported as NoSuchKey.
            if (httpWebResponse.StatusCode == HttpStatusCode.NotFound)
            {
                StreamReader myStreamReader = new StreamReader(httpWebResponse.GetResponseStream());
                string amazonResponseString = myStreamReader.ReadToEnd();
                if (string.IsNullOrEmpty(amazonResponseString))
                {
                    throw new AmazonException("NoSuchKey", Resources.noSuchkeyMsg);
                }
            }
        }

        /// <summary>
        /// Prepare the HTTP resource by adding fileStream to httpWebrequest.
        /// </summary>
        /// <param name="httpWebRequest"></param>
        /// <param name="fileStream"></param>
        private HttpWebRequest AddDataToRequest(HttpWebRequest httpWebRequest, Stream fileStream)
        {
            // Closing the request stream completes the body; if TransferData stopped early for
            // cancel or pause, fewer bytes than ContentLength have been written.
            Stream requestStream = httpWebRequest.GetRequestStream();
            TransferData(fileStream, requestStream);
            requestStream.Close();
            return httpWebRequest;

        }

        private void TransferData(Stream inputStream, Stream outputStream)
        {
            // Resets the shared counter, then copies in 51,200-byte reads until the input ends or
            // the cancel or pause flag is seen between reads.
            totalBytesTransfered = 0;
            DateTime startTime = new DateTime();
            DateTime endTime = new DateTime();
            int buffSize = 50 * 1024;
            byte[] buffer = new byte[buffSize];
            int totalBytesRead = 0;
            int bytesRead = 0;
            // get the start time..
            startTime = DateTime.Now;

            while (!fileTransferCanceled && !this.pauseTask)
            {
                bytesRead = inputStream.Read(buffer, 0, buffer.Length);

                if (bytesRead == 0)
                {
                    // The last partial chunk is reported when the input ends; a 716,800-byte file,
                    // for example, gives reports of 307,200, 307,200 and 102,400 bytes.
                    if (fileTransferStatus != null && totalBytesRead != 0)
                    {
                        //get the end time...
                        endTime = DateTime.Now;
                        CalculateSpeed(startTime, endTime, totalBytesRead);
                        fileTransferStatus(totalBytesRead);
                    }
                    break;
                }
                outputStream.Write(buffer, 0, bytesRead);
                totalBytesRead += bytesRead;
                totalBytesTransfered += bytesRead;

                // Speed is measured per chunk, and the start time is reset after the callback
                // returns, so time spent in the callback does not lower the next figure.
                if (fileTransferStatus != null && totalBytesRead >= fileTransferCompletedSize)
                {
                    //get the end time...
                    endTime = DateTime.Now;
                    CalculateSpeed(startTime, endTime, totalBytesRead);
                    fileTransferStatus(totalBytesRead);
                    // get the start time..
                    startTime = DateTime.Now;
                    totalBytesRead = 0;
                }
            }

        }

        private void CalculateSpeed(DateTime stratTime, DateTime endTime, int bytesTransfered)
        {
            try
            {
                // Speed is kilobytes divided by elapsed seconds, rounded to the nearest whole
                // number; 307,200 bytes over 2 seconds gives 300 / 2 = 150 KB/s. A zero interval
                // leaves the previous value, and any exception is ignored with the same effect.
                TimeSpan timeSpan = endTime.Subtract(stratTime);
                double kbSpeed = bytesTransfered / (double)1024;

                if (timeSpan.TotalSeconds != 0)
                {
                    this.dataTransferSpeedKBPS = Convert.ToInt64(kbSpeed / timeSpan.TotalSeconds);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Creates the HTTPWebRequest.
        /// </summary>
        /// <param name="url"></param>
        /// <param name="method"></param>
        /// <returns></returns>
        private HttpWebRequest CreateWebRequest(string url, string method)
        {
            HttpWebRequest httpWebRequest = WebRequest.Create(url.ToString()) as HttpWebRequest;

            httpWebRequest.Method = method;
            // With write buffering off, upload bodies stream directly instead of being held in
            // memory, which requires every request that carries a body to set ContentLength before
            // its request stream is opened.
            httpWebRequest.AllowWriteStreamBuffering = false;

            if (!string.IsNullOrEmpty(proxyServer) && proxyPort != 0)
            {
                httpWebRequest.Proxy = new System.Net.WebProxy(proxyServer, proxyPort);
            }

            return httpWebRequest;
        }

        /// <summary>
        /// Signs the request: it adds an x-amz-date header when none is set, builds the canonical
        /// string from bucket, key and the request, signs it with the secret key and adds an
        /// Authorization header of the form AWS, access key id, colon, signature. Callers invoke it
        /// after setting the method, Content-Type and metadata headers, as UploadObject does.
        /// </summary>
        private void AddAuthorizationHeader(WebRequest request, string bucket, string key)
        {
            WebHeaderCollection requestHeaders = request.Headers;
            // Generate & Add x-amz-date header as UTC time.
            if (requestHeaders[HeaderAmzDate] == null)
            {
                // The invariant culture keeps day and month names in English whatever the thread
                // culture, and the time is taken in UTC to match the GMT suffix.
                string customDate = DateTime.UtcNow.ToString("ddd, dd MMM yyyy HH:mm:ss ", CultureInfo.InvariantCulture) + "GMT";
                requestHeaders.Add(HeaderAmzDate, customDate);
            }

            // Generate Canonical String
            string canonicalString = AmazonS3Utils.MakeCanonicalString(bucket, key, new SortedList(), request);

            // Encode using HMAC to create signature
            string encodedCanonical = AmazonS3Utils.Encode(awsSecretAccessKey, canonicalString, false);

            // Add the Authorization header
            requestHeaders.Add(HeaderAuthorization,
                "AWS " + awsAccessKeyId + ":" + encodedCanonical);
        }
    }
}
