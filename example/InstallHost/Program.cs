// Example host: does the part of the setup package (Windows Installer custom actions, or
// InstallUtil) that loads the installer class and runs one of its phases.
//   InstallHost.exe install|commit|rollback|uninstall /targetdir=<install folder ending in a separator>
using System;
using System.Collections;
using System.Configuration.Install;

namespace InstallHost
{
    static class Program
    {
        static int Main(string[] args)
        {
            var installer = new PCUtilityInstaller.PCUtilityInstaller { Context = new InstallContext(null, args) };
            var state = new Hashtable();

            switch (args.Length > 0 ? args[0] : "")
            {
                case "install": installer.Install(state); break;
                case "commit": installer.Commit(state); break;
                case "rollback": installer.Rollback(state); break;
                case "uninstall": installer.Uninstall(state); break;
                default:
                    Console.Error.WriteLine("usage: InstallHost.exe install|commit|rollback|uninstall /targetdir=<install folder ending in a separator>");
                    return 1;
            }
            return 0;
        }
    }
}
