/*
 * Tests how WHSSharesInfo maps share names to paths and back, and how ScheduledTaskUtils builds a
 * daily trigger from a 12-hour time. It also covers saving, replacing, starting and deleting the
 * backup task through the TaskScheduler library. The scheduler test creates a real task and
 * deletes it in finally, because the check at its start fails if a task is left over from an
 * earlier run.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using TaskScheduler;
using Xunit;

namespace HPOnlineBackupManager.Tests
{
    public class SharesAndSchedulerTests : ServerTest
    {
        [Fact]
        public void WHSSharesInfo_ListsSharesAndMapsNamesAndPaths()
        {
            WHSSharesInfo shares = new WHSSharesInfo();
            string music = Path.Combine(TestServer.Root, "shares/Music");
            string alice = Path.Combine(TestServer.Root, "shares/Users/alice");
            // The list is in alphabetical order ignoring case; ordinal order would put Music
            // before alice. The user folder alice is listed as a share of its own beside Users.
            Assert.Equal(new string[] { "alice", "Music", "Photos", "Users" }, shares.GetShares());
            // Unknown names and the empty string are dropped without an error, so the result can
            // be shorter than the input.
            Assert.Equal(new string[] { music }, shares.GetSharePaths(new string[] { "Music", "Nope", "" }));
            Assert.Equal("Music", shares.GetShareByPath(music));
            Assert.Equal("alice", shares.GetShareByPath(alice));
            // A path that belongs to no share gives null.
            Assert.Null(shares.GetShareByPath(Path.Combine(TestServer.Root, "shares/Nope")));
        }

        /// <summary>
        /// 12 AM becomes hour 0 and 12 PM stays 12, while other PM hours add 12 (03 PM gives 15).
        /// The meridian matches in either case, and leading zeros are accepted.
        /// </summary>
        [Theory]
        [InlineData("12", "00", "AM", 0, 0)]
        [InlineData("12", "45", "PM", 12, 45)]
        [InlineData("03", "30", "PM", 15, 30)]
        [InlineData("11", "05", "am", 11, 5)]
        public void CreateTriggerAsPerTime_TurnsTwelveHourTimeIntoDailyHour(string hour, string minute, string meridian, int expectedHour, int expectedMinute)
        {
            DailyTrigger trigger = ScheduledTaskUtils.CreateTriggerAsPerTime(null, hour, minute, meridian);
            Assert.Equal(expectedHour, trigger.StartHour);
            Assert.Equal(expectedMinute, trigger.StartMinute);
        }

        [Fact]
        public void BackupScheduler_SavesDailyTaskOfTheSchedulingProgram_DeleteSchedulerRemovesIt()
        {
            // The task must not exist beforehand; a task left over from an earlier run makes this
            // fail.
            Assert.False(ScheduledTaskUtils.ScheduledTaskExists(BackupUtils.SchBackupTask));
            ScheduledTaskUtils.BackupScheduler("03", "30", "PM");
            try
            {
                Assert.True(ScheduledTaskUtils.ScheduledTaskExists(BackupUtils.SchBackupTask));
                Task task = new ScheduledTasks().OpenTask(BackupUtils.SchBackupTask);
                string program = Path.Combine(Path.GetDirectoryName(typeof(BackupUtils).Assembly.Location), BackupUtils.SchBackupApp);
                // The task's program path is stored with backslashes, so it is changed to '/'
                // before comparing it with the path built beside the assembly.
                Assert.Equal(program, task.ApplicationName.Replace('\\', '/'));
                Assert.Equal(BackupUtils.SchBackupTask, task.Comment);
                Assert.Equal(15, task.NextRunTime.Hour);
                Assert.Equal(30, task.NextRunTime.Minute);
                // The next run at 15:30 must fall within the next 24 hours, whether that is today
                // or tomorrow.
                Assert.True(task.NextRunTime > DateTime.Now && task.NextRunTime <= DateTime.Now.AddDays(1));

                // Calling again with a new time replaces the trigger rather than adding one, so
                // the task has exactly one trigger, now at hour 23.
                ScheduledTaskUtils.BackupScheduler("11", "45", "PM");
                Assert.Equal(23, new ScheduledTasks().OpenTask(BackupUtils.SchBackupTask).Triggers.Single().StartHour);
            }
            finally
            {
                ScheduledTaskUtils.DeleteScheduler(BackupUtils.SchBackupTask);
            }
            Assert.False(ScheduledTaskUtils.ScheduledTaskExists(BackupUtils.SchBackupTask));
        }

        [Fact]
        public void StartScheduledTask_RunsTheTasksApplication()
        {
            string folder = Path.Combine(TestServer.Root, "program");
            Directory.CreateDirectory(folder);
            string script = Path.Combine(folder, "run.sh");
            // The script writes ran.txt next to itself, which gives the test a file to wait for;
            // chmod then makes the script runnable.
            File.WriteAllText(script, "#!/bin/sh\necho ran > \"$(dirname \"$0\")/ran.txt\"\n");
            Process.Start("chmod", "+x \"" + script + "\"").WaitForExit();
            ScheduledTasks tasks = new ScheduledTasks();
            Task task = tasks.CreateTask("Start test");
            // The application path as BackupScheduler builds it: folder + "\" + program.
            task.ApplicationName = folder + "\\run.sh";
            task.Save();

            ScheduledTaskUtils.StartScheduledTask("Start test");
            string ran = Path.Combine(folder, "ran.txt");
            // Polls up to 100 times at 100 ms, about 10 s, because the file can appear after
            // StartScheduledTask has returned.
            for (int i = 0; i < 100 && !File.Exists(ran); i++)
                Thread.Sleep(100);
            // The task is deleted before the assertion so that it is removed even when the check
            // fails.
            tasks.DeleteTask("Start test");
            Assert.True(File.Exists(ran));
        }
    }
}
