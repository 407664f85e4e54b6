/*
 * Runs the backup service end to end through the ServiceFixture shared by the "service"
 * collection. Each test calls LogOn, Backup, Restore or a cancel method on the client, then checks
 * the status, progress and summary messages the fixture records, the keys stored in S3, and the
 * work-status and summary files. The constructor resets settings and recorded messages before
 * every test. Tests wait with WaitFor or WaitIdle because the work finishes after the client call
 * has returned.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using HPOnlineBackupManager;
using Xunit;

namespace HPOnlineBackupService.Tests
{
    /// <summary>
    /// The service's jobs through BackupClient, IPC, BackupServer, BackupServerManager, AmazonS3 and
    /// the S3 stand-in.
    /// </summary>
    [Collection("service")]
    public class BackupServiceTests
    {
        /// <summary>
        /// Every share file is stored under this prefix followed by the share name and the path
        /// inside the share.
        /// </summary>
        private const string Prefix = "HPOnlineBackup/shares/";
        private readonly ServiceFixture fx;

        public BackupServiceTests(ServiceFixture fixture)
        {
            fx = fixture;
            fx.Ready();
            // Correct key, overwrite off, no schedule shares or window, and scheduling turned off.
            fx.Settings(ServiceFixture.Key, false, string.Empty, string.Empty, string.Empty, false);
            fx.Reset();
        }

        [Fact]
        public void LogOnAnswersWithStatusLastWorkAndSavedSummary()
        {
            // Values are written to the files before LogOn, so the answers checked below must come
            // from the saved files.
            WorkStatusLog log = fx.WorkStatus();
            log.LastBackupStatus = "seeded status";
            log.SaveStatusInfo();
            OnlineStorageList seededList = new OnlineStorageList();
            seededList.AddtoList("Seeded", 7);
            fx.SaveSummary(seededList);

            fx.Client.LogOn();

            // LogOn sends exactly one status and one summary.
            StatusInfo status = fx.Statuses.Single();
            Assert.Equal(WorkStatus.Idle, status.workStatus);
            Assert.Equal("seeded status", status.lastBackupStatus);
            OnlineStorageObject seeded = (OnlineStorageObject)fx.Summaries.Single().StorageObjectList[0];
            Assert.Equal("Seeded", seeded.FoderName);
            Assert.Equal(7, seeded.Size);
            // GetStatus gives the same last-work values directly.
            Assert.Equal("seeded status", fx.Client.GetStatus().lastBackupStatus);
        }

        [Fact]
        public void BackupNowUploadsTheSharesReportsAndSavesAndSkipsUnchangedFiles()
        {
            // Sizes are in bytes: 2 KB for each of the three files, and 1 KB for alice's file.
            fx.Share("Music", "a.txt", 2048);
            fx.Share("Music", "sub/b.txt", 2048);
            fx.Share("Photos", "p.jpg", 2048);
            fx.Share("Users", "alice/u.txt", 1024);
            // An empty saved summary means the summary sent afterwards holds only this backup's
            // totals.
            fx.SaveSummary(new OnlineStorageList());

            fx.Client.Backup(new string[] { "Music", "Photos", "Users" });
            fx.WaitIdle();

            Assert.Contains(fx.Statuses, s => s.workStatus == WorkStatus.Busy && s.statusMessage == "Checking the backup request");
            // Folders get a key of their own ending in a slash, as Music/sub/ does.
            Assert.Subset(fx.Keys().ToHashSet(), new[] { "Music/a.txt", "Music/sub/", "Music/sub/b.txt", "Photos/p.jpg" }.Select(k => Prefix + k).ToHashSet());
            Assert.Contains(fx.Statuses, s => s.statusMessage == "The backup has started");
            Assert.Contains(fx.Statuses, s => s.statusMessage == "The backup completed");
            // The 6 counts the four files plus the sub and alice folders, in the same way
            // GetBackupSize counts entries.
            Assert.Contains(fx.Progress, p => p.Item2.StartsWith("0of6files have been transferred."));
            Assert.Contains(fx.Progress, p => p.Item1 > 0);
            WorkStatusLog log = fx.WorkStatus();
            Assert.Equal("The backup completed", log.LastBackupStatus);
            // 2 + 2 + 2 + 1 = 7 KB.
            Assert.Equal("7", log.LastBackupSize);
            Assert.NotEmpty(log.LastBackupTime);
            OnlineStorageList sent = fx.Summaries.Last();
            // Music has 4 (a.txt and b.txt), Photos 2 and alice 1; the Users share shows up as
            // alice. The list is sorted so the result does not depend on the order in which the
            // service sends entries.
            Assert.Equal(new[] { "Music:4", "Photos:2", "alice:1" }, sent.StorageObjectList.Cast<OnlineStorageObject>().Select(o => o.FoderName + ":" + o.Size).OrderBy(x => x, StringComparer.Ordinal));
            OnlineSummaryInfo saved = new OnlineSummaryInfo();
            saved.LoadSummaryInfo();
            Assert.Equal(3, saved.OnlineStorageListInfo.StorageObjectList.Count);

            fx.Reset();
            fx.Client.Backup(new string[] { "Music", "Photos", "Users" });
            fx.WaitIdle();
            // On the second run nothing has changed, so no file is uploaded and the recorded size
            // is 0.
            Assert.DoesNotContain(fx.Statuses, s => s.progressMessage.StartsWith("Uploading"));
            Assert.Equal("0", fx.WorkStatus().LastBackupSize);
        }

        [Fact]
        public void BackupWithAWrongSecretKeyEndsWithTheErrorStatus()
        {
            fx.Share("Wrong", "w.txt", 10);
            // With a wrong secret the S3 requests fail, and the backup ends with the error text.
            fx.Settings("not-the-secret", false, string.Empty, string.Empty, string.Empty, false);

            fx.Client.Backup(new string[] { "Wrong" });
            fx.WaitIdle();

            Assert.Contains(fx.Statuses, s => s.statusMessage.StartsWith("An error occurred during backup"));
            // The saved status holds a shorter text than the status message sent to the client.
            Assert.Equal("An error occurred", fx.WorkStatus().LastBackupStatus);
            Assert.DoesNotContain(fx.Keys(), k => k.StartsWith(Prefix + "Wrong/"));
        }

        [Fact]
        public void RestoreBringsFilesBackWithTheirTimesAndHonoursTheOverwriteFlag()
        {
            // A fixed time lets the test check that a restore sets each file's last write time
            // back to the time it was backed up with.
            DateTime time = new DateTime(2020, 1, 2, 10, 30, 0);
            string kept = fx.Share("Docs", "d.txt", 100);
            string gone = fx.Share("Docs", "inner/e.txt", 200);
            File.SetLastWriteTime(kept, time);
            File.SetLastWriteTime(gone, time);
            fx.Client.Backup(new string[] { "Docs" });
            fx.WaitIdle();
            // Removing the inner folder means the restore has to create it again.
            Directory.Delete(Path.GetDirectoryName(gone), true);
            File.WriteAllText(kept, "changed");
            string[] keys = { Prefix + "Docs/d.txt", Prefix + "Docs/inner/e.txt" };

            fx.Reset();
            fx.Client.Restore(keys, 1);
            fx.WaitIdle();
            Assert.Equal(200, new FileInfo(gone).Length);
            Assert.Equal(time, File.GetLastWriteTime(gone));
            // With overwrite off, the changed file is left alone while the missing file comes back
            // with its size and time.
            Assert.Equal("changed", File.ReadAllText(kept));
            Assert.Equal("The backup completed", fx.WorkStatus().LastRestoreStatus);
            Assert.NotEmpty(fx.WorkStatus().LastRestoreTime);

            // With overwrite on, the changed file is replaced and is again 100 bytes with its
            // original time.
            fx.Settings(ServiceFixture.Key, true, string.Empty, string.Empty, string.Empty, false);
            fx.Reset();
            fx.Client.Restore(keys, 1);
            fx.WaitIdle();
            Assert.Equal(100, new FileInfo(kept).Length);
            Assert.Equal(time, File.GetLastWriteTime(kept));
        }

        [Fact]
        public void WhileABackupRunsASecondIsRefusedAndAScheduledOneWaitsForIt()
        {
            // The 32 MB file keeps the first backup busy long enough for the next calls to arrive
            // while it is still running.
            fx.Share("Busy", "big.bin", 32 * 1024 * 1024);
            fx.Share("Pending", "p.txt", 10);
            string[] window = ServiceFixture.Window();
            fx.Settings(ServiceFixture.Key, false, "Pending", window[0], window[1], false);

            fx.Client.Backup(new string[] { "Busy" });
            // The second manual backup is refused with "in progress", while the scheduled request
            // is reported as pending and runs once the first backup ends.
            fx.Client.Backup(new string[] { "Pending" });
            fx.Client.ScheduleBackup();

            Assert.Contains(fx.Statuses, s => s.workStatus == WorkStatus.Busy && s.statusMessage == "Your backup is in progress");
            Assert.Contains(fx.Statuses, s => s.workType == WorkType.Backup && s.statusMessage == "The scheduled backup is pending");
            // 120 s allows for the large upload.
            fx.WaitFor("The backup completed", 120);
            fx.WaitFor("The scheduled backup completed");
            Assert.Contains(Prefix + "Busy/big.bin", fx.Keys());
            Assert.Contains(Prefix + "Pending/p.txt", fx.Keys());
        }

        [Fact]
        public void CancelBackupAndCancelRestoreStopTheWork()
        {
            string big = fx.Share("Big", "big.bin", 32 * 1024 * 1024);
            fx.Client.Backup(new string[] { "Big" });
            // Canceling straight after the start, before the 32 MB upload ends, leaves no key
            // behind.
            fx.Client.CancelBackup();
            fx.WaitFor("The backup was canceled");
            fx.WaitIdle();
            Assert.Equal("The backup was canceled", fx.WorkStatus().LastBackupStatus);
            Assert.DoesNotContain(Prefix + "Big/big.bin", fx.Keys());

            fx.Client.Backup(new string[] { "Big" });
            fx.WaitFor("The backup completed", 120);
            File.Delete(big);
            fx.Reset();
            // The local file was deleted first, so a canceled restore must leave no file at that
            // path.
            fx.Client.Restore(new string[] { Prefix + "Big/big.bin" }, 32 * 1024);
            fx.Client.CancelRestore();
            fx.WaitFor("The restore was canceled");
            fx.WaitIdle();
            Assert.Equal("The restore was canceled", fx.WorkStatus().LastRestoreStatus);
            Assert.False(File.Exists(big));
        }

        [Fact]
        public void AQosFlagPausesTheBackupUntilItIsCleared()
        {
            fx.Share("Held", "h.txt", 10);
            fx.Share("Later", "l.txt", 10);
            string[] window = ServiceFixture.Window();
            fx.Settings(ServiceFixture.Key, false, "Later", window[0], window[1], false);
            // Setting the streaming value under the QoS key to 1 makes the service suspend the
            // backup, which then shows the work type PauseBackup.
            fx.SetRegistry(ServiceFixture.QosKey, ServiceFixture.Streaming, 1);

            fx.Client.Backup(new string[] { "Held" });
            fx.WaitFor("The backup was suspended.  \nPlease try backing up later.\n");
            Assert.Equal(WorkType.PauseBackup, fx.Client.GetStatus().workType);
            Assert.DoesNotContain(Prefix + "Held/h.txt", fx.Keys());
            // The daily task's start during the pause waits for the paused backup
            fx.Client.ScheduleBackup();
            Assert.Contains(fx.Statuses, s => s != null && s.workType == WorkType.PauseBackup && s.statusMessage == "The scheduled backup is pending");

            // Clearing the value lets the paused backup resume; 45 s gives the service time to
            // notice the change.
            fx.SetRegistry(ServiceFixture.QosKey, ServiceFixture.Streaming, 0);
            fx.WaitFor("The backup was resumed", 45);
            fx.WaitFor("The backup completed");
            Assert.Contains(Prefix + "Held/h.txt", fx.Keys());
            fx.WaitFor("The scheduled backup completed");
            Assert.Contains(Prefix + "Later/l.txt", fx.Keys());
        }

        [Fact]
        public void StoppingTheServiceSendsConnectionFailedToTheClient()
        {
            // Stopping the service makes the client report the connection failure with an Idle
            // status and no work type.
            fx.Stop();

            StatusInfo status = fx.WaitFor("Unable to connect to Online Backup.  Make sure your network connection is available and your AWS subscription is valid");
            Assert.Equal(WorkStatus.Idle, status.workStatus);
            Assert.Equal(WorkType.None, status.workType);
        }

        [Fact]
        public void UninstallRemovesTheApplicationFolderFiles()
        {
            string folder = Path.Combine(fx.Root, "folders", "{6f8b59fa-07a0-46d2-b10c-034ea1b39ab0}", "HPOnlineBackup");
            Assert.True(File.Exists(Path.Combine(folder, "HPOnlineBackupConfigSettings.config")));
            string installUtil = Path.Combine(Path.GetDirectoryName(typeof(object).Assembly.Location), "installutil.exe");
            // Runs installutil /u under mono on the service executable, and the uninstall must
            // remove the application folder. Standard output is read to the end before
            // WaitForExit, so a full pipe cannot hold up the process.
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + installUtil + "\" /u \"" + Path.Combine(fx.Bin, "HPOnlineBackupService.exe") + "\"");
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;

            Process process = Process.Start(info);
            process.StandardOutput.ReadToEnd();
            process.WaitForExit();

            Assert.Equal(0, process.ExitCode);
            Assert.False(Directory.Exists(folder));
        }
    }
}
