/*
 * Install-time component that registers the HPOnlineBackup service to run as LocalSystem with
 * automatic start. It starts the service once installation commits and deletes the backup
 * configuration files before uninstall.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

using HPOnlineBackupManager;

using DrataNia;

namespace HPOnlineBackupService
{
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        /// <summary>
        /// Created in the constructor so the uninstall handler can log failures.
        /// </summary>
        private HpAppLog hpLog;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        private System.ServiceProcess.ServiceProcessInstaller serviceProcessInstaller1;
        private System.ServiceProcess.ServiceInstaller serviceOnlineBackup;

        public ProjectInstaller()
        {
            InitializeComponent();
            hpLog = new HpAppLog("MediaSmart Server Online Backup");
        }

        /// <summary>
        /// The service is started only after base.Commit has completed registration. An exception
        /// from Start is not caught here.
        /// </summary>
        public override void Commit(System.Collections.IDictionary dict)
        {
            base.Commit(dict);
            ServiceController service = new ServiceController();
            service.ServiceName = "HPOnlineBackup";
            service.Start();
            service.Close();
        }

        /// <summary>
        /// Removal failures are logged with the uninstall error text and not rethrown, so the
        /// uninstall continues.
        /// </summary>
        private void serviceOnlineBackup_BeforeUninstall(object sender, InstallEventArgs e)
        {
            // remove the config files here
            try
            {
                BackupUtils.RemoveConfigFiles();
            }
            catch (Exception ex)
            {
                hpLog.Error(Properties.Resources.uninstallErrorMsg + ex.Message);
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.serviceProcessInstaller1 = new System.ServiceProcess.ServiceProcessInstaller();
            this.serviceOnlineBackup = new System.ServiceProcess.ServiceInstaller();
            // 
            // serviceProcessInstaller1
            // 
            this.serviceProcessInstaller1.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.serviceProcessInstaller1.Installers.AddRange(new ServiceInstaller[] { this.serviceOnlineBackup });
            this.serviceProcessInstaller1.Password = null;
            this.serviceProcessInstaller1.Username = null;
            // 
            // serviceOnlineBackup
            // 
            this.serviceOnlineBackup.Description = "IXVEVO Online Backup Service";
            this.serviceOnlineBackup.ServiceName = "HPOnlineBackup";
            this.serviceOnlineBackup.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            this.BeforeUninstall += new InstallEventHandler(serviceOnlineBackup_BeforeUninstall);

            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new Installer[] { this.serviceProcessInstaller1 });

        }
        #endregion
    }
}
