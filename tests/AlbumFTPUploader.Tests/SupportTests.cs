/*
 * Checks the uploader's supporting pieces without an FTP server: the shipped FTPConfig.ini and two
 * broken copies of it, a round trip through the INI parser, copying a queued order into a folder
 * for the lab, and the static percentage and transfer-statistics helpers. Each test writes its
 * files under its own folder from TestEnv.TempDir, so no two tests share files.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using Album_FTP_Uploader;
using TelbeLia.Files;
using TelbeLia.Utilities;
using Xunit;

namespace AlbumFTPUploader.Tests
{
    public class SupportTests
    {
        [Fact]
        public void ShippedConfigIsValidAndAMissingOrWrongValueIsNamed()
        {
            // The config is read from the build output folder, so FTPConfig.ini must be copied
            // beside the test assembly; the expected values below are the ones that file carries.
            FTPUploaderLocalConfig shipped = new FTPUploaderLocalConfig(Path.Combine(TestEnv.BinDir, "FTPConfig.ini"));
            Assert.True(shipped.ReadLocalConfig());
            // The second argument is the failure message, so a rejected shipped file reports the
            // validator's own reason.
            Assert.True(shipped.ValidateConfig(), shipped.GetLastError());
            FTPSettings settings = shipped.GetFTPSettings();
            Assert.Equal("127.0.0.1", settings.Host);
            Assert.Equal(2121, settings.Port);
            Assert.Equal("/", settings.FTPWorkDir);
            Assert.Equal(2, settings.NumOfThreads);
            Assert.Equal("English", shipped.Language);
            Assert.Equal(Path.Combine(TestEnv.BinDir, "OrderQue"), shipped.OrderQuePath);

            string dir = TestEnv.TempDir();
            string text = File.ReadAllText(Path.Combine(TestEnv.BinDir, "FTPConfig.ini"));
            // Each copy carries one fault: removing the text User=lab leaves no User value, and
            // NumOfThreads=two is not a number. Both rely on those exact strings being in the
            // shipped file.
            string[] broken = { text.Replace("User=lab", string.Empty), text.Replace("NumOfThreads=2", "NumOfThreads=two") };
            string[] named = { "User", "NumOfThreads" };
            for (int i = 0; i < broken.Length; i++)
            {
                File.WriteAllText(Path.Combine(dir, "FTPConfig.ini"), broken[i]);
                FTPUploaderLocalConfig config = new FTPUploaderLocalConfig(Path.Combine(dir, "FTPConfig.ini"));
                // Reading accepts the broken content and only ValidateConfig rejects it; its last
                // error must name the key at the same index in named.
                Assert.True(config.ReadLocalConfig());
                Assert.False(config.ValidateConfig());
                Assert.Contains(named[i], config.GetLastError());
            }
            // A file that does not exist fails at the read step, before any validation.
            Assert.False(new FTPUploaderLocalConfig(Path.Combine(dir, "missing.ini")).ReadLocalConfig());
        }

        [Fact]
        public void IniFileKeepsPathKeysSectionlessKeysAndOrder()
        {
            string path = Path.Combine(TestEnv.TempDir(), "order.ini");
            CfgFileParser parser = new CfgFileParser();
            // Open refuses a file that does not exist, while OpenOrCreate creates it.
            Assert.False(parser.OpenFile(path, FileMode.Open));
            Assert.True(parser.OpenFile(path, FileMode.OpenOrCreate));
            // An empty section name stores the key outside any section.
            parser.SetData(string.Empty, "FTP_PAY", "1");
            // Keys are full paths with backslashes, a drive colon, slashes and spaces. Setting the
            // first key again with 0 must replace its value in place rather than add a second
            // entry or move it to the end.
            parser.SetData("T1", "C:\\My Orders\\T1\\Pictures\\a b.jpg", "1");
            parser.SetData("T1", "/home/u/T1/Pictures/b.jpg", "1");
            parser.SetData("T1", "C:\\My Orders\\T1\\Pictures\\a b.jpg", "0");
            parser.SetData("TEXTS", "50010", "Error: ");
            parser.SaveData();
            parser.CloseFile();

            CfgFileParser reread = new CfgFileParser();
            Assert.True(reread.OpenFile(path, FileMode.Open));
            Assert.Equal("1", reread.GetData(string.Empty, "FTP_PAY"));
            Assert.Equal("Error: ", reread.GetData("TEXTS", "50010"));
            // A missing key in a present section gives an empty string, while GetData with only a
            // section name gives null for a missing section and the entry list for a present one.
            Assert.Equal(string.Empty, reread.GetData("T1", "missing"));
            Assert.Null(reread.GetData("T2"));
            var entries = reread.GetData("T1");
            // Entries come back in insertion order, so the overwritten path keeps first place but
            // carries its new value 0.
            Assert.Equal(new[] { "C:\\My Orders\\T1\\Pictures\\a b.jpg", "/home/u/T1/Pictures/b.jpg" }, entries.ConvertAll(entry => entry.Name));
            Assert.Equal(new[] { "0", "1" }, entries.ConvertAll(entry => entry.Data));

            // Reopening with Create empties the file, so the section read earlier is gone.
            Assert.True(reread.OpenFile(path, FileMode.Create));
            Assert.Null(reread.GetData("T1"));
        }

        [Fact]
        public void CopyForTheLabGetsFinishedMarkerAndLosesChecksumLists()
        {
            string dir = TestEnv.TempDir();
            string order = TestEnv.MakeOrder(dir, "T7");
            // A checksum list named like the ones an upload writes, so the test can show that the
            // copy drops it.
            File.WriteAllText(Path.Combine(order, "CRC_0A1B2C3D.txt"), "[CRC_CHECKSUM]");
            FTPOrderManager manager = new FTPOrderManager();
            manager.AddOrderToQueue("T7", order);
            string target = Path.Combine(dir, "ToLab");
            Directory.CreateDirectory(target);
            string shown = string.Empty;

            // Index 0 is T7, the only queued order; shown receives the folder created for it under
            // target.
            manager.CopyOrdersToFolder(new int[] { 0 }, target, ref shown);

            string copy = Path.Combine(target, "T7");
            Assert.Equal(copy, shown);
            Assert.True(File.Exists(Path.Combine(copy, "Finished.txt")));
            Assert.Empty(Directory.GetFiles(copy, "CRC_*.txt"));
            Assert.Equal(File.ReadAllBytes(Path.Combine(order, "Pictures", "a.jpg")), File.ReadAllBytes(Path.Combine(copy, "Pictures", "a.jpg")));
            Assert.True(File.Exists(Path.Combine(copy, "PreviewPictures", "a.jpg")));
        }

        [Fact]
        public void PercentageTextReadsBackAndStatisticsStayInRange()
        {
            // Invariant culture fixes the decimal point, so 45 of 100 formats as 45.0 % and parses
            // back to 45.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            Assert.Equal("45.0 %", FTPAgent.RawToPercentageStr(45, 100));
            Assert.Equal(45f, FTPAgent.StrToRawPercentage(FTPAgent.RawToPercentageStr(45, 100)));
            // A zero total gives 0 rather than dividing, and a done count above the total is held
            // at 100.
            Assert.Equal(0f, FTPAgent.RawToPercentage(10, 0));
            Assert.Equal(100f, FTPAgent.RawToPercentage(150, 100));

            // Any start time works; only the difference between the two times counts.
            DateTime start = new DateTime(2026, 1, 1, 12, 0, 0);
            Assert.Equal("00:02:15", TransferStatistics.ToTimeLeftStr(TimeSpan.FromSeconds(135)));
            // 250 of 1000 done in 10 s is 25 per second, so the remaining 750 need 30 s.
            Assert.Equal(TimeSpan.FromSeconds(30), TransferStatistics.TimeLeft(start, start.AddSeconds(10), 250, 1000));
            // One unit per hour against a total of ulong.MaxValue leaves far more than 99 hours,
            // and the text is held at 99:59:59.
            Assert.Equal("99:59:59", TransferStatistics.ToTimeLeftStr(TransferStatistics.TimeLeft(start, start.AddHours(1), 1, ulong.MaxValue)));
            // 100 and 200 over 2 s give 50 per second; swapping the two counts must give 0.
            Assert.Equal(50UL, TransferStatistics.TransferRatePerSec(start, start.AddSeconds(2), 100, 200));
            Assert.Equal(0UL, TransferStatistics.TransferRatePerSec(start, start.AddSeconds(2), 200, 100));
        }
    }
}
