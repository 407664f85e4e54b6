/*
 * Runs the backup service as a separate mono-service process for one xUnit collection, and lets
 * tests drive and observe it. The constructor saves three environment variables and points them at
 * a fresh temp root, registry folder and bucket. It then writes the first settings and hooks the
 * client callbacks before the first Start. Start and Stop both check the lock file that
 * mono-service writes, so either can be called again safely, and Ready restarts the service if
 * needed, waits for Idle and clears the recordings. The callback lists are filled under locks and
 * read only through copies, which WaitFor and WaitIdle poll through Until. Dispose stops the
 * service, deletes the root and restores the saved variables.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using AmazonS3Lib;
using HPOnlineBackupManager;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HPOnlineBackupService.Tests
{
    /// <summary>
    /// Ties this fixture to the "service" collection, so every test class in it shares one service
    /// process; the assembly attribute above keeps those classes from running in parallel.
    /// </summary>
    [CollectionDefinition("service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture> { }

    /// <summary>
    /// The backup service started as its user starts it (mono-service from the build's bin/), with its
    /// own home server folder (HOMESERVER_ROOT), registry (MONO_REGISTRY_PATH) and bucket on the S3
    /// stand-in (S3_ENDPOINT, default http://127.0.0.1:4568). Its IPC socket lives in this process's
    /// temp folder, where BackupClient looks for it. The client's callbacks are recorded here.
    /// </summary>
    public sealed class ServiceFixture : IDisposable
    {
        /// <summary>
        /// Used as both the access key and the secret key for every AmazonS3 call here, and as the
        /// access key that Settings writes.
        /// </summary>
        public const string Key = "S3RVER";
        /// <summary>
        /// Registry subkey under LocalMachine whose value named by Streaming is reset to 0 by Ready
        /// through SetRegistry.
        /// </summary>
        public const string QosKey = "Bandwidth Throttling";
        public const string Streaming = "streaming, playing";
        public readonly string Root, Bin, Bucket, Endpoint, Registry;
        public readonly BackupClient Client;
        private readonly string lockFile;
        /// <summary>
        /// Environment variables the constructor overrides; previous holds their earlier values at
        /// the same indexes, so Dispose can put them back, and a null there unsets the variable
        /// again.
        /// </summary>
        private readonly string[] variables = { "S3_ENDPOINT", "HOMESERVER_ROOT", "MONO_REGISTRY_PATH" };
        private readonly string[] previous;
        /// <summary>
        /// Callback recordings are written on whatever thread the client raises them, so each list
        /// is guarded by locking the list itself.
        /// </summary>
        private readonly List<StatusInfo> statuses = new List<StatusInfo>();
        private readonly List<Tuple<int, string>> progress = new List<Tuple<int, string>>();
        private readonly List<OnlineStorageList> summaries = new List<OnlineStorageList>();

        public ServiceFixture()
        {
            // Captured before any Set call below, so Dispose restores the values from outside the
            // fixture and not the ones set here.
            previous = variables.Select(Environment.GetEnvironmentVariable).ToArray();
            // An endpoint already set by the caller wins; it is then written back so this process
            // carries the same value that Start passes to the service.
            Endpoint = Environment.GetEnvironmentVariable("S3_ENDPOINT") ?? "http://127.0.0.1:4568";
            Environment.SetEnvironmentVariable("S3_ENDPOINT", Endpoint);
            // Ten hex characters of a new GUID give each run its own root and bucket, named
            // hpobs-<id> in both cases.
            string id = Guid.NewGuid().ToString("N").Substring(0, 10);
            Root = Path.Combine(Path.GetTempPath(), "hpobs-" + id);
            Registry = Path.Combine(Root, "registry");
            // Creating the shares folder also creates Root; Share later writes files beneath it.
            Directory.CreateDirectory(Path.Combine(Root, "shares"));
            Environment.SetEnvironmentVariable("HOMESERVER_ROOT", Root);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Registry);
            // The service binaries are looked for in bin/, two folders above the test assembly's
            // folder; Start runs HPOnlineBackupService.exe from there.
            Bin = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(ServiceFixture).Assembly.Location), "..", "..", "bin"));
            lockFile = Path.Combine(Root, "service.lock");
            Bucket = "hpobs-" + id;
            // The bucket is created on the endpoint before any settings naming it are written or
            // the service is launched.
            new AmazonS3(Key, Key).CreateBucket(Bucket);
            // First settings: the secret equals the key, overwrite is off, and no shares or times
            // are set with scheduling off; they are written before Start.
            Settings(Key, false, string.Empty, string.Empty, string.Empty, false);
            Client = BackupClient.getInstance();
            // Each callback only appends under its list's lock; Reset and the copying properties
            // take the same locks.
            Client.UpdateUIwithStatus = delegate(StatusInfo s) { lock (statuses) statuses.Add(s); };
            Client.UpdateProgress = delegate(int p, long eta, string files) { lock (progress) progress.Add(Tuple.Create(p, files)); };
            Client.UpdateOnlineSummayList = delegate(OnlineStorageList l) { lock (summaries) summaries.Add(l); };
            Start();
        }

        /// <summary>
        /// The service running and idle, no QoS flag set and nothing recorded yet.
        /// </summary>
        public void Ready()
        {
            // Clears the throttling flag first, so a value set by an earlier test does not carry
            // over.
            SetRegistry(QosKey, Streaming, 0);
            // Start returns at once while the lock file exists, so this only relaunches a service
            // that a test stopped.
            Start();
            // Gives any running work up to two minutes to finish before the recordings are
            // dropped, so the test sees only callbacks raised after this point.
            Until(delegate { return Client.GetStatus().workStatus == HPOnlineBackupManager.WorkStatus.Idle; }, 120);
            Reset();
        }

        public void Settings(string secret, bool overwrite, string shares, string start, string end, bool enable)
        {
            // Loads the stored file first, so any field not set below keeps its saved value.
            BackupConfigSettings settings = new BackupConfigSettings();
            settings.LoadSettings();
            settings.AmazonS3AccessKey = Key;
            settings.AmazonS3SecretKey = secret;
            settings.BucketName = Bucket;
            settings.OverwriteFlag = overwrite;
            settings.ScheduleShares = shares;
            settings.ScheduleStartTime = start;
            settings.ScheduleEndTime = end;
            settings.EnableScheduleBackup = enable;
            settings.SaveSettings();
        }

        /// <summary>
        /// A schedule window around now as the settings tab writes it ("h:mm tt"), inside one day.
        /// </summary>
        public static string[] Window()
        {
            DateTime now = DateTime.Now;
            // Before 00:30 the start is pinned to midnight rather than going back into the
            // previous day; at 00:10 this gives ["12:00 AM", "12:40 AM"], and at 14:05 it gives
            // ["1:35 PM", "2:35 PM"].
            string start = now.TimeOfDay < TimeSpan.FromMinutes(30) ? "12:00 AM" : Time(now.AddMinutes(-30), "h:mm tt");
            return new string[] { start, Time(now.AddMinutes(30), "h:mm tt") };
        }

        public static string Time(DateTime time, string format)
        {
            // The invariant culture keeps digits and the AM/PM designators fixed whatever the
            // machine's culture is.
            return time.ToString(format, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Writes a zero-filled file of size bytes under Root/shares/share, creating any missing
        /// folders, and returns its full path.
        /// </summary>
        public string Share(string share, string relativePath, int size)
        {
            string path = Path.Combine(Root, "shares", share, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, new byte[size]);
            return path;
        }

        public void Start()
        {
            // The lock file is mono-service's record of a running instance, so its presence means
            // the service is already up.
            if (File.Exists(lockFile))
                return;
            string exe = Path.Combine(Bin, "HPOnlineBackupService.exe");
            // -l names the lock file, which Stop later reads for the pid, and -d names the folder
            // to run in.
            ProcessStartInfo info = new ProcessStartInfo("mono-service", "-l:" + lockFile + " -d:" + Bin + " " + exe);
            info.UseShellExecute = false;
            // The child gets the same root, registry and endpoint, and this process's temp folder
            // as TMPDIR, so its IPC socket lands where BackupClient looks.
            info.EnvironmentVariables["HOMESERVER_ROOT"] = Root;
            info.EnvironmentVariables["TMPDIR"] = Path.GetTempPath();
            info.EnvironmentVariables["S3_ENDPOINT"] = Endpoint;
            // MONO_IOMAP=all makes Mono tolerate backslashes and case differences in paths.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Registry;
            // WaitForExit only waits for the launcher process; whether the service is ready is
            // polled below.
            Process.Start(info).WaitForExit();
            // Any exception from GetStatus counts as not up yet; after 30 s Until throws
            // TimeoutException.
            Until(delegate { try { return Client.GetStatus() != null; } catch { return false; } }, 30);
            Client.LogOn();
        }

        /// <summary>
        /// Stops the service as mono-service is stopped: SIGTERM to the process in its lock file.
        /// </summary>
        public void Stop()
        {
            if (!File.Exists(lockFile))
                return;
            // The pid written by mono-service is the first thing read from the lock file.
            int pid = int.Parse(File.ReadAllText(lockFile).Trim());
            // kill with no signal option sends SIGTERM.
            Process.Start("kill", pid.ToString()).WaitForExit();
            // GetProcessById throws ArgumentException once the process is gone, which counts as
            // stopped.
            Until(delegate { try { return Process.GetProcessById(pid).HasExited; } catch (ArgumentException) { return true; } }, 30);
            // Removing the lock file lets the next Start launch a new process.
            File.Delete(lockFile);
        }

        public void Reset()
        {
            lock (statuses) statuses.Clear();
            lock (progress) progress.Clear();
            lock (summaries) summaries.Clear();
        }

        /// <summary>
        /// Each property returns a copy made under the lock, so callers can enumerate it while
        /// callbacks keep arriving.
        /// </summary>
        public List<StatusInfo> Statuses { get { lock (statuses) return new List<StatusInfo>(statuses); } }
        public List<Tuple<int, string>> Progress { get { lock (progress) return new List<Tuple<int, string>>(progress); } }
        public List<OnlineStorageList> Summaries { get { lock (summaries) return new List<OnlineStorageList>(summaries); } }

        /// <summary>
        /// Waits for a status the service sent with that status message.
        /// </summary>
        public StatusInfo WaitFor(string statusMessage, int seconds = 60)
        {
            // Null statuses are skipped, and the first match is returned; it may predate the call
            // unless Reset ran first.
            Until(delegate { return Statuses.Any(s => s != null && s.statusMessage == statusMessage); }, seconds);
            return Statuses.First(s => s != null && s.statusMessage == statusMessage);
        }

        /// <summary>
        /// Waits until the work ended: its status is cleared (work type None) after the files are saved.
        /// </summary>
        public void WaitIdle(int seconds = 60)
        {
            // Any recorded status with WorkType.None ends the wait, including one from before the
            // work began, so a test has to clear the recordings first.
            Until(delegate { return Statuses.Any(s => s != null && s.workType == WorkType.None); }, seconds);
        }

        public static void Until(Func<bool> condition, int seconds)
        {
            // The condition is checked, then rechecked every 200 ms; the check after the deadline
            // passes is the last one before TimeoutException is thrown.
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!Holds(condition))
            {
                if (DateTime.Now > end)
                    throw new TimeoutException("condition not met in " + seconds + " s");
                Thread.Sleep(200);
            }
        }

        /// <summary>
        /// A file the service is writing at that moment reads as not yet there.
        /// </summary>
        private static bool Holds(Func<bool> condition)
        {
            // Only XmlException and IOException are swallowed; any other exception from the
            // condition reaches the caller of Until.
            try { return condition(); }
            catch (Exception ex) when (ex is System.Xml.XmlException || ex is IOException) { return false; }
        }

        public List<string> Keys()
        {
            List<string> keys = new List<string>();
            // Every BucketGetResponse yielded by GetKeys adds its keys, in the order they come.
            foreach (BucketGetResponse response in new AmazonS3(Key, Key).GetKeys(Bucket, null, null, 0, null))
                keys.AddRange(response.KeyList.Select(k => k.Key));
            return keys;
        }

        public void SetRegistry(string key, string name, int value)
        {
            // CreateSubKey opens the key or creates it; with MONO_REGISTRY_PATH set, Mono stores
            // it under Registry, the same path the service gets.
            RegistryKey regKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(key);
            regKey.SetValue(name, value);
            regKey.Close();
        }

        public WorkStatusLog WorkStatus()
        {
            // Reads the status log from disk at call time, so a test sees what the service has
            // written so far.
            WorkStatusLog log = new WorkStatusLog();
            log.LoadStatusInfo();
            return log;
        }

        public void SaveSummary(OnlineStorageList list)
        {
            // Loads the stored summary so that only its storage list is replaced before saving.
            OnlineSummaryInfo summary = new OnlineSummaryInfo();
            summary.LoadSummaryInfo();
            summary.OnlineStorageListInfo = list;
            summary.SaveSummaryInfo();
        }

        public void Dispose()
        {
            // The service is stopped before Root is deleted, since its lock file and data live
            // there.
            Stop();
            // An IOException from a folder still in use is ignored, so the variables are still
            // restored.
            try { Directory.Delete(Root, true); } catch (IOException) { }
            for (int i = 0; i < variables.Length; i++)
                Environment.SetEnvironmentVariable(variables[i], previous[i]);
        }
    }
}
