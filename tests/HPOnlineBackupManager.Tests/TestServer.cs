using System;
using System.IO;
using System.Resources;
using HPOnlineBackupManager;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace HPOnlineBackupManager.Tests
{
    /// <summary>
    /// One home server folder (HOMESERVER_ROOT) for the whole test assembly, since BackupUtils.Ddrive
    /// is read once: shares Music (a.mp3 2 KB, sub/b.txt 1 KB), Photos (empty) and Users (alice/x.txt
    /// 3 KB). The S3 stand-in is S3_ENDPOINT (default http://127.0.0.1:4568).
    /// </summary>
    public abstract class ServerTest
    {
        protected ServerTest()
        {
            TestServer.Init();
        }
    }

    internal static class TestServer
    {
        public const string AccessKey = "S3RVER";
        public const string SecretKey = "S3RVER";
        public static readonly string Root;
        public static readonly string AppFolder;

        static TestServer()
        {
            // An endpoint already set from outside is kept; only an unset or empty one gets the
            // default.
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("S3_ENDPOINT")))
                Environment.SetEnvironmentVariable("S3_ENDPOINT", "http://127.0.0.1:4568");
            // The random twelve-character suffix keeps test runs that happen at the same time out
            // of each other's folders.
            Root = Path.Combine(Path.GetTempPath(), "hpobm-" + Guid.NewGuid().ToString("N").Substring(0, 12));
            // Saved so the unload handler can restore the caller's value, null included.
            string previousRoot = Environment.GetEnvironmentVariable("HOMESERVER_ROOT");
            Environment.SetEnvironmentVariable("HOMESERVER_ROOT", Root);
            WriteFile("shares/Music/a.mp3", 2048);
            WriteFile("shares/Music/sub/b.txt", 1024);
            WriteFile("shares/Users/alice/x.txt", 3072);
            Directory.CreateDirectory(Path.Combine(Root, "shares/Photos"));
            // Follows the <root>/folders/{GUID} layout that GetApplicationFolder uses; this line
            // only builds the path and creates no folder.
            AppFolder = Path.Combine(Root, "folders/{6f8b59fa-07a0-46d2-b10c-034ea1b39ab0}/HPOnlineBackup");
            AppDomain.CurrentDomain.DomainUnload += delegate
            {
                Environment.SetEnvironmentVariable("HOMESERVER_ROOT", previousRoot);
                Directory.Delete(Root, true);
            };
        }

        /// <summary>
        /// Runs the static constructor before a test touches BackupUtils.
        /// </summary>
        public static void Init()
        {
        }

        public static string WriteFile(string relativePath, int size)
        {
            string path = Path.Combine(Root, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // The files are all zero bytes, so only their sizes matter.
            File.WriteAllBytes(path, new byte[size]);
            return path;
        }

        public static string Resource(string name)
        {
            // Looks the name up in the resources embedded in BackupUtils' assembly for the current
            // UI culture, and returns null for an unknown name.
            return new ResourceManager("HPOnlineBackupManager.Properties.Resources", typeof(BackupUtils).Assembly).GetString(name);
        }
    }
}
