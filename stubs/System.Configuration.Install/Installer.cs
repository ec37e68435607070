// Stand-in for the .NET Framework's System.Configuration.Install, used where that assembly is not
// the Windows one. Mono ships the same types, but its Install, Commit, Rollback and Uninstall are
// empty and raise no events, so no handler of an installer class would run. This holds only what
// the installer and its hosts use: the four phases raising their Before/After events, and the
// context that carries the /name=value arguments of the command line.
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;

namespace System.Configuration.Install
{
    public delegate void InstallEventHandler(object sender, InstallEventArgs e);

    public class InstallEventArgs : EventArgs
    {
        public InstallEventArgs(IDictionary savedState)
        {
            SavedState = savedState;
        }

        public IDictionary SavedState { get; }
    }

    public class InstallContext
    {
        // No log is written, so logFilePath is not used.
        public InstallContext(string logFilePath, string[] commandLine)
        {
            Parameters = new StringDictionary();
            foreach (string argument in commandLine)
            {
                string parameter = argument.StartsWith("/") || argument.StartsWith("-") ? argument.Substring(1) : argument;
                int separator = parameter.IndexOf('=');
                if (separator < 0)
                    Parameters[parameter] = "";
                else
                    Parameters[parameter.Substring(0, separator)] = parameter.Substring(separator + 1);
            }
        }

        public StringDictionary Parameters { get; }
    }

    public class Installer : Component
    {
        public InstallContext Context { get; set; }

        public event InstallEventHandler BeforeInstall;
        public event InstallEventHandler AfterInstall;
        public event InstallEventHandler Committing;
        public event InstallEventHandler Committed;
        public event InstallEventHandler BeforeRollback;
        public event InstallEventHandler AfterRollback;
        public event InstallEventHandler BeforeUninstall;
        public event InstallEventHandler AfterUninstall;

        public virtual void Install(IDictionary stateSaver)
        {
            Raise(BeforeInstall, AfterInstall, stateSaver);
        }

        public virtual void Commit(IDictionary savedState)
        {
            Raise(Committing, Committed, savedState);
        }

        public virtual void Rollback(IDictionary savedState)
        {
            Raise(BeforeRollback, AfterRollback, savedState);
        }

        public virtual void Uninstall(IDictionary savedState)
        {
            Raise(BeforeUninstall, AfterUninstall, savedState);
        }

        private void Raise(InstallEventHandler first, InstallEventHandler second, IDictionary state)
        {
            first?.Invoke(this, new InstallEventArgs(state));
            second?.Invoke(this, new InstallEventArgs(state));
        }
    }
}
