/*
 * Builds request bodies and streams in memory and reads them back whole through
 * FileTransferManager.ReadAllStreamData to compare their bytes. The URL-encoded and multipart
 * builders are filled, then prepared with PrepareRequestData. In the multipart case, the file part
 * is a LimitedReadStream window, so only that slice of the source reaches the body.
 * LimitedReadStream and BandwidthControlledStream are then tested on their own, the latter by
 * timing a full read against a rate.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace TransferLibrary.Tests
{
    /// <summary>
    /// The request bodies, the part window of an upload and the speed limiter.
    /// </summary>
    public class StreamAndBodyTests
    {
        /// <summary>
        /// Decodes the whole stream as UTF-8, so a body can be checked as text.
        /// </summary>
        static string ReadAll(Stream s)
        {
            return Encoding.UTF8.GetString(FileTransferManager.ReadAllStreamData(s));
        }

        [Fact]
        public void UrlEncodedBodyEncodesNamesAndValues()
        {
            var body = new HttpPostBodyBuilder.UrlEncoded();
            body.AddParameter("id[0]", "a b&č");
            body.AddParameter("text", null);
            var request = body.PrepareRequestData("POST", false);

            Assert.Equal("POST", request.Method);
            Assert.Equal("application/x-www-form-urlencoded", request.ContentType);
            Assert.IsType<MemoryStream>(request.Stream);
            // The brackets in the name become %5B and %5D, the space becomes +, & becomes %26, and
            // č is escaped as its two UTF-8 bytes; the null value leaves nothing after "=".
            Assert.Equal("id%5B0%5D=a+b%26%C4%8D&text=", ReadAll(request.Stream));
        }

        [Fact]
        public void MultipartBodySendsFieldsAndOnlyTheFileWindow()
        {
            var file = new MemoryStream(Encoding.ASCII.GetBytes("0123456789"));
            var body = new HttpPostBodyBuilder.Multipart();
            body.AddParameter("cast", "2");
            // The window starts at offset 3 and is 4 bytes long, so only "3456" of "0123456789"
            // should appear in the body.
            body.AddData("userfile", new LimitedReadStream(file, 3, 4), "a.mp3", HttpPostBodyBuilder.Multipart.GetMimeType("a.mp3"));
            var request = body.PrepareRequestData("POST", true);

            Assert.IsType<BandwidthControlledStream>(request.Stream);
            // The boundary is the text after "boundary=", which is 9 characters long; the body
            // must close with "--" + boundary + "--".
            var boundary = request.ContentType.Substring(request.ContentType.IndexOf("boundary=") + 9);
            Assert.StartsWith("multipart/form-data", request.ContentType);
            var text = ReadAll(request.Stream);
            // The Length reported before reading must equal the bytes actually produced.
            Assert.Equal(request.Stream.Length, Encoding.UTF8.GetByteCount(text));
            Assert.Contains("name=\"cast\"\r\n\r\n2\r\n", text);
            Assert.Contains("name=\"userfile\"; filename=\"a.mp3\"\r\nContent-Type: audio/mpeg\r\n\r\n3456\r\n--" + boundary + "--", text);
            Assert.Equal("application/octet-stream", HttpPostBodyBuilder.Multipart.GetMimeType("a.unknownext"));
        }

        [Fact]
        public void LimitedReadStreamReadsItsWindowAndStopsWhenAborted()
        {
            var inner = new MemoryStream(Enumerable.Range(0, 100).Select(i => (byte)i).ToArray());
            // Covers inner bytes 10 to 29; Position 5 maps to inner byte 15, so a 50-byte request
            // yields only the 15 left, from 15 to 29.
            var window = new LimitedReadStream(inner, 10, 20);
            var starts = new System.Collections.Generic.List<long>();
            window.ReadStarted += (s, e) => starts.Add(e.Start);
            window.Position = 5;
            var buf = new byte[50];

            Assert.Equal(15, window.Read(buf, 0, 50));
            Assert.Equal(15, buf[0]);
            Assert.Equal(29, buf[14]);
            Assert.Equal(0, window.Read(buf, 0, 50));
            // ReadStarted reports the position relative to the window, not to the inner stream.
            Assert.Equal(5, starts[0]);

            bool aborted = false;
            // The abort callback is consulted on each read; once it returns true, reads return 0.
            var abortable = new LimitedReadStream(inner, 0, 100, () => aborted);
            Assert.Equal(10, abortable.Read(buf, 0, 10));
            aborted = true;
            Assert.Equal(0, abortable.Read(buf, 0, 10));
        }

        [Fact]
        public void SpeedLimitHoldsReadsToTheRate()
        {
            var stream = new BandwidthControlledStream(new MemoryStream(new byte[60000]));
            stream.ReadSpeed.BytesPerSecond = 40000;
            var sw = Stopwatch.StartNew();
            var buf = new byte[1000];
            while (stream.Read(buf, 0, buf.Length) > 0) { }

            // 60000 bytes at 40000 B/s: the first window is free, the rest waits about a second.
            Assert.InRange(sw.Elapsed.TotalSeconds, 1.0, 3.0);

            // A fresh stream whose rate is left untouched must read at full speed.
            stream = new BandwidthControlledStream(new MemoryStream(new byte[60000]));
            sw.Restart();
            while (stream.Read(buf, 0, buf.Length) > 0) { }
            Assert.True(sw.Elapsed.TotalSeconds < 0.5, "0 means no limit");
        }
    }
}
