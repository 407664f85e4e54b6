/*
 * Checks scheduled backups. The daily task made by BackupScheduler runs the scheduling program,
 * which leads the service to back up the ScheduleShares. An end time already past stops the work,
 * and CancelScheduledBackup stops a suspended run. When the service starts it creates the task
 * again and runs a scheduled backup left pending. Unlike BackupServiceTests, the constructor does
 * not reset settings, so each test writes its own.
 */
using System;
using System.IO;
using System.Linq;
using HPOnlineBackupManager;
using TaskScheduler;
using Xunit;

namespace HPOnlineBackupService.Tests
{
    /// <summary>
    /// Scheduled backup: the daily task and HPBackupSchedulingManager.exe, the schedule's end time,
    /// its cancel, and the service's start-up checks.
    /// </summary>
    [Collection("service")]
    public class ScheduledBackupTests
    {
        private const string Prefix = "HPOnlineBackup/shares/";
        private readonly ServiceFixture fx;

        public ScheduledBackupTests(ServiceFixture fixture)
        {
            fx = fixture;
            fx.Ready();
        }

        /// <summary>
        /// The program path is returned with '/' separators so it can be compared with paths built
        /// by Path.Combine.
        /// </summary>
        private static string ApplicationOfTask()
        {
            Task task = new ScheduledTasks().OpenTask(BackupUtils.SchBackupTask);
            return task.ApplicationName.Replace('\\', '/');
        }

        [Fact]
        public void TheDailyTaskStartsAScheduledBackupOfTheScheduleShares()
        {
            fx.Share("Daily", "d.txt", 10);
            string[] window = ServiceFixture.Window();
            fx.Settings(ServiceFixture.Key, false, "Daily", window[0], window[1], true);
            // The trigger time does not matter here, because the task is started by hand below.
            ScheduledTaskUtils.BackupScheduler("9", "05", "PM");
            // The task's program path must point at a file that exists.
            Assert.True(File.Exists(ApplicationOfTask()));

            ScheduledTaskUtils.StartScheduledTask(BackupUtils.SchBackupTask);
            fx.WaitFor("The scheduled backup has started");
            fx.WaitFor("The scheduled backup completed");
            fx.WaitIdle();
            ScheduledTaskUtils.DeleteScheduler(BackupUtils.SchBackupTask);

            Assert.Contains(Prefix + "Daily/d.txt", fx.Keys());
            WorkStatusLog log = fx.WorkStatus();
            Assert.Equal("The backup completed", log.ScheduledBackupStatus);
            Assert.NotEmpty(log.LastScheduledBackupTime);
            // The next time is tomorrow's long date followed by the window's start text.
            Assert.Equal(DateTime.Today.AddDays(1).ToLongDateString() + " " + window[0], log.NextScheduleBackupTime);
        }

        [Fact]
        public void TheEndTimeStopsTheScheduledBackupWithItsMessage()
        {
            fx.Share("Late", "l.txt", 10);
            // An end time one second in the past, with a start at midnight, ends the scheduled
            // backup before anything is uploaded.
            string end = ServiceFixture.Time(DateTime.Now.AddSeconds(-1), "h:mm:ss tt");
            fx.Settings(ServiceFixture.Key, false, "Late", "12:00 AM", end, false);

            fx.Client.ScheduleBackup();
            fx.WaitIdle();

            // The "completed with errors" text goes into LastBackupStatus, the field the check
            // reads.
            Assert.Contains(fx.Statuses, s => s.statusMessage == "The scheduled backup completed with errors");
            Assert.Equal("The scheduled backup completed with errors", fx.WorkStatus().LastBackupStatus);
            Assert.DoesNotContain(Prefix + "Late/l.txt", fx.Keys());

            // Without an end time the scheduled backup runs to its end
            fx.Settings(ServiceFixture.Key, false, "Late", "12:00 AM", "", false);
            // Reset clears the messages from the first run, so WaitFor below matches only the
            // second run's completion.
            fx.Reset();
            fx.Client.ScheduleBackup();
            fx.WaitFor("The scheduled backup completed");
            fx.WaitIdle();
            Assert.Contains(Prefix + "Late/l.txt", fx.Keys());
        }

        [Fact]
        public void CancelScheduledBackupStopsIt()
        {
            fx.Share("Stopped", "s.txt", 10);
            string[] window = ServiceFixture.Window();
            fx.Settings(ServiceFixture.Key, false, "Stopped", window[0], window[1], false);
            // The QoS value suspends the scheduled backup, so the cancel arrives before any
            // upload.
            fx.SetRegistry(ServiceFixture.QosKey, ServiceFixture.Streaming, 1);
            fx.Client.ScheduleBackup();
            fx.WaitFor("The scheduled backup was suspended.  You can change the priority setting in Tools > Settings.\n");

            // The value is cleared before the cancel, and the file still stays un-uploaded, so the
            // cancel is what stopped it.
            fx.SetRegistry(ServiceFixture.QosKey, ServiceFixture.Streaming, 0);
            fx.Client.CancelScheduledBackup();
            fx.WaitFor("The scheduled backup was canceled");
            fx.WaitIdle();

            Assert.Equal("The scheduled backup was canceled", fx.WorkStatus().LastBackupStatus);
            Assert.DoesNotContain(Prefix + "Stopped/s.txt", fx.Keys());
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ServiceStartMakesTheTaskAndRunsAPendingScheduledBackup(bool windowFromYesterday)
        {
            // The service is stopped and the task removed, so the start below has to create the
            // task itself.
            fx.Stop();
            if (ScheduledTaskUtils.ScheduledTaskExists(BackupUtils.SchBackupTask))
                ScheduledTaskUtils.DeleteScheduler(BackupUtils.SchBackupTask);
            string share = windowFromYesterday ? "Overnight" : "Resumed";
            fx.Share(share, "r.txt", 10);
            string[] window = ServiceFixture.Window();
            if (windowFromYesterday) // from an hour ahead until half an hour ahead: across midnight, now inside
                window = new string[] { ServiceFixture.Time(DateTime.Now.AddHours(1), "h:mm tt"), window[1] };
            fx.Settings(ServiceFixture.Key, false, share, window[0], window[1], true);
            WorkStatusLog log = fx.WorkStatus();
            // A ScheduledBackupStatus of "pending" in the status file is what the service picks up
            // at start and runs.
            log.ScheduledBackupStatus = "pending";
            log.SaveStatusInfo();
            // The OOBE value is set only while the service starts, and cleared in finally whatever
            // the outcome.
            fx.SetRegistry(@"SOFTWARE\HomeServerSettings", "OOBE", 1);
            try
            {
                fx.Start();
                // Waits up to 60 s for the status file to show that the scheduled backup
                // completed.
                ServiceFixture.Until(delegate { return fx.WorkStatus().ScheduledBackupStatus == "The backup completed"; }, 60);
            }
            finally
            {
                fx.SetRegistry(@"SOFTWARE\HomeServerSettings", "OOBE", 0);
            }

            Assert.True(ScheduledTaskUtils.ScheduledTaskExists(BackupUtils.SchBackupTask));
            // The new task points at the scheduling program in the service's bin folder.
            Assert.Equal(Path.Combine(fx.Bin, BackupUtils.SchBackupApp), ApplicationOfTask());
            ScheduledTaskUtils.DeleteScheduler(BackupUtils.SchBackupTask);
            Assert.Contains(Prefix + share + "/r.txt", fx.Keys());
        }
    }
}
