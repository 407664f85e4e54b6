/*
 * Checks BackupClient over .NET remoting, first with nothing listening and then against a fake
 * IBackupServer published on an IPC channel. With no service, LogOn must report an error status
 * carrying the connectionErrorMsg text. The fake answers Connect with a busy backup status and
 * returns a summary with a fixed bucket name. On StartBackupNow it records the shares and calls
 * back into the client's SendProgress, so one test covers calls in both directions. The channel
 * and the published object are removed in a finally block so they do not outlive the test.
 */
using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using Xunit;

namespace HPOnlineBackupManager.Tests
{
    public class BackupClientTests : ServerTest
    {
        /// <summary>
        /// The service's side of the remoting contract, published where the service publishes it.
        /// </summary>
        private class Service : MarshalByRefObject, IBackupServer
        {
            /// <summary>
            /// The test relies on the client assigning this before a backup starts, because
            /// StartBackupNow calls back through it.
            /// </summary>
            public IBackupClient BackupClient { get; set; }
            /// <summary>
            /// Shares received by the last StartBackupNow, kept for the test to compare.
            /// </summary>
            public string[] Shares;

            public StatusInfo Connect()
            {
                StatusInfo status = new StatusInfo();
                status.workType = WorkType.Backup;
                status.workStatus = WorkStatus.Busy;
                return status;
            }

            public OnlineStorageList DisplayAmazonSummaryInfo()
            {
                OnlineStorageList list = new OnlineStorageList();
                list.BucketName = "hpmss-x-default";
                return list;
            }

            public StatusInfo StartBackupNow(string[] shareInfo)
            {
                Shares = shareInfo;
                // The call back happens before returning, so the progress delegate has already run
                // when Backup returns: 42 percent, 7, and "1 of 2".
                BackupClient.SendProgress(42, 7, "1 of 2");
                return Connect();
            }

            public void Disconnect() { }
            public StatusInfo StartScheduledBackup() { return null; }
            public void CancelBackup() { }
            public void CancelRestore() { }
            public void CancelScheduledBackup() { }
            public StatusInfo RestoreBackup(string[] keysList, long size) { return null; }
            public StatusInfo GetStatus() { return null; }
        }

        [Fact]
        public void BackupClient_ReportsConnectionErrorWithoutService_ThenTalksToServiceBothWays()
        {
            BackupClient client = BackupClient.getInstance();
            Assert.NotNull(client);
            StatusInfo status = null;
            OnlineStorageList summary = null;
            int progress = -1;
            // Each delegate keeps the last value it received so the asserts below can read it.
            client.UpdateUIwithStatus = delegate(StatusInfo s) { status = s; };
            client.UpdateOnlineSummayList = delegate(OnlineStorageList l) { summary = l; };
            client.UpdateProgress = delegate(int percentage, long time, string files) { progress = percentage; };

            // Nothing is published yet, so LogOn cannot reach a service and is expected to report
            // an error with the connectionErrorMsg text.
            client.LogOn();
            Assert.Equal(WorkType.Error, status.workType);
            Assert.Equal(TestServer.Resource("connectionErrorMsg"), status.statusMessage);

            IDictionary properties = new Hashtable();
            properties["name"] = "test service";
            // The port name and the URI below form the address the client is expected to reach.
            properties["portName"] = "HPOnlineBackupService";
            BinaryServerFormatterSinkProvider provider = new BinaryServerFormatterSinkProvider();
            // Full type filtering lets the server side deserialize object references passed from
            // the client, such as its callback.
            provider.TypeFilterLevel = TypeFilterLevel.Full;
            IpcChannel channel = new IpcChannel(properties, null, provider);
            ChannelServices.RegisterChannel(channel, false);
            Service service = new Service();
            // Publishing at BackupUtils.HPOnlineBackupUri places the fake where the client looks
            // for the service.
            RemotingServices.Marshal(service, BackupUtils.HPOnlineBackupUri);
            try
            {
                // With the fake listening, LogOn is expected to pass on Connect's status and the
                // summary's bucket name.
                client.LogOn();
                Assert.Equal(WorkType.Backup, status.workType);
                Assert.Equal(WorkStatus.Busy, status.workStatus);
                Assert.Equal("hpmss-x-default", summary.BucketName);

                // Backup should forward the shares unchanged and surface the fake's progress call
                // through UpdateProgress.
                client.Backup(new string[] { "Music" });
                Assert.Equal(new string[] { "Music" }, service.Shares);
                Assert.Equal(42, progress);
            }
            finally
            {
                // Disconnecting before unregistering frees the URI and the port for any later test
                // in the same process.
                RemotingServices.Disconnect(service);
                ChannelServices.UnregisterChannel(channel);
            }
        }
    }
}
