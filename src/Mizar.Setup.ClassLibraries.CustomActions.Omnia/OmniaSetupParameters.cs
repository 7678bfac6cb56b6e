/*
 * Holds the single setup parameter, TARGETDIR, and copies it between the install context, the
 * installer's saved-state dictionary and two registry keys under HKLM. Each get or set method
 * overwrites or copies out TargetDir, then rewrites Info with what it did and the current value,
 * so a caller can log Info after every call. Registry reads try the product-info key first and
 * then the backup key.
 */
using System.Collections;
using System.Configuration.Install;
using Microsoft.Win32;

namespace Mizar.Setup.ClassLibraries.CustomActions.Omnia
{
    // Setup parameters, kept in the context, the saved state and the registry (HKLM)
    public class OmniaSetupParameters
    {
        public const string TARGETDIR = "TARGETDIR";
        /// <summary>
        /// The trailing backslash lets a subkey be appended directly, giving the full key name that
        /// Registry.GetValue and SetValue expect.
        /// </summary>
        public const string HKLM = @"HKEY_LOCAL_MACHINE\";
        string _subKeyProductInfo;
        string _subKeyBackup;
        public string TargetDir;
        // What the last method did, to log
        public string Info;
        public OmniaSetupParameters(string subKeyProductInfo, string subKeyBackup)
        {
            _subKeyProductInfo = subKeyProductInfo;
            _subKeyBackup = subKeyBackup;
        }
        public string GetParamentersLog()
        {
            return TARGETDIR + " = " + TargetDir;
        }
        void SetInfo(string strWhat)
        {
            Info = strWhat + ": " + GetParamentersLog();
        }
        // Product info first, then its backup
        public bool GetParametersFromRegistry()
        {
            foreach (string subKey in new[] { _subKeyProductInfo, _subKeyBackup })
            {
                // Registry.GetValue gives null when the key is missing, and the null default when
                // the value is missing, so either case moves on to the next key.
                TargetDir = Registry.GetValue(HKLM + subKey, TARGETDIR, null) as string;
                // Info is set even on a miss, so after two misses it names the backup key with an
                // empty value.
                SetInfo("Read from " + HKLM + subKey);
                if (TargetDir != null)
                {
                    return true;
                }
            }
            return false;
        }
        public void GetParametersFromContext(InstallContext context)
        {
            TargetDir = context.Parameters[TARGETDIR];
            SetInfo("Read from context");
        }
        public void SetParametersInSavedState(IDictionary stateSaver)
        {
            stateSaver[TARGETDIR] = TargetDir;
            SetInfo("Set in saved state");
        }
        public void GetParametersFromSavedState(IDictionary savedState)
        {
            // A missing entry or a value that is not a string leaves TargetDir null.
            TargetDir = savedState[TARGETDIR] as string;
            SetInfo("Read from saved state");
        }
        public void SetParametersInRegistry()
        {
            SetParametersInRegistry(_subKeyProductInfo);
        }
        void SetParametersInRegistry(string subKey)
        {
            // Registry.SetValue creates the key if it does not exist yet.
            Registry.SetValue(HKLM + subKey, TARGETDIR, TargetDir);
            SetInfo("Written in " + HKLM + subKey);
        }
        // The backup keeps the parameters for the next install
        public void RemoveSubKeyInfoProductInRegistry()
        {
            // The value is written to the backup key before the delete, so a later
            // GetParametersFromRegistry can still find it there.
            SetParametersInRegistry(_subKeyBackup);
            // With false, a product-info key that is already gone causes no exception.
            Registry.LocalMachine.DeleteSubKeyTree(_subKeyProductInfo, false);
            // Info is prefixed here, so the log keeps both the removal and the backup write.
            Info = "Removed " + HKLM + _subKeyProductInfo + "; " + Info;
        }
    }
}
