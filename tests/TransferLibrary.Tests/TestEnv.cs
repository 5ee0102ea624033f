using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using TransferLibrary;
using TransferLibrary.Interfaces;
using Xunit;

// The library keeps its settings in statics (FileTransferManager, SupportWebServices), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TransferLibrary.Tests
{
    /// <summary>
    /// Joins the library as Program.Main does, and gives each test a folder of its own.
    /// </summary>
    static class TestEnv
    {
        public static void Init()
        {
            HttpConnection.Factory = type => type == HttpTransferType.HttpWebRequest ? (HttpConnection)new HttpWebRequestConnection() : new HttpSocketConnection();
            Localizer.Instance = Localizer.English;
            FileTransferManager.MinimumReasonablePartSize = 225280;
            FileTransferManager.ConnectionTimeout = 30;
            FileTransferManager.RetryAfterSeconds = 1;
            FileTransferManager.UploadSaveFile = null;
            FileTransferManager.UploadSendEmail = null;
            FileTransferManager.ClearDefaultCookies();
        }

        public static IManager NewManager(int maxDownloadSpeed = 0)
        {
            var manager = Services.GetManager();
            manager.Config.MaxRunningTransfers = 3;
            manager.Config.MaxThreadsPerFile = 3;
            manager.Config.MaxDownloadBytesPerSecond = maxDownloadSpeed;
            manager.Config.MaxUploadBytesPerSecond = 0;
            manager.Config.NotifyChanged();
            return manager;
        }

        public static string NewFolder()
        {
            var path = Path.Combine(Path.GetTempPath(), "trtest-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        public static byte[] RandomBytes(int length, int seed = 1)
        {
            var data = new byte[length];
            new Random(seed).NextBytes(data);
            return data;
        }

        /// <summary>
        /// Waits for the condition, reading the transfer's progress on the way as the grid does
        /// (the retry countdown moves on when it is read).
        /// </summary>
        public static void WaitFor(Func<bool> condition, ITransfer transfer = null, int seconds = 60)
        {
            var sw = Stopwatch.StartNew();
            while (!condition())
            {
                if (transfer != null) transfer.GetProgress();
                Assert.True(sw.Elapsed.TotalSeconds < seconds, "Timed out" + (transfer == null ? "" : ": " + transfer.GetProgress().State));
                Thread.Sleep(50);
            }
        }
    }
}
