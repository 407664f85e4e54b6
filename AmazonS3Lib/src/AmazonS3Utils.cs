using System;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Xml;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Web;

namespace AmazonS3Lib
{
    /// <summary>
    /// Helpers of the S3 REST client: encoding, signing (signature version 2) and small I/O tasks.
    /// </summary>
    public static class AmazonS3Utils
    {
        private const string AmzHeaderPrefix = "x-amz-";
        private const string AmzDateHeader = "x-amz-date";

        /// <summary>
        /// Reads the whole response body as text and closes the stream.
        /// </summary>
        public static string StreamResponseToString(Stream responseStream)
        {
            using (StreamReader reader = new StreamReader(responseStream, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Encodes a key as it goes into the URL path and into the signed resource: UTF-8, every
        /// byte outside A-Z a-z 0-9 - _ . ~ as %XX, the "/" separators kept.
        /// </summary>
        public static string UrlEncode(string key)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(key))
            {
                char c = (char)b;
                if ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') ||
                    c == '-' || c == '_' || c == '.' || c == '~' || c == '/')
                {
                    sb.Append(c);
                }
                else
                {
                    sb.Append('%').Append(b.ToString("X2"));
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// A temporary file name beside the destination, for a download that must not spoil the
        /// existing file until it is complete.
        /// </summary>
        public static string GetRandomFileName(string destination)
        {
            return destination + "." + Path.GetRandomFileName();
        }

        /// <summary>
        /// The MIME type of a file from its extension; application/octet-stream when unknown.
        /// </summary>
        public static string GetContentType(string path)
        {
            return MimeMapping.GetMimeMapping(path);
        }

        /// <summary>
        /// Read/write timeout in milliseconds for a transfer of the given size: five minutes, plus
        /// one second per megabyte.
        /// </summary>
        public static int ReadWriteTimeout(long size)
        {
            long timeout = 5 * 60 * 1000L + size / 1024L;
            return timeout > int.MaxValue ? int.MaxValue : (int)timeout;
        }

        /// <summary>
        /// True when a network connection is available.
        /// </summary>
        public static bool ConnectionExists()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }

        /// <summary>
        /// The text content of an XML element.
        /// </summary>
        public static string GetXmlChildText(XmlNode node)
        {
            return node.InnerText;
        }

        /// <summary>
        /// The string to sign of S3 signature version 2: method, Content-MD5, Content-Type and Date
        /// (empty when x-amz-date is sent), the x-amz-* headers (lower case, sorted, "name:value"),
        /// then the resource "/bucket/key" with the sub-resources given in query.
        /// </summary>
        public static string MakeCanonicalString(string bucket, string key, SortedList query, WebRequest request)
        {
            StringBuilder buf = new StringBuilder();
            buf.Append(request.Method).Append("\n");
            buf.Append(request.Headers["Content-MD5"]).Append("\n");
            buf.Append(request.Headers["Content-Type"]).Append("\n");
            if (request.Headers[AmzDateHeader] == null)
            {
                buf.Append(request.Headers["Date"]);
            }
            buf.Append("\n");

            SortedList<string, string> amzHeaders = new SortedList<string, string>(StringComparer.Ordinal);
            foreach (string name in request.Headers.AllKeys)
            {
                string lowerName = name.ToLowerInvariant();
                if (lowerName.StartsWith(AmzHeaderPrefix))
                {
                    amzHeaders[lowerName] = request.Headers[name].Trim();
                }
            }
            foreach (KeyValuePair<string, string> header in amzHeaders)
            {
                buf.Append(header.Key).Append(":").Append(header.Value).Append("\n");
            }

            buf.Append("/");
            if (!string.IsNullOrEmpty(bucket))
            {
                buf.Append(bucket);
                if (!string.IsNullOrEmpty(key))
                {
                    buf.Append("/").Append(key);
                }
            }
            if (query != null && query.Count > 0)
            {
                string separator = "?";
                foreach (DictionaryEntry entry in query)
                {
                    buf.Append(separator).Append(entry.Key);
                    if (entry.Value != null)
                    {
                        buf.Append("=").Append(entry.Value);
                    }
                    separator = "&";
                }
            }
            return buf.ToString();
        }

        /// <summary>
        /// The signature: HMAC-SHA1 of the canonical string with the secret key, in base64
        /// (URL-encoded when asked, for a query string).
        /// </summary>
        public static string Encode(string awsSecretAccessKey, string canonicalString, bool urlEncode)
        {
            using (HMACSHA1 hmac = new HMACSHA1(Encoding.UTF8.GetBytes(awsSecretAccessKey)))
            {
                string signature = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(canonicalString)));
                return urlEncode ? HttpUtility.UrlEncode(signature) : signature;
            }
        }
    }
}
