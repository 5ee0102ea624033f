/*
 * Checks how AddDownload splits a download of known length into parts. It also checks how
 * AddDownload takes up part files already lying next to the target, named as the target plus .part
 * and a number. WritePart builds part files byte by byte, so each test chooses the header values
 * and the amount of data held. A fresh manager then reads those files inside AddDownload, and
 * BytesTotal, BytesCompleted and the part states show what it accepted. A refused part leaves the
 * transfer as though no file were there.
 */
using System.IO;
using System.Linq;
using System.Text;
using TransferLibrary.Managers;
using Xunit;

namespace TransferLibrary.Tests
{
    /// <summary>
    /// How a download is split into parts, and how its part files are taken up or refused.
    /// </summary>
    public class PartFileTests
    {
        /// <summary>
        /// Stored as the server URL in each part file header, and compared when a part is taken up.
        /// </summary>
        const string Url = "http://files.example/profi.php?id=1&retezec=ab&ticket=cd";

        public PartFileTests()
        {
            // xUnit builds a new instance for each test, so this runs before every test.
            TestEnv.Init();
        }

        [Fact]
        public void DownloadIsSplitIntoDesiredPartsAboveTheMinimumPartSize()
        {
            var folder = TestEnv.NewFolder();
            var manager = TestEnv.NewManager();
            var big = manager.AddDownload(Url, Path.Combine(folder, "big"), 4, null, 2000000);
            // The first three parts get 500001 bytes each and the last gets the rest: 2000000 - 3
            // * 500001 = 499997.
            Assert.Equal(new long?[] { 500001, 500001, 500001, 499997 }, ((Transfer)big).Parts.Select(p => p.Length));

            // Below four minimum parts the minimum size wins, so fewer parts are made.
            var small = manager.AddDownload(Url, Path.Combine(folder, "small"), 4, null, 300000);
            // 225280 + 74720 = 300000: one part of 225280 bytes and the remainder.
            Assert.Equal(new long?[] { 225280, 74720 }, ((Transfer)small).Parts.Select(p => p.Length));

            // Unknown length: one part fetches the whole file.
            var unknown = manager.AddDownload(Url, Path.Combine(folder, "unknown"), 4, null, null);
            Assert.Equal(1, unknown.PartCount);
            Assert.Null(unknown.BytesTotal);
        }

        /// <summary>
        /// Writes the signature in ASCII, the header's size, and the header with version, server
        /// URL, start, length and total length. It then writes dataBytes zero bytes of received
        /// data. The version and signature parameters let a test break either one.
        /// </summary>
        static void WritePart(string path, string url, long startAt, long length, long total, int dataBytes, int version = 1, string signature = "LANTEVIA_PART_")
        {
            using (var fs = File.Create(path))
            {
                var header = new MemoryStream();
                var hw = new BinaryWriter(header);
                hw.Write(version);
                hw.Write(url);
                hw.Write(startAt);
                hw.Write(length);
                hw.Write(total);
                var bw = new BinaryWriter(fs);
                bw.Write(Encoding.ASCII.GetBytes(signature));
                // MemoryStream.Length is a long, so the header size is written as eight bytes.
                bw.Write(header.Length);
                bw.Write(header.ToArray());
                bw.Write(new byte[dataBytes]);
            }
        }

        [Fact]
        public void SavedPartFilesAreTakenUpByANewTransfer()
        {
            var folder = TestEnv.NewFolder();
            var path = Path.Combine(folder, "file.bin");
            // A part written by the library itself is read back as it was saved.
            var header = new FileTransferPart.Download.Header { ServerUrl = Url, StartAt = 0, Length = 600000, TotalLength = 1000000 };
            using (var fs = File.Create(path + ".part1"))
            {
                header.Save(fs);
                fs.Write(new byte[1000], 0, 1000);
            }
            // Part 2 covers the remaining 400000 bytes and holds them all.
            WritePart(path + ".part2", Url, 600000, 400000, 1000000, 400000);

            var transfer = TestEnv.NewManager().AddDownload(Url, path, 2, null, null);

            Assert.Equal(1000000, transfer.BytesTotal);
            // 401000 = 1000 bytes from part 1 + 400000 bytes from part 2.
            Assert.Equal(401000, transfer.BytesCompleted);
            var states = transfer.GetProgress().GetDetails().Select(d => d.State).ToArray();
            // Part 1 is short of its length, so it is Stopped; part 2 is full, so it is Finished.
            Assert.Equal(new[] { FileTransferPartState.Stopped, FileTransferPartState.Finished }, states);
        }

        [Fact]
        public void PartOfUnknownLengthIsTakenUpUnfinished()
        {
            var path = Path.Combine(TestEnv.NewFolder(), "file.bin");
            // The part fetching the whole file of a reply without a length saves -1 for both lengths.
            WritePart(path + ".part1", Url, 0, -1, -1, 500);

            var transfer = TestEnv.NewManager().AddDownload(Url, path, 2, null, null);

            // A length of -1 leaves BytesTotal null, yet the 500 bytes held count as done and the
            // part stays Stopped.
            Assert.Null(transfer.BytesTotal);
            Assert.Equal(500, transfer.BytesCompleted);
            Assert.Equal(FileTransferPartState.Stopped, transfer.GetProgress().GetDetails().Single().State);
        }

        /// <summary>
        /// Each case breaks one thing: the signature, the URL by one extra character, the version
        /// set to 2, or a header cut short.
        /// </summary>
        [Theory]
        [InlineData("signature")]
        [InlineData("other transfer")]
        [InlineData("newer version")]
        [InlineData("short header")]
        public void ForeignOrBrokenPartFilesAreRefused(string fault)
        {
            var folder = TestEnv.NewFolder();
            var path = Path.Combine(folder, "file.bin");
            if (fault == "short header")
                File.WriteAllBytes(path + ".part1", Encoding.ASCII.GetBytes("LANTEVIA_PART_\x10\0\0\0\0\0\0\0\x01\0"));
            else
                WritePart(path + ".part1", fault == "other transfer" ? Url + "x" : Url, 0, 1000, 1000, 500,
                    version: fault == "newer version" ? 2 : 1, signature: fault == "signature" ? "LANTEVIA_PARX_" : "LANTEVIA_PART_");

            var transfer = TestEnv.NewManager().AddDownload(Url, path, 2, null, null);

            // The refused file counts for nothing: its total of 1000 is not taken, and no bytes
            // are done.
            Assert.Null(transfer.BytesTotal);
            Assert.Equal(0, transfer.BytesCompleted);
        }
    }
}
