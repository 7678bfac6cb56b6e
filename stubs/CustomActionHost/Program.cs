// Plain stand-in for Windows Installer: runs one custom action of InstallerClass with the
// setup's parameters, keeping the install state beside the custom actions assembly.
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using OmniaSetupWebCommonsCustomActions;

namespace CustomActionHost
{
    class Program
    {
        static void Main(string[] args)
        {
            InstallerClass installer = new InstallerClass { Context = new InstallContext() };
            for (int i = 1; i < args.Length; i++)
            {
                string[] pair = args[i].Split(new[] { '=' }, 2);
                installer.Context.Parameters[pair[0]] = pair[1];
            }
            string stateFile = Path.ChangeExtension(typeof(InstallerClass).Assembly.Location, "InstallState");
            BinaryFormatter formatter = new BinaryFormatter();
            IDictionary state = File.Exists(stateFile) ? (IDictionary)formatter.Deserialize(new MemoryStream(File.ReadAllBytes(stateFile))) : new Hashtable();
            // Mono's base Installer raises no event
            Action<string> raise = method => typeof(Installer).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(installer, new object[] { state });
            switch (args.Length > 0 ? args[0] : "")
            {
                case "install":
                    raise("OnBeforeInstall");
                    installer.Install(state);
                    raise("OnAfterInstall");
                    break;
                case "commit":
                    raise("OnCommitting");
                    installer.Commit(state);
                    raise("OnCommitted");
                    break;
                // Rollback and uninstall raise no Before or After events here, whereas the .NET
                // Framework Installer raises BeforeRollback, AfterRollback, BeforeUninstall and
                // AfterUninstall.
                case "rollback":
                    installer.Rollback(state);
                    break;
                case "uninstall":
                    installer.Uninstall(state);
                    File.Delete(stateFile);
                    return;
            }
            using (FileStream stream = File.Create(stateFile))
            {
                formatter.Serialize(stream, state);
            }
        }
    }
}
