// Stand-in for the home server SDK (Microsoft.HomeServer.SDK.Interop.v1), with only the members
// the add-in calls. It serves one local folder that stands for the server's data drive D:, named by
// the environment variable HOMESERVER_ROOT ("D:\" when unset): each subfolder of <root>/shares is a
// share whose Path is that subfolder, so is each user's own folder (a subfolder of <root>/shares/Users,
// named after the user, as the server makes one for each user account), and the application folder of a GUID is <root>/folders/{GUID},
// made when missing.
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.HomeServer.SDK.Interop.v1
{
    public interface IShareInfo
    {
        string Name { get; }
        string Path { get; }
    }

    public interface IApplicationFolder
    {
        string Path { get; }
    }

    public class WHSInfoClass
    {
        private static string Root
        {
            get { return Environment.GetEnvironmentVariable("HOMESERVER_ROOT") ?? @"D:\"; }
        }

        /// <summary>
        /// The shares of the server: one per subfolder of &lt;root&gt;/shares, and one per user's
        /// folder under &lt;root&gt;/shares/Users.
        /// </summary>
        public Array GetShareInfo()
        {
            List<IShareInfo> shares = new List<IShareInfo>();
            string sharesFolder = Path.Combine(Root, "shares");
            if (Directory.Exists(sharesFolder))
            {
                foreach (string folder in Directory.GetDirectories(sharesFolder))
                {
                    shares.Add(new ShareInfo(Path.GetFileName(folder), folder));
                    if (Path.GetFileName(folder).Equals("Users", StringComparison.OrdinalIgnoreCase))
                    {
                        foreach (string userFolder in Directory.GetDirectories(folder))
                        {
                            shares.Add(new ShareInfo(Path.GetFileName(userFolder), userFolder));
                        }
                    }
                }
            }
            return shares.ToArray();
        }

        /// <summary>
        /// The folder an application keeps its own files in: &lt;root&gt;/folders/{GUID}.
        /// </summary>
        public IApplicationFolder GetApplicationFolder(Guid applicationId)
        {
            string folder = Path.Combine(Path.Combine(Root, "folders"), applicationId.ToString("B"));
            Directory.CreateDirectory(folder);
            return new ApplicationFolder(folder);
        }

        private class ShareInfo : IShareInfo
        {
            private readonly string name;
            private readonly string path;

            public ShareInfo(string name, string path)
            {
                this.name = name;
                this.path = path;
            }

            public string Name { get { return name; } }
            public string Path { get { return path; } }
        }

        private class ApplicationFolder : IApplicationFolder
        {
            private readonly string path;

            public ApplicationFolder(string path)
            {
                this.path = path;
            }

            public string Path { get { return path; } }
        }
    }
}
