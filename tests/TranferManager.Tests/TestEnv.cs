using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using FileServiceStub;
using Microsoft.Win32;
using TransferLibrary;
using TransferLibrary.Interfaces;
using Xunit;

// The library keeps its settings in statics (FileTransferManager, SupportWebServices, Localizer), and
// the program keeps its settings in one registry key, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TranferManager.Tests
{
    /// <summary>
    /// Reaches the program's private members where it offers no other way in.
    /// </summary>
    static class Priv
    {
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        public static readonly Assembly Program = typeof(Form1).Assembly;

        public static T Get<T>(object target, string field)
        {
            return (T)FindField(target.GetType(), field).GetValue(target);
        }

        public static object Call(object target, string method, params object[] args)
        {
            try
            {
                return FindMethod(target.GetType(), method).Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        /// <summary>Invokes a control's event handler as a click on it does.</summary>
        public static void Click(object form, string handler)
        {
            Call(form, handler, null, EventArgs.Empty);
        }

        public static object GetStatic(string type, string property)
        {
            return Program.GetType(type, true).GetProperty(property, All).GetValue(null);
        }

        public static void SetStatic(string type, string property, object value)
        {
            Program.GetType(type, true).GetProperty(property, All).SetValue(null, value);
        }

        /// <summary>The program's English text of a resource string.</summary>
        public static string Text(string name)
        {
            return (string)GetStatic("TranferManager.Properties.Resources", name);
        }

        static FieldInfo FindField(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var f = t.GetField(name, All);
                if (f != null) return f;
            }
            throw new MissingFieldException(type.Name, name);
        }

        static MethodInfo FindMethod(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var m = t.GetMethod(name, All);
                if (m != null) return m;
            }
            throw new MissingMethodException(type.Name, name);
        }
    }

    /// <summary>
    /// Answers the program's message boxes and error windows on the test thread (a WinForms timer
    /// goes on firing inside their modal loops) and records what they said as "caption: text".
    /// </summary>
    sealed class Dialogs : IDisposable
    {
        readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 30 };
        readonly HashSet<Form> handled = new HashSet<Form>();
        readonly Queue<DialogResult> answers = new Queue<DialogResult>();

        public readonly List<string> Seen = new List<string>();

        public Dialogs()
        {
            timer.Tick += (s, e) => Tick();
            timer.Start();
        }

        /// <summary>Answers for the next questions, in order; when none is left, Yes (or OK).</summary>
        public void Answer(params DialogResult[] next)
        {
            foreach (var a in next) answers.Enqueue(a);
        }

        public string Last => Seen.LastOrDefault();

        public void Clear() => Seen.Clear();

        static bool IsMessage(Form f)
        {
            var type = f.GetType();
            return type.FullName == "System.Windows.Forms.MessageBox+MessageBoxForm" || f is ErrorDetail || f is ThreadExceptionDialog || f is UploadLink;
        }

        static string TextOf(Form f)
        {
            var field = f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
            if (field != null) return (string)field.GetValue(f);
            return string.Join(" ", f.Controls.OfType<Control>().Where(c => c is Label || c is TextBox).Select(c => c.Text));
        }

        void Tick()
        {
            Watchdog.Alive();
            foreach (var form in Application.OpenForms.Cast<Form>().ToArray())
            {
                if (!form.Visible || !form.Modal || handled.Contains(form) || !IsMessage(form))
                    continue;
                handled.Add(form);
                Seen.Add(form.Text + ": " + TextOf(form));
                var buttons = form.Controls.OfType<Button>().ToArray();
                var wanted = answers.Count > 0 ? answers.Dequeue() : DialogResult.Yes;
                var button = buttons.FirstOrDefault(b => b.Text.Replace("&", "") == wanted.ToString())
                    ?? buttons.FirstOrDefault(b => b.Text.Replace("&", "") == "OK" || b.Text == "Close")
                    ?? buttons.FirstOrDefault();
                if (button != null)
                    button.PerformClick();
                else
                    form.Close();
            }
        }

        public void Dispose()
        {
            timer.Stop();
            timer.Dispose();
        }
    }

    /// <summary>
    /// Turns a window thread that stops (a deadlock with a transfer's thread) into a failed test:
    /// when the test thread has not pumped its windows for a while, it is interrupted, which throws
    /// out of the wait it is stuck in. Exceptions that reach the message loop are recorded too.
    /// </summary>
    sealed class Watchdog : IDisposable
    {
        const int Seconds = 5;
        static long lastAlive = Stopwatch.GetTimestamp();
        readonly Thread testThread = Thread.CurrentThread;
        readonly System.Threading.Timer timer;
        readonly List<string> problems = new List<string>();

        public Watchdog()
        {
            Alive();
            Application.ThreadException += OnThreadException;
            timer = new System.Threading.Timer(Check, null, 1000, 1000);
        }

        public IReadOnlyList<string> Problems { get { lock (problems) return problems.ToArray(); } }

        /// <summary>Called by the test thread while it pumps its windows.</summary>
        public static void Alive() => Interlocked.Exchange(ref lastAlive, Stopwatch.GetTimestamp());

        void OnThreadException(object sender, ThreadExceptionEventArgs e)
        {
            lock (problems) problems.Add("Unhandled on the window's thread: " + e.Exception);
        }

        void Check(object state)
        {
            var idle = (Stopwatch.GetTimestamp() - Interlocked.Read(ref lastAlive)) / (double)Stopwatch.Frequency;
            if (idle < Seconds) return;
            lock (problems)
            {
                if (disposed) return;
                problems.Add("The window's thread was blocked for " + Seconds + " s (a deadlock?)");
                Alive();
                testThread.Interrupt();
            }
        }

        bool disposed;

        public void Dispose()
        {
            lock (problems) disposed = true;
            timer.Dispose();
            Application.ThreadException -= OnThreadException;
            // An interrupt that came too late for the test must not hit the next one.
            try { Thread.Sleep(0); } catch (ThreadInterruptedException) { }
        }
    }

    /// <summary>
    /// The program as Program.Main starts it, against the stand-in of the file service on this
    /// machine, with a folder for the service's files and one for the user's.
    /// </summary>
    sealed class App : IDisposable
    {
        public const long StartCredit = 100000000;

        public readonly string Data = NewFolder();
        public readonly string Local = NewFolder();
        public readonly Account User;
        public readonly FileService Service;
        public readonly Dialogs Dialogs;
        public readonly IManager Manager;

        readonly List<IManager> managers = new List<IManager>();
        readonly List<Form> forms = new List<Form>();
        readonly Watchdog watchdog;

        /// <param name="configure">Settings the user made before this start, on top of a login to
        /// the stand-in and agreed upload terms.</param>
        public App(Action<ConfigStore> configure = null, long credit = StartCredit)
        {
            // Handlers of forms left by earlier tests would run on a language change.
            Localizer.InstanceChanged = null;
            Priv.SetStatic("TranferManager.Program", "MainForm", null);
            CleanRegistry();

            User = new Account("user", "secret", credit);
            Service = new FileService(0, Data, User);
            Service.Start();
            SupportWebServices.BaseUrl = Service.BaseUrl;
            FileTransferManager.ClearDefaultCookies();

            var config = ConfigStore.Get();
            config.Login = "user";
            config.Password = "secret";
            config.TermsAgreed = true;
            config.RetrySeconds = 1;
            config.ConnTimeout = 30;
            config.DefaultDownloadFolder = Local;
            configure?.Invoke(config);

            Manager = Start();
            Dialogs = new Dialogs();
            watchdog = new Watchdog();
        }

        /// <summary>What went wrong on the window's thread: exceptions it did not handle, and blocks.</summary>
        public IReadOnlyList<string> Problems => watchdog.Problems;

        /// <summary>
        /// What Program.Main does after the update check, up to Application.Run: a new manager
        /// with the library's settings taken from ConfigStore.
        /// </summary>
        public IManager Start()
        {
            var config = ConfigStore.Get();
            HttpConnection.Factory = type => type == HttpTransferType.HttpWebRequest ? (HttpConnection)new HttpWebRequestConnection() : new HttpSocketConnection();
            Localizer.Instance = Localizer.English;

            var manager = Services.GetManager();
            Priv.SetStatic("TranferManager.Program", "DefaultFolder", config.DefaultDownloadFolder ?? Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
            Priv.Program.GetType("TranferManager.Program", true).GetMethod("ApplySettings").Invoke(null, new object[] { config, manager });
            managers.Add(manager);
            return manager;
        }

        /// <summary>The main window on the manager, shown as Application.Run shows it.</summary>
        public Form1 MainWindow(IManager manager = null)
        {
            var form = Track(new Form1(manager ?? Manager));
            form.Show();
            Pump();
            return form;
        }

        public T Track<T>(T form) where T : Form
        {
            forms.Add(form);
            return form;
        }

        public static string NewFolder()
        {
            var path = Path.Combine(Path.GetTempPath(), "tmtest-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        public static byte[] RandomBytes(int length, int seed = 1)
        {
            var data = new byte[length];
            new Random(seed).NextBytes(data);
            return data;
        }

        /// <summary>
        /// Puts a file on the service and gives its basic link, as the service's search lists it.
        /// </summary>
        public string Place(string name, byte[] bytes)
        {
            File.WriteAllBytes(Path.Combine(Data, name), bytes);
            var query = new HttpPostBodyBuilder.UrlEncoded();
            query.AddParameter("vyraz", name);
            query.AddParameter("typ_sb", "---");
            query.AddParameter("page", "1");
            using (var response = FileTransferManager.SyncWebRequest(SupportWebServices.MapPath("mulup/list.php"), null, query.PrepareRequestData("POST", false)))
                return FileTransferManager.ReadXmlStream(response.Stream).SelectNodes("/new_up/soubor").Cast<System.Xml.XmlNode>()
                    .Single(n => n["nazev"].InnerText == name)["hypertext"].InnerText;
        }

        /// <summary>A GET of a link as a browser makes it; gives the body.</summary>
        public static byte[] Fetch(string url)
        {
            using (var response = FileTransferManager.SyncWebRequest(url, HttpConnection.Create(HttpTransferType.HttpWebRequest)))
                return FileTransferManager.ReadAllStreamData(response.Stream, (int)response.ContentLength);
        }

        public ITransfer[] Transfers => Manager.GetTransfers().ToArray();

        /// <summary>Lets the windows of the test thread handle what is waiting for them.</summary>
        public static void Pump(int times = 5)
        {
            try
            {
                for (int i = 0; i < times; i++)
                {
                    Watchdog.Alive();
                    Application.DoEvents();
                    Thread.Sleep(10);
                }
            }
            catch (ThreadInterruptedException e)
            {
                throw new Xunit.Sdk.XunitException("The window's thread was blocked (a deadlock?); it was in:\n" + e.StackTrace);
            }
        }

        /// <summary>
        /// Waits for the condition while the test thread's windows work; the transfers' progress is
        /// read on the way as the grid does (a retry countdown moves on when it is read).
        /// </summary>
        public void WaitFor(Func<bool> condition, string what, int seconds = 30)
        {
            try
            {
                var sw = Stopwatch.StartNew();
                while (!condition())
                {
                    Assert.True(watchdog.Problems.Count == 0, string.Join("\n", watchdog.Problems));
                    Watchdog.Alive();
                    foreach (var m in managers)
                        foreach (var t in m.GetTransfers()) t.GetProgress();
                    Assert.True(sw.Elapsed.TotalSeconds < seconds, "Timed out waiting for " + what + "; transfers: "
                        + string.Join("; ", managers.SelectMany(m => m.GetTransfers()).Select(t => Path.GetFileName(t.LocalPath) + " " + t.DesiredState + " " + t.GetProgress().State))
                        + "; dialogs: " + string.Join(" | ", Dialogs?.Seen ?? new List<string>()));
                    Application.DoEvents();
                    Thread.Sleep(20);
                }
            }
            catch (ThreadInterruptedException e)
            {
                throw new Xunit.Sdk.XunitException("The window's thread was blocked while waiting for " + what + " (a deadlock?); it was in:\n" + e.StackTrace
                    + "\ndialogs: " + string.Join(" | ", Dialogs?.Seen ?? new List<string>()));
            }
        }

        public void WaitCompleted(params ITransfer[] transfers)
        {
            WaitFor(() => transfers.All(t => t.DesiredState == FileTransferDesiredState.Completed), "transfers to complete");
            // The window takes the transfers' last changes (posted to it as they happen).
            Pump();
        }

        static bool IsBusy(ITransfer transfer)
        {
            return transfer.GetType().GetMethod("GetCurrentStep").Invoke(transfer, null) != null;
        }

        /// <summary>The registry key of the program (RegStore.RootKey), removed with all in it.</summary>
        public static void CleanRegistry()
        {
            var key = (RegistryKey)Priv.GetStatic("TranferManager.RegStore", "RootKey");
            var name = key.Name;
            key.Close();
            Registry.CurrentUser.DeleteSubKeyTree(name.Substring(name.IndexOf('\\') + 1), false);
        }

        /// <summary>The values RegStore keeps for the transfers of a type ("Download", "Upload").</summary>
        public static string[] SavedTransfers(string type)
        {
            using (var root = (RegistryKey)Priv.GetStatic("TranferManager.RegStore", "RootKey"))
            using (var key = root.OpenSubKey(@"Files\" + type))
                return key == null ? new string[0] : key.GetValueNames();
        }

        public void Dispose()
        {
            try
            {
                // Transfers stop first, while the windows can still take their events.
                foreach (var m in managers)
                    foreach (var t in m.GetTransfers())
                        if (t.DesiredState == FileTransferDesiredState.Run) t.DesiredState = FileTransferDesiredState.Stop;
                var sw = Stopwatch.StartNew();
                while (managers.SelectMany(m => m.GetTransfers()).Any(IsBusy) && sw.Elapsed.TotalSeconds < 10)
                {
                    Watchdog.Alive();
                    Application.DoEvents();
                    Thread.Sleep(20);
                }
                foreach (var form in forms)
                {
                    // Form1's timers are not in its components, so they outlive the window.
                    foreach (var f in form.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Where(f => f.FieldType == typeof(System.Windows.Forms.Timer)))
                        ((System.Windows.Forms.Timer)f.GetValue(form))?.Dispose();
                    if (!form.IsDisposed) form.Dispose();
                }
                Pump();
            }
            finally
            {
                watchdog.Dispose();
                Dialogs?.Dispose();
                Service.Stop();
                Priv.SetStatic("TranferManager.Program", "MainForm", null);
                Localizer.InstanceChanged = null;
                CleanRegistry();
                foreach (var dir in new[] { Data, Local })
                    try { Directory.Delete(dir, true); } catch (Exception) { }
            }
        }
    }
}
