using System;
using System.Reflection;

using HPOnlineBackupManager;

namespace HPBackupSchedulingManager
{
    /// <summary>
    /// The program that the daily scheduled task runs (BackupUtils.SchBackupApp): it asks the
    /// backup service to start a scheduled backup.
    /// </summary>
    static class Program
    {
        static void Main()
        {
            BackupUtils.initRemoting(Assembly.GetExecutingAssembly().Location + BackupUtils.ConfigExt, true);
            IBackupServer backupServer = (IBackupServer)Activator.GetObject(typeof(IBackupServer), BackupUtils.ServerProxy);
            backupServer.StartScheduledBackup();
        }
    }
}
