// Stand-in for the ClickOnce update host (the framework's System.Deployment.Application), for
// local runs and tests; it installs nothing. The appSettings value UpdateVersion names the version
// the host offers (unset: the application is not network deployed) and UpdateMinimumVersion the
// lowest version that may run without updating. Checking and updating are short timed
// simulations that raise the same events as ClickOnce, on the caller's synchronization context.
using System.ComponentModel;
using System.Configuration;
using System.Reflection;
using System.Threading;

namespace System.Deployment.Application
{
    /// <summary>
    /// The application's deployment: checks for and installs the version named by UpdateVersion.
    /// </summary>
    public sealed class ApplicationDeployment
    {
        /// <summary>
        /// Set after a simulated update so that the restarted process runs as the new version.
        /// </summary>
        private const string InstalledVersionVariable = "STANDIN_DEPLOYMENT_VERSION";

        /// <summary>
        /// Size reported for the simulated update.
        /// </summary>
        private const long UpdateSize = 2 * 1024 * 1024;

        private static ApplicationDeployment current;

        private readonly Version offered;
        private readonly Version minimum;
        private volatile bool checkCancelled;
        private volatile bool updateCancelled;

        public event CheckForUpdateCompletedEventHandler CheckForUpdateCompleted;
        public event DeploymentProgressChangedEventHandler CheckForUpdateProgressChanged;
        public event AsyncCompletedEventHandler UpdateCompleted;
        public event DeploymentProgressChangedEventHandler UpdateProgressChanged;

        private ApplicationDeployment(Version offered, Version minimum)
        {
            this.offered = offered;
            this.minimum = minimum;
        }

        /// <summary>
        /// True when the host offers a version (appSettings UpdateVersion is set).
        /// </summary>
        public static bool IsNetworkDeployed
        {
            get { return !string.IsNullOrEmpty(ConfigurationManager.AppSettings["UpdateVersion"]); }
        }

        /// <summary>
        /// Throws InvalidOperationException when the application is not network deployed.
        /// </summary>
        public static ApplicationDeployment CurrentDeployment
        {
            get
            {
                if (!IsNetworkDeployed)
                    throw new InvalidOperationException("Application identity is not set (the application is not network deployed).");
                if (current == null)
                {
                    var min = ConfigurationManager.AppSettings["UpdateMinimumVersion"];
                    current = new ApplicationDeployment(new Version(ConfigurationManager.AppSettings["UpdateVersion"]),
                        string.IsNullOrEmpty(min) ? null : new Version(min));
                }
                return current;
            }
        }

        /// <summary>
        /// ClickOnce identity of the offered version.
        /// </summary>
        public string UpdatedApplicationFullName
        {
            get
            {
                return string.Format("{0}.application, Version={1}, Culture=neutral, PublicKeyToken=0000000000000000, processorArchitecture=msil",
                    Assembly.GetEntryAssembly()?.GetName().Name ?? "Application", offered);
            }
        }

        /// <summary>
        /// The running version: the entry assembly's, or the one installed by a simulated update
        /// before this process was restarted.
        /// </summary>
        private static Version CurrentVersion
        {
            get
            {
                Version installed;
                if (Version.TryParse(Environment.GetEnvironmentVariable(InstalledVersionVariable), out installed))
                    return installed;
                return Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(0, 0, 0, 0);
            }
        }

        public void CheckForUpdateAsync()
        {
            checkCancelled = false;
            var op = AsyncOperationManager.CreateOperation(null);
            Run(() =>
            {
                var states = new[] { DeploymentProgressState.DownloadingDeploymentInformation, DeploymentProgressState.DownloadingApplicationInformation };
                const long manifestSize = 4096;
                for (int i = 0; i < states.Length && !checkCancelled; i++)
                {
                    Thread.Sleep(200);
                    var args = new DeploymentProgressChangedEventArgs(states[i], manifestSize * (i + 1), manifestSize * states.Length);
                    op.Post(a => CheckForUpdateProgressChanged?.Invoke(this, (DeploymentProgressChangedEventArgs)a), args);
                }

                var version = CurrentVersion;
                var result = new CheckForUpdateCompletedEventArgs(null, checkCancelled,
                    offered > version, minimum != null && version < minimum, offered > version ? UpdateSize : 0);
                op.PostOperationCompleted(a => CheckForUpdateCompleted?.Invoke(this, (CheckForUpdateCompletedEventArgs)a), result);
            });
        }

        public void CheckForUpdateAsyncCancel()
        {
            checkCancelled = true;
        }

        public void UpdateAsync()
        {
            updateCancelled = false;
            var op = AsyncOperationManager.CreateOperation(null);
            Run(() =>
            {
                const int steps = 20;
                for (int i = 1; i <= steps && !updateCancelled; i++)
                {
                    Thread.Sleep(100);
                    var args = new DeploymentProgressChangedEventArgs(DeploymentProgressState.DownloadingApplicationFiles, UpdateSize * i / steps, UpdateSize);
                    op.Post(a => UpdateProgressChanged?.Invoke(this, (DeploymentProgressChangedEventArgs)a), args);
                }

                if (!updateCancelled)
                    Environment.SetEnvironmentVariable(InstalledVersionVariable, offered.ToString());
                op.PostOperationCompleted(a => UpdateCompleted?.Invoke(this, (AsyncCompletedEventArgs)a),
                    new AsyncCompletedEventArgs(null, updateCancelled, null));
            });
        }

        public void UpdateAsyncCancel()
        {
            updateCancelled = true;
        }

        private static void Run(ThreadStart work)
        {
            new Thread(work) { IsBackground = true, Name = "Deployment stand-in" }.Start();
        }
    }

    /// <summary>
    /// What is being downloaded when progress is reported.
    /// </summary>
    public enum DeploymentProgressState
    {
        DownloadingDeploymentInformation,
        DownloadingApplicationInformation,
        DownloadingApplicationFiles
    }

    public delegate void DeploymentProgressChangedEventHandler(object sender, DeploymentProgressChangedEventArgs e);

    public delegate void CheckForUpdateCompletedEventHandler(object sender, CheckForUpdateCompletedEventArgs e);

    /// <summary>
    /// Progress of a check or an update, in bytes.
    /// </summary>
    public class DeploymentProgressChangedEventArgs : ProgressChangedEventArgs
    {
        internal DeploymentProgressChangedEventArgs(DeploymentProgressState state, long bytesCompleted, long bytesTotal)
            : base(bytesTotal > 0 ? (int)(bytesCompleted * 100 / bytesTotal) : 0, null)
        {
            State = state;
            BytesCompleted = bytesCompleted;
            BytesTotal = bytesTotal;
        }

        public DeploymentProgressState State { get; private set; }
        public long BytesCompleted { get; private set; }
        public long BytesTotal { get; private set; }
    }

    /// <summary>
    /// Result of a check: whether a newer version is offered, and whether it must be installed.
    /// </summary>
    public class CheckForUpdateCompletedEventArgs : AsyncCompletedEventArgs
    {
        internal CheckForUpdateCompletedEventArgs(Exception error, bool cancelled, bool updateAvailable, bool isUpdateRequired, long updateSizeBytes)
            : base(error, cancelled, null)
        {
            // A cancelled check reports no update (ClickOnce would throw on reading these).
            UpdateAvailable = updateAvailable && !cancelled;
            IsUpdateRequired = isUpdateRequired && !cancelled;
            UpdateSizeBytes = updateSizeBytes;
        }

        public bool UpdateAvailable { get; private set; }
        public bool IsUpdateRequired { get; private set; }
        public long UpdateSizeBytes { get; private set; }
    }
}
