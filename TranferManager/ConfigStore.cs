using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using TranferManager.UI;
using TransferLibrary.Interfaces;

namespace TranferManager
{
    /// <summary>
    /// The program's settings, kept in the registry through RegStore: every property reads or
    /// writes its value at once, and a value never written gives the default of a first start.
    /// The four limits are copied to the transfer manager with CopyTo.
    /// </summary>
    public class ConfigStore : ConfigBase
    {
        private static readonly ConfigStore instance = new ConfigStore();

        private ConfigStore()
        {
        }

        public static ConfigStore Get()
        {
            return instance;
        }

        /// <summary>
        /// Culture name ("cs", "en"), or null to follow the system.
        /// </summary>
        public string Language
        {
            get { return RegStore.GetString("Language"); }
            set { RegStore.SetString("Language", value); }
        }

        /// <summary>
        /// Null means the Desktop.
        /// </summary>
        public string DefaultDownloadFolder
        {
            get { return RegStore.GetString("DefaultDownloadFolder"); }
            set { RegStore.SetString("DefaultDownloadFolder", value); }
        }

        public string PartnerId
        {
            get { return RegStore.GetString("PartnerId"); }
            set { RegStore.SetString("PartnerId", value); }
        }

        public bool TermsAgreed
        {
            get { return RegStore.GetBool("TermsAgreed") ?? false; }
            set { RegStore.SetBool("TermsAgreed", value); }
        }

        /// <summary>
        /// File the links of finished uploads are appended to; null for none.
        /// </summary>
        public string UploadSaveToFile
        {
            get { return RegStore.GetString("UploadSaveToFile"); }
            set { RegStore.SetString("UploadSaveToFile", value); }
        }

        /// <summary>
        /// Address the links of finished uploads are sent to; null for none.
        /// </summary>
        public string UploadSaveToEmail
        {
            get { return RegStore.GetString("UploadSaveToEmail"); }
            set { RegStore.SetString("UploadSaveToEmail", value); }
        }

        public string Login
        {
            get { return RegStore.GetString("Login"); }
            set { RegStore.SetString("Login", value); }
        }

        public string Password
        {
            get { return RegStore.GetSecret("Password"); }
            set { RegStore.SetSecret("Password", value); }
        }

        /// <summary>
        /// Seconds to wait before retrying after an error; 0 does not retry.
        /// </summary>
        public int RetrySeconds
        {
            get { return RegStore.GetInt("RetrySeconds") ?? 30; }
            set { RegStore.SetInt("RetrySeconds", value); }
        }

        /// <summary>
        /// Seconds to wait for the server to answer; 0 waits without limit.
        /// </summary>
        public int ConnTimeout
        {
            get { return RegStore.GetInt("ConnTimeout") ?? 60; }
            set { RegStore.SetInt("ConnTimeout", value); }
        }

        public override int MaxRunningTransfers
        {
            get { return RegStore.GetInt("MaxRunningTransfers") ?? 3; }
            set { RegStore.SetInt("MaxRunningTransfers", value); }
        }

        public override int MaxThreadsPerFile
        {
            get { return RegStore.GetInt("MaxThreadsPerFile") ?? 4; }
            set { RegStore.SetInt("MaxThreadsPerFile", value); }
        }

        /// <summary>
        /// Bytes per second for all downloads together; 0 is unlimited.
        /// </summary>
        public override int MaxDownloadBytesPerSecond
        {
            get { return RegStore.GetInt("MaxDownloadBytesPerSecond") ?? 0; }
            set { RegStore.SetInt("MaxDownloadBytesPerSecond", value); }
        }

        /// <summary>
        /// Bytes per second for all uploads together; 0 is unlimited.
        /// </summary>
        public override int MaxUploadBytesPerSecond
        {
            get { return RegStore.GetInt("MaxUploadBytesPerSecond") ?? 0; }
            set { RegStore.SetInt("MaxUploadBytesPerSecond", value); }
        }

        public bool NotifyTransferCompletedByBalloon
        {
            get { return RegStore.GetBool("NotifyTransferCompletedByBaloon") ?? true; }
            set { RegStore.SetBool("NotifyTransferCompletedByBaloon", value); }
        }

        public bool NotifyTransferCompletedByBeep
        {
            get { return RegStore.GetBool("NotifyTransferCompletedByBeep") ?? false; }
            set { RegStore.SetBool("NotifyTransferCompletedByBeep", value); }
        }

        /// <summary>
        /// Stored as "State;X;Y;Width;Height"; null when never saved or unreadable.
        /// </summary>
        public WindowPosition MainWindowPosition
        {
            get
            {
                var parts = (RegStore.GetString("MainWindowPosition") ?? "").Split(';');
                FormWindowState state;
                int[] r;
                if (parts.Length != 5 || !Enum.TryParse(parts[0], out state) || !TryParseInts(parts.Skip(1), out r))
                    return null;
                return new WindowPosition { State = state, Position = new Rectangle(r[0], r[1], r[2], r[3]) };
            }
            set
            {
                RegStore.SetString("MainWindowPosition", value == null ? null : string.Join(";",
                    value.State.ToString(), Int(value.Position.X), Int(value.Position.Y), Int(value.Position.Width), Int(value.Position.Height)));
            }
        }

        /// <summary>
        /// Stored as "Name:Width;Name:Width..." in display order; null when never saved or
        /// unreadable.
        /// </summary>
        public ColumnPosition[] MainGridColumnsPosition
        {
            get
            {
                var text = RegStore.GetString("MainGridColumnsPosition");
                if (string.IsNullOrEmpty(text))
                    return null;
                var columns = text.Split(';').Select(c => c.Split(':')).ToArray();
                int[] widths;
                if (columns.Any(c => c.Length != 2) || !TryParseInts(columns.Select(c => c[1]), out widths))
                    return null;
                return columns.Select((c, i) => new ColumnPosition { Name = c[0], Width = widths[i] }).ToArray();
            }
            set
            {
                RegStore.SetString("MainGridColumnsPosition", value == null ? null : string.Join(";", value.Select(c => c.Name + ":" + Int(c.Width))));
            }
        }

        /// <summary>
        /// Every property is stored when set, so there is nothing left to do.
        /// </summary>
        public override void NotifyChanged()
        {
        }

        private static string Int(int value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        private static bool TryParseInts(System.Collections.Generic.IEnumerable<string> texts, out int[] values)
        {
            var list = texts.ToArray();
            values = new int[list.Length];
            for (int i = 0; i < list.Length; i++)
            {
                if (!int.TryParse(list[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out values[i]))
                    return false;
            }
            return true;
        }
    }
}
