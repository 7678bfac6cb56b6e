/*
 * These xunit tests drive the Install, Commit and Uninstall actions of InstallerClass against a
 * new random temp folder and the real HKLM keys. The keys are cleared before and after each test.
 * The constructor builds an archive holding a.js and b.css, then renames a.js to old.js, so a
 * commit that re-extracts can be told apart from one that did not. The context holds "context"
 * while the saved state holds the real folder, so the result of Install shows which source it
 * used: "context" with an empty registry, and the folder once Commit has written it.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Microsoft.Win32;
using Xunit;
using static Mizar.Setup.ClassLibraries.CustomActions.Omnia.OmniaSetupTools;

namespace OmniaSetupWebCommonsCustomActions.Tests
{
    // The tests that touch the registry stay in this class, so they never run at once
    public class InstallerClassTests : IDisposable
    {
        string _dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        string _unzipped;
        Hashtable _state = new Hashtable();
        InstallerClass _installer = new InstallerClass { Context = new InstallContext() };
        public InstallerClassTests()
        {
            CleanRegistry();
            _unzipped = Path.Combine(_dir, WEBC_DIR);
            Directory.CreateDirectory(_unzipped);
            File.WriteAllText(Path.Combine(_unzipped, "a.js"), "a");
            File.WriteAllText(Path.Combine(_unzipped, "b.css"), "b");
            // The archive is made before the rename, so it holds a.js and b.css.
            ZipFile.CreateFromDirectory(_unzipped, Path.Combine(_dir, WEBC_ZIP));
            File.Move(Path.Combine(_unzipped, "a.js"), Path.Combine(_unzipped, "old.js"));
            _state["TARGETDIR"] = _dir;
            _installer.Context.Parameters["TARGETDIR"] = "context";
        }
        public void Dispose()
        {
            CleanRegistry();
            Directory.Delete(_dir, true);
        }
        static void CleanRegistry()
        {
            // With false, a missing key does not throw, so cleaning works before the first write.
            Registry.LocalMachine.DeleteSubKeyTree(WEBC_REGISTRY_SUBKEY_PRODUCT_INFO, false);
            Registry.LocalMachine.DeleteSubKeyTree(WEBC_REGISTRY_BACKUPDIR_PRODUCT_INFO, false);
        }
        object Install()
        {
            // A fresh dictionary means only what Install saves is read back.
            Hashtable state = new Hashtable();
            _installer.Install(state);
            return state["TARGETDIR"];
        }
        [Fact]
        public void InstallTakesTargetDirFromContext()
        {
            Assert.Equal("context", Install());
        }
        [Fact]
        public void CommitUnzipsAndWritesProductInfo()
        {
            _installer.Commit(_state);
            // old.js is gone, which shows the folder was deleted before extraction.
            Assert.Equal(new[] { "a.js", "b.css" }, Directory.GetFiles(_unzipped).Select(Path.GetFileName).OrderBy(name => name));
            Assert.Equal(_dir, Install());
        }
        [Fact]
        public void CommitWithoutArchiveLogsError()
        {
            File.Delete(Path.Combine(_dir, WEBC_ZIP));
            _installer.Commit(_state);
            // old.js is still there, which shows nothing was deleted when the archive was missing.
            Assert.True(File.Exists(Path.Combine(_unzipped, "old.js")));
            Assert.Contains("###ERROR: " + WEBC_ZIP + " not found in " + _dir, File.ReadAllText(Path.Combine(Path.GetTempPath(), WEBC_SETUP_PRODUCT_LOG)));
        }
        [Fact]
        public void UninstallKeepsBackupOnly()
        {
            _installer.Commit(_state);
            _installer.Uninstall(_state);
            Assert.False(Directory.Exists(_unzipped));
            // The product-info key is gone, yet Install below still finds the folder, which can
            // only come from the backup key.
            Assert.Null(Registry.LocalMachine.OpenSubKey(WEBC_REGISTRY_SUBKEY_PRODUCT_INFO));
            Assert.Equal(_dir, Install());
        }
    }
}
