/*
 * Drives the add-in's console tab through TabWindow and the shared TabFixture, reaching private
 * handlers and controls by their member names. The tests cover the locked unconfigured state, the
 * display of saved status and summary, Backup now, stopping a backup or restore, restoring with a
 * missing share, refreshing the summary, the log and help links, a stopped service, and the
 * estimated-time text. Settings, status and summary files persist between tests, so most tests
 * start with fx.Configure. Expected sizes are built by Kb, which rounds each file to whole
 * kilobytes, and are then formatted with BackupUtils.GetFormatedSize.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AmazonS3Lib;
using HPOnlineBackupManager;
using Microsoft.HomeServer.HomeServerConsoleTab.HPOnlineBackup;
using Microsoft.HomeServer.HomeServerConsoleTab.HPOnlineBackupSettingsExtender;
using Xunit;

namespace ConsoleTab.Tests
{
    // By name, so that the test with the service stopped runs last: once a tab has dropped its client
    // on the error, the manager's cached client stays unusable in this process.
    [TestCaseOrderer("ConsoleTab.Tests.ByName", "ConsoleTab.Tests")]
    public class ConsoleTabTests : IClassFixture<TabFixture>
    {
        /// <summary>
        /// As an IClassFixture, one instance is shared by every test in the class, and so are its
        /// share folders and bucket.
        /// </summary>
        private readonly TabFixture fx;

        public ConsoleTabTests(TabFixture fixture)
        {
            fx = fixture;
        }

        /// <summary>
        /// The add-in's settings file; deleting it leaves the add-in unconfigured.
        /// </summary>
        private string SettingsFile { get { return new BackupConfigSettings().GetConfigFilePath(); } }

        private void Files(string share, int count, int size)
        {
            Directory.CreateDirectory(fx.Share(share));
            byte[] data = new byte[size];
            // The Random is seeded with count, so the same call writes the same bytes each time,
            // and all files in one call share them.
            new Random(count).NextBytes(data);
            for (int i = 0; i < count; i++)
                File.WriteAllBytes(Path.Combine(fx.Share(share), "f" + i + ".bin"), data);
        }

        private static long Kb(long bytes, int count)
        {
            // Rounds one file to whole kilobytes and then multiplies, because the add-in's totals
            // are expected to match this per-file rounding. For example, 1000 bytes is 0.977 KB,
            // which rounds to 1, so three files give 3; 200000 bytes is 195.3 KB, which rounds to
            // 195, so forty files give 7800.
            return count * (long)Math.Round(bytes / 1024.0);
        }

        private static long Size(string folder)
        {
            return new DirectoryInfo(folder).GetFiles("*", SearchOption.AllDirectories).Sum(f => f.Length);
        }

        /// <summary>Backs up the given shares with Backup now and waits for the end.</summary>
        private Exception BackupNow(TabWindow w, params string[] shares)
        {
            // Counts the completion lines before starting, so a backup that ended earlier in the
            // same window is not taken as this one.
            Func<int> completed = () => w.Log().Count(l => l.EndsWith("The backup completed"));
            int before = completed();
            // WithDialog opens the dialog through the button's click handler, runs the callback on
            // it, and returns any exception.
            Exception failure = TabWindow.WithDialog<Backup>(() => w.Call("contbbtnBackup_Click", null, EventArgs.Empty), dlg =>
            {
                // Checks exactly the named shares and clears all the others.
                foreach (CheckBox box in TabWindow.Field<FlowLayoutPanel>(dlg, "flpSharedFloders").Controls)
                    box.Checked = shares.Contains(box.Text);
                TabWindow.Field<Button>(dlg, "qbtnBackup").PerformClick();
            });
            // Done means a new completion line has appeared and the window is idle again; the log
            // goes into the failure message.
            Assert.True(TabFixture.Wait(() => completed() > before && w.Idle(), 120), "the backup did not end: " + string.Join(" | ", w.Log()));
            return failure;
        }

        [Fact]
        public void NotConfigured_TabLocked_ConfigureOpensSettings_ApplyUnlocks()
        {
            // No settings file means the tab opens in its locked state.
            File.Delete(SettingsFile);
            using (TabWindow w = new TabWindow())
            {
                Assert.False(w.Enabled("contbbtnBackup"));
                Assert.False(w.Enabled("contbbtnRestore"));
                Assert.Equal(R.notConfiguredMsg, w.Text("lblLastBackupStatus"));
                Assert.True(w.Get<LinkLabel>("lnkConfigure").Visible);

                w.Click("lnkConfigure");
                // The configure link asks the console to open the settings page by its GUID.
                Assert.Equal("OpenSettings " + HomeServerSettingsExtender.GUID, w.Console.Calls.Last());

                // The settings page, as the console shows it on OpenSettings: keys entered, Apply.
                HomeServerSettingsExtender page = new HomeServerSettingsExtender(420, 360, w.Console);
                Form dialog = new Form();
                dialog.Controls.Add(page.TabControl);
                dialog.Show();
                Application.DoEvents();
                // The fixture's bucket goes in with chkDefaultBucket cleared.
                TabWindow.Field<CheckBox>(page, "chkDefaultBucket").Checked = false;
                TabWindow.Field<TextBox>(page, "txtAccesKey").Text = "S3RVER";
                TabWindow.Field<TextBox>(page, "txtSecretKey").Text = "S3RVER";
                TabWindow.Field<TextBox>(page, "txtBucketName").Text = fx.Bucket;
                // Commit saves the page's settings; the tab stays open throughout.
                Assert.True(page.Commit());
                dialog.Dispose();

                // The open tab picks up the new settings and unlocks without being rebuilt.
                Assert.True(w.Enabled("contbbtnBackup"));
                Assert.True(w.Enabled("contbbtnRestore"));
                Assert.False(w.Get<LinkLabel>("lnkConfigure").Visible);
                Assert.Equal(R.noBackupMsg, w.Text("lblLastBackupStatus"));
            }
        }

        [Fact]
        public void Configured_ShowsLastBackupAndSavedSummary()
        {
            fx.Configure();
            // The status and summary are written straight to their files before the window opens,
            // so the tab can only show them by reading those files.
            WorkStatusLog status = new WorkStatusLog();
            status.LoadStatusInfo();
            status.LastBackupTime = "Sunday, December 13, 2026 10:00 PM";
            status.LastBackupStatus = "The backup completed";
            status.LastBackupSize = "3145728";
            status.SaveStatusInfo();
            OnlineSummaryInfo summary = new OnlineSummaryInfo();
            summary.LoadSummaryInfo();
            summary.OnlineStorageListInfo = new OnlineStorageList();
            summary.OnlineStorageListInfo.AddtoList("Music", 2048);
            summary.OnlineStorageListInfo.AddtoList("Photos", 1048576);
            summary.OnlineStorageListInfo.LastUpdatedDate = "Sunday, December 13, 2026 10:05 PM";
            summary.SaveSummaryInfo();

            using (TabWindow w = new TabWindow())
            {
                Assert.Equal("Sunday, December 13, 2026 10:00 PM", w.Text("lblLastBackupTime"));
                Assert.Equal("The backup completed", w.Text("lblLastBackupStatus"));
                Assert.Equal(BackupUtils.GetFormatedSize(3145728), w.Text("lblLastBackupSize"));
                ListView list = w.Get<ListView>("lvStorageSummaryList");
                Assert.Equal(new[] { "Music", "Photos" }, list.Items.Cast<ListViewItem>().Select(i => i.Text));
                Assert.Equal(BackupUtils.GetFormatedSize(1048576), list.Items[1].SubItems[1].Text);
                // The total is the sum of both shares, 2048 + 1048576.
                Assert.Equal(BackupUtils.GetFormatedSize(2048 + 1048576), w.Text("lblTotal"));
                Assert.Equal("Sunday, December 13, 2026 10:05 PM", w.Text("lblLastUpdated"));
                Assert.True(w.Enabled("contbbtnBackup"));
            }
        }

        [Fact]
        public void BackupNow_DialogSelectsShares_ProgressMoves_LastBackupAndSummaryUpdated()
        {
            fx.Configure();
            // Docs is 3 files of 1000 bytes and Media is 40 of 200000.
            Files("Docs", 3, 1000);
            Files("Media", 40, 200000);
            using (TabWindow w = new TabWindow())
            {
                string[] listed = null;
                bool allChecked = false, noneChecked = true;
                string sizeText = null;
                Exception failure = TabWindow.WithDialog<Backup>(() => w.Call("contbbtnBackup_Click", null, EventArgs.Empty), dlg =>
                {
                    CheckBox[] boxes = TabWindow.Field<FlowLayoutPanel>(dlg, "flpSharedFloders").Controls.Cast<CheckBox>().ToArray();
                    listed = boxes.Select(b => b.Text).ToArray();
                    TabWindow.Field<Button>(dlg, "qbSelectAll").PerformClick();
                    allChecked = boxes.All(b => b.Checked);
                    TabWindow.Field<Button>(dlg, "qbClearAll").PerformClick();
                    noneChecked = boxes.All(b => !b.Checked);
                    foreach (CheckBox box in boxes)
                        box.Checked = box.Text == "Docs" || box.Text == "Media";
                    // The size is worked out in the background, so the code waits for the label to
                    // fill.
                    TabWindow.Field<Button>(dlg, "qbBackupSize").PerformClick();
                    Label size = TabWindow.Field<Label>(dlg, "lblBackupSize");
                    TabFixture.Wait(() => size.Text.Length > 0, 20);
                    sizeText = size.Text;
                    TabWindow.Field<Button>(dlg, "qbtnBackup").PerformClick();
                });
                Assert.Null(failure);
                // Superset is used because other tests in the class leave shares of their own.
                Assert.Superset(new[] { "Docs", "Media" }.ToHashSet(), listed.ToHashSet());
                Assert.True(allChecked && noneChecked);
                // The size comes to 3 + 7800 = 7803 KB, per Kb.
                Assert.Equal(BackupUtils.GetFormatedSize(Kb(1000, 3) + Kb(200000, 40)), sizeText);

                int maxPercent = 0;
                bool timeShown = false, filesShown = false;
                Assert.True(TabFixture.Wait(() => w.Get<ProgressBar>("pbProgress").Visible, 20), "the backup did not start");
                // While the backup runs, the backup button is locked and the stop link reads as
                // stopping a backup.
                Assert.False(w.Enabled("contbbtnBackup"));
                Assert.Equal(R.stopBackup, w.Text("lnkStop"));
                // Polls until idle, keeping the highest percent seen and whether file progress
                // text ever appeared.
                TabFixture.Wait(() =>
                {
                    maxPercent = Math.Max(maxPercent, w.Get<ProgressBar>("pbProgress").Value);
                    timeShown |= w.Text("lblEstimatedTimeofCompletion").StartsWith(R.estimatedTimeMsg);
                    filesShown |= w.Text("lblFilesTransferStatus").Length > 0;
                    return w.Idle();
                }, 180);
                Assert.True(w.Idle(), "the backup did not end");
                Assert.True(maxPercent > 0 && filesShown, "progress " + maxPercent + ", files shown " + filesShown);

                // The last status of the work may come in just after the controls unlock.
                string lastSize = BackupUtils.GetFormatedSize(Kb(1000, 3) + Kb(200000, 40));
                Assert.True(TabFixture.Wait(() => w.Text("lblLastBackupSize") == lastSize, 30), w.Text("lblLastBackupSize"));
                Assert.NotEmpty(w.Text("lblLastBackupTime"));
                Assert.NotEqual(R.noBackupMsg, w.Text("lblLastBackupStatus"));
                Assert.True(w.Log().Length >= 2, string.Join(" | ", w.Log()));
                // The summary fills in after the backup, and the Media row shows its 7800 KB.
                Assert.True(TabFixture.Wait(() => w.Get<ListView>("lvStorageSummaryList").Items.Count >= 2, 30));
                ListViewItem media = w.Get<ListView>("lvStorageSummaryList").Items.Cast<ListViewItem>().Single(i => i.Text == "Media");
                Assert.Equal(BackupUtils.GetFormatedSize(Kb(200000, 40)), media.SubItems[1].Text);
            }
        }

        [Fact]
        public void Stop_CancelsRunningBackupAndRestore()
        {
            fx.Configure();
            // 50 files of 400000 bytes, so the transfer takes long enough to be stopped.
            Files("Large", 50, 400000);
            using (TabWindow w = new TabWindow())
            {
                Assert.Null(BackupNow(w, "Large"));
                // Lists the keys under the backup's prefix for the Large share in the bucket that
                // GetBucketName derives from the keys and the fixture's bucket name.
                string[] keys = new AmazonS3("S3RVER", "S3RVER").GetKeys(BackupUtils.GetBucketName("S3RVER", "S3RVER", fx.Bucket, true), "HPOnlineBackup/shares/Large/", null, 0, null)
                    .SelectMany(r => r.KeyList).Select(k => k.Key).ToArray();
                // One key per file.
                Assert.True(keys.Length == 50, keys.Length + " keys; " + string.Join(" | ", w.Log()));
                Directory.Delete(fx.Share("Large"), true);
                Directory.CreateDirectory(fx.Share("Large"));
                // The restore is started through the client directly with an expected size of 50 ×
                // 391 = 19550 KB, into an emptied share.
                BackupClient.getInstance().Restore(keys, Kb(400000, 50));
                Assert.True(TabFixture.Wait(() => w.Get<LinkLabel>("lnkStop").Enabled && w.Text("lnkStop") == R.stopRestore, 20), "no stop link for the restore");
                w.Click("lnkStop");
                // The stop message is logged as soon as the link is clicked.
                Assert.Contains(w.Log(), l => l.EndsWith(R.stopRestoreErrorMsg));
                Assert.True(TabFixture.Wait(w.Idle, 120), "the restore did not stop");
                Assert.Contains(w.Log(), l => l.Contains("restore was canceled"));
                // Fewer than 50 files came back, so the restore stopped before it finished.
                Assert.True(Directory.GetFiles(fx.Share("Large")).Length < 50);

                // The same check for a backup, on a new share of the same size.
                Files("Large2", 50, 400000);
                Exception failure = TabWindow.WithDialog<Backup>(() => w.Call("contbbtnBackup_Click", null, EventArgs.Empty), dlg =>
                {
                    foreach (CheckBox box in TabWindow.Field<FlowLayoutPanel>(dlg, "flpSharedFloders").Controls)
                        box.Checked = box.Text == "Large2";
                    TabWindow.Field<Button>(dlg, "qbtnBackup").PerformClick();
                });
                Assert.Null(failure);
                Assert.True(TabFixture.Wait(() => w.Get<LinkLabel>("lnkStop").Enabled && w.Text("lnkStop") == R.stopBackup, 20), "no stop link for the backup: " + string.Join(" | ", w.Log()));
                w.Click("lnkStop");
                Assert.Contains(w.Log(), l => l.EndsWith(R.stopBackupMsg));
                Assert.True(TabFixture.Wait(w.Idle, 120), "the backup did not stop");
                Assert.Contains(w.Log(), l => l.Contains("backup was canceled"));
            }
        }

        [Fact]
        public void Restore_TreeOfKeys_SizesSum_RestoresIntoShares_MissingShareStops()
        {
            fx.Configure();
            // Music holds f0 and f1 of 5000 bytes and Live/song.bin of 3000; Old holds one
            // 100-byte file.
            Files("Music", 2, 5000);
            Directory.CreateDirectory(Path.Combine(fx.Share("Music"), "Live"));
            File.WriteAllBytes(Path.Combine(Path.Combine(fx.Share("Music"), "Live"), "song.bin"), new byte[3000]);
            Files("Old", 1, 100);
            using (TabWindow w = new TabWindow())
            {
                Assert.Null(BackupNow(w, "Music", "Old"));
                Directory.Delete(fx.Share("Music"), true);
                Directory.CreateDirectory(fx.Share("Music"));
                // Old is removed entirely, so restoring into it has to be refused.
                Directory.Delete(fx.Share("Old"), true);

                string[] top = null, music = null, files = null, sizes = null;
                Exception failure = TabWindow.WithDialog<RestoreBackup>(() => w.Call("contbbtnRestore_Click", null, EventArgs.Empty), dlg =>
                {
                    TreeView tree = TabWindow.Field<TreeView>(dlg, "tvwList");
                    ListView list = TabWindow.Field<ListView>(dlg, "lvRestoreList");
                    // The tree is filled in the background.
                    Assert.True(TabFixture.Wait(() => tree.Nodes.Count > 0, 30), "no tree");
                    top = tree.Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray();
                    // Shares hang under the first top node by name, and subfolders are child
                    // nodes.
                    TreeNode musicNode = tree.Nodes[0].Nodes["Music"];
                    music = musicNode.Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray();
                    // Selecting a node lists that folder's files in the list view.
                    tree.SelectedNode = musicNode;
                    files = list.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
                    foreach (ListViewItem item in list.Items) item.Checked = true;
                    // Checking the Live node adds its files to the restore.
                    musicNode.Nodes["Live"].Checked = true;
                    sizes = new[] { TabWindow.Field<ToolStripStatusLabel>(dlg, "tsslRestoreSize").Text };

                    // A share that no longer exists is reported and keeps the dialog open.
                    TreeNode oldNode = tree.Nodes[0].Nodes["Old"];
                    tree.SelectedNode = oldNode;
                    list.Items[0].Checked = true;
                    // Collects the message boxes shown from here on as "title: text".
                    Func<string> boxes = TabWindow.CloseMessageBoxes();
                    TabWindow.Field<Button>(dlg, "qbtnRestore").PerformClick();
                    // The missing share is reported and the dialog stays open.
                    Assert.True(dlg.Visible);
                    list.Items[0].Checked = false;
                    // With Old unchecked, this click starts the restore.
                    TabWindow.Field<Button>(dlg, "qbtnRestore").PerformClick();
                    sizes = new[] { sizes[0], boxes() };
                    if (dlg.Visible) dlg.Close();
                });
                Assert.Null(failure);
                Assert.Equal(new[] { R.sharedFolders }, top);
                Assert.Equal(new[] { "Live" }, music);
                Assert.Equal(new[] { "f0.bin", "f1.bin" }, files.OrderBy(f => f));
                // 5000 bytes rounds to 5 KB and 3000 to 3, giving 5 + 5 + 3.
                Assert.Equal(BackupUtils.GetFormatedSize(5 + 5 + 3), sizes[0]);
                Assert.Equal(R.msgBoxTitle + ": " + R.missingSharesListMsg + "\nOld", sizes[1]);

                // A short restore may end before the progress bar is ever seen, so a restored file
                // also counts as a start.
                Assert.True(TabFixture.Wait(() => w.Get<ProgressBar>("pbProgress").Visible || File.Exists(Path.Combine(fx.Share("Music"), "f1.bin")), 20));
                Assert.True(TabFixture.Wait(w.Idle, 60), "the restore did not end");
                // All three Music files are back: 13000 bytes.
                Assert.Equal(5000 + 5000 + 3000, Size(fx.Share("Music")));
                // The refused share is not recreated.
                Assert.False(Directory.Exists(fx.Share("Old")));
                Assert.Contains(w.Log(), l => l.EndsWith(R.restoreWarningMsg));
            }
        }

        [Fact]
        public void MissingShareCheck_FindsSharesAndUserFolders_ReportsAMissingUser()
        {
            // This test needs no configuration: only local folders and key generation are
            // involved.
            Files("Music", 1, 10);
            string users = fx.Share("Users");
            // Alice's folder exists under Users, but bob's does not.
            Directory.CreateDirectory(Path.Combine(users, "alice"));
            // Built without running its constructor, so CheckForMissingShares can be called
            // without opening the dialog.
            RestoreBackup dlg = (RestoreBackup)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(RestoreBackup));
            string music = BackupUtils.GenerateKey(Path.Combine(fx.Share("Music"), "f0.bin"));
            string alice = BackupUtils.GenerateKey(Path.Combine(Path.Combine(users, "alice"), "d.txt"));
            string bob = BackupUtils.GenerateKey(Path.Combine(Path.Combine(users, "bob"), "d.txt"));

            Func<string> boxes = TabWindow.CloseMessageBoxes();
            bool present = (bool)TabWindow.Invoke(dlg, "CheckForMissingShares", new object[] { new[] { music, alice } });
            bool missing = (bool)TabWindow.Invoke(dlg, "CheckForMissingShares", new object[] { new[] { music, alice, bob } });
            // Only the first call showed a box; its text lists the missing user followed by a
            // newline.
            Assert.Equal(R.msgBoxTitle + ": " + R.missingUsersListMsg + "\nbob\n", boxes());
            // The result is true only when something is missing.
            Assert.False(present);
            Assert.True(missing);
        }

        [Fact]
        public void SummaryRefresh_ReadsBucketSizesPerShareAndTotal()
        {
            fx.Configure();
            Files("Summary", 2, 7000);
            using (TabWindow w = new TabWindow())
            {
                Assert.Null(BackupNow(w, "Summary"));
                // Clearing the list and the label makes the refresh's own output visible.
                w.Get<ListView>("lvStorageSummaryList").Items.Clear();
                w.Get<Label>("lblLastUpdated").Text = string.Empty;
                DateTime before = DateTime.Now;
                w.Click("lnkLblSummaryLastUpdated");
                Assert.True(TabFixture.Wait(() => !w.Get<Label>("lblLoading").Visible && w.Text("lblLastUpdated").Length > 0, 30));
                ListViewItem[] rows = w.Get<ListView>("lvStorageSummaryList").Items.Cast<ListViewItem>().ToArray();
                // 7000 bytes rounds to 7 KB, so two files give 14.
                Assert.Equal(BackupUtils.GetFormatedSize(Kb(7000, 2)), rows.Single(r => r.Text == "Summary").SubItems[1].Text);
                Assert.NotEmpty(w.Text("lblTotal"));
                // Either date is accepted, in case the clock moves on during the refresh.
                Assert.Contains(w.Text("lblLastUpdated"), new[] { BackupUtils.GetFormatedDate(before), BackupUtils.GetFormatedDate(DateTime.Now) });
            }
        }

        [Fact]
        public void SummaryRefresh_Failing_LogsTheErrorAndHidesLoading()
        {
            fx.Configure();
            using (TabWindow w = new TabWindow())
            {
                BackupConfigSettings settings = new BackupConfigSettings();
                settings.LoadSettings();
                // A wrong secret is saved while the window is open, so the refresh fails.
                settings.AmazonS3SecretKey = "WRONG";
                settings.SaveSettings();
                // With this set, WinForms throws when a control is touched from another thread, so
                // the failing refresh must update its labels on the UI thread; the setting is
                // reset in finally.
                Control.CheckForIllegalCrossThreadCalls = true;
                try
                {
                    w.Click("lnkLblSummaryLastUpdated");
                    Assert.True(TabFixture.Wait(() => !w.Get<Label>("lblLoading").Visible, 30), "still loading");
                }
                finally { Control.CheckForIllegalCrossThreadCalls = false; }
                // The signature error reaches the log.
                Assert.True(w.Log().Any(l => l.Contains("signature")), string.Join(" | ", w.Log()));
                Assert.NotEmpty(w.Text("lblLastUpdated"));
            }
        }

        [Fact]
        public void Log_ShowAndHide_HelpGivesDashboardAddress()
        {
            fx.Configure();
            using (TabWindow w = new TabWindow())
            {
                ListView log = w.Get<ListView>("lstLogs");
                Assert.False(log.Visible);
                w.Click("lnkShowLogs");
                Assert.True(log.Visible);
                Assert.Equal(R.hideLog, w.Text("lnkShowLogs"));
                w.Click("lnkShowLogs");
                Assert.False(log.Visible);
                Assert.Equal(R.showLog, w.Text("lnkShowLogs"));

                // GetHelp returns false and opens the dashboard help page through the console.
                Assert.False(w.Tab.GetHelp());
                Assert.Equal("OpenUrl " + BackupUtils.HelpBaseUrl + "HPOnlineBackup_Dashboard_1.htm", w.Console.Calls.Last());
            }
        }

        [Fact]
        public void WithServiceStopped_ShowsErrorState()
        {
            fx.Configure();
            // The class orderer runs this test last, because the manager's client stays unusable
            // afterwards.
            fx.StopService();
            using (TabWindow w = new TabWindow())
            {
                Assert.False(w.Enabled("contbbtnBackup"));
                Assert.False(w.Enabled("contbbtnRestore"));
                Assert.False(w.Enabled("contbbtnSettings"));
                Assert.Equal(R.error, w.Text("lblWorkType"));
                Assert.NotEmpty(w.Log());
                // Restore pings the service first: the failure is logged and the log shown.
                w.Get<ToolStripItem>("contbbtnRestore").Enabled = true;
                w.Call("contbbtnRestore_Click", null, EventArgs.Empty);
                Assert.True(w.Get<ListView>("lstLogs").Visible);
                // The newest log entry, first in the list, ends with the connection failure text.
                Assert.EndsWith(R.connectionFailedMsg, w.Log()[0]);
            }
        }

        [Theory]
        [InlineData(3725L, "1Hours2Minutes")]
        [InlineData(90061L, "1Days1Hours1Minutes")]
        [InlineData(-1L, "unknown")]
        [InlineData(0L, "")]
        public void EstimatedTime_Text(long seconds, string expected)
        {
            using (TabWindow w = new TabWindow())
            {
                // 3725 seconds is 1 h 2 m 5 s, and the seconds are dropped; 90061 is 1 d 1 h 1 m 1
                // s. A value of -1 shows the unknown text, and 0 leaves the label empty.
                w.Call("UpdateEstimatedTime", seconds);
                string text = w.Text("lblEstimatedTimeofCompletion");
                if (expected == "unknown")
                    Assert.Equal(R.estimatedTimeMsg + R.unknownMsg, text);
                else
                    Assert.Equal(expected.Length == 0 ? "" : R.estimatedTimeMsg + expected.Replace("Hours", R.hours).Replace("Days", R.days).Replace("Minutes", R.minutes), text);
            }
        }
    }
}
