/*
 * Shared fixtures for the uploader tests: the build folder, fresh temporary folders, order folders
 * filled with seeded random bytes, a per-test copy of the shipped configuration, probing for a
 * free loopback port, polling waits, and an FTP server run as a child Python process. The static
 * constructor runs once, on first use of TestEnv, and loads the English texts that the tests
 * compare against. The assembly attribute turns off parallel runs, because tests change
 * process-wide state such as the current directory, PATH and the open forms.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using TelbeLia.Files;
using TelbeLia.Utilities;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AlbumFTPUploader.Tests
{
    // Folders, orders, configurations and the FTP server that the tests use.
    public static class TestEnv
    {
        /// <summary>
        /// Base folder of the test run, where FTPConfig.ini and the Lang folder are expected.
        /// </summary>
        public static readonly string BinDir = AppDomain.CurrentDomain.BaseDirectory;

        static TestEnv()
        {
            // Set before UseEnglish, so the setting already holds while the texts load.
            CultureSupport.HideMessageBox = true;
            UseEnglish();
        }

        public static void UseEnglish()
        {
            // The dialog texts file is found through GetLangFilePath after Init has been given the
            // Lang folder and the language.
            MPRAppTexts.Init(Path.Combine(BinDir, "Lang"), "English");
            ApplicationTexts.Global.ReadDialogTexts(ApplicationTexts.GetLangFilePath("AlbumFTPUploaderDialogs.txt"));
        }

        public static string TempDir()
        {
            // A GUID in N format makes every folder new and distinct, so repeated runs never meet
            // old files; the folders are not deleted afterwards.
            string dir = Path.Combine(Path.GetTempPath(), "uploader-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        // The shipped FTPConfig.ini, pointed at the test's server and folders.
        public static FTPUploaderLocalConfig Config(string dir, int port, int transferTimeout = 30)
        {
            string ini = Path.Combine(dir, "FTPConfig.ini");
            // The port and the transfer timeout are changed by plain text replacement, so the
            // shipped file must contain Port=2121 and TransferTimeout=30 exactly, or the copy
            // keeps the shipped values.
            File.WriteAllText(ini, File.ReadAllText(Path.Combine(BinDir, "FTPConfig.ini")).Replace("Port=2121", "Port=" + port)
                .Replace("TransferTimeout=30", "TransferTimeout=" + transferTimeout));
            FTPUploaderLocalConfig config = new FTPUploaderLocalConfig(ini);
            Assert.True(config.ReadLocalConfig());
            Assert.True(config.ValidateConfig(), config.GetLastError());
            return config;
        }

        // An order folder: Folders.zip, two pictures and a preview.
        public static string MakeOrder(string dir, string orderId)
        {
            string order = Path.Combine(Path.Combine(dir, "Orders"), orderId);
            Directory.CreateDirectory(Path.Combine(order, "Pictures"));
            Directory.CreateDirectory(Path.Combine(order, "PreviewPictures"));
            // Seeding with the order id gives equal bytes for equal ids within one run; on .NET
            // Core string hash codes differ between processes, so the content is not fixed across
            // runs.
            Random random = new Random(orderId.GetHashCode());
            WriteRandom(random, Path.Combine(order, "Folders.zip"), 500);
            WriteRandom(random, Path.Combine(order, "Pictures", "a.jpg"), 300000);
            WriteRandom(random, Path.Combine(order, "Pictures", "b.jpg"), 70000);
            WriteRandom(random, Path.Combine(order, "PreviewPictures", "a.jpg"), 4000);
            return order;
        }

        // A loopback port that nothing listens on now.
        public static int FreePort()
        {
            // Port 0 lets the system pick a free port, which is read back and released so the
            // caller can bind it.
            TcpListener probe = new TcpListener(System.Net.IPAddress.Loopback, 0);
            probe.Start();
            int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public static void WaitFor(Func<bool> condition, int seconds, string what)
        {
            // Polls every 100 ms. Once the deadline passes, the assertion fails with the
            // description, so a hang becomes a failed test. The condition is always checked at
            // least once, even for zero seconds.
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out waiting for " + what);
                Thread.Sleep(100);
            }
        }

        private static void WriteRandom(Random random, string path, int size)
        {
            byte[] data = new byte[size];
            random.NextBytes(data);
            File.WriteAllBytes(path, data);
        }
    }

    // Debian's pyftpdlib on a free loopback port, user lab / lab, writing to Root.
    public sealed class FtpServer : IDisposable
    {
        /// <summary>
        /// Each server gets a new empty root, and -w lets the client write into it.
        /// </summary>
        public readonly string Root = TestEnv.TempDir();
        public readonly int Port;
        private readonly Process m_process;

        public FtpServer()
        {
            Port = TestEnv.FreePort();
            ProcessStartInfo start = new ProcessStartInfo("/usr/bin/python3", "-m pyftpdlib -i 127.0.0.1 -p " + Port + " -u lab -P lab -w -d " + Root);
            start.UseShellExecute = false;
            // Standard error is redirected and read in the background, so the server's log output
            // cannot fill the pipe and stall the server.
            start.RedirectStandardError = true;
            m_process = Process.Start(start);
            m_process.BeginErrorReadLine();
            // The constructor returns only after a TCP connect succeeds, waiting up to 20 seconds.
            TestEnv.WaitFor(Accepts, 20, "the FTP server");
        }

        public string Remote(string path)
        {
            // Maps a path on the server to its local file under Root, so tests check uploads
            // directly on disk.
            return Path.Combine(Root, path);
        }

        public void Dispose()
        {
            // Waiting for exit after Kill frees the port before the next test starts its own
            // server.
            m_process.Kill();
            m_process.WaitForExit();
        }

        private bool Accepts()
        {
            try
            {
                // A connection that opens and closes at once is enough; a refused connect throws
                // SocketException and counts as not ready yet.
                using (new TcpClient("127.0.0.1", Port))
                    return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }
    }
}
