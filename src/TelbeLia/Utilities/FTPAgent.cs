/*
 * Drives one upload slot: Begin stops any earlier job and resets the progress fields, Run starts a
 * background thread for the work, and callers poll the public properties. Each start makes its own
 * Job object. The worker changes the agent only through Publish, or under the same lock after
 * checking Cancelled, and Publish throws once StopTransfering has cancelled the job, so a stopped
 * thread never overwrites the state of the next job. CreateRequest records each request on its
 * job, so StopTransfering can abort one that is blocked on the network. Dir and DeleteFile run on
 * the caller's thread and belong to no job.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Threading;

namespace TelbeLia.Utilities
{
    /// <summary>
    /// One FTP connection of the upload pool. It does one job at a time on a background thread,
    /// computing a file's checksum or sending a file, and shows its state in its properties; a
    /// start sets that state before it returns. Status, Percentage and TimeLeft change under
    /// lock(this).
    /// </summary>
    public class FTPAgent
    {
        /// <summary>
        /// ToLangString looks up the text whose number is the member's value, so UPLOADING gives
        /// text 50115.
        /// </summary>
        public enum LocalLanguage
        {
            CALCULATING_CRC = 50100,
            CONNECTING = 50101,
            CRC_CALCULATING_CHECKSUM_OF_ORDER = 50102,
            CRC_FAILED_ALGO = 50103,
            CRC_FINISHED = 50104,
            CRC_SENDING = 50105,
            CRC_SENDING_LIST = 50106,
            FTP_FINISHING_ORDER = 50107,
            FTP_UPLOADER_Finished = 50108,
            FTP_UPLOADER_Started = 50109,
            FTP_UPLOADING_FINISHED_FILE = 50110,
            L_CONNECTION_LOST = 50111,
            L_DISCONNECT = 50112,
            RESULT_TIME_TOOK_TO_UPLOAD = 50113,
            RESULT_TRANSFER_RATE = 50114,
            UPLOADING = 50115,
            UPLOADING_COMPLETED = 50116,
        }

        // A job's thread changes the agent only while its job is not cancelled.
        private class Job
        {
            /// <summary>
            /// StopTransfering sets this once and nothing clears it; every later Publish for the
            /// job then throws.
            /// </summary>
            public volatile bool Cancelled;
            /// <summary>
            /// The job's latest request; each new request replaces the one before.
            /// </summary>
            public FtpWebRequest Request;
        }

        private readonly FTPSettings m_settings;
        /// <summary>
        /// Null while idle. Begin replaces it and StopTransfering clears it.
        /// </summary>
        private Job m_job;

        public bool IsRunning { get; private set; }
        public bool IsCheckingCRC { get; private set; }
        public bool IsCRCReady { get; private set; }
        public bool Completed { get; private set; }
        public bool SuposedToCheckCRC { get; private set; }
        public ulong CRCCheckSum { get; private set; }
        public ulong BytesCompleted { get; private set; }
        public int ItemIndex { get; private set; }
        public string Status { get; private set; }
        public string Percentage { get; private set; }
        public string TimeLeft { get; private set; }
        public DateTime TimeTransferStarted { get; private set; }
        public string FileName { get; private set; }

        public FTPAgent(FTPSettings settings)
        {
            m_settings = settings;
            // -1 means no item is assigned; StopTransfering sets it back to -1.
            ItemIndex = -1;
            Status = string.Empty;
            Percentage = RawPercentageToStr(0);
            TimeLeft = string.Empty;
            FileName = string.Empty;
            TimeTransferStarted = DateTime.Now;
        }

        public void IncreaseTimeoutFactor()
        {
            // TimeoutSeconds multiplies TransferTimeout by this factor, so only requests made
            // after the call get the longer timeout.
            m_settings.TimeoutFactor++;
        }

        public void ResetTimeoutFactor()
        {
            m_settings.TimeoutFactor = 1;
        }

        public void StartCheckingCRC(string localPath, int itemIndex)
        {
            Job job = Begin(localPath, itemIndex);
            // These are set on the calling thread before the thread starts, so a poll right after
            // the call already sees the agent busy.
            IsCheckingCRC = true;
            Status = LocalLanguage.CALCULATING_CRC.ToLangString();
            Run(job, delegate
            {
                // The checksum is computed outside the lock. A job cancelled meanwhile learns of
                // it at Publish, which throws and discards the result.
                uint crc = CRCTool.FileChecksum(localPath);
                Publish(job, delegate { CRCCheckSum = crc; IsCRCReady = true; });
            });
        }

        // Sends the file to FTPWorkDir + remoteDir + "/" + its name, making missing remote folders.
        // The file is always sent from its first byte, so resume changes nothing.
        public void StartTransfering(string localPath, string remoteDir, int itemIndex, bool checkCRC, bool resume)
        {
            Job job = Begin(localPath, itemIndex);
            IsRunning = true;
            SuposedToCheckCRC = checkCRC;
            TimeTransferStarted = DateTime.Now;
            Status = LocalLanguage.CONNECTING.ToLangString();
            Run(job, delegate
            {
                // For example, FTPWorkDir "/orders/" and remoteDir "A\B" give "/orders/A/B".
                string folder = RemoteFolder(remoteDir);
                MakeFolders(job, folder);
                FtpWebRequest request = CreateRequest(job, folder + "/" + FileName, WebRequestMethods.Ftp.UploadFile, TimeoutSeconds);
                // The size is read before the file is opened. If the file grows, done can pass
                // total, and RawToPercentage caps the shown value at 100.
                ulong total = (ulong)new FileInfo(localPath).Length;
                ulong done = 0;
                uint crc = 0;
                using (FileStream file = File.OpenRead(localPath))
                using (Stream upload = request.GetRequestStream())
                {
                    // The status changes to uploading only once the data stream is open, so
                    // CONNECTING covers login and folder creation.
                    Publish(job, delegate { Status = LocalLanguage.UPLOADING.ToLangString(); });
                    byte[] buffer = new byte[32768];
                    int read;
                    while ((read = file.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        upload.Write(buffer, 0, read);
                        // The checksum is taken over the same bytes as they are sent, so the file
                        // is read only once.
                        if (checkCRC)
                            crc = CRCTool.Update(crc, buffer, read);
                        done += (ulong)read;
                        // Progress is published after each block. Once the job is cancelled this
                        // throws, and the usings close both streams.
                        Publish(job, delegate
                        {
                            BytesCompleted = done;
                            Percentage = RawToPercentageStr(done, total);
                            TimeLeft = TransferStatistics.ToTimeLeftStr(TransferStatistics.TimeLeft(TimeTransferStarted, DateTime.Now, done, total));
                        });
                    }
                }
                // The server's reply ends the upload. An error reply throws into Run's catch, so
                // Completed is set only after a successful reply.
                using (request.GetResponse())
                {
                }
                Publish(job, delegate
                {
                    // Without checkCRC, CRCCheckSum keeps its earlier value and IsCRCReady stays
                    // false from Begin.
                    if (checkCRC)
                    {
                        CRCCheckSum = crc;
                        IsCRCReady = true;
                    }
                    Status = LocalLanguage.UPLOADING_COMPLETED.ToLangString();
                    // Completed is set while IsRunning is still true; Run's finally clears
                    // IsRunning just after.
                    Completed = true;
                });
            });
        }

        // Ends any job and leaves the agent idle.
        public void StopTransfering()
        {
            Job job;
            // The cancel and the reset happen under the lock that Publish takes, so no worker
            // change can land after them.
            lock (this)
            {
                job = m_job;
                m_job = null;
                if (job != null)
                    job.Cancelled = true;
                IsRunning = false;
                IsCheckingCRC = false;
                IsCRCReady = false;
                Completed = false;
                ItemIndex = -1;
            }
            // Abort runs outside the lock. A blocked write or reply in the worker then fails, and
            // its error is not shown because the job is cancelled.
            if (job != null && job.Request != null)
            {
                try
                {
                    job.Request.Abort();
                }
                catch (Exception e)
                {
                    LogWriter.WriteLog("Error", "Aborting FTP request: " + e.Message, 3);
                }
            }
        }

        // The entries of FTPWorkDir + remoteDir as full remote paths, or null when the listing fails.
        public string[] Dir(string remoteDir, int timeoutSeconds)
        {
            string folder = RemoteFolder(remoteDir);
            try
            {
                List<string> entries = new List<string>();
                // Lists the folder's contents on the caller's thread with the given timeout, not
                // TimeoutSeconds.
                FtpWebRequest request = CreateRequest(null, folder + "/", WebRequestMethods.Ftp.ListDirectory, timeoutSeconds);
                using (WebResponse response = request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (line.Trim() != string.Empty)
                            entries.Add(folder + "/" + line.Substring(line.LastIndexOf('/') + 1));
                    }
                }
                return entries.ToArray();
            }
            catch (Exception e)
            {
                // A failed listing is logged and gives null, which is unlike the empty array of an
                // empty folder.
                LogWriter.WriteLog("Debug", "Listing " + folder + " : " + e.Message, 2);
                return null;
            }
        }

        public bool DeleteFile(string fullRemotePath, int timeoutSeconds)
        {
            try
            {
                // GetResponse sends the command, and an error reply throws and becomes false.
                using (CreateRequest(null, fullRemotePath, WebRequestMethods.Ftp.DeleteFile, timeoutSeconds).GetResponse())
                {
                }
                return true;
            }
            catch (Exception e)
            {
                LogWriter.WriteLog("Debug", "Deleting " + fullRemotePath + " : " + e.Message, 2);
                return false;
            }
        }

        public static float RawToPercentage(ulong done, ulong total)
        {
            // An empty file counts as 0 percent, which avoids dividing by zero.
            if (total == 0)
                return 0;
            // For example, 450 of 1000 bytes gives 45, and any excess is capped at 100.
            return (float)Math.Min(100.0, done * 100.0 / total);
        }

        // "45.0 %"
        public static string RawPercentageToStr(float percentage)
        {
            return CultureSupport.FromDoubleLocalFormat(percentage, 1) + " %";
        }

        public static string RawToPercentageStr(ulong done, ulong total)
        {
            return RawPercentageToStr(RawToPercentage(done, total));
        }

        // Reads RawPercentageToStr's text back; 0 for any other text.
        public static float StrToRawPercentage(string text)
        {
            float percentage;
            // This parses in the current culture, as RawPercentageToStr writes, so "45,0 %" reads
            // back as 45 where the comma is the decimal sign.
            if (!float.TryParse(text.Replace("%", string.Empty).Trim(), NumberStyles.Float, CultureInfo.CurrentCulture, out percentage))
                return 0;
            return percentage;
        }

        // FTPWorkDir + remoteDir with '/' separators and no trailing one.
        private string RemoteFolder(string remoteDir)
        {
            // A trailing '/' is removed, so FTPWorkDir "/" with an empty remoteDir gives
            // string.Empty, which callers follow with "/".
            return (m_settings.FTPWorkDir + remoteDir.Replace('\\', '/')).TrimEnd('/');
        }

        private int TimeoutSeconds
        {
            // For example, TransferTimeout 30 and a factor of 2 give 60 seconds.
            get { return m_settings.TransferTimeout * m_settings.TimeoutFactor; }
        }

        private Job Begin(string localPath, int itemIndex)
        {
            // Stopping first cancels the previous job's thread and aborts its request before the
            // fields are reset.
            StopTransfering();
            lock (this)
            {
                // A fresh Job for each start; the old thread still holds its own cancelled Job.
                m_job = new Job();
                ItemIndex = itemIndex;
                FileName = Path.GetFileName(localPath);
                BytesCompleted = 0;
                Percentage = RawPercentageToStr(0);
                TimeLeft = string.Empty;
                return m_job;
            }
        }

        private void Run(Job job, ThreadStart work)
        {
            // The closure captures this start's job, so the checks below refer to it even after a
            // newer job has begun.
            Thread thread = new Thread(delegate ()
            {
                try
                {
                    work();
                }
                catch (Exception e)
                {
                    lock (this)
                    {
                        // A cancelled job's error comes from the stop, so it is not shown, though
                        // it is still logged.
                        if (!job.Cancelled)
                            Status = Album_FTP_Uploader.LocalLanguage.ERROR.ToLangString() + ": " + e.Message;
                    }
                    LogWriter.WriteLog("Error", "FTP agent, " + FileName + " : " + e.Message, 2);
                }
                finally
                {
                    lock (this)
                    {
                        // Only a job that is still current clears the busy flags; otherwise a
                        // stopped thread would mark a newer job idle.
                        if (!job.Cancelled)
                        {
                            IsRunning = false;
                            IsCheckingCRC = false;
                        }
                    }
                }
            });
            // A background thread does not keep the process alive when the program exits.
            thread.IsBackground = true;
            thread.Start();
        }

        private void Publish(Job job, ThreadStart change)
        {
            lock (this)
            {
                // The throw takes the worker out of its loop and usings, and Run's catch ends it
                // without showing an error.
                if (job.Cancelled)
                    throw new OperationCanceledException();
                change();
            }
        }

        // Makes each folder of the path; one that exists already is refused and passed over.
        private void MakeFolders(Job job, string folder)
        {
            string path = string.Empty;
            // For example, "/orders/A/B" makes /orders, /orders/A and /orders/A/B in turn.
            foreach (string part in folder.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                path += "/" + part;
                try
                {
                    using (CreateRequest(job, path, WebRequestMethods.Ftp.MakeDirectory, TimeoutSeconds).GetResponse())
                    {
                    }
                }
                catch (WebException)
                {
                }
            }
        }

        private FtpWebRequest CreateRequest(Job job, string remotePath, string method, int timeoutSeconds)
        {
            string[] parts = remotePath.Split('/');
            for (int i = 0; i < parts.Length; i++)
                parts[i] = Uri.EscapeDataString(parts[i]);
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create("ftp://" + m_settings.Host + ":" + m_settings.Port + string.Join("/", parts));
            request.Method = method;
            request.Credentials = new NetworkCredential(m_settings.User, m_settings.Password);
            // Timeout limits the wait for the connection and reply, and ReadWriteTimeout limits
            // each stream read or write; both are in milliseconds.
            request.Timeout = timeoutSeconds * 1000;
            request.ReadWriteTimeout = timeoutSeconds * 1000;
            request.UseBinary = true;
            request.UsePassive = true;
            // With KeepAlive false the control connection closes after each request, so every
            // request logs in again.
            request.KeepAlive = false;
            if (job != null)
                Publish(job, delegate { job.Request = request; });
            return request;
        }
    }
}
