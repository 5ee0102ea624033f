/*
 * Starts the transfer manager as a single instance and offers its shared helpers. Main sets up
 * logging and the HTTP connection factory, then takes a named mutex. If another instance already
 * holds it, Main brings that instance's window forward and exits. Otherwise it picks the localizer
 * from the configured or current culture, runs the ClickOnce update dialog when network-deployed,
 * and resolves the default folder. It then applies the stored settings and runs the main form. The
 * remaining static methods show errors, preferring the main form's GUI thread once it has a
 * handle; they also ask for confirmation, reapply localized resource text to an open form, and
 * open URLs.
 */
using System;
using System.Windows.Forms;
using System.Net;
using System.Diagnostics;
using System.Threading;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Globalization;
using System.Linq;
using TranferManager.Properties;
using TranferManager.UI;
using TransferLibrary;
using TransferLibrary.Interfaces;
using Managers = TransferLibrary.Managers;
using System.Deployment.Application;

namespace TranferManager
{
    static class Program
    {
        [DllImport("User32")]
        private static extern IntPtr FindWindow(string className, string windowName);
        [DllImport("User32")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
        [DllImport("User32")]
        private static extern bool SetWindowPlacement(IntPtr hWnd, [In] ref WINDOWPLACEMENT lpwndpl);
        [DllImport("User32")]
        private static extern bool GetWindowPlacement(IntPtr hWnd, [In] ref WINDOWPLACEMENT lpwndpl);

        /// <summary>
        /// Backing field for DefaultFolder; Main fills it from the config, or from the desktop or
        /// the executable's folder.
        /// </summary>
        private static string defaultFolder;
        private static Form1 main;

        public static string DefaultFolder 
        {
            get { return defaultFolder; }
            set { defaultFolder = value; }
        }
        
        [STAThread]
        static void Main(string[] args)
        {
            // Debug logging is enabled only when "-debug" is among the command-line arguments.
            Managers.Log.Init(args != null && args.Contains("-debug"));

            try
            {
                // HttpWebRequest selects the HttpWebRequest-based connection; every other transfer
                // type gets the socket-based connection.
                HttpConnection.Factory = type => type == HttpTransferType.HttpWebRequest ? (HttpConnection)new HttpWebRequestConnection() : new HttpSocketConnection();

                bool createdNew;
                // The process owns this named mutex from creation until ReleaseMutex after the
                // main form closes; a second launch gets createdNew false.
                var mutex = new System.Threading.Mutex(true, "FileDrop_transfer_manager", out createdNew);
                if (!createdNew)
                {
                    // The running instance is found by its window title, so this string must match
                    // the main form's caption.
                    var mainWindow = FindWindow(null, "FileDrop Manager");
                    if (mainWindow != IntPtr.Zero)
                    {
                        WINDOWPLACEMENT place = new WINDOWPLACEMENT();
                        // GetWindowPlacement requires length to hold the structure's size before
                        // the call.
                        place.length = Marshal.SizeOf(place);
                        GetWindowPlacement(mainWindow, ref place);
                        // Only a minimized window is restored; a normal or maximized one keeps its
                        // placement and is just brought to the front.
                        if (place.showCmd == SW_SHOWMINIMIZED)
                        {
                            place.showCmd = SW_RESTORE;
                            SetWindowPlacement(mainWindow, ref place);
                        }

                        SetForegroundWindow(mainWindow);
                    }
                    return;
                }

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                var config = ConfigStore.Get();

                var lang = config.Language;
                // A null Language falls back to the thread's culture; an unknown culture name
                // makes GetCultureInfo throw, which the outer catch reports.
                var cult = lang == null ? Thread.CurrentThread.CurrentCulture : CultureInfo.GetCultureInfo(lang);
                // Only the neutral "cs" or the "cs-CZ" culture selects Czech; every other culture,
                // including other Czech-region names, gets English.
                if (cult.Name == "cs" || cult.Name == "cs-CZ")
                {
                    Localizer.Instance = Localizer.Czech;
                }
                else
                {
                    Localizer.Instance = Localizer.English;
                }

                if (ApplicationDeployment.IsNetworkDeployed)
                {
                    // The update check runs before the manager and main form exist, so an
                    // installed update can restart before any transfer state is created.
                    NewVersionDownload updateDialog = new NewVersionDownload();
                    // Start-up continues whether the update is declined, fails or is not needed; a
                    // successful update has started the new process, so this one ends.
                    if (updateDialog.ShowDialog() == DialogResult.Abort)
                        return;
                }

                IManager manager = Services.GetManager();

                // If no download folder is configured, the desktop is used; if that path is also
                // empty, the executing assembly's folder is used.
                DefaultFolder = config.DefaultDownloadFolder ?? Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                if (string.IsNullOrEmpty(DefaultFolder))
                    DefaultFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                ApplySettings(config, manager);

                Application.Run(new Form1(manager));

                // Reached only after Application.Run returns, when the main form has closed.
                mutex.ReleaseMutex();
            }
            catch (Exception exc)
            {
                Error(exc);
            }
        }

        /// <summary>
        /// Hands the stored settings to the transfer library and the manager, at start-up and
        /// when the settings window is confirmed.
        /// </summary>
        public static void ApplySettings(ConfigStore config, IManager manager)
        {
            TransferLibrary.FileTransferManager.PartnerID = config.PartnerId;
            TransferLibrary.FileTransferManager.UploadTermsAgreed = config.TermsAgreed;
            TransferLibrary.FileTransferManager.UploadSaveFile = config.UploadSaveToFile;
            TransferLibrary.FileTransferManager.UploadSendEmail = config.UploadSaveToEmail;
            TransferLibrary.FileTransferManager.Login = config.Login;
            TransferLibrary.FileTransferManager.Password = config.Password;
            TransferLibrary.FileTransferManager.RetryAfterSeconds = config.RetrySeconds;
            TransferLibrary.FileTransferManager.ConnectionTimeout = config.ConnTimeout;
            // The minimum part size is fixed here and not taken from the config.
            TransferLibrary.FileTransferManager.MinimumReasonablePartSize = 225280;

            // After the static library settings, the stored settings are copied into the manager's
            // own config object.
            config.CopyTo(manager.Config);
        }

        /// <summary>
        /// Resources are looked up by the form's compile-time type T, so the form title comes from
        /// the "$this.Text" key and each control from its own name.
        /// </summary>
        public static void ChangeLanguage<T>(T form) where T : Form
        {
            ComponentResourceManager res = new System.ComponentModel.ComponentResourceManager(typeof(T));
            ApplyResourceProperty(res, form, "$this", "Text");
            ChangeControlsLang(res, form.Controls);
        }

        /// <summary>
        /// The message is built with string.Format(msg, args); the dialog is shown through the main
        /// form's GUI thread once its handle exists, otherwise on the calling thread.
        /// </summary>
        public static void Error(string msg, params object[] args)
        {
            Action err = () => MessageBox.Show(string.Format(msg, args), Resources.ErrorLabel, MessageBoxButtons.OK, MessageBoxIcon.Error);
            if (MainForm != null && MainForm.IsHandleCreated)
                MainForm.RunInGUIThread(err, true);
            else
                err();
        }

        public static void Error(Exception exc)
        {
            // Known exceptions are turned into a reason text, which may contain a {0} placeholder
            // filled with the exception message; other exceptions show their message directly.
            // Both also show the full exception text as detail.
            var kbe = exc as KnownExceptionBase;
            if (kbe != null)
            {
                string reasonText = Managers.Common.GetReasonText(kbe.Reason, kbe.Message);
                ErrorWithDetail(string.Format(reasonText, exc.Message), exc.ToString());
            }
            else
            {
                ErrorWithDetail(exc.Message, exc.ToString());
            }
        }

        public static void ErrorWithDetail(string msg, string detail)
        {
            Action show = () => ErrorDetail.Show(msg, detail);
            if (MainForm != null && MainForm.IsHandleCreated)
                MainForm.RunInGUIThread(show, true);
            else
                show();
        }

        public static bool Confirm(string label, string msg, params object[] args)
        {
            return MessageBox.Show(string.Format(msg, args), label, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
        }

        /// <summary>
        /// Walks the controls recursively. Combo boxes and grids are leaves whose items or column
        /// headers are relocalized, and any other control has its children visited.
        /// </summary>
        private static void ChangeControlsLang(ComponentResourceManager mng, Control.ControlCollection coll)
        {
            foreach (Control c in coll)
            {
                ApplyResourceProperty(mng, c, c.Name, "Text");
                ApplyResourceProperty(mng, c, c.Name, "Caption");

                if (c is ComboBox)
                {
                    var combo = (ComboBox)c;
                    combo.BeginUpdate();
                    int selected = combo.SelectedIndex;
                    for (int i = 0; i < combo.Items.Count; i++)
                    {
                        // Designer keys use "Name.Items" for the first item and "Name.Items1",
                        // "Name.Items2" and so on after it; for example item 2 of "combo1" is read
                        // from "combo1.Items2".
                        var itemstr = mng.GetString(c.Name + ".Items" + (i == 0 ? "" : i.ToString()));
                        if (itemstr != null && combo.Items[i].ToString() != itemstr)
                        {
                            combo.Items[i] = itemstr;
                        }
                    }
                    // The saved index is set again after the items are replaced, so the same entry
                    // stays selected.
                    combo.SelectedIndex = selected;
                    combo.EndUpdate();
                }
                else if (c is DataGridView)
                {
                    var dg = (DataGridView)c;
                    foreach (DataGridViewColumn col in dg.Columns)
                    {
                        ApplyResourceProperty(mng, col, col.Name, "HeaderText");
                    }
                }
                else
                {
                    // A LocalizedControl keeps its own resources, so its children are looked up
                    // under its own type; other containers keep using the parent's manager.
                    var nmng = c is LocalizedControl ? new ComponentResourceManager(c.GetType()) : mng;
                    ChangeControlsLang(nmng, c.Controls);
                }
            }
        }

        /// <summary>
        /// Sets the property by reflection under the key "ctrlName.propName"; a missing resource or
        /// a missing property is skipped silently, so "Caption" is applied only to controls that
        /// have one.
        /// </summary>
        private static void ApplyResourceProperty(ComponentResourceManager mng, object ctrl, string ctrlName, string propName)
        {
            var text = mng.GetString(ctrlName + "." + propName);
            if (text == null) return;
            var txtprop = ctrl.GetType().GetProperty(propName);
            if (txtprop == null) return;
            txtprop.SetValue(ctrl, text, null);
        }

        public static void OpenURL(string url)
        {
            try
            {
                Process.Start(url);
            }
            catch (Exception exc)
            {
                // A failure to start the URL is shown as a formatted error with the URL and the
                // exception message.
                Error(Resources.ErrorOpenURL, url, exc.Message);
            }
        }
        public static Form1 MainForm
        {
            get
            {
                return Program.main;
            }
            set
            {
                Program.main = value;
            }
        }
        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }
        [StructLayout(LayoutKind.Sequential)]
        private struct POINTAPI
        {
            public int x;
            public int y;
        }

        /// <summary>
        /// Matches the Win32 WINDOWPLACEMENT layout field by field, so the field order must not
        /// change.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        private struct WINDOWPLACEMENT
        {
            public int length;
            public int flags;
            public int showCmd;
            public POINTAPI ptMinPosition;
            public POINTAPI ptMaxPosition;
            public RECT rcNormalPosition;
        }
        /// <summary>
        /// Win32 show-command values compared against and written to WINDOWPLACEMENT.showCmd.
        /// </summary>
        private const int SW_HIDE = 0;
        private const int SW_SHOWNORMAL = 1;
        private const int SW_SHOWMINIMIZED = 2;
        private const int SW_SHOWMAXIMIZED = 3;
        private const int SW_SHOWNOACTIVATE = 4;
        private const int SW_RESTORE = 9;
        private const int SW_SHOWDEFAULT = 10;
    }
}
