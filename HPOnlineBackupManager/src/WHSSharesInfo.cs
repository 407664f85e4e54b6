/*
 * Takes a snapshot of the server's shares, from name to path, when constructed and answers lookups
 * from it. It returns the paths for a list of share names, all share names, or the name for a
 * given path. Shares changed later aren't seen until a new instance is made.
 */
using System;
using System.Collections.Generic;
using Microsoft.HomeServer.SDK.Interop.v1;
using System.Collections;
using System.IO;

namespace HPOnlineBackupManager
{
    public class WHSSharesInfo
    {
        /// <summary>
        /// Keyed by share name with the default string comparer, so lookups are case-sensitive and
        /// names come back sorted.
        /// </summary>
        private SortedList<string, string> sharesInfo;
        public WHSSharesInfo()
        {
            sharesInfo = new SortedList<string, string>();
            WHSInfoClass whsInfo = new WHSInfoClass();
            Array whsShareArray = whsInfo.GetShareInfo();
            IEnumerator shareInfoEnu = whsShareArray.GetEnumerator();
            while (shareInfoEnu.MoveNext())
            {
                IShareInfo shareInfo = (IShareInfo)shareInfoEnu.Current;
                // If two shares report the same name, the first path is kept.
                if (!sharesInfo.ContainsKey(shareInfo.Name))
                {
                    sharesInfo.Add(shareInfo.Name, shareInfo.Path);
                }
            }
        }

        /// <summary>
        /// Keeps the caller's order and skips empty or unknown names, so the result can be shorter
        /// than the input.
        /// </summary>
        public string[] GetSharePaths(string[] sharesList)
        {
            List<string> sharesListPath = new List<string>();
            if (null != sharesInfo)
            {
                foreach (string share in sharesList)
                {
                    if (!string.IsNullOrEmpty(share) && sharesInfo.ContainsKey(share))
                    {
                        sharesListPath.Add(sharesInfo[share]);
                    }
                }
            }
            return sharesListPath.ToArray();
        }
        public string[] GetShares()
        {
            List<string> sharesList = new List<string>();
            if (null != sharesInfo)
            {
                foreach (string share in sharesInfo.Keys)
                {
                    sharesList.Add(share);
                }
            }
            return sharesList.ToArray();
        }

        /// <summary>
        /// The path compare ignores case using the invariant culture, and the directory must also
        /// exist right now; otherwise the result is null.
        /// </summary>
        public string GetShareByPath(string path)
        {
            if (null != sharesInfo)
            {
                foreach (string key in sharesInfo.Keys)
                {
                    if (!string.IsNullOrEmpty(path) && sharesInfo[key].Equals(path, StringComparison.InvariantCultureIgnoreCase) && Directory.Exists(path))
                    {
                        return key;
                    }
                }
            }
            return null;
        }
    }

}
