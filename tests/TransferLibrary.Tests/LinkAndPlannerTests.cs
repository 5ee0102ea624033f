/*
 * Checks three library pieces. The first is how the service's links are parsed into server keys
 * relative to SupportWebServices.BaseUrl. The second is when the static Planner runs its timed
 * tasks as ticks add up. The third is how AdvancedList keeps its rows and notifications in step
 * when rows are replaced, inserted and cancelled.
 */
using System;
using System.ComponentModel;
using TransferLibrary.Managers;
using Xunit;

namespace TransferLibrary.Tests
{
    public class LinkAndPlannerTests
    {
        [Fact]
        public void LinksOfTheServiceAreParsedIntoKeys()
        {
            // Links count as the service's only when they match this base address; the checks
            // below vary host and port against it.
            SupportWebServices.BaseUrl = "http://127.0.0.1:8123/";
            var links = TestEnv.NewManager().ProfiLinks;

            // The path segments after soubor give the server id 12 and the file string a1b2.
            var basic = links.ParseUrlBasic("http://127.0.0.1:8123/soubor/12/a1b2/song.mp3");
            Assert.Equal("12", basic.ServerId);
            Assert.Equal("a1b2", basic.FileString);
            // A basic link is not parsed as a profi link.
            Assert.Null(links.ParseUrlProfi("http://127.0.0.1:8123/soubor/12/a1b2/song.mp3"));

            // A profi link carries the same two keys in its id and retezec query values.
            var profi = links.ParseUrlProfi("http://127.0.0.1:8123/profi.php?id=7&retezec=ff00&ticket=9a");
            Assert.Equal("7", profi.ServerId);
            Assert.Equal("ff00", profi.FileString);

            // Another host or port is not the service, and a profi link is already what it should be.
            Assert.False(links.IsCZShareLink("http://127.0.0.1:9999/soubor/12/a1b2/song.mp3"));
            Assert.Null(links.ParseUrlBasic("http://other.example:8123/soubor/12/a1b2/song.mp3"));
            Assert.False(links.IsCZShareLink("not a link"));
            var url = "http://127.0.0.1:8123/profi.php?id=7&retezec=ff00&ticket=9a";
            Assert.Equal("7", links.EnsureProfiLink(ref url).ServerId);
            url = "http://other.example/file.zip";
            // A link of another host gives null, so the caller can tell that it is not a service
            // link.
            Assert.Null(links.EnsureProfiLink(ref url));
        }

        [Fact]
        public void PlannerRunsTasksWhenTheirTimeHasCome()
        {
            int runs = 0, cancelledRuns = 0;
            Planner.Add(TimeSpan.FromSeconds(1), () => runs++);
            // Both tasks fall due after one second; the second is cancelled before any tick.
            var cancelled = Planner.Add(TimeSpan.FromSeconds(1), () => cancelledRuns++);
            cancelled.Cancel();

            // Ticks add up: after 600 ms the task is not yet due, the next 600 ms makes 1200 ms
            // and runs it once, and a later 5 s tick does not run it again.
            Planner.Tick(TimeSpan.FromMilliseconds(600));
            Assert.Equal(0, runs);
            Planner.Tick(TimeSpan.FromMilliseconds(600));
            Assert.Equal(1, runs);
            Planner.Tick(TimeSpan.FromSeconds(5));
            Assert.Equal(1, runs);
            // The cancelled task never ran.
            Assert.Equal(0, cancelledRuns);
        }

        [Fact]
        public void ListKeepsReplacedAndInsertedRowsInStep()
        {
            var list = new AdvancedList<string>(new[] { "a", "b" }, () => "");
            var changes = 0;
            // Counts only ItemAdded notifications.
            list.ListChanged += (s, e) => changes += e.ListChangedType == ListChangedType.ItemAdded ? 1 : 0;

            var replaced = new AdvancedRow<string>("c", false);
            // Puts c where b was; that row can then be found and removed, leaving only a.
            list[1] = replaced;
            Assert.True(list.Remove(replaced));

            // An inserted row is shown by bound grids, and a new row whose edit is cancelled goes.
            var inserted = new AdvancedRow<string>("d", true);
            list.Insert(0, inserted);
            // Only the insertion raised ItemAdded; the replacement and the removal before it did
            // not add to the count.
            Assert.Equal(1, changes);
            inserted.CancelEdit();
            // Cancelling the new row's edit removes it, so the values are back to just a.
            Assert.Equal(new[] { "a" }, list.Values);
        }
    }
}
