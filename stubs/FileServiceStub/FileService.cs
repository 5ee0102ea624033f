// Stand-in for the file-hosting service, used for local runs and tests (not the real service).
// It serves the files of a data folder, takes uploads in parts, searches, serves byte ranges,
// charges credit on profi links and writes mail to .mail.txt instead of sending it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace FileServiceStub
{
    /// <summary>A user of the service. Credit is in bytes and falls as profi links are downloaded.</summary>
    public class Account
    {
        readonly object sync = new object();
        long credit;

        public Account(string login, string password, long credit)
        {
            Login = login ?? throw new ArgumentNullException(nameof(login));
            Password = password ?? "";
            this.credit = Math.Max(0, credit);
        }

        public string Login { get; }
        public string Password { get; }
        public long Credit
        {
            get { lock (sync) return credit; }
            set { lock (sync) credit = Math.Max(0, value); }
        }

        internal void Spend(long bytes) { lock (sync) credit = Math.Max(0, credit - bytes); }

        /// <summary>Parses "login:password:credit" (the password may itself hold ':').</summary>
        public static Account Parse(string text)
        {
            int a = text.IndexOf(':'), b = text.LastIndexOf(':');
            if (a <= 0 || b == a || !long.TryParse(text.Substring(b + 1), NumberStyles.None, CultureInfo.InvariantCulture, out long credit))
                throw new FormatException("An account is login:password:credit, not '" + text + "'");
            return new Account(text.Substring(0, a), text.Substring(a + 1, b - a - 1), credit);
        }

        public override string ToString() => Login;
    }

    public class FileService : IDisposable
    {
        public const int PageSize = 200;

        sealed class FileKey { public long Id; public string Retezec, Description; }
        sealed class Part { public int Number; public string Md5, PartString; public long Size; public bool Stored; }
        sealed class Upload
        {
            public long Id, Size; public int PartCount;
            public string Retezec, Name, Description, Text, Md5, PartnerId, FinalName;
            public readonly SortedDictionary<int, Part> Parts = new SortedDictionary<int, Part>();
        }
        sealed class Ticket { public Account User; public long Id; public string Retezec; }
        sealed class Started { public string Name, Link; public long Id; }

        readonly object sync = new object();
        readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>(StringComparer.Ordinal);
        readonly Dictionary<string, FileKey> files = new Dictionary<string, FileKey>(StringComparer.Ordinal);
        readonly Dictionary<long, Upload> uploads = new Dictionary<long, Upload>();
        readonly Dictionary<string, Account> sessions = new Dictionary<string, Account>(StringComparer.Ordinal);
        readonly Dictionary<string, Ticket> tickets = new Dictionary<string, Ticket>(StringComparer.Ordinal);
        readonly Dictionary<Account, List<Started>> started = new Dictionary<Account, List<Started>>();
        readonly HashSet<TcpClient> open = new HashSet<TcpClient>();
        readonly RandomNumberGenerator random = RandomNumberGenerator.Create();
        long nextId = 1001;
        TcpListener listener;
        Thread acceptThread;

        public FileService(int port, string dataFolder, params Account[] accounts)
        {
            Port = port;
            DataFolder = Path.GetFullPath(dataFolder);
            foreach (var a in accounts ?? new Account[0]) this.accounts[a.Login] = a;
        }

        /// <summary>The port; if 0 was given, the one the system chose, once started.</summary>
        public int Port { get; private set; }
        public string DataFolder { get; }
        public IEnumerable<Account> Accounts => accounts.Values;
        public string BaseUrl => "http://127.0.0.1:" + Port.ToString(CultureInfo.InvariantCulture) + "/";
        /// <summary>If set, one line per request ("METHOD target -> status").</summary>
        public TextWriter Log { get; set; }

        public void Start()
        {
            if (listener != null) throw new InvalidOperationException("Already started");
            Directory.CreateDirectory(DataFolder);
            var l = new TcpListener(IPAddress.Loopback, Port);
            // The server closes each connection, leaving TIME_WAIT sockets on its port; on Unix
            // they would block a later service from binding the same port without this.
            if (Environment.OSVersion.Platform == PlatformID.Unix)
                l.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            l.Start(100);
            Port = ((IPEndPoint)l.LocalEndpoint).Port;
            listener = l;
            acceptThread = new Thread(() => AcceptLoop(l)) { IsBackground = true, Name = "FileServiceStub accept" };
            acceptThread.Start();
        }

        /// <summary>Closes the listening socket and drops open connections.</summary>
        public void Stop()
        {
            var l = listener;
            if (l == null) return;
            listener = null;
            l.Stop();
            TcpClient[] clients;
            lock (open) { clients = open.ToArray(); open.Clear(); }
            foreach (var c in clients) try { c.Close(); } catch (Exception) { }
            acceptThread?.Join(5000);
            acceptThread = null;
        }

        public void Dispose() => Stop();

        void AcceptLoop(TcpListener l)
        {
            while (true)
            {
                TcpClient client;
                try { client = l.AcceptTcpClient(); }
                catch (Exception) { return; } // stopped
                lock (open)
                {
                    if (listener != l) { client.Close(); return; }
                    open.Add(client);
                }
                new Thread(() => Serve(client)) { IsBackground = true, Name = "FileServiceStub request" }.Start();
            }
        }

        void Serve(TcpClient client)
        {
            try
            {
                client.ReceiveTimeout = 60000;
                client.SendTimeout = 60000;
                var s = client.GetStream();
                HttpRequest req = null;
                int status;
                try
                {
                    req = HttpRequest.Read(s);
                    if (req == null) return;
                    status = Handle(req, s);
                }
                catch (CallError e) { status = Xml(s, ErrorXml(e.Message), e.Status); }
                s.Flush();
                client.Client.Shutdown(SocketShutdown.Send);
                Log?.WriteLine((req == null ? "?" : req.Method + " " + req.Path + (req.Query.Length > 0 ? "?" + req.Query : "")) + " -> " + status);
            }
            catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException) { }
            catch (Exception e) { Log?.WriteLine("error: " + e); }
            finally
            {
                lock (open) open.Remove(client);
                client.Close();
            }
        }

        /// <summary>Answers one request; returns the status sent. Refusals are thrown as CallError.</summary>
        int Handle(HttpRequest req, Stream s)
        {
            req.ParseForm();
            string call = req.Method + " " + req.Path;
            try
            {
                if (req.Method == "GET" && req.Path.StartsWith("/soubor/", StringComparison.Ordinal)) return BasicGet(req, s);
                switch (call)
                {
                    case "POST /login.php": return Login(req, s);
                    case "GET /mulup/user_state.php":
                    case "POST /mulup/user_state.php": return Xml(s, UserState(req));
                    case "POST /mulup/profi_link.php": return Xml(s, ProfiLink(req));
                    case "GET /profi.php": return ProfiGet(req, s);
                    case "GET /error.php":
                        HttpReply.Send(s, 200, "text/html; charset=utf-8", "<html><body><p>Error " +
                            SecurityElement.Escape(req.Field("co") ?? "") + ": the file is not available.</p></body></html>");
                        return 200;
                    case "POST /mulup/new_up.php": return Xml(s, NewUpload(req));
                    case "POST /mulup/new_part.php": return Xml(s, NewParts(req));
                    case "POST /mulup/view_part.php": return Xml(s, ViewParts(req));
                    case "POST /mulup/upload.php": return Xml(s, UploadPart(req));
                    case "POST /mulup/generate_link.php": return Xml(s, GenerateLink(req));
                    case "POST /newmanag_mail.php": return Mail(req, s);
                    case "POST /mulup/list.php": return Xml(s, List(req));
                }
            }
            catch (CallError e) when (e.Status == 200)
            {
                return Xml(s, ErrorXml(e.Message));
            }
            HttpReply.Send(s, 404, "text/plain; charset=utf-8", "No such call: " + call);
            return 404;
        }

        // ---- replies -------------------------------------------------------------------------

        static string X(string tag, object value) =>
            "<" + tag + ">" + SecurityElement.Escape(Convert.ToString(value, CultureInfo.InvariantCulture) ?? "") + "</" + tag + ">";

        static string ErrorXml(string text) => "<new_up>" + X("error", text) + "</new_up>";

        static int Xml(Stream s, string xml, int status = 200, params string[] headers)
        {
            HttpReply.Send(s, status, "text/xml; charset=utf-8", "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" + xml, headers);
            return status;
        }

        int Redirect(Stream s, string location)
        {
            HttpReply.Send(s, 302, "text/html; charset=utf-8", "<html><body><a href=\"" + SecurityElement.Escape(location) + "\">moved</a></body></html>", "Location: " + location);
            return 302;
        }

        int Gone(Stream s) => Redirect(s, BaseUrl + "error.php?co=112");

        string BasicLink(string name, FileKey k) => BaseUrl + "soubor/" + k.Id + "/" + k.Retezec + "/" + Uri.EscapeDataString(name);

        // ---- state helpers (callers hold sync) --------------------------------------------------

        string Hex(int bytes)
        {
            var b = new byte[bytes];
            lock (random) random.GetBytes(b);
            return string.Concat(b.Select(x => x.ToString("x2")));
        }

        /// <summary>Gives a key to every file of the data folder seen for the first time; returns the names present.</summary>
        List<string> Scan()
        {
            var names = new List<string>();
            foreach (var path in Directory.GetFiles(DataFolder))
            {
                string name = Path.GetFileName(path);
                if (name.StartsWith(".", StringComparison.Ordinal)) continue;
                names.Add(name);
                if (!files.ContainsKey(name)) files[name] = new FileKey { Id = nextId++, Retezec = Hex(6), Description = "" };
            }
            return names;
        }

        /// <summary>The name of the file with that key if it is in the folder now, else null.</summary>
        string PresentName(long id, string retezec)
        {
            Scan();
            foreach (var f in files)
                if (f.Value.Id == id && f.Value.Retezec == retezec && File.Exists(Path.Combine(DataFolder, f.Key))) return f.Key;
            return null;
        }

        Account SessionOf(HttpRequest req)
        {
            foreach (var c in (req.Header("Cookie") ?? "").Split(';'))
            {
                var p = c.Trim();
                if (!p.StartsWith("session=", StringComparison.Ordinal)) continue;
                lock (sync) if (sessions.TryGetValue(p.Substring(8), out var a)) return a;
            }
            return null;
        }

        Account NeedSession(HttpRequest req) => SessionOf(req) ?? throw new CallError("Not logged in", 403);

        static string Need(HttpRequest req, string field)
        {
            var v = req.Field(field);
            if (string.IsNullOrWhiteSpace(v)) throw new CallError("Missing field " + field);
            return v.Trim();
        }

        static long NeedLong(HttpRequest req, string field, long min = 0)
        {
            if (!long.TryParse(Need(req, field), NumberStyles.Integer, CultureInfo.InvariantCulture, out long v) || v < min)
                throw new CallError("Invalid field " + field);
            return v;
        }

        static string NeedMd5(HttpRequest req, string field)
        {
            var v = Need(req, field).ToLowerInvariant();
            if (v.Length != 32 || v.Any(c => !Uri.IsHexDigit(c))) throw new CallError("Invalid field " + field);
            return v;
        }

        Upload NeedUpload(long id, string retezec)
        {
            if (!uploads.TryGetValue(id, out var u) || u.Retezec != retezec) throw new CallError("Unknown upload");
            return u;
        }

        static string Md5Hex(byte[] data)
        {
            using (var md5 = MD5.Create()) return string.Concat(md5.ComputeHash(data).Select(x => x.ToString("x2")));
        }

        // ---- calls --------------------------------------------------------------------------

        int Login(HttpRequest req, Stream s)
        {
            string login = req.Field("login") ?? "", heslo = req.Field("heslo") ?? "";
            if (!accounts.TryGetValue(login, out var a) || a.Password != heslo) throw new CallError("Wrong login or password", 403);
            string session = Hex(16);
            lock (sync) sessions[session] = a;
            return Xml(s, "<new_up><ok/></new_up>", 200, "Set-Cookie: session=" + session + "; path=/");
        }

        string UserState(HttpRequest req)
        {
            var a = NeedSession(req);
            var sb = new StringBuilder("<new_up>").Append(X("kredit", a.Credit));
            lock (sync)
                if (started.TryGetValue(a, out var list))
                    foreach (var d in list) sb.Append("<soubor>").Append(X("nazev", d.Name)).Append(X("odkaz", d.Link)).Append(X("id", d.Id)).Append("</soubor>");
            return sb.Append("</new_up>").ToString();
        }

        string ProfiLink(HttpRequest req)
        {
            var a = NeedSession(req);
            long id = NeedLong(req, "id");
            string retezec = Need(req, "retezec");
            lock (sync)
            {
                string name = PresentName(id, retezec) ?? throw new CallError("File not found");
                long size = new FileInfo(Path.Combine(DataFolder, name)).Length;
                if (a.Credit < size) throw new CallError("Not enough credit");
                string ticket = Hex(12);
                tickets[ticket] = new Ticket { User = a, Id = id, Retezec = retezec };
                return "<new_up>" + X("link", BaseUrl + "profi.php?id=" + id + "&retezec=" + Uri.EscapeDataString(retezec) + "&ticket=" + ticket) + "</new_up>";
            }
        }

        int ProfiGet(HttpRequest req, Stream s)
        {
            string name;
            Ticket t;
            lock (sync)
            {
                if (!tickets.TryGetValue(req.Field("ticket") ?? "", out t) || t.Id.ToString(CultureInfo.InvariantCulture) != req.Field("id") || t.Retezec != req.Field("retezec"))
                    throw new CallError("Unknown ticket", 403);
                name = PresentName(t.Id, t.Retezec);
            }
            return name == null ? Gone(s) : ServeFile(req, s, name, t.User);
        }

        int BasicGet(HttpRequest req, Stream s)
        {
            var seg = req.Path.Split('/'); // "", "soubor", id, retezec, name
            if (seg.Length < 4 || !long.TryParse(seg[2], NumberStyles.None, CultureInfo.InvariantCulture, out long id)) return Gone(s);
            var user = SessionOf(req);
            string name;
            lock (sync)
            {
                name = PresentName(id, seg[3]);
                if (name == null) return Gone(s);
                if (user != null)
                {
                    if (!started.TryGetValue(user, out var list)) started[user] = list = new List<Started>();
                    if (!list.Any(d => d.Id == id)) list.Add(new Started { Name = name, Id = id, Link = BasicLink(name, files[name]) });
                }
            }
            return ServeFile(req, s, name, null);
        }

        /// <summary>Sends the file or the range asked for; the payer (if any) loses credit per byte written.</summary>
        int ServeFile(HttpRequest req, Stream s, string name, Account payer)
        {
            FileStream fs;
            try { fs = new FileStream(Path.Combine(DataFolder, name), FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete); }
            catch (Exception e) when (e is FileNotFoundException || e is DirectoryNotFoundException) { return Gone(s); }
            using (fs)
            {
                long length = fs.Length, from = 0, to = length - 1;
                int status = 200;
                var headers = new List<string> { "Content-Type: application/octet-stream", "Accept-Ranges: bytes",
                    "Content-Disposition: attachment; filename=\"" + name.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"" };
                string range = req.Header("Range");
                if (range != null && length > 0 && range.StartsWith("bytes=", StringComparison.OrdinalIgnoreCase) && !range.Contains(","))
                {
                    string spec = range.Substring(6).Trim();
                    int dash = spec.IndexOf('-');
                    string a = dash < 0 ? "" : spec.Substring(0, dash).Trim(), b = dash < 0 ? "" : spec.Substring(dash + 1).Trim();
                    bool okA = long.TryParse(a, NumberStyles.None, CultureInfo.InvariantCulture, out long ra);
                    bool okB = long.TryParse(b, NumberStyles.None, CultureInfo.InvariantCulture, out long rb);
                    if (dash >= 0 && okA && (b.Length == 0 || (okB && rb >= ra)))
                    {
                        if (ra >= length)
                        {
                            HttpReply.Head(s, 416, 0, "Content-Range: bytes */" + length);
                            return 416;
                        }
                        from = ra; to = b.Length == 0 ? length - 1 : Math.Min(rb, length - 1); status = 206;
                    }
                    else if (dash == 0 && a.Length == 0 && okB && rb > 0)
                    {
                        from = Math.Max(0, length - rb); status = 206; // suffix range "bytes=-n"
                    }
                }
                if (status == 206) headers.Add("Content-Range: bytes " + from + "-" + to + "/" + length);
                HttpReply.Head(s, status, to - from + 1, headers.ToArray());
                fs.Position = from;
                var buf = new byte[64 * 1024];
                for (long left = to - from + 1; left > 0;)
                {
                    int n = fs.Read(buf, 0, (int)Math.Min(buf.Length, left));
                    if (n <= 0) throw new IOException("File shrank while being sent");
                    s.Write(buf, 0, n);
                    payer?.Spend(n);
                    left -= n;
                }
                return status;
            }
        }

        string NewUpload(HttpRequest req)
        {
            string name = Need(req, "nazev");
            if (name != Path.GetFileName(name) || name.StartsWith(".", StringComparison.Ordinal) || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || name.Contains("\\"))
                throw new CallError("Invalid field nazev");
            var u = new Upload
            {
                Name = name, Description = req.Field("popis") ?? "", Text = req.Field("text") ?? "", Md5 = NeedMd5(req, "MD5"),
                PartCount = (int)Math.Min(int.MaxValue, NeedLong(req, "pocet_casti")), Size = NeedLong(req, "velikost"),
                PartnerId = req.Field("partnerske_id") ?? "",
            };
            lock (sync)
            {
                u.Id = nextId++;
                u.Retezec = Hex(6);
                if (u.PartCount == 0) Assemble(u);
                uploads[u.Id] = u;
            }
            return "<new_up><soubor>" + X("id", u.Id) + X("retezec", u.Retezec) + X("server", "127.0.0.1:" + Port) + "</soubor></new_up>";
        }

        string NewParts(HttpRequest req)
        {
            var reported = new List<(long id, string retezec, int cast, string md5, long size)>();
            for (int i = 0; req.Field("id[" + i + "]") != null; i++)
                reported.Add((NeedLong(req, "id[" + i + "]"), Need(req, "retezec[" + i + "]"), (int)Math.Min(int.MaxValue, NeedLong(req, "cast[" + i + "]")),
                    NeedMd5(req, "MD5[" + i + "]"), NeedLong(req, "velikost[" + i + "]")));
            var sb = new StringBuilder("<new_up>");
            lock (sync)
            {
                foreach (var g in reported.GroupBy(r => r.id)) // check all before changing anything
                {
                    var u = NeedUpload(g.Key, g.First().retezec);
                    if (g.Any(r => r.retezec != u.Retezec)) throw new CallError("Unknown upload");
                    if (u.Parts.Keys.Union(g.Select(r => r.cast)).Count() > u.PartCount) throw new CallError("More parts than pocet_casti");
                    if (u.FinalName != null && g.Any(r => !u.Parts.TryGetValue(r.cast, out var p) || p.Md5 != r.md5 || p.Size != r.size))
                        throw new CallError("Upload already finished");
                }
                foreach (var r in reported)
                {
                    var u = uploads[r.id];
                    if (!u.Parts.TryGetValue(r.cast, out var p)) u.Parts[r.cast] = p = new Part { Number = r.cast, PartString = Hex(8) };
                    if (p.Md5 != r.md5 || p.Size != r.size) p.Stored = false;
                    p.Md5 = r.md5; p.Size = r.size;
                    sb.Append("<part>").Append(X("cislo_casti", r.cast)).Append(X("retezec", p.PartString)).Append("</part>");
                }
            }
            return sb.Append("</new_up>").ToString();
        }

        string ViewParts(HttpRequest req)
        {
            long id = NeedLong(req, "id");
            string retezec = Need(req, "retezec");
            var sb = new StringBuilder("<new_up>");
            lock (sync)
                foreach (var p in NeedUpload(id, retezec).Parts.Values)
                    sb.Append("<part>").Append(X("cislo_casti", p.Number)).Append(X("retezec", p.PartString)).Append(X("dokonceno", p.Stored ? 1 : 0)).Append("</part>");
            return sb.Append("</new_up>").ToString();
        }

        string PartPath(Upload u, Part p) => Path.Combine(DataFolder, ".parts", u.Id + "." + p.Number);

        string UploadPart(HttpRequest req)
        {
            long id = NeedLong(req, "id");
            long cast = NeedLong(req, "cast");
            string partString = Need(req, "retezec");
            if (!req.Files.TryGetValue("userfile", out var data)) throw new CallError("Missing file userfile");
            string md5 = Md5Hex(data);
            lock (sync)
            {
                if (!uploads.TryGetValue(id, out var u)) throw new CallError("Unknown upload");
                if (cast > int.MaxValue || !u.Parts.TryGetValue((int)cast, out var p)) throw new CallError("Unknown part");
                if (p.PartString != partString) throw new CallError("Wrong part string");
                if (data.LongLength != p.Size) throw new CallError("Part size " + data.LongLength + " is not the reported " + p.Size);
                if (md5 != p.Md5) throw new CallError("Part MD5 " + md5 + " is not the reported " + p.Md5);
                if (u.FinalName != null) return "<new_up></new_up>"; // already assembled: nothing to do
                Directory.CreateDirectory(Path.Combine(DataFolder, ".parts"));
                File.WriteAllBytes(PartPath(u, p), data);
                p.Stored = true;
                if (u.Parts.Count == u.PartCount && u.Parts.Values.All(x => x.Stored)) Assemble(u);
            }
            return "<new_up></new_up>";
        }

        /// <summary>Joins the parts in part-number order and checks the whole size and MD5 (caller holds sync).</summary>
        void Assemble(Upload u)
        {
            string tmp = Path.Combine(DataFolder, ".assembling." + u.Id);
            long size = 0;
            string md5;
            using (var hash = MD5.Create())
            {
                using (var output = File.Create(tmp))
                    foreach (var p in u.Parts.Values)
                    {
                        var bytes = File.ReadAllBytes(PartPath(u, p));
                        output.Write(bytes, 0, bytes.Length);
                        hash.TransformBlock(bytes, 0, bytes.Length, null, 0);
                        size += bytes.Length;
                    }
                hash.TransformFinalBlock(new byte[0], 0, 0);
                md5 = string.Concat(hash.Hash.Select(x => x.ToString("x2")));
            }
            foreach (var p in u.Parts.Values) File.Delete(PartPath(u, p));
            if (size != u.Size || md5 != u.Md5)
            {
                File.Delete(tmp);
                foreach (var p in u.Parts.Values) p.Stored = false;
                throw new CallError("The joined file (" + size + " bytes, MD5 " + md5 + ") is not what new_up.php was told (" + u.Size + " bytes, MD5 " + u.Md5 + "); parts discarded");
            }
            string ext = Path.GetExtension(u.Name), stem = Path.GetFileNameWithoutExtension(u.Name), name = u.Name;
            for (int n = 2; File.Exists(Path.Combine(DataFolder, name)); n++) name = stem + " (" + n + ")" + ext;
            File.Move(tmp, Path.Combine(DataFolder, name));
            files[name] = new FileKey { Id = u.Id, Retezec = u.Retezec, Description = u.Description };
            u.FinalName = name;
        }

        string GenerateLink(HttpRequest req)
        {
            long id = NeedLong(req, "id");
            string retezec = Need(req, "retezec");
            lock (sync)
            {
                if (uploads.TryGetValue(id, out var u) && u.Retezec == retezec && u.FinalName == null)
                {
                    var missing = u.Parts.Values.Where(p => !p.Stored).Select(p => p.Number.ToString(CultureInfo.InvariantCulture)).ToList();
                    throw new CallError(u.Parts.Count < u.PartCount ? "Not all parts were reported" : "Part missing: " + string.Join(", ", missing));
                }
                string name = PresentName(id, retezec) ?? throw new CallError("File not found");
                return "<new_up>" + X("link", BasicLink(name, files[name])) + "</new_up>";
            }
        }

        int Mail(HttpRequest req, Stream s)
        {
            string to = Need(req, "pro");
            string text = "To: " + to + "\nLink: " + (req.Field("h") ?? "") + "\nText: " + (req.Field("zprava") ?? "") + "\n\n";
            lock (sync) File.AppendAllText(Path.Combine(DataFolder, ".mail.txt"), text, new UTF8Encoding(false));
            HttpReply.Send(s, 200, "text/plain; charset=utf-8", "ok");
            return 200;
        }

        string List(HttpRequest req)
        {
            string text = (req.Field("vyraz") ?? "").Trim();
            string sizeField = (req.Field("velikost") ?? "").Trim(), pageField = (req.Field("page") ?? "").Trim(), type = (req.Field("typ_sb") ?? "").Trim().TrimStart('.');
            long minSize = 0; int page = 1;
            if (sizeField.Length > 0 && !long.TryParse(sizeField, NumberStyles.None, CultureInfo.InvariantCulture, out minSize)) throw new CallError("Invalid field velikost");
            if (pageField.Length > 0 && !int.TryParse(pageField, NumberStyles.None, CultureInfo.InvariantCulture, out page)) throw new CallError("Invalid field page");
            page = Math.Max(1, page);
            bool anyType = type.Length == 0 || type == "---";
            lock (sync)
            {
                var hits = Scan().Select(n => (name: n, key: files[n], info: new FileInfo(Path.Combine(DataFolder, n))))
                    .Where(h => text.Length == 0 || h.name.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0 || h.key.Description.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
                    .Where(h => h.info.Length >= minSize * 1024 * 1024)
                    .Where(h => anyType || string.Equals(Path.GetExtension(h.name).TrimStart('.'), type, StringComparison.OrdinalIgnoreCase));
                hits = req.Field("dle_data") != null
                    ? hits.OrderByDescending(h => h.info.LastWriteTimeUtc).ThenBy(h => h.name, StringComparer.Ordinal)
                    : hits.OrderBy(h => h.name, StringComparer.OrdinalIgnoreCase).ThenBy(h => h.name, StringComparer.Ordinal);
                var all = hits.ToList();
                var sb = new StringBuilder("<new_up>").Append(X("souboru_celkem", all.Count));
                foreach (var h in all.Skip((int)Math.Min(int.MaxValue, (long)(page - 1) * PageSize)).Take(PageSize))
                    sb.Append("<soubor>").Append(X("nazev", h.name)).Append(X("popis", h.key.Description))
                      .Append(X("hypertext", BasicLink(h.name, h.key))).Append(X("velikost", h.info.Length)).Append("</soubor>");
                return sb.Append("</new_up>").ToString();
            }
        }
    }
}
