/*
 * xUnit tests run the installer's four phases against a target folder built under the temp
 * directory, then check the SOFTWARE\SmartUpdate MainFolder registry value, the restored config
 * and version files, and the list file named by REGSVR32_LIST, which the tests expect to hold the
 * registered control paths. TempRegistry gives the whole class one registry location, while each
 * test gets its own folder and list file. The backup folder in temp is shared, so cleanup removes
 * only what a test may have added.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace PCUtilityInstaller.Tests
{
    // Mono reads MONO_REGISTRY_PATH at its first registry access, so this sets it before any test.
    public sealed class TempRegistry : IDisposable
    {
        /// <summary>
        /// A random name under temp keeps this registry apart from the machine's and from other
        /// runs.
        /// </summary>
        private readonly string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public TempRegistry()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", path);
        }

        public void Dispose()
        {
            Directory.Delete(path, true);
        }
    }

    public class PCUtilityInstallerTests : IClassFixture<TempRegistry>, IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets a fresh root and Dispose
        /// runs after each one.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly string folder;
        private readonly string list;
        /// <summary>
        /// Fixed location shared by all tests and any existing files, unlike root.
        /// </summary>
        private readonly string backups = Path.Combine(Path.GetTempPath(), "G-scan PC Utility");
        private readonly string backupConfig;
        private readonly string backupVersion;
        /// <summary>
        /// Records whether the backup folder already existed, so Dispose deletes it only if a test
        /// created it.
        /// </summary>
        private readonly bool backupsExisted;

        public PCUtilityInstallerTests()
        {
            // Ends in a separator, as the target folder must; Install is expected to store this
            // exact string as MainFolder.
            folder = root + "/";
            Directory.CreateDirectory(folder + "pcutil/CFG");
            Directory.CreateDirectory(folder + "pcutil/VER");
            File.WriteAllText(folder + "pcutil/CFG/AMUtilConfig.ini", "installed config");
            File.WriteAllText(folder + "pcutil/VER/DownloadedServerVersion.dat", "installed version");
            list = root + "/regsvr32.list";
            // Each test points the variable at its own list file, so registrations from one test
            // never show up in another.
            Environment.SetEnvironmentVariable("REGSVR32_LIST", list);
            backupsExisted = Directory.Exists(backups);
            backupConfig = Path.Combine(backups, "AMUtilConfig.ini");
            backupVersion = Path.Combine(backups, "DownloadedServerVersion.dat");
        }

        public void Dispose()
        {
            File.Delete(backupConfig);
            File.Delete(backupVersion);
            // Deletes without recursion, so any other files in the folder keep it in place.
            if (!backupsExisted && Directory.Exists(backups))
                Directory.Delete(backups);
            Directory.Delete(root, true);
        }

        private PCUtilityInstaller Installer()
        {
            return new PCUtilityInstaller { Context = new InstallContext(null, new[] { "/targetdir=" + folder }) };
        }

        private string[] Controls()
        {
            // Assert.Equal compares arrays in order, so registration must happen in this order.
            return new[] { folder + "pcutil\\G-scanViewer\\ocx\\GProject_VE.ocx", folder + "pcutil\\G-scanViewer\\ocx\\VMIOcx_VE.ocx" };
        }

        private string[] Registered()
        {
            return File.ReadAllLines(list);
        }

        [Fact]
        public void Install_StoresFolder_RegistersControls_AndRestoresBackups()
        {
            Directory.CreateDirectory(backups);
            File.WriteAllText(backupConfig, "backed-up config");
            File.WriteAllText(backupVersion, "backed-up version");

            Installer().Install(new Hashtable());

            using (RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\SmartUpdate"))
                Assert.Equal(folder, key.GetValue("MainFolder"));
            Assert.Equal(Controls(), Registered());
            Assert.Equal("backed-up config", File.ReadAllText(folder + "pcutil/CFG/AMUtilConfig.ini"));
            Assert.Equal("backed-up version", File.ReadAllText(folder + "pcutil/VER/DownloadedServerVersion.dat"));
            // Restoring moves the backups rather than copying them.
            Assert.False(File.Exists(backupConfig));
            Assert.False(File.Exists(backupVersion));
        }

        [Fact]
        public void Install_WithoutBackups_LeavesInstalledFiles()
        {
            Installer().Install(new Hashtable());

            Assert.Equal("installed config", File.ReadAllText(folder + "pcutil/CFG/AMUtilConfig.ini"));
            Assert.Equal("installed version", File.ReadAllText(folder + "pcutil/VER/DownloadedServerVersion.dat"));
        }

        [Fact]
        public void Commit_KeepsControlsRegistered()
        {
            Installer().Install(new Hashtable());
            // A new installer with a new state dictionary, so Commit works only from the target
            // folder and the list file, not from Install's state.
            Installer().Commit(new Hashtable());

            Assert.Equal(Controls(), Registered());
        }

        [Fact]
        public void Rollback_DeregistersControls()
        {
            Installer().Install(new Hashtable());
            Installer().Rollback(new Hashtable());

            // Assert.Empty needs the list file to exist, holding no lines.
            Assert.Empty(Registered());
        }

        [Fact]
        public void Uninstall_DeregistersControls()
        {
            Installer().Install(new Hashtable());
            Installer().Uninstall(new Hashtable());

            Assert.Empty(Registered());
        }
    }
}
