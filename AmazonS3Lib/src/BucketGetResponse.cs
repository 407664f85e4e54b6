using System;
using System.Collections.Generic;

namespace AmazonS3Lib
{
    /// <summary>
    /// One page of a bucket listing (ListBucketResult).
    /// </summary>
    public class BucketGetResponse
    {
        private string name;
        private string prefix;
        private string marker;
        private string delimiter;
        private int maxKeys;
        private bool isTruncated;
        private string nextMarker;
        private List<S3ObjectInfo> keyList;
        private List<string> commonPrefixList;

        public BucketGetResponse(string name, string prefix, string marker, string delimiter, int maxKeys,
            bool isTruncated, string nextMarker, List<S3ObjectInfo> keyList, List<string> commonPrefixList)
        {
            this.name = name;
            this.prefix = prefix;
            this.marker = marker;
            this.delimiter = delimiter;
            this.maxKeys = maxKeys;
            this.isTruncated = isTruncated;
            this.nextMarker = nextMarker;
            this.keyList = keyList;
            this.commonPrefixList = commonPrefixList;
        }

        public List<S3ObjectInfo> KeyList
        {
            get { return keyList; }
        }

        public bool IsTruncated
        {
            get { return isTruncated; }
        }

        public string NextMarker
        {
            get { return nextMarker; }
        }
    }
}
