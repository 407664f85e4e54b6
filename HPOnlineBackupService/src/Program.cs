using System.ServiceProcess;

namespace HPOnlineBackupService
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] { new BackupService() };
            // Blocks until the service stops; needs launch by the Service Control Manager.
            ServiceBase.Run(ServicesToRun);
        }
    }
}
