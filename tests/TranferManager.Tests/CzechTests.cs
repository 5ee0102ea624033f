/*
 * Switches the localizer to Czech and back to English while the main window lists one download,
 * and checks that the download button's caption, the download's state text and the file label in
 * the file-statistics panel follow each switch. App.Pump runs after each switch so the window
 * handles the change before the test reads it.
 */
using System.IO;
using System.Windows.Forms;
using TransferLibrary;
using Xunit;

namespace TranferManager.Tests
{
    public class CzechTests
    {
        [Fact]
        public void CzechSwitchesStateTextsButtonAndPanelCaptionsAndBack()
        {
            using (var app = new App())
            {
                var main = app.MainWindow();
                // The download gets no run request, so it stays paused, which gives the state text
                // checked in both languages.
                var download = app.Manager.AddDownload(app.Place("a.zip", App.RandomBytes(1000)), Path.Combine(app.Local, "a.zip"), 1, null, null);
                var button = Priv.Get<MainButton>(main, "downloadButton");
                var fileStats = Priv.Get<Control>(main, "fileStats");

                // As the settings window switches it: Form1 re-reads its texts for the culture.
                Localizer.Instance = Localizer.Czech;
                App.Pump();
                Assert.Equal("Stáhnout", button.Caption);
                Assert.Equal("Pozastaven", download.GetProgress().State);
                Assert.Equal("Soubor:", fileStats.Controls.Find("fileLabel", true)[0].Text);

                Localizer.Instance = Localizer.English;
                App.Pump();
                Assert.Equal("Download", button.Caption);
                Assert.Equal("Paused", download.GetProgress().State);
                Assert.Equal("File:", fileStats.Controls.Find("fileLabel", true)[0].Text);
            }
        }
    }
}
