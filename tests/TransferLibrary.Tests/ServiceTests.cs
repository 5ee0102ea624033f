/*
 * Runs downloads and uploads end to end against FileService, started on this machine for each test
 * with its own data folder and one account. The constructor points SupportWebServices.BaseUrl at
 * the service and sets the manager's static login, so the library's links and calls go there;
 * Dispose stops the service. Place stores a file in the data folder and finds its link through the
 * service's search. RunToEnd starts a transfer and waits for completion, and Post sends a form to
 * one of the service's calls. The tests then compare local and served files, the credit, the links
 * and the states shown.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Xml;
using FileServiceStub;
using TransferLibrary.Interfaces;
using TransferLibrary.Managers;
using Xunit;

namespace TransferLibrary.Tests
{
    /// <summary>
    /// The library's jobs against the stand-in of the file service on this machine.
    /// </summary>
    public class ServiceTests : IDisposable
    {
        /// <summary>
        /// The account's starting credit; the multi-part download test checks how much of it the
        /// service took.
        /// </summary>
        const long Credit = 10000000;
        readonly string data = TestEnv.NewFolder();
        readonly string local = TestEnv.NewFolder();
        /// <summary>
        /// The login and password must match those set on FileTransferManager below; the user-state
        /// test shows that a wrong password is refused.
        /// </summary>
        readonly Account user = new Account("user", "secret", Credit);
        readonly FileService service;

        public ServiceTests()
        {
            TestEnv.Init();
            service = new FileService(0, data, user);
            service.Start();
            // Links the library builds and links the service hands out now share this base
            // address.
            SupportWebServices.BaseUrl = service.BaseUrl;
            FileTransferManager.Login = "user";
            FileTransferManager.Password = "secret";
        }

        public void Dispose()
        {
            service.Stop();
        }

        /// <summary>
        /// Puts a file on the service and gives its basic link, as the service's search lists it.
        /// </summary>
        string Place(string name, byte[] bytes)
        {
            // The data folder is what the service serves, so the file is available for download at
            // once.
            File.WriteAllBytes(Path.Combine(data, name), bytes);
            var query = new HttpPostBodyBuilder.UrlEncoded();
            query.AddParameter("vyraz", name);
            query.AddParameter("typ_sb", "---");
            query.AddParameter("page", "1");
            // The link is read from the first result in the XML reply of a search by the file's
            // name.
            using (var response = FileTransferManager.SyncWebRequest(SupportWebServices.MapPath("mulup/list.php"), null, query.PrepareRequestData("POST", false)))
                return FileTransferManager.ReadXmlStream(response.Stream).SelectSingleNode("/new_up/soubor/hypertext").InnerText;
        }

        static void RunToEnd(ITransfer transfer)
        {
            transfer.DesiredState = FileTransferDesiredState.Run;
            // Waits until the transfer's desired state has become Completed.
            TestEnv.WaitFor(() => transfer.DesiredState == FileTransferDesiredState.Completed, transfer);
        }

        [Fact]
        public void DownloadInSeveralPartsTakesCreditAndLeavesNoPartFiles()
        {
            // Turns on the log file whose last line is checked at the end.
            Log.Init(true);
            var bytes = TestEnv.RandomBytes(1000000);
            var link = Place("movie.avi", bytes);
            var target = Path.Combine(local, "movie.avi");

            var transfer = TestEnv.NewManager().AddDownload(link, target, 3, null, null);
            RunToEnd(transfer);

            Assert.Equal(3, transfer.PartCount);
            Assert.Equal(bytes, File.ReadAllBytes(target));
            // After the parts are joined, no file whose name holds .part is left in the folder.
            Assert.Empty(Directory.GetFiles(local, "*.part*"));
            // The parts came over a profi link, so the credit fell by at least the file's size.
            Assert.NotNull(transfer.ServerKey);
            var credit = long.Parse(FileTransfer.GetUserState().SelectSingleNode("/new_up/kredit").InnerText);
            // The account object and the service's reply agree on the remaining credit.
            Assert.Equal(user.Credit, credit);
            // With 1000000 bytes, the drop must lie between 1000000 and 2000000.
            Assert.InRange(Credit - credit, bytes.Length, 2 * bytes.Length);
            // The debug log holds whole lines while the program still runs.
            using (var log = new FileStream(Path.Combine(Path.GetDirectoryName(typeof(Log).Assembly.Location), "log.txt"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                Assert.EndsWith(Environment.NewLine, new StreamReader(log).ReadToEnd());
        }

        [Fact]
        public void FinishedPartsCloseTheirConnections()
        {
            var link = Place("show.mp4", TestEnv.RandomBytes(1000000, 5));
            RunToEnd(TestEnv.NewManager().AddDownload(link, Path.Combine(local, "show.mp4"), 3, null, null));

            // No part keeps its socket, not even the first one, asked for the whole file.
            TestEnv.WaitFor(() => !IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections()
                .Any(c => c.RemoteEndPoint.Port == service.Port && c.State != TcpState.TimeWait), seconds: 5);
        }

        [Fact]
        public void ReplyWithoutALengthIsDownloadedToItsEnd()
        {
            var bytes = TestEnv.RandomBytes(300000, 7);
            // Port 0 lets the system choose a free loopback port, which is read back below for the
            // base address.
            var server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            // A server that sends the file without Content-Length and closes the connection after it.
            System.Threading.Tasks.Task.Run(() =>
            {
                using (var client = server.AcceptTcpClient())
                using (var stream = client.GetStream())
                {
                    var reader = new StreamReader(stream);
                    // Reads request lines up to the blank line that ends the headers.
                    while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                    // HTTP/1.0 without Content-Length: the body ends only when the connection
                    // closes, which happens as the using blocks dispose of the stream and client.
                    var head = System.Text.Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\n\r\n");
                    stream.Write(head, 0, head.Length);
                    stream.Write(bytes, 0, bytes.Length);
                }
            });
            // Points BaseUrl at this server, so the profi link below counts as the service's.
            SupportWebServices.BaseUrl = "http://127.0.0.1:" + ((IPEndPoint)server.LocalEndpoint).Port + "/";
            var target = Path.Combine(local, "raw.bin");

            // A single part must read the reply until the connection closes.
            RunToEnd(TestEnv.NewManager().AddDownload(SupportWebServices.BaseUrl + "profi.php?id=1&retezec=ab&ticket=cd", target, 1, null, null));
            server.Stop();

            Assert.Equal(bytes, File.ReadAllBytes(target));
        }

        /// <summary>
        /// Runs a download for a while and stops it; its part files are closed, as when the
        /// program ends.
        /// </summary>
        ITransfer StartAndStop(string link, string target)
        {
            // The speed cap keeps the run slow enough to stop it after 200000 of its 1000000
            // bytes.
            var first = TestEnv.NewManager(maxDownloadSpeed: 250000).AddDownload(link, target, 3, null, null);
            first.DesiredState = FileTransferDesiredState.Run;
            TestEnv.WaitFor(() => first.BytesCompleted > 200000, first);
            first.DesiredState = FileTransferDesiredState.Stop;
            // Stop is only a request; the state reads Paused once the parts have stopped.
            TestEnv.WaitFor(() => first.GetProgress().State == "Paused", first);
            // Closing each part's open client stream frees the part files for the second manager
            // to open.
            foreach (FileTransferPart.Download part in ((Transfer)first).Parts)
                if (part.IsClientStreamOpened) part.ClientStream.Close();
            return first;
        }

        [Fact]
        public void StoppedDownloadIsTakenUpByANewManagerFromItsPartFiles()
        {
            var bytes = TestEnv.RandomBytes(1000000, 2);
            var link = Place("film.mkv", bytes);
            var target = Path.Combine(local, "film.mkv");
            var first = StartAndStop(link, target);
            string url = first.ServerUrl;
            var key = first.ServerKey;
            long done = first.BytesCompleted;
            Assert.NotEmpty(Directory.GetFiles(local, "film.mkv.part*"));

            // A new manager gets the same URL and key but no length, and takes up the part files
            // inside AddDownload, before any run.
            var second = TestEnv.NewManager().AddDownload(url, target, 3, key, null);
            // It starts from exactly the bytes the first manager had done.
            Assert.Equal(done, second.BytesCompleted);
            RunToEnd(second);

            Assert.Equal(bytes, File.ReadAllBytes(target));
        }

        [Fact]
        public void UploadInSeveralPartsEndsWithItsLinkSavedAndMailed()
        {
            var bytes = TestEnv.RandomBytes(700000, 3);
            var path = Path.Combine(local, "song.mp3");
            File.WriteAllBytes(path, bytes);
            // Static settings: the finished upload's link is written to this file and mailed to
            // this address.
            FileTransferManager.UploadSaveFile = Path.Combine(local, "links.txt");
            FileTransferManager.UploadSendEmail = "friend@example.com";

            var upload = TestEnv.NewManager().AddUpload(path, "my song", 3, null, null);
            RunToEnd(upload);

            // The 700000-byte file went up in three parts.
            Assert.Equal(3, upload.PartCount);
            // The service assembled the parts into a file of the same name.
            Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(data, "song.mp3")));
            Assert.StartsWith(service.BaseUrl + "soubor/", upload.DownloadUrl);
            // The saved file holds the description in brackets, then the link, then an empty line.
            Assert.Equal(new[] { "[my song]", upload.DownloadUrl, "" }, File.ReadAllLines(FileTransferManager.UploadSaveFile));
            // The mail is read from .mail.txt in the service's data folder, where the test expects
            // the service to leave it.
            var mail = File.ReadAllText(Path.Combine(data, ".mail.txt"));
            Assert.Contains("friend@example.com", mail);
            Assert.Contains(upload.DownloadUrl, mail);
            Assert.Contains("my song", mail);
        }

        /// <summary>
        /// fields come as name, value pairs, so their count must be even. They are sent as a
        /// url-encoded POST to the call's path, and the root element of the XML reply is returned.
        /// </summary>
        XmlNode Post(string call, params string[] fields)
        {
            var body = new HttpPostBodyBuilder.UrlEncoded();
            for (int i = 0; i < fields.Length; i += 2) body.AddParameter(fields[i], fields[i + 1]);
            using (var response = FileTransferManager.SyncWebRequest(SupportWebServices.MapPath(call), null, body.PrepareRequestData("POST", false)))
                return FileTransferManager.ReadXmlStream(response.Stream).DocumentElement;
        }

        [Fact]
        public void ResumedUploadReportsItsNewPartsUnderTheirNumbers()
        {
            var bytes = TestEnv.RandomBytes(700000, 6);
            var path = Path.Combine(local, "talk.mp3");
            File.WriteAllBytes(path, bytes);
            // md5(n) is the lowercase hex MD5 of the first n bytes of the file.
            Func<int, string> md5 = count => string.Concat(System.Security.Cryptography.MD5.Create().ComputeHash(bytes, 0, count).Select(b => b.ToString("x2")));
            // The file and the first of its three parts were reported before the program ended.
            var file = Post("mulup/new_up.php", "nazev", "talk.mp3", "MD5", md5(700000), "pocet_casti", "3", "velikost", "700000")["soubor"];
            // Reports part 1, the first 233334 bytes, as already sent.
            Post("mulup/new_part.php", "id[0]", file["id"].InnerText, "cast[0]", "1", "MD5[0]", md5(233334), "retezec[0]", file["retezec"].InnerText, "velikost[0]", "233334");

            // Passing the registered file's key and server makes the upload carry on with that
            // file, so parts 2 and 3 must reach the service under their own numbers.
            var upload = TestEnv.NewManager().AddUpload(path, "talk", 3, new ServerFileKey(file["id"].InnerText, file["retezec"].InnerText), file["server"].InnerText);
            RunToEnd(upload);

            // The service's copy equals the original.
            Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(data, "talk.mp3")));
        }

        [Fact]
        public void EmptyFileUploadsWithItsLink()
        {
            var path = Path.Combine(local, "empty.txt");
            // A zero-byte file, sent as a single part.
            File.WriteAllBytes(path, new byte[0]);

            var upload = TestEnv.NewManager().AddUpload(path, "nothing", 1, null, null);
            RunToEnd(upload);

            Assert.Empty(File.ReadAllBytes(Path.Combine(data, "empty.txt")));
            Assert.StartsWith(service.BaseUrl + "soubor/", upload.DownloadUrl);
        }

        [Fact]
        public void UserStateListsStartedDownloadsAndAWrongPasswordIsRefused()
        {
            var link = Place("book.pdf", TestEnv.RandomBytes(1000));
            // Logs in, so that the shared cookies hold the session.
            FileTransfer.EnsureLoggedIn();
            // A download started on the basic link by the logged-in user, as from the service's pages.
            var conn = HttpConnection.Create(HttpTransferType.HttpWebRequest);
            conn.CookieContainer = FileTransferManager.Cookies;
            // Only the start of the reply is needed, so it is disposed of at once.
            FileTransferManager.SyncWebRequest(link, conn).Dispose();

            var state = FileTransfer.GetUserState();
            // The download on the basic link left the credit unchanged.
            Assert.Equal(Credit.ToString(), state.SelectSingleNode("/new_up/kredit").InnerText);
            var started = state.SelectSingleNode("/new_up/soubor");
            Assert.Equal("book.pdf", started.SelectSingleNode("nazev").InnerText);
            Assert.Equal(link, started.SelectSingleNode("odkaz").InnerText);

            // With a wrong password, the user-state call throws a WebException.
            FileTransferManager.Password = "wrong";
            Assert.Throws<WebException>(() => FileTransfer.GetUserState());
        }

        [Fact]
        public void FileThatIsGoneStopsTheTransferWithoutRetry()
        {
            var url = Place("old.zip", TestEnv.RandomBytes(1000));
            var manager = TestEnv.NewManager();
            // Turns the link into a profi link in place, while the file still exists.
            manager.ProfiLinks.EnsureProfiLink(ref url);
            File.Delete(Path.Combine(data, "old.zip"));

            var transfer = manager.AddDownload(url, Path.Combine(local, "old.zip"), 1, null, null);
            transfer.DesiredState = FileTransferDesiredState.Run;
            // Waits until the transfer gives up by itself and returns to Stop.
            TestEnv.WaitFor(() => transfer.DesiredState == FileTransferDesiredState.Stop, transfer);
            // Waits a further 2.5 s: the transfer must still be stopped and show the error, so no
            // retry ran in that time.
            System.Threading.Thread.Sleep(2500);

            Assert.Equal(FileTransferDesiredState.Stop, transfer.DesiredState);
            Assert.Equal("Error: File not found", transfer.GetProgress().State);
        }

        [Fact]
        public void ErrorThatCanBeRetriedWaitsAndThenFinishes()
        {
            // Attempts are retried two seconds apart.
            FileTransferManager.RetryAfterSeconds = 2;
            var bytes = TestEnv.RandomBytes(300000, 4);
            var link = Place("clip.mp4", bytes);
            var target = Path.Combine(local, "clip.mp4");
            // The service is stopped after the file is placed, so the first attempts fail.
            service.Stop();

            var transfer = TestEnv.NewManager().AddDownload(link, target, 2, null, null);
            transfer.DesiredState = FileTransferDesiredState.Run;
            TestEnv.WaitFor(() => transfer.GetProgress().State.Contains("Retrying in"), transfer);
            // While waiting to retry, the desired state stays Run.
            Assert.Equal(FileTransferDesiredState.Run, transfer.DesiredState);
            // With the service back, a later attempt finishes the download.
            service.Start();
            TestEnv.WaitFor(() => transfer.DesiredState == FileTransferDesiredState.Completed, transfer);

            Assert.Equal(bytes, File.ReadAllBytes(target));
        }
    }
}
