/*
 * Registers the auto-mount service with Windows at install time. A process installer runs it under
 * the LocalSystem account, and a service installer gives it its name, display name, description
 * and a dependency on LtfsMgmtSvc, so the service control manager starts that service first.
 */
using System;
using System.Configuration.Install;
using System.ComponentModel;
using System.ServiceProcess;

using LtfsMgmtLib.Properties;

namespace LtfsAtMntSvc
{
    /// <summary>
    /// RunInstaller(true) lets install tools find this class and run both installers added in
    /// InitializeComponent.
    /// </summary>
    [RunInstaller(true)]
    public class CLtfsAtMntSvcInstaller : Installer
    {
        private System.ComponentModel.IContainer components;
        private System.ServiceProcess.ServiceProcessInstaller m_roAtMntServiceProcessInstaller;
        private System.ServiceProcess.ServiceInstaller m_roAtMntServiceInstaller;

        public CLtfsAtMntSvcInstaller()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.m_roAtMntServiceProcessInstaller = new System.ServiceProcess.ServiceProcessInstaller();
            this.m_roAtMntServiceInstaller = new System.ServiceProcess.ServiceInstaller();
            // 
            // m_roAtMntServiceProcessInstaller
            // 
            this.m_roAtMntServiceProcessInstaller.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.m_roAtMntServiceProcessInstaller.Password = null;
            this.m_roAtMntServiceProcessInstaller.Username = null;
            // 
            // m_roAtMntServiceInstaller
            // 
            this.m_roAtMntServiceInstaller.Description = "Automatically mounts LTFS";
            this.m_roAtMntServiceInstaller.DisplayName = "LTFS Auto Mount Service";
            this.m_roAtMntServiceInstaller.ServiceName = "LtfsAtMntSvc";
            this.m_roAtMntServiceInstaller.ServicesDependedOn = new String[] { "LtfsMgmtSvc"};
            // 
            // CLtfsAtMntSvcInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.m_roAtMntServiceProcessInstaller,
            this.m_roAtMntServiceInstaller});
        }
    }
}//end namespace LtfsAtMntSvc
