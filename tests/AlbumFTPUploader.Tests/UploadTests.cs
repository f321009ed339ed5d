/*
 * Runs FTPUploadManager and FTPOrderManager against a real loopback FTP server from TestEnv, then
 * checks what arrived by reading the server's root folder on disk. Progress is seen through the
 * NewMessage event, through ManualResetEvents or a locked list, and every wait has a timeout so a
 * stalled upload fails the test instead of hanging it. The tests cover resuming from an order's
 * saved state, uploading selected files, queued drops with the pay dialog and the start-at-login
 * entry, stopping while the server does not answer, and reloading the saved order queue.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Album_FTP_Uploader;
using Microsoft.Win32;
using TelbeLia.Files;
using TelbeLia.Utilities;
using Xunit;
using EventType = TelbeLia.Utilities.FTPManagerMessageArgs.EventType;

namespace AlbumFTPUploader.Tests
{
    public class UploadTests
    {
        /// <summary>
        /// Paths relative to the order folder as MakeOrder creates them; the forward slashes let
        /// the same text name the files under the server's order folder.
        /// </summary>
        private static readonly string[] OrderFiles = { "Folders.zip", "Pictures/a.jpg", "Pictures/b.jpg", "PreviewPictures/a.jpg" };

        [Fact]
        public void UploadSendsFilesChecksumListAndFinishedThenResumeSendsNothingAgain()
        {
            using (FtpServer ftp = new FtpServer())
            {
                string dir = TestEnv.TempDir();
                FTPUploaderLocalConfig config = TestEnv.Config(dir, ftp.Port);
                string order = TestEnv.MakeOrder(dir, "T1");
                FTPUploadManager manager = new FTPUploadManager();
                ManualResetEvent finished = new ManualResetEvent(false);
                // Subscribed before StartUploading so the finish event cannot be missed.
                manager.NewMessage += delegate (FTPManagerMessageArgs status)
                {
                    if (status.eventType == EventType.UploadOrderFinished)
                        finished.Set();
                };
                // A checksum list left by an earlier upload is removed from the server.
                Directory.CreateDirectory(ftp.Remote("T1"));
                File.WriteAllText(ftp.Remote("T1/CRC_0.txt"), string.Empty);
                Assert.True(manager.SetLocalConfig(config));
                Assert.True(manager.SetOrder(order));
                manager.StartUploading(false);
                Assert.True(finished.WaitOne(60000), "the upload did not finish");

                foreach (string file in OrderFiles)
                    Assert.Equal(File.ReadAllBytes(Path.Combine(order, file)), File.ReadAllBytes(ftp.Remote("T1/" + file)));
                Assert.True(File.Exists(ftp.Remote("T1/Finished.txt")));
                // Single fails on zero or on two matches, so it also shows the seeded CRC_0.txt is
                // gone. The list's own name carries the CRC of its content, computed with the same
                // CRCTool.
                string crcList = Assert.Single(Directory.GetFiles(ftp.Remote("T1"), "CRC_*.txt"));
                Assert.Equal("CRC_" + CRCTool.GetDefaultCRCStrEx(crcList) + ".txt", Path.GetFileName(crcList));
                CfgFileParser crcs = new CfgFileParser();
                Assert.True(crcs.OpenFile(crcList, FileMode.Open));
                foreach (string file in OrderFiles)
                    Assert.Equal(CRCTool.GetDefaultCRCStrEx(Path.Combine(order, file)), uint.Parse(crcs.GetData("CRC_CHECKSUM", file.Replace('/', '\\'))).ToString("X8"));
                // This test writes no AlbumMaker.ini, and no EndFTPPayDlg may be left open.
                Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), form => form is EndFTPPayDlg);

                // After a restart the order's INI file marks every file done.
                FTPUploadManager restarted = new FTPUploadManager();
                restarted.SetLocalConfig(config);
                Assert.True(restarted.SetOrder(order));
                // A new manager gets the per-file state from what the first one saved to disk, so
                // every file reports Completed without any transfer.
                Assert.All(restarted.GetFileStatusList(), status => Assert.Equal(FTPUploadManager.FileStatus.Completed, status));
                Assert.True(restarted.HasFinishedUploadingOrder());
            }
        }

        [Fact]
        public void UploadSelectedFilesSendsOnlyThoseAndLeavesTheOrderUnfinished()
        {
            using (FtpServer ftp = new FtpServer())
            {
                string dir = TestEnv.TempDir();
                FTPOrderManager manager = new FTPOrderManager();
                ManualResetEvent partial = new ManualResetEvent(false);
                manager.NewMessage += delegate (FTPManagerMessageArgs status)
                {
                    // An upload of selected files ends with UploadOrderPartialyFinished rather
                    // than UploadOrderFinished, so that is the event awaited.
                    if (status.eventType == EventType.UploadOrderPartialyFinished)
                        partial.Set();
                };
                Assert.True(manager.SetConfig(TestEnv.Config(dir, ftp.Port)));
                manager.SetOrder(TestEnv.MakeOrder(dir, "T5"));
                // The list holds relative paths with the platform separator, so the index is found
                // with Path.Combine.
                int picture = Array.IndexOf(manager.GetFileAndPathList(), Path.Combine("Pictures", "b.jpg"));
                manager.UploadSpecificFiles(new int[] { picture });
                Assert.True(partial.WaitOne(60000), "the upload did not end");

                Assert.True(File.Exists(ftp.Remote("T5/Pictures/b.jpg")));
                Assert.False(File.Exists(ftp.Remote("T5/Pictures/a.jpg")));
                Assert.False(File.Exists(ftp.Remote("T5/Finished.txt")));
                // Sending one file leaves the order Not_Started and writes no Finished.txt, so a
                // full upload is still due.
                Assert.Equal(new[] { FTPOrderManager.OrderStatus.Not_Started }, manager.GetOrderStatusList());
                Assert.False(manager.IsCurrentlyUploading);
                // Called inside the using block, so the manager's threads stop before the server
                // is killed.
                manager.StopWorking();
            }
        }

        [Fact]
        public void DroppedOrdersUploadOneAfterAnotherWithPayStepAndStartAtLogin()
        {
            // Saved so the finally block can restore it, because the test changes the process's
            // current directory.
            string oldDirectory = Directory.GetCurrentDirectory();
            using (FtpServer ftp = new FtpServer())
            {
                string dir = TestEnv.TempDir();
                FTPUploaderLocalConfig config = TestEnv.Config(dir, ftp.Port);
                // Turns on paying after upload, with a URL prefix to which the order id is
                // appended; the pay dialog's label shows the result.
                File.WriteAllText(Path.Combine(dir, "AlbumMaker.ini"), "FTP_PAY=1\nPAY_AFTER_UPLOAD=1\nFTP_PAY_URL=http://lab.test/pay?order=\n");
                // "Pay Now" hands the page to the desktop's opener: a stand-in that notes its arguments.
                string opened = Path.Combine(dir, "opened.txt");
                // The script prints its argument count and then each argument on its own line, so
                // every open adds two lines to opened.txt.
                File.WriteAllText(Path.Combine(dir, "xdg-open"), "#!/bin/sh\nprintf '%s\\n' $# \"$@\" >> " + opened + "\n");
                Process.Start("chmod", "+x " + Path.Combine(dir, "xdg-open")).WaitForExit();
                string oldPath = Environment.GetEnvironmentVariable("PATH");
                // With dir first on PATH, this script is the one found by name.
                Environment.SetEnvironmentVariable("PATH", dir + ":" + oldPath);
                // The test expects AlbumMaker.ini to be found in the current directory.
                Directory.SetCurrentDirectory(dir);
                FTPOrderManager manager = new FTPOrderManager();
                List<string> events = new List<string>();
                manager.NewMessage += delegate (FTPManagerMessageArgs status)
                {
                    // NULL events are skipped. The list is locked because the handler runs on
                    // upload threads while the test reads the list.
                    if (status.eventType != EventType.NULL)
                        lock (events) events.Add(status.eventType + " " + status.Message);
                };
                try
                {
                    Assert.True(manager.SetConfig(config));
                    // The input folder is created only after StartWorking, and drops written into
                    // it afterwards are still picked up.
                    manager.StartWorking();
                    Directory.CreateDirectory(config.InputQuePath);
                    string[] ids = { "T2", "T3" };
                    // A drop file's name without its extension is the order id; T3's has none.
                    foreach (string id in ids)
                        File.WriteAllText(Path.Combine(config.InputQuePath, id == "T3" ? id : id + ".txt"), TestEnv.MakeOrder(dir, id));
                    // The input thread may queue either drop first; each order is sent whole before the next.
                    List<string> paid = new List<string>();
                    for (int n = 0; n < ids.Length; n++)
                    {
                        EndFTPPayDlg pay = null;
                        // Takes an open pay dialog whose URL has not been paid yet, since an
                        // already paid dialog may still be among the open forms.
                        TestEnv.WaitFor(() => (pay = Application.OpenForms.OfType<EndFTPPayDlg>().FirstOrDefault(form => !paid.Contains(form.Controls["PayUrlLabel"].Text))) != null, 60, "a pay dialog");
                        string id = pay.Controls["PayUrlLabel"].Text.Replace("http://lab.test/pay?order=", string.Empty);
                        Assert.Contains(id, ids);
                        paid.Add(pay.Controls["PayUrlLabel"].Text);
                        // While the queue is busy, the Run key under HKLM holds the uploader
                        // assembly's path.
                        Assert.Equal(Assembly.GetAssembly(typeof(FTPOrderManager)).Location, StartupEntry());
                        // Invoke runs the click on the dialog's own thread, as Windows Forms
                        // requires.
                        pay.Invoke(new MethodInvoker(((Button)pay.Controls["PayButton"]).PerformClick));
                        TestEnv.WaitFor(() => events.Contains("UploadOrderFinished " + id), 30, id + " to finish");
                    }
                    string[] order = paid.Select(url => url.Replace("http://lab.test/pay?order=", string.Empty)).ToArray();
                    TestEnv.WaitFor(() => File.Exists(opened) && File.ReadAllLines(opened).Length == 4, 10, "the opener");
                    // Two opens of two lines each: the count 1 and then the pay URL, in the order
                    // the dialogs were paid.
                    Assert.Equal(new[] { "1", paid[0], "1", paid[1] }, File.ReadAllLines(opened));
                    lock (events)
                        Assert.Equal(new[] { "StartUpload " + order[0], "UploadOrderFinished " + order[0], "StartUpload " + order[1], "UploadOrderFinished " + order[1] }, events);
                    // Once both orders are done the Run value must disappear, so StartupEntry
                    // returns null.
                    TestEnv.WaitFor(() => StartupEntry() == null, 10, "the start-at-login entry to go");

                    CfgFileParser queue = new CfgFileParser();
                    Assert.True(queue.OpenFile(Path.Combine(config.OrderQuePath, "OrderQue.ini"), FileMode.Open));
                    // The saved queue keeps both orders under ORDERS_STATUS, each Finished, and
                    // both drop files have been taken out of the input folder.
                    Assert.Equal(new[] { "Finished", "Finished" }, queue.GetData("ORDERS_STATUS").Select(entry => entry.Data));
                    Assert.Empty(Directory.GetFiles(config.InputQuePath));
                    // The drop file without an extension still led to a complete upload.
                    Assert.True(File.Exists(ftp.Remote("T3/Finished.txt")));
                }
                finally
                {
                    // A pay dialog left open would keep the upload thread, and StopWorking, waiting.
                    foreach (EndFTPPayDlg pay in Application.OpenForms.OfType<EndFTPPayDlg>().ToArray())
                        pay.Invoke(new MethodInvoker(pay.Close));
                    manager.StopWorking();
                    // PATH and the current directory are restored even when an assertion fails,
                    // because later tests run in the same process.
                    Directory.SetCurrentDirectory(oldDirectory);
                    Environment.SetEnvironmentVariable("PATH", oldPath);
                }
            }
        }

        // Job 3 with the server out of reach, refusing or silent: a stop while the checksum list is sent returns.
        [Fact]
        public void StopDuringTheChecksumListReturnsWhileTheServerIsOutOfReach()
        {
            // A listener that is started but never accepts: connects complete, yet no FTP greeting
            // arrives. On the first port, connects are refused.
            TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            try
            {
                foreach (int port in new[] { TestEnv.FreePort(), ((IPEndPoint)silent.LocalEndpoint).Port })
                {
                    string dir = TestEnv.TempDir();
                    FTPUploadManager manager = new FTPUploadManager();
                    ManualResetEvent sending = new ManualResetEvent(false);
                    manager.NewMessage += delegate (FTPManagerMessageArgs status)
                    {
                        // Compared with the same localized text the uploader reports when it
                        // begins sending the checksum list.
                        if (status.Message == FTPAgent.LocalLanguage.CRC_SENDING_LIST.ToLangString())
                            sending.Set();
                    };
                    // A 1-second transfer timeout keeps each network attempt short.
                    Assert.True(manager.SetLocalConfig(TestEnv.Config(dir, port, 1)));
                    Assert.True(manager.SetOrder(TestEnv.MakeOrder(dir, "T12")));
                    manager.StartUploading(false);
                    Assert.True(sending.WaitOne(30000), "the checksum list was not begun");
                    // A short pause lets the sending attempt get under way before the stop is
                    // requested.
                    Thread.Sleep(500);
                    // StopUploading runs on a background thread, so a stop that blocks fails the
                    // Join after 15 s and cannot keep the test process alive.
                    Thread stop = new Thread(manager.StopUploading);
                    stop.IsBackground = true;
                    stop.Start();
                    Assert.True(stop.Join(15000), "the stop did not return, port " + port);
                }
            }
            finally
            {
                silent.Stop();
            }
        }

        // Job 4: an order moved ahead ("Select Order", Yes) is in the saved queue once after a restart;
        // job 2: a drop whose order has no id and cannot be loaded is canceled.
        [Fact]
        public void SavedQueueHoldsAMovedOrderOnceAndAnOrderThatCannotLoadIsCanceled()
        {
            string dir = TestEnv.TempDir();
            FTPUploaderLocalConfig config = TestEnv.Config(dir, TestEnv.FreePort(), 1);
            FTPOrderManager manager = new FTPOrderManager();
            manager.NewMessage += delegate { };
            Assert.True(manager.SetConfig(config));
            manager.AddOrderToQueue("T13", TestEnv.MakeOrder(dir, "T13"), 1000);
            manager.AddOrderToQueue("T14", TestEnv.MakeOrder(dir, "T14"), 2000);
            // Moves the order at index 1, T14, ahead of T13; StopWorking then saves the queue that
            // the restarted manager reads.
            manager.SwitchSystem(1, true);
            manager.StopWorking();
            FTPOrderManager restarted = new FTPOrderManager();
            Assert.True(restarted.SetConfig(config));
            // The id list keeps the order in which orders were added, while the queue order list
            // gives indexes into it in upload order: T14 first, each id once.
            Assert.Equal(new[] { "T13", "T14" }, restarted.GetOrderIdList());
            Assert.Equal(new[] { "T14", "T13" }, restarted.GetQueueOrderList(true).Select(i => restarted.GetOrderIdList()[i]));

            FTPOrderManager dropped = new FTPOrderManager();
            dropped.NewMessage += delegate { };
            Assert.True(dropped.SetConfig(TestEnv.Config(TestEnv.TempDir(), TestEnv.FreePort(), 1)));
            // An empty id and a folder that does not exist give an order that cannot load.
            dropped.AddOrderToQueue(string.Empty, Path.Combine(dir, "Missing"));
            dropped.StartWorking();
            try
            {
                // Index 0 is that single order; it must become Canceled, and no upload may be
                // running afterwards.
                TestEnv.WaitFor(() => dropped.GetOrderStatusList()[0] == FTPOrderManager.OrderStatus.Canceled, 10, "the order to be canceled");
                Assert.False(dropped.IsCurrentlyUploading);
            }
            finally
            {
                dropped.StopWorking();
            }
        }

        private static string StartupEntry()
        {
            // CreateSubKey opens the Run key, creating it if it is absent; a missing value gives
            // null.
            using (RegistryKey run = Registry.LocalMachine.CreateSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run"))
                return (string)run.GetValue("Album FTP Uploader");
        }
    }
}
