/*
 * Builds NewUploadForm without showing it, fills its single-file or multiple-files tab, presses OK
 * through the click handler, and checks that each local file ends up in the service's data folder
 * and behind its download link with the same bytes. NewFile writes seeded random bytes of the
 * given length into app.Local and returns the path. Refused input shows an error dialog, adds no
 * transfer and leaves DialogResult at None.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using TransferLibrary;
using TransferLibrary.Interfaces;
using Xunit;

namespace TranferManager.Tests
{
    /// <summary>
    /// Uploads started from NewUploadForm, one file or several. The form is not shown, since its
    /// Shown handler opens the file picker; the picked paths are put where the picker puts them.
    /// </summary>
    public class NewUploadFormTests
    {
        static void Ok(NewUploadForm form)
        {
            Priv.Click(form, "okButton_Click");
            App.Pump();
        }

        string NewFile(App app, string name, int length, int seed)
        {
            var path = Path.Combine(app.Local, name);
            File.WriteAllBytes(path, App.RandomBytes(length, seed));
            return path;
        }

        [Fact]
        public void OneFileEndsOnTheServiceWithItsLink()
        {
            using (var app = new App())
            {
                var path = NewFile(app, "holiday.avi", 2500000, 1);
                var main = app.MainWindow();
                var form = app.Track(new NewUploadForm(app.Manager));
                Ui.Type(form, "filePathBox", path);
                Ui.Type(form, "descriptionBox", "our holiday");
                // Three parts is the form's own choice for this 2,500,000-byte file, made without
                // the test touching partCountBox.
                Assert.Equal(3, Priv.Get<NumericUpDown>(form, "partCountBox").Value);

                Ok(form);

                Assert.Equal(DialogResult.OK, form.DialogResult);
                var upload = (ITransferUpload)Assert.Single(app.Transfers);
                app.WaitCompleted(upload);
                Assert.Equal(3, upload.PartCount);
                // The uploaded copy is found in app.Data under the file's own name and must match
                // the local file byte for byte.
                Assert.Equal(File.ReadAllBytes(path), File.ReadAllBytes(Path.Combine(app.Data, "holiday.avi")));
                Assert.StartsWith(app.Service.BaseUrl + "soubor/", upload.DownloadUrl);
                // Fetching the link returns the same bytes, so the link points at this upload.
                Assert.Equal(File.ReadAllBytes(path), App.Fetch(upload.DownloadUrl));
                Assert.Empty(app.Dialogs.Seen);

                // A click on the done upload's state shows its link.
                var grid = Ui.Grid(main);
                // The handler is called directly with the state column's index and row 0, the only
                // transfer, as a double click on that cell would call it.
                Priv.Call(Ui.TransfersGrid(main), "grid_CellDoubleClick", grid, new DataGridViewCellEventArgs(grid.Columns["stateCol"].Index, 0));
                Assert.Equal("Download link: holiday.avi " + upload.DownloadUrl, app.Dialogs.Last);
            }
        }

        [Fact]
        public void SeveralFilesEndOnTheServiceEachWithItsLink()
        {
            using (var app = new App())
            {
                var paths = new[] { NewFile(app, "a.mp3", 1200000, 1), NewFile(app, "b.mp3", 300000, 2), NewFile(app, "c.txt", 1000, 3) };
                var form = app.Track(new NewUploadForm(app.Manager));
                Priv.Get<TabControl>(form, "tabCtrl").SelectedTab = Priv.Get<TabPage>(form, "multipleFilesTab");
                Priv.Get<ListBox>(form, "multiListBox").Items.AddRange(paths);
                Ui.Type(form, "multiDescrBox", "music");

                Ok(form);

                Assert.Equal(DialogResult.OK, form.DialogResult);
                var uploads = app.Transfers.Cast<ITransferUpload>().OrderBy(u => u.LocalPath).ToArray();
                app.WaitCompleted(uploads);
                // Part counts follow size, in path order a, b, c: 1,200,000 bytes get 2 parts and
                // 300,000 and 1,000 bytes get 1 each, where the single-file test's 2,500,000 bytes
                // got 3.
                Assert.Equal(new[] { 2, 1, 1 }, uploads.Select(u => u.DesiredPartCount));
                foreach (var upload in uploads)
                {
                    Assert.Equal("music", upload.Description);
                    Assert.Equal(File.ReadAllBytes(upload.LocalPath), App.Fetch(upload.DownloadUrl));
                }
                // Three distinct links, so no two uploads share one.
                Assert.Equal(3, uploads.Select(u => u.DownloadUrl).Distinct().Count());
                Assert.Empty(app.Dialogs.Seen);
            }
        }

        [Fact]
        public void MissingFilesAreRefused()
        {
            using (var app = new App())
            {
                var form = app.Track(new NewUploadForm(app.Manager));
                // OK with the path box empty is refused before any check of the file.
                Ok(form);
                Assert.Equal("Error: Choose the file to upload.", app.Dialogs.Last);

                var gone = Path.Combine(app.Local, "gone.bin");
                Ui.Type(form, "filePathBox", gone);
                Ok(form);
                // A path to a file that does not exist is refused, with the path quoted in the
                // message.
                Assert.Equal("Error: The file \"" + gone + "\" was not found.", app.Dialogs.Last);

                Priv.Get<TabControl>(form, "tabCtrl").SelectedTab = Priv.Get<TabPage>(form, "multipleFilesTab");
                Ok(form);
                // An empty multiple-files list has its own error text.
                Assert.Equal("Error: Add at least one file to upload.", app.Dialogs.Last);

                Assert.Equal(3, app.Dialogs.Seen.Count);
                Assert.Empty(app.Transfers);
                Assert.Equal(DialogResult.None, form.DialogResult);
            }
        }
    }
}
