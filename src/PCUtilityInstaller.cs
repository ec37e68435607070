/*
 * Hooks setup into the Installer lifecycle. After files are copied, it writes the install folder
 * to the machine registry, registers the two viewer OCX controls through regsvr32, and restores
 * any configuration and version files backed up in a temp folder. On rollback and before uninstall
 * the same two controls are unregistered. Every handler reads the folder from the "targetdir"
 * context parameter and appends fixed relative paths, so the places that build OCX paths must stay
 * in step. Errors in the registry, regsvr32 and file steps are caught and either shown in a dialog
 * or ignored rather than rethrown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.Windows.Forms;
using System.IO;
using Microsoft.Win32;
using System.Diagnostics;

namespace PCUtilityInstaller
{
    [RunInstaller(true)]
    public partial class PCUtilityInstaller : System.Configuration.Install.Installer
    {
        public PCUtilityInstaller()
        {
            InitializeComponent();

            // Of these handlers, only AfterInstall, BeforeRollback and BeforeUninstall do any
            // work; the others are empty.
            BeforeInstall += new InstallEventHandler(this.PCUtilityInstaller_BeforeInstall);
            AfterInstall += new InstallEventHandler(this.PCUtilityInstaller_AfterInstall);

            Committing += new InstallEventHandler(this.PCUtilityInstaller_Committing);
            Committed += new InstallEventHandler(this.PCUtilityInstaller_Committed);

            BeforeRollback += new InstallEventHandler(this.PCUtilityInstaller_BeforeRollback);
            AfterRollback += new InstallEventHandler(this.PCUtilityInstaller_AfterRollback);

            BeforeUninstall += new InstallEventHandler(this.PCUtilityInstaller_BeforeUninstall);
            AfterUninstall += new InstallEventHandler(this.PCUtilityInstaller_AfterUninstall);
        }

        /// <summary>
        /// Stores strTargetDir as the MainFolder value under HKLM\SOFTWARE\SmartUpdate, reusing the
        /// key if it exists or creating it if not. An exception while opening SOFTWARE for writing
        /// or while setting the value shows a dialog and returns false. Otherwise the method
        /// returns true, even when OpenSubKey returns null and nothing is written.
        /// </summary>
        private bool CreatePCUtilitySmartUpdateRegKey(string strTargetDir)
        {
            try
            {
                RegistryKey reg_local = Registry.LocalMachine;
                RegistryKey reg_software = reg_local.OpenSubKey("SOFTWARE", true);

                if(reg_software != null)
                {
                    RegistryKey reg_smartupdate = reg_software.CreateSubKey("SmartUpdate");
                    if(reg_smartupdate != null)
                    {
                        reg_smartupdate.SetValue("MainFolder", strTargetDir);
                        reg_smartupdate.Flush();
                        reg_smartupdate.Close();
                    }

                    reg_software.Close();
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show("RegistryKeyCreateError: " + ex.Message);
                return false;
            }

            return true;
        }

        private void RegisterDll(string filePath)
        {
            try
            {
                // /s suppresses regsvr32 dialogs, and the quotes keep paths with spaces intact.
                // A start failure or a nonzero exit code shows a dialog.
                var arg = "/s \"" + filePath + "\"";
                var proc = new Process()
                {
                    StartInfo =
                    {
                        FileName = "regsvr32.exe",
                        Arguments = arg,
                        UseShellExecute = false,
                        CreateNoWindow = true,
                        RedirectStandardOutput = true
                    }
                };

                // WaitForExit blocks the install until regsvr32 finishes, so ExitCode is valid on
                // the next line.
                proc.Start();
                proc.WaitForExit();
                if (proc.ExitCode != 0)
                {
                    MessageBox.Show("RegisterDllError: exit code " + proc.ExitCode + ", " + filePath);
                }
                proc.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show("RegisterDllError: " + ex.Message);
            }
        }

        /// <summary>
        /// Runs regsvr32 /u /s to unregister the control without dialogs. Start failures and the
        /// exit code are both ignored, so rollback or uninstall carries on when a control cannot be
        /// unregistered.
        /// </summary>
        private void DeregisterDll(string filePath)
        {
            try
            {
                var arg = "/u /s \"" + filePath + "\"";
                var proc = new Process()
                {
                    StartInfo =
                    {
                        FileName = "regsvr32.exe",
                        Arguments = arg,
                        UseShellExecute = false,
                        CreateNoWindow = true,
                        RedirectStandardOutput = true
                    }
                };

                proc.Start();
                proc.WaitForExit();
                proc.Close();
            }
            catch (Exception)
            {
            }
        }

        #region 인스톨러 이벤트
        private void PCUtilityInstaller_BeforeInstall(object sender, InstallEventArgs e)
        {
        }

        private void PCUtilityInstaller_AfterInstall(object sender, InstallEventArgs e)
        {
            // targetdir is used as a prefix with no separator added, so it must end with a
            // backslash; C:\Program Files\App\ yields C:\Program
            // Files\App\pcutil\G-scanViewer\ocx\GProject_VE.ocx.
            string targetPath = this.Context.Parameters["targetdir"];

            //인스톨 경로 레지스트리 추가
            CreatePCUtilitySmartUpdateRegKey(targetPath);

            // Each registration reports its own failure, so a failure with the first control does
            // not stop the second from being tried.
            RegisterDll(targetPath + "pcutil\\G-scanViewer\\ocx\\GProject_VE.ocx");
            RegisterDll(targetPath + "pcutil\\G-scanViewer\\ocx\\VMIOcx_VE.ocx");
            
            try
            {
                // CreateDirectory does nothing if the folder already exists, so this only makes
                // sure the backup location is there before the checks below.
                string strTempFolder = Path.Combine(Path.GetTempPath(), "G-scan PC Utility");
                Directory.CreateDirectory(strTempFolder);

                //Copy configuration file in install folder
                string strBackupConfigFile = strTempFolder + "\\AMUtilConfig.ini";
                string strInstallConfigFile = targetPath + "pcutil\\CFG\\AMUtilConfig.ini";
                // A backed-up file overwrites the freshly installed copy and is then deleted, so
                // it is restored only once; with no backup, the installed default stays. An
                // exception in this restore skips the version file restore below.
                if (File.Exists(strBackupConfigFile))
                {
                    File.Copy(strBackupConfigFile, strInstallConfigFile, true);
                    File.Delete(strBackupConfigFile);
                }

                //Copy download version file in install folder
                string strBackupVersionFile = strTempFolder + "\\DownloadedServerVersion.dat";
                string strInstallVersionFile = targetPath + "pcutil\\VER\\DownloadedServerVersion.dat";

                if(File.Exists(strBackupVersionFile)){
                    File.Copy(strBackupVersionFile, strInstallVersionFile, true);
                    File.Delete(strBackupVersionFile);
                }
                
            }
            catch (Exception ex)
            {
                MessageBox.Show("[Installer] Backup configuration file error: " + ex.Message);
            }
        }

        private void PCUtilityInstaller_Committing(object sender, InstallEventArgs e)
        {
        }
        private void PCUtilityInstaller_Committed(object sender, InstallEventArgs e)
        {
        }

        private void PCUtilityInstaller_BeforeRollback(object sender, InstallEventArgs e)
        {
            // Unregisters the same two controls that AfterInstall registers. DeregisterDll
            // swallows errors, so this still completes if rollback starts before registration was
            // reached.
            string targetPath = this.Context.Parameters["targetdir"];

            DeregisterDll(targetPath + "pcutil\\G-scanViewer\\ocx\\GProject_VE.ocx");
            DeregisterDll(targetPath + "pcutil\\G-scanViewer\\ocx\\VMIOcx_VE.ocx");

        }
        private void PCUtilityInstaller_AfterRollback(object sender, InstallEventArgs e)
        {
        }

        private void PCUtilityInstaller_BeforeUninstall(object sender, InstallEventArgs e)
        {
            // regsvr32 /u has to load each control, so the file must still exist at this path when
            // this runs.
            string targetPath = this.Context.Parameters["targetdir"];

            DeregisterDll(targetPath + "pcutil\\G-scanViewer\\ocx\\GProject_VE.ocx");
            DeregisterDll(targetPath + "pcutil\\G-scanViewer\\ocx\\VMIOcx_VE.ocx");
        }
        private void PCUtilityInstaller_AfterUninstall(object sender, InstallEventArgs e)
        {
        }
        #endregion

        #region 사용하지 않는 이벤트
        /// <summary>
        /// Each override only defers to the base class, which raises the install, commit, rollback
        /// and uninstall events wired in the constructor; dropping a base call would keep those
        /// handlers from running.
        /// </summary>
        public override void Install(System.Collections.IDictionary stateSaver)
        {
            base.Install(stateSaver);
        }

        public override void Commit(System.Collections.IDictionary savedState)
        {
            base.Commit(savedState);
        }

        public override void Rollback(System.Collections.IDictionary savedState)
        {
            base.Rollback(savedState);
        }

        public override void Uninstall(System.Collections.IDictionary savedState)
        {
            base.Uninstall(savedState);
        }
        #endregion
    }

}
