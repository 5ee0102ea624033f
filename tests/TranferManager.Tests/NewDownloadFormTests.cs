/*
 * Opens NewDownloadForm on one of its tabs, fills that tab's fields, presses OK through its click
 * handler, and checks the transfers the manager then holds, the downloaded bytes, the dialogs
 * shown and the form's DialogResult. A refused entry shows one error dialog, adds no transfer and
 * leaves DialogResult at None, so the form stays open; an accepted one sets OK. The tests of the
 * started-downloads tab first use StartOnTheService to make the service start a download under the
 * program's own login session.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using TransferLibrary;
using Xunit;

namespace TranferManager.Tests
{
    /// <summary>
    /// Downloads started from NewDownloadForm's three tabs: one link, a list of links, and the
    /// downloads the user started on the service.
    /// </summary>
    public class NewDownloadFormTests
    {
        /// <summary>
        /// The tab is picked by the name of its TabPage field, and the pump lets the form handle
        /// the tab change before the test goes on.
        /// </summary>
        static NewDownloadForm Open(App app, string tab)
        {
            var form = app.Track(new NewDownloadForm(app.Manager));
            form.Show();
            var tabs = Priv.Get<TabControl>(form, "tabCtrl");
            tabs.SelectedTab = Priv.Get<TabPage>(form, tab);
            App.Pump();
            return form;
        }

        /// <summary>
        /// Calls the OK handler directly instead of clicking the button, then pumps so that dialogs
        /// and changes from the handler are handled before the test asserts.
        /// </summary>
        static void Ok(NewDownloadForm form)
        {
            Priv.Click(form, "okButton_Click");
            App.Pump();
        }

        [Fact]
        public void OneLinkIsDownloadedUnderTheFilesName()
        {
            using (var app = new App())
            {
                var bytes = App.RandomBytes(500000);
                var form = Open(app, "tabSinglePage");
                Ui.Type(form, "urlAddressBox", app.Place("annual-report.pdf", bytes));
                // Leaving the address box fills saveAsBox with a path in app.Local named after the
                // file; the test keeps that path and checks it at the end.
                Priv.Click(form, "urlAddressBox_Leave");
                var saveAs = Priv.Get<TextBox>(form, "saveAsBox").Text;

                Ok(form);

                Assert.Equal(DialogResult.OK, form.DialogResult);
                var download = Assert.Single(app.Transfers);
                app.WaitCompleted(download);
                Assert.Equal(bytes, File.ReadAllBytes(saveAs));
                Assert.Empty(app.Dialogs.Seen);
                Assert.Equal(Path.Combine(app.Local, "annual-report.pdf"), saveAs);
            }
        }

        [Fact]
        public void ProfiLinkGetsItsNameFromTheServiceWithoutFetchingTheFile()
        {
            using (var app = new App())
            {
                var link = app.Place("video.mp4", App.RandomBytes(3000000));
                // EnsureProfiLink rewrites the basic link in place, through ref, into a profi
                // link, which the assert recognises by its profi.php part.
                app.Manager.ProfiLinks.EnsureProfiLink(ref link);
                Assert.Contains("profi.php", link);
                var form = Open(app, "tabSinglePage");
                Ui.Type(form, "urlAddressBox", link);

                Priv.Click(form, "urlAddressBox_Leave");

                Assert.Equal(Path.Combine(app.Local, "video.mp4"), Priv.Get<TextBox>(form, "saveAsBox").Text);
                // It asks for the first 11 bytes only (request.AddRange(0, 10)), and pays for no more.
                App.Pump(20);
                // The drop from App.StartCredit is what the account was charged; the range 0 to 11
                // allows for a lookup that fetched nothing or just the requested range.
                Assert.InRange(App.StartCredit - app.User.Credit, 0, 11);
            }
        }

        [Fact]
        public void OneLinkIsRefusedWhenEmptyOrNotTheServicesOrWithNowhereToSave()
        {
            using (var app = new App())
            {
                var form = Open(app, "tabSinglePage");
                Ok(form);
                Assert.Equal("Error: Enter the address of the file to download.", app.Dialogs.Last);

                // The user's file there is neither asked about nor deleted for a link that is refused.
                File.WriteAllText(Path.Combine(app.Local, "x.zip"), "mine");
                // The path has the same soubor/ form as the service's own links, which the upload
                // tests check against BaseUrl; only the host differs.
                Ui.Type(form, "urlAddressBox", "http://elsewhere.example/soubor/1/abc/x.zip");
                Ui.Type(form, "saveAsBox", Path.Combine(app.Local, "x.zip"));
                Ok(form);
                Assert.Equal("Error: This is not a FileDrop download link:\nhttp://elsewhere.example/soubor/1/abc/x.zip", app.Dialogs.Last);
                Assert.Equal("mine", File.ReadAllText(Path.Combine(app.Local, "x.zip")));

                // A valid link with the save box cleared gets past the address checks and is
                // refused for the missing target.
                Ui.Type(form, "urlAddressBox", app.Place("x.zip", App.RandomBytes(100)));
                Ui.Type(form, "saveAsBox", "");
                Ok(form);
                Assert.Equal("Error: Enter where to save the file.", app.Dialogs.Last);

                // Three refusals, one dialog each, and none of them created a transfer or closed
                // the form.
                Assert.Equal(3, app.Dialogs.Seen.Count);
                Assert.Empty(app.Transfers);
                Assert.Equal(DialogResult.None, form.DialogResult);
            }
        }

        [Fact]
        public void ExistingTargetIsOverwrittenOnlyWhenTheUserSaysYes()
        {
            using (var app = new App())
            {
                var bytes = App.RandomBytes(1000);
                var target = Path.Combine(app.Local, "notes.txt");
                File.WriteAllText(target, "mine");
                var form = Open(app, "tabSinglePage");
                Ui.Type(form, "urlAddressBox", app.Place("notes.txt", bytes));
                Ui.Type(form, "saveAsBox", target);

                // With No as the answer, the refusal keeps the user's file and adds no transfer.
                app.Dialogs.Answer(DialogResult.No);
                Ok(form);
                Assert.StartsWith("File exists: The file \"" + target + "\" already exists.", app.Dialogs.Last);
                Assert.Empty(app.Transfers);
                Assert.Equal("mine", File.ReadAllText(target));

                // This OK is made without a No answer set again, and it overwrites the target with
                // the downloaded bytes.
                Ok(form);
                app.WaitCompleted(Assert.Single(app.Transfers));
                Assert.Equal(bytes, File.ReadAllBytes(target));
            }
        }

        [Fact]
        public void ListOfLinksDownloadsEachIntoTheFolder()
        {
            using (var app = new App())
            {
                var first = App.RandomBytes(400000, 1);
                var second = App.RandomBytes(300000, 2);
                var folder = Path.Combine(app.Local, "list");
                Directory.CreateDirectory(folder);
                var form = Open(app, "tabMultiplePage");
                // Blank lines between the links and a trailing newline are skipped, so two links
                // give exactly two downloads.
                Ui.Type(form, "urlsBox", app.Place("one.zip", first) + Environment.NewLine + Environment.NewLine + app.Place("two.zip", second) + Environment.NewLine);
                // The target folder comes from FolderSelect's Folder property, and each file is
                // saved there under its own name.
                Priv.Get<FolderSelect>(form, "folderSelect").Folder = folder;

                Ok(form);

                Assert.Equal(DialogResult.OK, form.DialogResult);
                app.WaitCompleted(app.Transfers);
                Assert.Equal(2, app.Transfers.Length);
                Assert.Equal(first, File.ReadAllBytes(Path.Combine(folder, "one.zip")));
                Assert.Equal(second, File.ReadAllBytes(Path.Combine(folder, "two.zip")));
                Assert.Empty(app.Dialogs.Seen);
            }
        }

        [Fact]
        public void ListGivesTakenNamesANumberAndRefusesAnEmptyList()
        {
            using (var app = new App())
            {
                var bytes = App.RandomBytes(2000);
                var link = app.Place("photo.jpg", bytes);
                File.WriteAllText(Path.Combine(app.Local, "photo.jpg"), "mine");
                var form = Open(app, "tabMultiplePage");

                // OK on the empty list gives the same error text as the single-link tab.
                Ok(form);
                Assert.Equal("Error: Enter the address of the file to download.", app.Dialogs.Last);
                Assert.Equal(DialogResult.None, form.DialogResult);

                // The same link twice while photo.jpg already holds the user's text: both
                // downloads get a bracketed number, [1] and [2], instead of overwriting it, and no
                // question dialog is added to the earlier error.
                Ui.Type(form, "urlsBox", link + Environment.NewLine + link);
                Ok(form);

                app.WaitCompleted(app.Transfers);
                Assert.Equal(new[] { "photo [1].jpg", "photo [2].jpg" }, app.Transfers.Select(t => Path.GetFileName(t.LocalPath)).OrderBy(n => n));
                Assert.Equal("mine", File.ReadAllText(Path.Combine(app.Local, "photo.jpg")));
                Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(app.Local, "photo [2].jpg")));
                Assert.Single(app.Dialogs.Seen);
            }
        }

        /// <summary>
        /// A download the user started on a basic link in the service's pages, with the session
        /// the program logged in with.
        /// </summary>
        static void StartOnTheService(string link)
        {
            FileTransfer.EnsureLoggedIn();
            var connection = HttpConnection.Create(HttpTransferType.HttpWebRequest);
            connection.CookieContainer = FileTransferManager.Cookies;
            // The response is disposed at once; only the started download that the service now
            // lists is needed, not its bytes.
            FileTransferManager.SyncWebRequest(link, connection).Dispose();
        }

        [Fact]
        public void StartedDownloadIsListedAndWhenTickedDownloaded()
        {
            using (var app = new App())
            {
                var bytes = App.RandomBytes(600000);
                StartOnTheService(app.Place("film.mkv", bytes));
                var form = Open(app, "startedDownloadsTab");
                var list = Priv.Get<CheckedListBox>(form, "downloadsToStart");
                // The tab lists the started download by its file name and leaves it unticked, so
                // OK with nothing ticked is refused.
                Assert.Equal(new[] { "film.mkv" }, list.Items.Cast<object>().Select(i => i.ToString()));

                Ok(form);
                Assert.Equal("Error: No files were selected for download.", app.Dialogs.Last);
                Assert.Empty(app.Transfers);

                // Ticking the item is what makes OK download it into app.Local under its own name.
                list.SetItemChecked(0, true);
                Ok(form);

                Assert.Equal(DialogResult.OK, form.DialogResult);
                app.WaitCompleted(Assert.Single(app.Transfers));
                Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(app.Local, "film.mkv")));
            }
        }

        [Fact]
        public void StartedDownloadAlreadyInTheListCannotBeTickedAgain()
        {
            using (var app = new App())
            {
                var link = app.Place("film.mkv", App.RandomBytes(1000));
                StartOnTheService(link);
                // The started download, restored from an earlier run with its key.
                app.Manager.AddDownload(link, Path.Combine(app.Local, "film.mkv"), 1, app.Manager.ProfiLinks.ParseUrlBasic(link), null);

                var form = Open(app, "startedDownloadsTab");
                var list = Priv.Get<CheckedListBox>(form, "downloadsToStart");
                // Indeterminate marks an item already in the transfer list; SetItemChecked(0,
                // true) must not turn it into Checked, so OK finds nothing ticked and adds no
                // second transfer.
                Assert.Equal(CheckState.Indeterminate, list.GetItemCheckState(0));
                list.SetItemChecked(0, true);
                Assert.Equal(CheckState.Indeterminate, list.GetItemCheckState(0));
                Ok(form);

                Assert.Equal("Error: No files were selected for download.", app.Dialogs.Last);
                Assert.Single(app.Transfers);
            }
        }

        [Fact]
        public void StartedDownloadsAreListedWhileATransferHasNoServerKeyYet()
        {
            using (var app = new App())
            {
                StartOnTheService(app.Place("film.mkv", App.RandomBytes(1000)));
                // An upload waiting for its turn: it has not reached the service, so it has no key.
                var upload = Path.Combine(app.Local, "new.txt");
                File.WriteAllText(upload, "text");
                app.Manager.AddUpload(upload, "", 1, null, null);

                // Opening the tab compares each started download with the listed transfers; the
                // keyless upload must neither break that nor mark film.mkv, which stays Unchecked.
                var form = Open(app, "startedDownloadsTab");

                var list = Priv.Get<CheckedListBox>(form, "downloadsToStart");
                Assert.Equal(new[] { "film.mkv" }, list.Items.Cast<object>().Select(i => i.ToString()));
                Assert.Equal(CheckState.Unchecked, list.GetItemCheckState(0));
            }
        }
    }
}
