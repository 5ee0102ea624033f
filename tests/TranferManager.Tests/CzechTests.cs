using System.IO;
using TransferLibrary;
using Xunit;

namespace TranferManager.Tests
{
    public class CzechTests
    {
        [Fact]
        public void CzechSwitchesStateTextsAndButtonCaptionsAndBack()
        {
            using (var app = new App())
            {
                var main = app.MainWindow();
                var download = app.Manager.AddDownload(app.Place("a.zip", App.RandomBytes(1000)), Path.Combine(app.Local, "a.zip"), 1, null, null);
                var button = Priv.Get<MainButton>(main, "downloadButton");

                // As the settings window switches it: Form1 re-reads its texts for the culture.
                Localizer.Instance = Localizer.Czech;
                App.Pump();
                Assert.Equal("Stáhnout", button.Caption);
                Assert.Equal("Pozastaven", download.GetProgress().State);

                Localizer.Instance = Localizer.English;
                App.Pump();
                Assert.Equal("Download", button.Caption);
                Assert.Equal("Paused", download.GetProgress().State);
            }
        }
    }
}
