/*
 * Carries out the WebCommons custom actions in the folder held by OSP.TargetDir: it checks for the
 * archive, deletes the unzipped folder and extracts the archive again, stores an update flag, and
 * appends timestamped lines to a log. OSP.TargetDir must be set, for example from the context or
 * the saved state, before any file method runs, because Path.Combine throws on null. The
 * constructor gives OSP the same product-info subkey, so the parameters and the update flag land
 * in one key.
 */
using System;
using System.Collections;
using System.IO;
using System.IO.Compression;
using Microsoft.Win32;

namespace Mizar.Setup.ClassLibraries.CustomActions.Omnia
{
    // Custom actions of the Omnia setups, with their log in the temp folder
    public class OmniaSetupTools
    {
        public const string WEBC_REGISTRY_SUBKEY_PRODUCT_INFO = @"SOFTWARE\Mizar\Omnia\WebCommons";
        public const string WEBC_REGISTRY_BACKUPDIR_PRODUCT_INFO = @"SOFTWARE\Mizar\Omnia\Backup\WebCommons";
        public const string WEBC_SETUP_PRODUCT_LOG = "OmniaSetupWebCommons.log";
        public const string WEBC_ZIP = "OmniaWebCommons.zip";
        public const string WEBC_DIR = "OmniaWebCommons";
        string _subKeyProductInfo;
        string _logFile;
        public OmniaSetupParameters OSP;
        public OmniaSetupTools(string registrySubKeyProductInfo, string registryBackupDirProductInfo, string setupProductLog)
        {
            _subKeyProductInfo = registrySubKeyProductInfo;
            // The log name is fixed for each product, and AppendAllText creates the file when it
            // is absent, so lines from every run collect in the same file.
            _logFile = Path.Combine(Path.GetTempPath(), setupProductLog);
            OSP = new OmniaSetupParameters(registrySubKeyProductInfo, registryBackupDirProductInfo);
        }
        public void Log(string strLog)
        {
            File.AppendAllText(_logFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + strLog + Environment.NewLine);
        }
        public string GetVersion()
        {
            // This and GetVersionClassLibrariesCustomActions both return the version of the
            // assembly holding this class.
            return GetType().Assembly.GetName().Version.ToString();
        }
        public string GetVersionClassLibrariesCustomActions()
        {
            return GetVersion();
        }
        public void OmniaWebCommonsSetUpdateInfo(bool bUpdate)
        {
            // The flag is stored as the string "True" or "False", not as a DWORD.
            Registry.SetValue(OmniaSetupParameters.HKLM + _subKeyProductInfo, "Update", bUpdate.ToString());
        }
        public bool OmniaWebCommonsCheckUnzip(bool bLog)
        {
            // This only checks for the archive, and bLog decides whether a miss is written to the
            // log.
            bool bFound = File.Exists(Path.Combine(OSP.TargetDir, WEBC_ZIP));
            if (!bFound && bLog)
            {
                Log("###ERROR: " + WEBC_ZIP + " not found in " + OSP.TargetDir);
            }
            return bFound;
        }
        // Unzip the archive, replacing an earlier install
        public void OmniaWebCommonsCommitActions()
        {
            // The old folder is removed first because ZipFile.ExtractToDirectory throws when a
            // file it would write already exists.
            OmniaWebCommonsUninstallActions();
            ZipFile.ExtractToDirectory(Path.Combine(OSP.TargetDir, WEBC_ZIP), Path.Combine(OSP.TargetDir, WEBC_DIR));
            Log(WEBC_ZIP + " unzipped into " + WEBC_DIR);
        }
        public void OmniaWebCommonsUninstallActions()
        {
            string strDir = Path.Combine(OSP.TargetDir, WEBC_DIR);
            if (Directory.Exists(strDir))
            {
                // The delete is recursive, so the whole unzipped tree goes.
                Directory.Delete(strDir, true);
                Log(strDir + " deleted");
            }
        }
        public void LogSavedState(IDictionary savedState)
        {
            foreach (DictionaryEntry entry in savedState)
            {
                Log("SavedState " + entry.Key + " = " + entry.Value);
            }
        }
    }
}
