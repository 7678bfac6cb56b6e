/*
 * Custom installer for the Omnia Web Commons components that the .NET installation framework runs
 * during setup. The constructor creates one OmniaSetupTools helper with the product's registry
 * subkey, backup directory and log constants, writes a version banner and hooks the lifecycle
 * events. Install reads parameters from the registry if any are stored, otherwise from the
 * installer context, and writes them into stateSaver. Commit reads them back from savedState, runs
 * the commit actions when the unzip check passes, and then stores the parameters in the registry.
 * Uninstall reads the saved state, runs the uninstall actions and removes the product subkey.
 * Every log line goes through the helper, so it must exist before any other member runs.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using Mizar.Setup.ClassLibraries.CustomActions.Omnia;
using System.Reflection;

namespace OmniaSetupWebCommonsCustomActions
{
    /// <summary>
    /// RunInstaller(true) lets InstallUtil or a setup project's custom actions find and run this
    /// class.
    /// </summary>
    [RunInstaller(true)]
    public class InstallerClass : Installer
    {
        // Inizio Customization
        OmniaSetupTools _ost;
        // Fine Customization
        // Overrides dispose to clean up the component designer
        protected override void Dispose(bool disposing)
        {
            // The null check covers disposal before InitializeComponent has assigned the
            // container.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }

        #endregion
        private System.ComponentModel.IContainer components = null;
        // Initialization of class
        public InstallerClass()
        {
            // The helper is created before the first Log call because Log dereferences _ost, and
            // any earlier call would throw a NullReferenceException.
            InitializeComponent();
            // Inizio Customization
            _ost = new OmniaSetupTools(OmniaSetupTools.WEBC_REGISTRY_SUBKEY_PRODUCT_INFO,
                                      OmniaSetupTools.WEBC_REGISTRY_BACKUPDIR_PRODUCT_INFO,
                                      OmniaSetupTools.WEBC_SETUP_PRODUCT_LOG);
            Log("---------------------------------------------------------------------------------------");
            Log("Omnia Platform Installer");
            Log(string.Format("Omnia Web Commons Components Setup Ver. {0}", GetVersion()));
            Log(string.Format("Omnia Web Commons Components Setup Common Custom Actions Ver. {0}",
                                _ost.GetVersionClassLibrariesCustomActions()));
            Log(string.Format("Omnia Web Commons Components Setup Product Custom Actions Ver. {0}",
                                _ost.GetVersion()));
            Log("---------------------------------------------------------------------------------------");
            // Installer raises these events from inside base.Install and base.Commit. Apart from
            // BeforeInstall, the handlers only write log lines.
            BeforeInstall += new InstallEventHandler(MyInstaller_BeforeInstall);
            AfterInstall += new InstallEventHandler(MyInstaller_AfterInstall);
            Committed += new InstallEventHandler(MyInstaller_Committed);
            Committing += new InstallEventHandler(MyInstaller_Committing);
            // Fine Customization
        }
        private void Log(string strLog)
        {
            _ost.Log(strLog);
        }
        /// <summary>
        /// Any exception is logged and an empty string is returned, so a failed version lookup
        /// leaves the banner blank instead of aborting the constructor.
        /// </summary>
        private string GetVersion()
        {
            string strVersion = string.Empty;
            try
            {
                strVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
            catch (Exception ex)
            {
                Log(string.Format("###ERROR: get version info - Error Details: {0}", ex.ToString()));
            }
            return strVersion;
        }
        private void MyInstaller_BeforeInstall(object sender, InstallEventArgs e)
        {
            // Inizio Customization
            Log("Before Install Event occurred");
            // BeforeInstall is raised inside base.Install, so this runs after the parameters have
            // already been gathered and saved.
            _ost.OmniaWebCommonsSetUpdateInfo(true);
            // Fine Customization
        }
        private void MyInstaller_AfterInstall(object sender, InstallEventArgs e)
        {
            // Inizio Customization
            Log("After Install Event occurred");
            // Fine Customization
        }
        private void MyInstaller_Committing(object sender, InstallEventArgs e)
        {
            Log("Committing Event occurred");
        }
        private void MyInstaller_Committed(object sender, InstallEventArgs e)
        {
            Log("Committed Event occurred");
        }
        // Methods of class
        public override void Install(System.Collections.IDictionary stateSaver)
        {
            Log("Install event START");
            // Inizio Customization
            // Check if the parameters have been inserted in the registry
            bool pRegistryParams = _ost.OSP.GetParametersFromRegistry();
            // Stored registry values take precedence, so when they exist, any parameters passed on
            // the command line or through the context are ignored.
            if (pRegistryParams) 
            {
                Log("Parameters from registry");
                // The parameters found in the registry are assigned to the StateSaver
                _ost.OSP.SetParametersInSavedState(stateSaver);
                Log(_ost.OSP.Info);
            }
            else 
            {
                Log("Parameters from context");
                _ost.OSP.GetParametersFromContext(base.Context);
                // Both branches fill stateSaver because Commit and Uninstall later read the
                // parameters only from the saved state.
                _ost.OSP.SetParametersInSavedState(stateSaver);
                // log parameters
                string strlog = _ost.OSP.GetParamentersLog();
                Log(strlog);
            }
            // Call the Install method
            base.Install(stateSaver);
            // base.Install is called after stateSaver is filled, so nested installers and the
            // BeforeInstall handler run with the parameters already in place.
            Log("Install event END");
            // Fine Customization
        }
        // Inizio Customization
        public override void Commit(IDictionary savedState)
        {
            Log("Commit event START");
            // Call the Commit method
            base.Commit(savedState);
            // Retrieve the parameters in the parameter list's SavedState
            _ost.OSP.GetParametersFromSavedState(savedState);
            Log(_ost.OSP.Info);
            // Check files
            if (_ost.OmniaWebCommonsCheckUnzip(true))
            {
                RunCommitActions();
            }
            // Assign values in registry
            _ost.OSP.SetParametersInRegistry();
            Log("Environment inserted in windows registry");
            Log(_ost.OSP.Info);
            // Log savedState
            _ost.LogSavedState(savedState);
            Log("Commit event END");
        }
        public override void Rollback(IDictionary savedState)
        {
            // No product-specific cleanup is done here. Only base.Rollback runs.
            Log("Rollback");
            // Call the Rollback method
            base.Rollback(savedState);
        }
        public override void Uninstall(IDictionary savedState)
        {
            Log("Uninstall");
            // Retrieve the parameters in the parameter list's SavedState
            Log("Parameters from context");
            // Parameters come from the state saved at install time, not from the registry or the
            // current context.
            _ost.OSP.GetParametersFromSavedState(savedState);
            Log(_ost.OSP.Info);
            RunUninstallActions();
            // The subkey is removed after the uninstall actions have run and before
            // base.Uninstall.
            _ost.OSP.RemoveSubKeyInfoProductInRegistry();
            Log(_ost.OSP.Info);
            // Call the Uninstall method
            base.Uninstall(savedState);
        }
        /// <summary>
        /// Wrapper that adds a log line before the helper's commit actions.
        /// </summary>
        private void RunCommitActions()
        {
            Log("Run Commit Actions");
            _ost.OmniaWebCommonsCommitActions();
        }
        /// <summary>
        /// Wrapper that adds a log line before the helper's uninstall actions.
        /// </summary>
        private void RunUninstallActions()
        {
            Log("Run Uninstall Actions");
            _ost.OmniaWebCommonsUninstallActions();
        }
        // Fine Customization
    }
}
