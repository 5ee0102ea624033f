/*
 * Writes diagnostic lines to log.txt beside the assembly, but only after Init(true) and only for
 * the log types listed as interesting. Each line is a semicolon-separated record with time, type,
 * message, local file name, part start and thread id. A shared lock keeps concurrent writes from
 * interleaving.
 */
namespace TransferLibrary.Managers
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Threading;

    class LogEntry
    {
        public DateTime Generated { get; set; }
        public string Message { get; set; }
        public LogType LogType { get; set; }
        public string FileUrl { get; set; }
        public long? PartStartAt { get; set; }
        public int ThreadId { get; set; }

        public override string ToString()
        {
            // "s" gives a sortable timestamp such as 2010-01-02T03:04:05. A null PartStartAt
            // becomes an empty field.
            return string.Join(";", Generated.ToString("s"), LogType, ToCsvString(Message), ToCsvString(FileUrl), PartStartAt, ThreadId);
        }

        private static string ToCsvString(string s)
        {
            if (s == null) return string.Empty;

            // Line breaks become '|' so that each entry stays on one line of the file.
            s = s.Replace("\r\n", "|").Replace('\r', '|').Replace('\n', '|');

            // A field that contains a quote or a semicolon is quoted, with inner quotes doubled.
            // For example, a;"b" becomes "a;""b""".
            if (s.Contains('"') || s.Contains(';')) return string.Format("\"{0}\"", s.Replace("\"", "\"\""));
            else return s;
        }
    }

    public static class Log
    {
        #region static stuff
        /// <summary>
        /// Only types that pass the In check against this list are formatted or written.
        /// </summary>
        static readonly LogType[] interesting = new[] { 
            LogType.NetworkStream, 
            LogType.DataFlow, 
            LogType.PartFiles,
            LogType.ProcessManagement,
            LogType.WebServices
        };

        public static StreamWriter writer;
        static object sync = new object();

        public static bool Debug { get; private set; }

        public static void Init(bool debug)
        {
            Debug = debug;
            if (debug)
            {
                // StreamWriter replaces any existing log.txt. AutoFlush writes each entry to disk
                // at once.
                writer = new StreamWriter(Path.Combine(Path.GetDirectoryName(typeof(Log).Assembly.Location), "log.txt")) { AutoFlush = true };
            }
        }

        public static void WriteLine(LogType type, string message, params object[] param)
        {
            WriteLine(type, null, null, message, param);
        }

        internal static void WriteLine(LogType type, Transfer transfer, string message, params object[] param)
        {
            WriteLine(type, transfer, null, message, param);
        }
        internal static void WriteLine(LogType type, FileTransferPart part, string message, params object[] param)
        {
            WriteLine(type, part?.Transfer, part, message, param);
        }

        private static void WriteLine(LogType type, Transfer transfer, FileTransferPart part, string message, params object[] param)
        {
            if (type.In(interesting))
            {
                // Formatting happens before the writer check, so a message with braces that does
                // not match param throws even when logging is off.
                message = string.Format(message, param);
                if (writer != null)
                {
                    // Only the file name of the transfer's local path is stored. For a part, the
                    // transfer is taken from the part itself.
                    var entry = new LogEntry
                    {
                        LogType = type,
                        Generated = DateTime.Now,
                        Message = message,
                        FileUrl = transfer?.LocalPath == null ? null : Path.GetFileName(transfer.LocalPath),
                        PartStartAt = part == null ? (long?)null : part.StartAt,
                        ThreadId = Thread.CurrentThread.ManagedThreadId,
                    };
                    lock (sync) writer.WriteLine(entry.ToString());
                }
            }
        }
        #endregion
    }
}
