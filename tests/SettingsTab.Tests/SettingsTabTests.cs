/*
 * Drives the backup settings tab through real WinForms controls, then checks what it saves, which
 * scheduled task it leaves and what it asks of the host. Each test gets a fresh share folder from
 * ServerTest. SettingsWindow hosts the tab directly and reaches its private fields by name, while
 * ConsoleWindow opens it the way the host console does. Dialogs answers message boxes and dialogs
 * while a call that shows them is running. Results are read back from the settings file, the work
 * status log and the task named by TaskName.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using HomeServerConsole;
using HPOnlineBackupManager;
using Microsoft.HomeServer.HomeServerConsoleTab.HPOnlineBackupSettingsExtender;
using TaskScheduler;
using Xunit;

namespace SettingsTab.Tests
{
    public class SettingsTabTests : ServerTest
    {
        /// <summary>
        /// Searches depth first and returns the first control of type T, testing each child before
        /// its descendants and those before the next sibling; returns null when there is none.
        /// </summary>
        private static T Find<T>(Control parent) where T : Control
        {
            foreach (Control child in parent.Controls)
            {
                T found = child as T ?? Find<T>(child);
                if (found != null) return found;
            }
            return null;
        }

        private static Button DialogButton(Form dialog, string text)
        {
            // Single throws unless exactly one direct child button carries this text, so a renamed
            // or duplicated button fails the test.
            return dialog.Controls.OfType<Button>().Single(b => b.Text == text);
        }

        private static ConsoleWindow NewConsole()
        {
            return new ConsoleWindow(AppDomain.CurrentDomain.BaseDirectory);
        }

        [Fact]
        public void HostOpensSettingsWithoutSettingsFileOnAccountTabWithDefaultBucket()
        {
            // Set inside the handler, so the test fails if no dialog was ever handed to it.
            bool checkedDialog = false;
            using (ConsoleWindow console = NewConsole())
            {
                // Dialogs has to exist before OpenSettings is called, so that its timer can reach
                // the dialog the call shows.
                using (new Dialogs(dialog =>
                {
                    HomeServerSettingsExtender tab = Find<HomeServerSettingsExtender>(dialog);
                    // With no settings saved yet, the tab starts on index 0, the account page,
                    // with the default bucket checked and shown read-only.
                    Assert.Equal(0, SettingsWindow.Get<TabControl>(tab, "settingsTab").SelectedIndex);
                    Assert.True(SettingsWindow.Get<CheckBox>(tab, "chkDefaultBucket").Checked);
                    Assert.Equal("default", SettingsWindow.Get<TextBox>(tab, "txtBucketName").Text);
                    Assert.True(SettingsWindow.Get<TextBox>(tab, "txtBucketName").ReadOnly);
                    Assert.Equal("", SettingsWindow.Get<TextBox>(tab, "txtAccesKey").Text);
                    Assert.Equal("", SettingsWindow.Get<TextBox>(tab, "txtSecretKey").Text);
                    // Apply stays disabled until a field changes; typing the access key enables
                    // it.
                    Assert.False(DialogButton(dialog, "Apply").Enabled);
                    SettingsWindow.Get<TextBox>(tab, "txtAccesKey").Text = "S3RVER";
                    Assert.True(DialogButton(dialog, "Apply").Enabled);
                    checkedDialog = true;
                    DialogButton(dialog, "Cancel").PerformClick();
                }))
                {
                    console.OpenSettings(HomeServerSettingsExtender.GUID);
                }
            }
            Assert.True(checkedDialog);
            // Cancel discards the typed key, so the saved access key is still empty.
            Assert.Equal("", SavedSettings().AmazonS3AccessKey);
        }

        [Fact]
        public void ApplySavesKeysAndBucketShowsThemAgainAndCallsTheConsoleTab()
        {
            int bucketChanges = 0;
            bool? configured = null;
            using (ConsoleWindow console = NewConsole())
            {
                // Static hooks on the tab; ServerTest.Dispose sets them back to null so later
                // tests start clean.
                HomeServerSettingsExtender.changeinBucketName = () => bucketChanges++;
                HomeServerSettingsExtender.onConfigure = enable => configured = enable;
                using (new Dialogs(dialog =>
                {
                    HomeServerSettingsExtender tab = Find<HomeServerSettingsExtender>(dialog);
                    SettingsWindow.Get<TextBox>(tab, "txtAccesKey").Text = "S3RVER";
                    SettingsWindow.Get<TextBox>(tab, "txtSecretKey").Text = "my-secret";
                    SettingsWindow.Get<CheckBox>(tab, "chkDefaultBucket").Checked = false;
                    SettingsWindow.Get<TextBox>(tab, "txtBucketName").Text = "photos-2024";
                    // Apply commits and then disables itself; OK closes the dialog afterwards.
                    DialogButton(dialog, "Apply").PerformClick();
                    Assert.False(DialogButton(dialog, "Apply").Enabled);
                    DialogButton(dialog, "OK").PerformClick();
                }))
                {
                    console.OpenSettings(HomeServerSettingsExtender.GUID);
                }
                BackupConfigSettings saved = SavedSettings();
                Assert.Equal("S3RVER", saved.AmazonS3AccessKey);
                Assert.Equal("my-secret", saved.AmazonS3SecretKey);
                Assert.Equal("photos-2024", saved.BucketName);
                string file = File.ReadAllText(saved.GetConfigFilePath());
                // The file text must not contain the secret as typed, although LoadSettings
                // returns it unchanged.
                Assert.DoesNotContain("my-secret", file);
                // A single Apply gives one bucket change and one configure call with true; OK does
                // not raise either of them again.
                Assert.Equal(1, bucketChanges);
                Assert.Equal(true, configured);

                using (new Dialogs(dialog =>
                {
                    HomeServerSettingsExtender tab = Find<HomeServerSettingsExtender>(dialog);
                    // Reopening shows each saved value again.
                    Assert.Equal("S3RVER", SettingsWindow.Get<TextBox>(tab, "txtAccesKey").Text);
                    Assert.Equal("my-secret", SettingsWindow.Get<TextBox>(tab, "txtSecretKey").Text);
                    Assert.Equal("photos-2024", SettingsWindow.Get<TextBox>(tab, "txtBucketName").Text);
                    Assert.False(SettingsWindow.Get<CheckBox>(tab, "chkDefaultBucket").Checked);
                    // With both keys present the dialog opens on the schedule tab.
                    Assert.Equal(1, SettingsWindow.Get<TabControl>(tab, "settingsTab").SelectedIndex);
                    DialogButton(dialog, "Cancel").PerformClick();
                }))
                {
                    console.OpenSettings(HomeServerSettingsExtender.GUID);
                }
            }
        }

        /// <summary>
        /// Each row gives the three fields, whether scheduling is on, the tab the failure should
        /// switch to, and the resource name of the one expected message. The length rows use 2 and
        /// 64 characters, and a leading hyphen gets the same message as upper case.
        /// </summary>
        [Theory]
        [InlineData(" ", "S3RVER", "good-bucket", false, 0, "accessKeyErrorMsg")]
        [InlineData("S3RVER", "", "good-bucket", false, 0, "secreKeyNotEmptyMsg")]
        [InlineData("S3RVER", "S3RVER", "", false, 0, "bucketNameNotEmptyMsg")]
        [InlineData("S3RVER", "S3RVER", "my.bucket", false, 0, "invalidbucketSplCharsMsg")]
        [InlineData("S3RVER", "S3RVER", "my_bucket", false, 0, "invalidbucketSplCharsMsg")]
        [InlineData("S3RVER", "S3RVER", "ab", false, 0, "invalidbucketLengthMsg")]
        [InlineData("S3RVER", "S3RVER", "a123456789b123456789c123456789d123456789e123456789f123456789g123", false, 0, "invalidbucketLengthMsg")]
        [InlineData("S3RVER", "S3RVER", "MyBucket", false, 0, "invalidbucketUpperCharsMsg")]
        [InlineData("S3RVER", "S3RVER", "-bucket", false, 0, "invalidbucketUpperCharsMsg")]
        [InlineData("S3RVER", "S3RVER", "good-bucket", true, 1, "schBckupSharesNotSelErrMsg")]
        public void InvalidSettingsShowTheirMessageAndSaveNothing(string accessKey, string secretKey, string bucket, bool schedule, int tab, string message)
        {
            using (SettingsWindow window = new SettingsWindow())
            {
                string file = SavedSettings().GetConfigFilePath();
                // Raw file text before the commit; it must be byte-for-byte the same afterwards.
                string before = File.ReadAllText(file);
                window.Type("txtAccesKey", accessKey);
                window.Type("txtSecretKey", secretKey);
                window.Get<CheckBox>("chkDefaultBucket").Checked = false;
                window.Type("txtBucketName", bucket);
                window.Get<CheckBox>("chkEnableScheduleBckup").Checked = schedule;
                // Starts on the restore page so the test can see Commit switch to the failing tab:
                // 0 for the account rows and 1 for the schedule row.
                window.SelectedTab = 2;
                using (Dialogs dialogs = new Dialogs())
                {
                    // Commit returns false on invalid input; Dialogs closes each message box with
                    // OK and records its text.
                    Assert.False(window.Tab.Commit());
                    // Exactly one message is expected, compared against the tab's own resource
                    // text rather than a copy of its wording.
                    Assert.Equal(new[] { Text(message) }, dialogs.Messages);
                }
                Assert.Equal(tab, window.SelectedTab);
                Assert.Equal(before, File.ReadAllText(file));
                // When validation fails, no scheduled task is created either.
                Assert.Null(new ScheduledTasks().OpenTask(TaskName));
            }
        }

        [Fact]
        public void ScheduleShowsSizeSavesTimesAndMakesTheDailyTaskDisablingRemovesIt()
        {
            using (SettingsWindow window = new SettingsWindow())
            {
                // There is one checkbox per folder under shares; the order is not fixed, so the
                // texts are sorted first.
                Assert.Equal(new[] { "Music", "Photos", "Videos" },
                    window.Get<FlowLayoutPanel>("flpSharedFloders").Controls.Cast<Control>().Select(c => c.Text).OrderBy(t => t).ToArray());
                // A task left from an earlier save, with its own trigger, is replaced.
                ScheduledTasks tasks = new ScheduledTasks();
                Task old = tasks.CreateTask(TaskName);
                old.ApplicationName = "old.exe";
                // DailyTrigger(1, 0) starts at 01:00; the later checks on a single trigger at
                // 15:30 show that the task was replaced and not added to.
                old.Triggers.Add(new DailyTrigger(1, 0));
                old.Save();

                // null picks the default bucket.
                window.EnterAccount(null);
                window.SelectedTab = 1;
                window.Get<CheckBox>("chkEnableScheduleBckup").Checked = true;
                window.Share("Photos").Checked = true;
                window.Share("Music").Checked = true;
                // 03:30 PM is saved as "03:30 PM" and becomes a 15:30 trigger.
                window.Select("cmbStartHH", "03");
                window.Select("cmbStartMM", "30");
                window.Select("cmbStartFormat", "PM");
                window.Select("cmbEndHH", "11");
                window.Select("cmbEndMM", "55");
                window.Select("cmbEndFormat", "PM");
                Label size = window.Get<Label>("lblBackupSize");
                // The size is counted off the window's thread, which must leave the controls alone.
                Control.CheckForIllegalCrossThreadCalls = true;
                try
                {
                    // The click starts the count, and Wait pumps messages until the label is
                    // filled, for at most 20 s.
                    window.Get<Button>("qbBackupSize").PerformClick();
                    Assert.True(SettingsWindow.Wait(() => size.Text != "", 20));
                }
                finally { Control.CheckForIllegalCrossThreadCalls = false; }
                // Music and Photos only, each file counted in whole KB: 3 + 5 + 2.
                Assert.Equal(BackupUtils.GetFormatedSize(10), size.Text);

                // Commit returns true once it has saved.
                Assert.True(window.Tab.Commit());
                BackupConfigSettings saved = SavedSettings();
                Assert.True(saved.EnableScheduleBackup);
                // Shares are saved as one comma-separated string in no fixed order, so they are
                // sorted before comparing.
                Assert.Equal(new[] { "Music", "Photos" }, saved.ScheduleShares.Split(',').OrderBy(s => s).ToArray());
                Assert.Equal("03:30 PM", saved.ScheduleStartTime);
                Assert.Equal("11:55 PM", saved.ScheduleEndTime);
                Task task = new ScheduledTasks().OpenTask(TaskName);
                // The task runs HPBackupSchedulingManager.exe from the tab assembly's folder, with
                // the path joined by a backslash.
                Assert.Equal(Path.GetDirectoryName(typeof(HomeServerSettingsExtender).Assembly.Location) + "\\HPBackupSchedulingManager.exe", task.ApplicationName);
                Assert.Equal(15, task.Triggers.Single().StartHour);
                Assert.Equal(30, task.Triggers.Single().StartMinute);
                WorkStatusLog status = new WorkStatusLog();
                status.LoadStatusInfo();
                // The status log holds the task's next run time in the en-US "f" pattern, a full
                // date with short time.
                Assert.Equal(task.NextRunTime.ToString("f", CultureInfo.CreateSpecificCulture("en-US")), status.NextScheduleBackupTime);

                // Unchecking and committing again clears the flag and deletes the task.
                window.Get<CheckBox>("chkEnableScheduleBckup").Checked = false;
                Assert.True(window.Tab.Commit());
                Assert.False(SavedSettings().EnableScheduleBackup);
                Assert.Null(new ScheduledTasks().OpenTask(TaskName));
            }
        }

        /// <summary>
        /// 12 AM becomes hour 0 and 12 PM stays 12; other PM hours add 12, so 11:55 PM gives 23:55
        /// and 01:05 AM gives 1:05.
        /// </summary>
        [Theory]
        [InlineData("12", "00", "AM", 0, 0)]
        [InlineData("12", "45", "PM", 12, 45)]
        [InlineData("01", "05", "AM", 1, 5)]
        [InlineData("11", "55", "PM", 23, 55)]
        public void ScheduleStartTimeBecomesTheTaskTrigger(string hour, string minute, string meridian, int triggerHour, int triggerMinute)
        {
            using (SettingsWindow window = new SettingsWindow())
            {
                window.EnterAccount(null);
                // The schedule checkbox is set without switching tabs, since the controls are
                // reached by field either way.
                window.Get<CheckBox>("chkEnableScheduleBckup").Checked = true;
                window.Share("Videos").Checked = true;
                window.Select("cmbStartHH", hour);
                window.Select("cmbStartMM", minute);
                window.Select("cmbStartFormat", meridian);
                Assert.True(window.Tab.Commit());
                // Single also proves that exactly one trigger exists.
                DailyTrigger trigger = new ScheduledTasks().OpenTask(TaskName).Triggers.Single();
                Assert.Equal(triggerHour, trigger.StartHour);
                Assert.Equal(triggerMinute, trigger.StartMinute);
            }
        }

        [Fact]
        public void RestoreOptionIsSavedAndShownAgain()
        {
            using (SettingsWindow window = new SettingsWindow())
            {
                // With no saved settings, keep existing is preselected.
                Assert.True(window.Get<RadioButton>("rdbKeepExisting").Checked);
                // The keys are entered so that Commit passes account validation and writes the
                // flag.
                window.EnterAccount(null);
                window.Get<RadioButton>("rdbOverwrite").Checked = true;
                Assert.True(window.Tab.Commit());
                Assert.True(SavedSettings().OverwriteFlag);
            }
            // A new window loads the file again, so the radio buttons show what was saved.
            using (SettingsWindow window = new SettingsWindow())
            {
                Assert.True(window.Get<RadioButton>("rdbOverwrite").Checked);
                window.Get<RadioButton>("rdbKeepExisting").Checked = true;
                Assert.True(window.Tab.Commit());
                Assert.False(SavedSettings().OverwriteFlag);
            }
        }

        [Fact]
        public void HelpOfEachTabAndTheAmazonLinksGiveTheirAddressesToTheHost()
        {
            // Console.Out is swapped for a StringWriter and restored in finally; the assertion
            // below expects each URL the host opens as one "OpenUrl: " line.
            TextWriter output = Console.Out;
            StringWriter written = new StringWriter();
            // The window is given the real console, so help and link clicks go to it rather than
            // to RecordingConsole.
            using (ConsoleWindow console = NewConsole())
            using (SettingsWindow window = new SettingsWindow(console))
            {
                // Output is captured only after both windows exist, so only help and link requests
                // are compared.
                Console.SetOut(written);
                try
                {
                    for (int tab = 0; tab < 3; tab++)
                    {
                        window.SelectedTab = tab;
                        // GetHelp returns true when it handled the request for the selected tab.
                        Assert.True(window.Tab.GetHelp());
                    }
                    // ClickLink invokes the private LinkClicked handler by reflection.
                    window.ClickLink("lnkAmazonS3");
                    window.ClickLink("lnkGetAccessKey");
                }
                finally
                {
                    Console.SetOut(output);
                }
            }
            // Order matters: the three help pages in tab order, then the two links; empty lines
            // are dropped by the split.
            Assert.Equal(new[]
            {
                "OpenUrl: " + BackupUtils.HelpBaseUrl + Text("settingsHelp_account_setup"),
                "OpenUrl: " + BackupUtils.HelpBaseUrl + Text("settingsHelp_scheduling"),
                "OpenUrl: " + BackupUtils.HelpBaseUrl + Text("settingsHelp_Restore"),
                "OpenUrl: http://www.amazon.com/s3",
                "OpenUrl: https://aws-portal.amazon.com/gp/aws/developer/account/index.html?action=access-key",
            }, written.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
        }

        [Fact]
        public void CommitSavesOnlyChangesAndTellsOfBucketChangesOnlyForAccountFields()
        {
            int bucketChanges = 0;
            int configured = 0;
            HomeServerSettingsExtender.changeinBucketName = () => bucketChanges++;
            HomeServerSettingsExtender.onConfigure = enable => configured++;
            using (SettingsWindow window = new SettingsWindow())
            {
                // With nothing changed, Commit saves nothing, returns false and makes no console
                // call.
                Assert.False(window.Tab.Commit());
                Assert.Empty(window.Console.Calls);
                window.EnterAccount("first-bucket");
                // Editing account fields asks the console to enable Apply.
                Assert.Contains("EnableSettingsApply", window.Console.Calls);
                Assert.True(window.Tab.Commit());
                // A second commit with no new change returns false.
                Assert.False(window.Tab.Commit());
            }
            // One bucket change for the one account commit.
            Assert.Equal(1, bucketChanges);
            using (SettingsWindow window = new SettingsWindow())
            {
                // A fresh window loads the saved account, and changing only the restore option
                // commits without a bucket change.
                window.Get<RadioButton>("rdbOverwrite").Checked = true;
                Assert.True(window.Tab.Commit());
            }
            Assert.Equal(1, bucketChanges);
            // onConfigure ran once per successful commit, twice in all.
            Assert.Equal(2, configured);
        }

        [Fact]
        public void DefaultBucketBoxAndShareButtonsFollowTheirRules()
        {
            using (SettingsWindow window = new SettingsWindow())
            {
                CheckBox defaultBucket = window.Get<CheckBox>("chkDefaultBucket");
                TextBox bucket = window.Get<TextBox>("txtBucketName");
                // Unchecking the default clears the box and makes it editable; checking it again
                // brings back "default" read-only and drops "mine".
                defaultBucket.Checked = false;
                Assert.Equal("", bucket.Text);
                Assert.False(bucket.ReadOnly);
                bucket.Text = "mine";
                defaultBucket.Checked = true;
                Assert.Equal("default", bucket.Text);
                Assert.True(bucket.ReadOnly);

                Button selectAll = window.Get<Button>("qbSelectAll");
                Button clearAll = window.Get<Button>("qbClearAll");
                Button backupSize = window.Get<Button>("qbBackupSize");
                window.SelectedTab = 1;
                window.Get<CheckBox>("chkEnableScheduleBckup").Checked = true;
                // With scheduling on and no share chosen, only Select all is enabled.
                Assert.True(selectAll.Enabled);
                Assert.False(clearAll.Enabled);
                Assert.False(backupSize.Enabled);
                window.Share("Music").Checked = true;
                // One checked share enables Clear all and the size button.
                Assert.True(selectAll.Enabled && clearAll.Enabled && backupSize.Enabled);
                selectAll.PerformClick();
                Assert.True(window.Share("Photos").Checked && window.Share("Videos").Checked);
                // Select all disables itself once every share is checked.
                Assert.False(selectAll.Enabled);
                clearAll.PerformClick();
                Assert.False(window.Share("Music").Checked);
                Assert.True(selectAll.Enabled);
                // Clear all leaves the opposite state, with only Select all enabled.
                Assert.False(clearAll.Enabled || backupSize.Enabled);
                window.Get<CheckBox>("chkEnableScheduleBckup").Checked = false;
                // Turning scheduling off disables the share panel and Select all.
                Assert.False(window.Get<FlowLayoutPanel>("flpSharedFloders").Enabled);
                Assert.False(selectAll.Enabled);
            }
        }
    }
}
