/*
 * Drives SearchForm against files written into app.Data, reaching its SearchControl and the
 * control's private fields through Priv. Search fills the criteria boxes, clicks the button and
 * waits until the control's gridData array holds a first row. That array is sized to the total
 * count, and a later page fills its slots once the grid shows rows from it. The tests then tick
 * rows through the grid's own click handler, check the form's selection and size labels, and
 * download the ticked files.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace TranferManager.Tests
{
    /// <summary>
    /// SearchForm: SearchControl asks the service through its SearchQuery page by page, as the grid
    /// shows rows, and the ticked results are downloaded.
    /// </summary>
    public class SearchTests
    {
        /// <summary>
        /// Showing the form and pumping lets it create its controls before the searchControl field
        /// is read.
        /// </summary>
        static SearchControl Open(App app, out SearchForm form)
        {
            form = app.Track(new SearchForm(app.Manager));
            form.Show();
            App.Pump();
            return Priv.Get<SearchControl>(form, "searchControl");
        }

        /// <summary>The results as the control holds them: null for a row whose page has not come.</summary>
        static SearchResult[] Results(SearchControl control) => Priv.Get<SearchResult[]>(control, "gridData");

        /// <summary>
        /// The type must be one of the combo's items; IndexOf returns -1 otherwise, and that clears
        /// the selection.
        /// </summary>
        static void Search(App app, SearchControl control, string text, string type = "---", int minSize = 0)
        {
            Ui.Type(control, "searchBox", text);
            var types = Priv.Get<ComboBox>(control, "fileTypeBox");
            types.SelectedIndex = types.Items.IndexOf(type);
            Priv.Get<NumericUpDown>(control, "minSizeBox").Value = minSize;
            Priv.Get<Button>(control, "searchButton").PerformClick();
            // The wait ends on the first page only; rows of later pages stay null until the grid
            // shows them.
            app.WaitFor(() => Results(control).Length > 0 && Results(control)[0] != null, "the first page of results");
        }

        [Fact]
        public void ResultsSpanTwoPagesAndTickedOnesAreDownloaded()
        {
            using (var app = new App())
            {
                // The files are named doc000 to doc204 and are 100 + i bytes each, so doc204 holds
                // 304 bytes; each is seeded by its index.
                for (int i = 0; i < 205; i++)
                    File.WriteAllBytes(Path.Combine(app.Data, "doc" + i.ToString("000") + ".txt"), App.RandomBytes(100 + i, i));
                // This name lacks "doc", so a total of exactly 205 shows it was left out.
                File.WriteAllText(Path.Combine(app.Data, "other.txt"), "not found");
                var control = Open(app, out var form);

                Search(app, control, "doc");
                Assert.Equal(205, control.GetTotalCount());
                // The last row's page has not been asked for yet.
                Assert.Null(Results(control)[204]);
                // Scrolling to the end (as Ctrl+End does) shows rows of the second page, which the control then asks for.
                var grid = Priv.Get<DataGridView>(control, "grid");
                grid.CurrentCell = grid.Rows[204].Cells[1];
                app.WaitFor(() => Results(control)[204] != null, "the second page of results");

                var results = Results(control);
                Assert.Equal(Enumerable.Range(0, 205).Select(i => "doc" + i.ToString("000") + ".txt"), results.Select(r => r.FileName));
                Assert.Equal(304, results[204].Size);

                // Ticks as clicks do (the clicked cell becomes current, then its content is clicked); the last row is ticked and unticked.
                foreach (var (row, count) in new[] { (3, 1), (203, 2), (204, 3), (204, 2) })
                {
                    grid.CurrentCell = grid.Rows[row].Cells["isSelectedCol"];
                    // Calling OnCellContentClick with the current cell's column raises
                    // CellContentClick as a real click on the check box would.
                    Priv.Call(grid, "OnCellContentClick", new DataGridViewCellEventArgs(grid.CurrentCell.ColumnIndex, row));
                    Assert.Equal(count + " / 205", Priv.Get<Label>(form, "selFilesLabel").Text);
                }
                Assert.Equal(Color.Green, grid.Rows[203].DefaultCellStyle.ForeColor);
                // 406 = 103 (doc003) + 303 (doc203); the 304 bytes of doc204 left when it was
                // unticked.
                Assert.Equal("406 B", Priv.Get<Label>(form, "totalSizeLabel").Text);
                var folder = Path.Combine(app.Local, "found");
                Directory.CreateDirectory(folder);
                Priv.Get<FolderSelect>(form, "targetFolderSelect").Folder = folder;
                Priv.Get<Button>(form, "downloadButton").PerformClick();

                // The folder was set first, so the form accepts the request; by now the transfers
                // are in the manager that app.Transfers reads.
                Assert.Equal(DialogResult.OK, form.DialogResult);
                app.WaitCompleted(app.Transfers);
                // Only the two rows still ticked become files; doc204 was unticked.
                Assert.Equal(new[] { "doc003.txt", "doc203.txt" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n));
                Assert.Equal(File.ReadAllBytes(Path.Combine(app.Data, "doc203.txt")), File.ReadAllBytes(Path.Combine(folder, "doc203.txt")));
                Assert.Empty(app.Dialogs.Seen);
            }
        }

        [Fact]
        public void ManySearchesInARowAllAnswer()
        {
            using (var app = new App())
            {
                File.WriteAllText(Path.Combine(app.Data, "note.txt"), "a note");
                var control = Open(app, out _);
                // Each search waits for its own first page, so one that never answered would fail
                // on WaitFor's 30-second limit.
                for (int i = 0; i < 5; i++)
                    Search(app, control, "note");
                Assert.Equal(new[] { "note.txt" }, Results(control).Select(r => r.FileName));
            }
        }

        [Fact]
        public void TypeAndMinimumSizeNarrowTheResults()
        {
            using (var app = new App())
            {
                File.WriteAllBytes(Path.Combine(app.Data, "clip small.avi"), App.RandomBytes(300000, 1));
                File.WriteAllBytes(Path.Combine(app.Data, "clip big.avi"), App.RandomBytes(1500000, 2));
                File.WriteAllBytes(Path.Combine(app.Data, "clip.mp3"), App.RandomBytes(1500000, 3));
                var control = Open(app, out _);

                Search(app, control, "clip", "avi");
                // The avi filter drops clip.mp3, while both avi files match "clip".
                Assert.Equal(new[] { "clip big.avi", "clip small.avi" }, Results(control).Select(r => r.FileName));

                // The box is in MB.
                Search(app, control, "clip", "avi", 1);
                // 300,000 bytes is under 1 MB and 1,500,000 is over it, so only the big clip
                // remains.
                Assert.Equal(new[] { "clip big.avi" }, Results(control).Select(r => r.FileName));
            }
        }
    }
}
