using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using TranferManager.Properties;

namespace TranferManager
{
    /// <summary>
    /// An action taken when all transfers are done, as offered in the main window's combo box.
    /// Sleep, hibernation and shutdown ask first, and are offered only where this system can do
    /// them.
    /// </summary>
    public class FinishProcess
    {
        [DllImport("PowrProf.dll")]
        private static extern bool IsPwrSuspendAllowed();
        [DllImport("PowrProf.dll")]
        private static extern bool IsPwrHibernateAllowed();

        private readonly Func<string> getName;
        private readonly Action action;

        /// <summary>
        /// Set while a confirmation is open, so that change events arriving meanwhile do not open
        /// another one.
        /// </summary>
        private static bool confirming;

        private FinishProcess(Func<string> getName, Action action)
        {
            this.getName = getName;
            this.action = action;
        }

        /// <summary>
        /// Read from the resources on each call, so it follows the current language.
        /// </summary>
        public string Name
        {
            get { return getName(); }
        }

        public void ToDo()
        {
            action();
        }

        /// <summary>
        /// "Nothing" first (the default), then closing the form, then the system's power actions
        /// that this system supports: on Windows under .NET those that PowrProf allows, elsewhere
        /// none.
        /// </summary>
        public static IEnumerable<FinishProcess> GetSupported(Form form)
        {
            yield return new FinishProcess(() => Resources.FinishActionNone, () => { });
            yield return new FinishProcess(() => Resources.FinishActionClose, () => form.Close());

            bool windows = Environment.OSVersion.Platform == PlatformID.Win32NT && Type.GetType("Mono.Runtime") == null;
            if (!windows)
                yield break;

            if (TryCheck(IsPwrSuspendAllowed))
                yield return new FinishProcess(() => Resources.FinishActionSleep,
                    () => Confirmed(Resources.AllDoneWarningSleep, () => Application.SetSuspendState(PowerState.Suspend, false, false)));
            if (TryCheck(IsPwrHibernateAllowed))
                yield return new FinishProcess(() => Resources.FinishActionHibernate,
                    () => Confirmed(Resources.AllDoneWarningHibernate, () => Application.SetSuspendState(PowerState.Hibernate, false, false)));

            var shutdown = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "shutdown.exe");
            if (File.Exists(shutdown))
                yield return new FinishProcess(() => Resources.FinishActionShutdown,
                    () => Confirmed(Resources.AllDoneWarningShutdown, () => Process.Start(new ProcessStartInfo(shutdown, "/s /t 0") { UseShellExecute = false, CreateNoWindow = true })));
        }

        private static bool TryCheck(Func<bool> check)
        {
            try
            {
                return check();
            }
            catch (Exception)
            {
                // PowrProf missing or the call refused: the action is not offered.
                return false;
            }
        }

        private static void Confirmed(string warning, Action todo)
        {
            if (confirming)
                return;
            confirming = true;
            try
            {
                if (Program.Confirm(Resources.WarningLabel, warning))
                    todo();
            }
            finally
            {
                confirming = false;
            }
        }
    }
}
