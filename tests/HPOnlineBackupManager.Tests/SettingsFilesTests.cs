/*
 * Checks the load and save cycle of BackupConfigSettings, WorkStatusLog and OnlineSummaryInfo.
 * Each test loads first, which creates the file with defaults, then saves values from one instance
 * and loads them into a new instance. The settings test also checks that the secret key is written
 * only in encrypted form. The status test passes the loaded log on to a StatusInfo, and the
 * summary test checks that share names differing only in case end up as one entry.
 */
using System.IO;
using System.Xml;
using Xunit;

namespace HPOnlineBackupManager.Tests
{
    /// <summary>
    /// The three files kept in the application folder: settings, last work status, online summary.
    /// </summary>
    public class SettingsFilesTests : ServerTest
    {
        [Fact]
        public void BackupConfigSettings_LoadCreatesFile_SavedSettingsLoadBackWithSecretEncrypted()
        {
            string file = Path.Combine(TestServer.AppFolder, "HPOnlineBackupConfigSettings.config");
            BackupConfigSettings settings = new BackupConfigSettings();
            // When the file is missing, loading writes it and leaves the strings empty and the
            // flags false.
            settings.LoadSettings();
            Assert.True(File.Exists(file));
            Assert.Equal("", settings.AmazonS3AccessKey);
            Assert.False(settings.OverwriteFlag);
            Assert.False(settings.EnableScheduleBackup);

            settings.AmazonS3AccessKey = "AKID";
            settings.AmazonS3SecretKey = "top/secret+Key";
            settings.BucketName = "default";
            settings.OverwriteFlag = true;
            settings.ScheduleShares = "Music,Photos";
            // Times are kept as 12-hour text with AM/PM and come back exactly as they were given.
            settings.ScheduleStartTime = "03:30 PM";
            settings.ScheduleEndTime = "05:00 PM";
            settings.EnableScheduleBackup = true;
            settings.SaveSettings();
            string text = File.ReadAllText(file);
            // The plain secret must not appear anywhere in the saved file.
            Assert.DoesNotContain("top/secret+Key", text);
            XmlDocument saved = new XmlDocument();
            saved.LoadXml(text);
            // The value attribute of the add element whose key is amazonS3SecretKey holds the
            // encrypted form, and DecryptSecretKey turns it back into the secret.
            Assert.Equal("top/secret+Key", BackupUtils.DecryptSecretKey(saved.SelectSingleNode("//add[@key='amazonS3SecretKey']/@value").Value));

            BackupConfigSettings loaded = new BackupConfigSettings();
            loaded.LoadSettings();
            Assert.Equal("AKID", loaded.AmazonS3AccessKey);
            // Loading decrypts the secret, so the property holds the plain key again.
            Assert.Equal("top/secret+Key", loaded.AmazonS3SecretKey);
            Assert.Equal("default", loaded.BucketName);
            Assert.True(loaded.OverwriteFlag);
            Assert.Equal("Music,Photos", loaded.ScheduleShares);
            Assert.Equal("03:30 PM", loaded.ScheduleStartTime);
            Assert.Equal("05:00 PM", loaded.ScheduleEndTime);
            Assert.True(loaded.EnableScheduleBackup);
        }

        [Fact]
        public void WorkStatusLog_LoadCreatesFile_SavedValuesLoadBack()
        {
            WorkStatusLog log = new WorkStatusLog();
            log.LoadStatusInfo();
            Assert.True(File.Exists(Path.Combine(TestServer.AppFolder, "HPOnlieBackupLastWorkStatus.config")));
            Assert.Equal("", log.LastBackupTime);

            // These values are free text, and loading returns them unchanged without parsing dates
            // or sizes.
            log.LastBackupTime = "Monday, 1 June 2009 10:00";
            log.LastBackupStatus = "The backup completed";
            log.LastBackupSize = "3 MB";
            log.LastRestoreTime = "Tuesday, 2 June 2009 11:00";
            log.LastRestoreStatus = "The restore completed";
            log.NextScheduleBackupTime = "Wednesday, 3 June 2009 15:30";
            log.LastScheduledBackupTime = "Tuesday, 2 June 2009 15:30";
            log.ScheduledBackupStatus = "The scheduled backup completed";
            log.SaveStatusInfo();

            WorkStatusLog loaded = new WorkStatusLog();
            loaded.LoadStatusInfo();
            Assert.Equal(log.LastBackupTime, loaded.LastBackupTime);
            Assert.Equal(log.LastBackupStatus, loaded.LastBackupStatus);
            Assert.Equal(log.LastBackupSize, loaded.LastBackupSize);
            Assert.Equal(log.LastRestoreTime, loaded.LastRestoreTime);
            Assert.Equal(log.LastRestoreStatus, loaded.LastRestoreStatus);
            Assert.Equal(log.NextScheduleBackupTime, loaded.NextScheduleBackupTime);
            Assert.Equal(log.LastScheduledBackupTime, loaded.LastScheduledBackupTime);
            Assert.Equal(log.ScheduledBackupStatus, loaded.ScheduledBackupStatus);

            // The service hands these values to the tabs in a StatusInfo.
            StatusInfo status = new StatusInfo();
            // UpdateLastWorkStatus copies the log's fields into the StatusInfo's lower-case
            // fields; two of them are checked here as samples.
            status.UpdateLastWorkStatus(loaded);
            Assert.Equal(log.LastBackupSize, status.lastBackupSize);
            Assert.Equal(log.NextScheduleBackupTime, status.nextScheduledBackupTime);
        }

        [Fact]
        public void OnlineSummaryInfo_LoadCreatesFile_SavedSummaryLoadsBackWithSharesMerged()
        {
            OnlineSummaryInfo summary = new OnlineSummaryInfo();
            summary.LoadSummaryInfo();
            Assert.True(File.Exists(Path.Combine(TestServer.AppFolder, "OnlineStorageInfo.xml")));
            // A summary file created from nothing holds no storage objects.
            Assert.Empty(summary.OnlineStorageListInfo.StorageObjectList);

            summary.OnlineStorageListInfo.BucketName = "hpmss-x-default";
            summary.OnlineStorageListInfo.LastUpdatedDate = "Monday, 1 June 2009 10:00";
            summary.OnlineStorageListInfo.AddtoList("Music", 3);
            summary.OnlineStorageListInfo.AddtoList("alice", 5);
            // "MUSIC" differs from "Music" only in case. After saving and loading it has been
            // merged into the first entry (3 + 2 = 5) under the first spelling, which leaves two
            // entries in the order they were added.
            summary.OnlineStorageListInfo.AddtoList("MUSIC", 2);
            summary.SaveSummaryInfo();

            OnlineSummaryInfo loaded = new OnlineSummaryInfo();
            loaded.LoadSummaryInfo();
            OnlineStorageList list = loaded.OnlineStorageListInfo;
            Assert.Equal("hpmss-x-default", list.BucketName);
            Assert.Equal("Monday, 1 June 2009 10:00", list.LastUpdatedDate);
            Assert.Equal(2, list.StorageObjectList.Count);
            Assert.Equal("Music", ((OnlineStorageObject)list.StorageObjectList[0]).FoderName);
            Assert.Equal(5L, ((OnlineStorageObject)list.StorageObjectList[0]).Size);
            Assert.Equal("alice", ((OnlineStorageObject)list.StorageObjectList[1]).FoderName);
            Assert.Equal(5L, ((OnlineStorageObject)list.StorageObjectList[1]).Size);
            // Loading a second time into the same object does not add the saved sizes on top
            // again: Music stays at 5 and does not become 10.
            loaded.LoadSummaryInfo();
            Assert.Equal(5L, ((OnlineStorageObject)loaded.OnlineStorageListInfo.StorageObjectList[0]).Size);
        }
    }
}
