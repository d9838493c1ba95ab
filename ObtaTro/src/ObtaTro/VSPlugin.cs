/*
 * Visual Studio package that adds a profiling command. InitializeAsync fetches the DTE automation
 * object and the object manager, fails if either is missing, hands the package to IdeAgentImpl and
 * registers the command. Running the command reads the profiler configuration and checks the
 * solution, building it if needed. It then sets the shared
 * YkProcessLaunchEnvironment.ourAgentEnvironment and starts the startup project with build.Run.
 */
using System;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Threading;
using System.Threading.Tasks;
using System.IO;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using EnvDTE;
using Microsoft.VisualStudio.Shell.Interop;
using Process = System.Diagnostics.Process;


namespace ObtaTro
{
    /// <summary>
    /// Background auto-load in both the no-solution and solution-open contexts loads the package
    /// without waiting for the command to be used.
    /// </summary>
    [PackageRegistration(UseManagedResourcesOnly = true, AllowsBackgroundLoading = true)]
    [InstalledProductRegistration("TordaZa .NET Profiler Visual Studio Plugin", "TordaZa .NET Profiler 2025.3-b151 integration with Visual Studio", "2025.3.151.0")]
    [ProvideAutoLoad(UIContextGuids80.NoSolution, PackageAutoLoadFlags.BackgroundLoad)]
    [ProvideAutoLoad(UIContextGuids80.SolutionExists, PackageAutoLoadFlags.BackgroundLoad)]
    [Guid(GuidsList.PackageGuidString)]
    [ProvideMenuResource("Menus.ctmenu", 1)]
    // ReSharper disable once InconsistentNaming
    public sealed class VSPlugin : AsyncPackage
    {
        private DTE myApplicationObject;
        
        private IVsObjectManager2 myObjectManager;
        
        /// <summary>
        /// Port written into the agent options as ide_port; nothing in this class assigns it.
        /// </summary>
        internal int myIdePort;
        
        protected override async Task InitializeAsync(CancellationToken cancellationToken, IProgress<ServiceProgressData> progress)
        {
            // DTE is requested before switching threads; GetService for the object manager is only
            // called after moving to the main thread.
            DTE globalDte = await GetServiceAsync(typeof(DTE)).ConfigureAwait(false) as DTE;
            
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
            IVsObjectManager2 globalVsObjectManager = GetService(typeof(SVsObjectManager)) as IVsObjectManager2;
            if (globalDte == null) {
                Logger.log("DTE is null");
                throw new Exception("DTE is null");
            }
            if (globalVsObjectManager == null) {
                Logger.log("IVsObjectManager2 is null");
                throw new Exception("IVsObjectManager2 is null");
            }

            // Both services are stored before IdeAgentImpl.init gets the package, so
            // getApplicationObject and getObjectManager return them from that point on.
            myApplicationObject = globalDte;  
            
            myObjectManager = globalVsObjectManager;
            
            IdeAgentImpl.init(this);

            // The command is registered only when the service is an OleMenuCommandService;
            // otherwise initialization completes without it.
            if (await GetServiceAsync(typeof(IMenuCommandService)) is OleMenuCommandService mcs) {
                CommandID menuCommandID = new CommandID(GuidsList.guidMenuAndCommandsCmdSet, PkgCmdIdList.cmdProfile);
                OleMenuCommand menuItem = new OleMenuCommand(ActionCallback, menuCommandID);
                mcs.AddCommand(menuItem);
            }
        }

        /// <summary>
        /// OperationAbortedException is swallowed so an aborted start ends silently; other
        /// exceptions propagate.
        /// </summary>
        private void ActionCallback(object caller, EventArgs args) {
            try {
                startProfiling();
            } catch (System.Data.OperationAbortedException) {
            } 
        }

        private void startProfiling() {

            IntegrationConfig config = readAndValidateConfig();
            if (config == null) {
                return;
            }

            ThreadHelper.ThrowIfNotOnUIThread("startProfiling");
            
            Solution solution = myApplicationObject.Solution;
            if (!solution.IsOpen) {
                MessageBox.Show("Solution is not opened");
                return;
            }
            SolutionBuild build = solution.SolutionBuild;
            if (build.ActiveConfiguration == null) {
                MessageBox.Show("No active configuration");
                return;
            }
            // An empty or non-array StartupProjects value means there is nothing to run.
            Array startupProjs = build.StartupProjects as Array;
            if (startupProjs == null || startupProjs.Length == 0) {
                MessageBox.Show("No startup project set");
                return;
            }
            vsBuildState state = build.BuildState;
            if (state == vsBuildState.vsBuildStateInProgress) {
                MessageBox.Show("Cannot profile while build is in progress");
                return;
            }
            // Any state other than done triggers a build first, and Build(true) waits for it to
            // finish before Run is called.
            if (state != vsBuildState.vsBuildStateDone) {
                build.Build(true);
            }

            // Quoting leaves only letters, digits, '.', '/', '-' and '_' in the directory value,
            // so it cannot add commas or '=' to the comma-separated option string. A Windows path
            // containing ':' or '\' is therefore always hex-encoded.
            string profilerDir = Quoter.quote(config.myProfilerDir);
            YkProcessLaunchEnvironment.ourAgentEnvironment = new YkAgentEnvironment(config.myAgentPaths, config.myProfilerGuid, string.Format("tracing,ide_port={0},profiler_dir={1}", myIdePort, profilerDir));
            Logger.log("Profiler GUID: " + config.myProfilerGuid);
            try {
                // If Run throws, the exception is swallowed and the shared environment is cleared;
                // after a successful run it stays set.
                build.Run();
            } catch {
                YkProcessLaunchEnvironment.ourAgentEnvironment = null;
            }
        }

        public DTE getApplicationObject() {
            return myApplicationObject;
        }

        public IVsObjectManager2 getObjectManager() {
            return myObjectManager;
        }
        
        /// <summary>
        /// Shows an explanatory message and returns null when IntegrationConfig.read yields null or
        /// the profiler directory does not exist, so startProfiling just stops.
        /// </summary>
        private static IntegrationConfig readAndValidateConfig() {
            
            IntegrationConfig config = IntegrationConfig.read();

            if (config == null) {
                MessageBox.Show("No valid TordaZa .NET Profiler plugin configuration settings are found:\n" 
                    + "file " + IntegrationConfig.CONFIG_FILE + " is missing or is obsolete" + "\n\n" 
                    + "To solve the problem:\n"
                    + "1) Launch TordaZa .NET Profiler\n"
                    + "2) Use the \"Profile from within the IDE...\" action");
                return null;
            }
            
            string profilerDirPath = config.myProfilerDir;
            if (!new DirectoryInfo(profilerDirPath).Exists) {
                MessageBox.Show("Cannot launch TordaZa .NET Profiler:\n" 
                    + "Profiler directory " + profilerDirPath + " does not exist." + "\n\n"
                    + "To solve the problem:\n"
                    + "1) Make sure TordaZa .NET Profiler is properly installed\n"
                    + "2) Launch TordaZa .NET Profiler\n"
                    + "3) Use the \"Profile from within the IDE...\" action");
                return null;
            }

            return config;
        }
        
    }
}
