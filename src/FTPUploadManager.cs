using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using TelbeLia.Utilities;
using TelbeLia.Files;

namespace Album_FTP_Uploader
{
    public class FTPUploadManager
    {
        #region =================================================================== PUBLIC ENUMS

        public enum FileStatus
        {
            Completed = 50070,
            Is_Running = 50071,
            Not_Started = 50072,
        }

        #endregion

        #region =================================================================== PUBLIC PROPERTIES

        public string OrderId
        {
            get { return m_orderID; }
        }

        public string OrderPath
        {
            get { return m_orderPath; }
        }

        // method returns total file size of order
        public ulong TotalFileSize
        {
            get { return m_totalFileSize; }
        }

        public string TotalStrFileSize
        {
            get { return SizeToStrSize(m_totalFileSize); }
        }

        public ulong CurrentUploadSize
        {
            get { return m_currentUploadSize; }
        }

        public string CurrentStrUploadSize
        {
            get { return SizeToStrSize(m_currentUploadSize); }
        }

        // returns the bytes that were uploaded so far.
        public ulong BytesUploaded
        {
            // Completed bytes plus the bytes of transfers still running, recounted on every engine
            // pass.
            get { return m_currentUploadCompleted + m_currentlyUnfinishedUpload; }
        }

        public string BytesUploadedStr
        {
            get { return SizeToStrSize(BytesUploaded); }
        }

        // returns the time took to upload files so far.
        public string TimeTookToUpload
        {
            get 
            {
                return TransferStatistics.ToTimeLeftStr(m_timeUploadSampled.Subtract(m_timeUploadStarted));
            }
        }
       
        #endregion

        #region =================================================================== PUBLIC FIELDS

        public TelbeLia.Utilities.GUIUpdate.NewMessageHandler NewMessage;
        #endregion

        #region =================================================================== PRIVATE FIELDS

        private GUIUpdate m_GUIUpdateEvents = new GUIUpdate();

        #region memebers
        //order id
        private string m_orderID = string.Empty;
        private string m_orderPath = string.Empty;
        private ulong m_totalFileSize = 0;
        private ulong m_currentUploadSize = 0;
        private ulong m_currentUploadCompleted = 0;
        private ulong m_currentlyUnfinishedUpload = 0;
        private DateTime m_timeUploadStarted = DateTime.Now;
        private DateTime m_timeUploadSampled = DateTime.Now;
        #endregion

        #region file info members
        //The locsl Full paths of the files of this order
        private List<string> m_fileList = new List<string>();
        //The remote file names
        private List<string> m_fileTrueNameList = new List<string>();
        //The remote folder names
        private List<string> m_fileTruePathList = new List<string>();
        // stating which files were completed to send
        private List<bool> m_fileCompletedList = new List<bool>();
        // file's status list
        private List<FileStatus> m_fileStatusList = new List<FileStatus>();
        // file sizes list
        private List<ulong> m_fileSizes = new List<ulong>();
        // file sizes strings list
        private List<string> m_fileStrSizes = new List<string>();
        // contains all the files CRCStr list
        private List<ulong> m_fileCRCList = new List<ulong>();
        // contains all the files CRC is ready or not
        List<bool> m_fileCRCListReady = new List<bool>();
        private object m_listLock = new object();
        #endregion

        #region Uploading helper members

        private int[] m_filesToUploadIndexes = new int[0];
        private int m_finishedCounter = 0;

        // FTP config
        private FTPSettings m_FTPSettings = null;

        // order config file
        private CfgFileParser m_orderSettings = new CfgFileParser();
        // order config file path
        private string m_orderSettingsPath = string.Empty;

        // url to open once done upload
        private string m_PayUrl = string.Empty;

        // the upload threads
        private List<FTPAgent> m_uploadThreadsList = new List<FTPAgent>();

        // a special upload thread to send and recieved special files
        private FTPAgent m_specialFileUploader = null;

        // last message sent
        private string m_lastMessage = string.Empty;

        // request to close threads
        private bool m_uploadEngineThreadRequestToStop = false;

        // engine upload thread
        private Thread m_uploadEngineThread = null;

        // request to close threads
        private bool m_CRCEngineThreadRequestToStop = false;
        // engine crc thread
        private Thread m_CRCEngineThread = null;


        private DateTime m_LastTimeTransRateSampled = DateTime.Now;
        private TimeSpan m_LastTimeRemainingCheck = TimeSpan.FromDays(2);
        private UInt64 m_lastBitsUploaded = 0;
        private UInt64 m_lastBitsPerSec = 0;
        #endregion

        #endregion

        #region =================================================================== PUBLIC METHODS
        public FTPUploadManager()
        {
            m_GUIUpdateEvents.NewMessage += onGUIMessageToSend;
        }

        /// <summary>
        /// The finalizer stops both threads and writes the INI file, so it can block while a thread
        /// finishes.
        /// </summary>
        ~FTPUploadManager()
        {
            LogWriter.WriteLog("Debug", "FTPUploadManager is closing", 1);
            this.StopUploading();
        }

        public bool SetLocalConfig(FTPUploaderLocalConfig localCfg)
        {
            LogWriter.WriteLog("Debug", "Recieved local config", 2);
            return GetConfigData(localCfg);
        }

        public void SetPayUrl(string Url)
        {
            m_PayUrl = Url;
        }

        // parses full path so that it extracts the order id as it is the last folder in the path.
        public bool SetOrder(string OrderPath)
        {
            // extracting order id from path
            string OrderId = ExtractOrderFromPath(OrderPath);

            // setting order id
            m_orderID = OrderId;

            return SetOrder(OrderPath, m_orderID);
        }


        public static string ExtractOrderFromPath(string OrderPath)
        {
            // a few extractions...
            string OrderId = OrderPath;
            OrderId = OrderId.Split(CrossPlatform.OsUtils.DirSepChr)[OrderId.Split(CrossPlatform.OsUtils.DirSepChr).Length - 1];
            return OrderId;
        }

        public bool SetOrder(string OrderPath , string OrderID)
        {
            //stop uploading current tasks
            StopUploading();

            LogWriter.WriteLog("Debug", "Recieved '" + OrderPath + "' , Order ID : '" + OrderID + "'", 1);

            // set path of whole order
            this.m_orderID = OrderID;

            //prepare local data list to contain only the amount of files to upload
            return PrepareFilesList(OrderPath);
        }

        private void SetUploadIndexes()
        {

            CrossPlatform.Tracer.Trace("locking m_ListLock");
            // Only files selected for this session are reset to Not_Started and not completed, so
            // they are sent again even if done earlier. Indexes beyond the list are ignored.
            lock (this.m_listLock)
            {
                for (int uploadFileIndex = 0;
                     uploadFileIndex < m_filesToUploadIndexes.Length;
                     uploadFileIndex++)
                {
                    if (m_filesToUploadIndexes[uploadFileIndex] < m_fileCompletedList.Count)
                    {
                        m_fileCompletedList[m_filesToUploadIndexes[uploadFileIndex]] = false;
                        m_fileStatusList[m_filesToUploadIndexes[uploadFileIndex]] = FileStatus.Not_Started;
                    }
                }
            }
            CrossPlatform.Tracer.Trace("unlocking m_ListLock");
        }

        // this method uploads all the files. if set the overide to true then all the files will be uploaded , even if completed earlier.
        public void StartUploading(bool OverideCompleted)
        {
            LogWriter.WriteLog("Debug", "Recieved Start Uploading with overide as " + OverideCompleted.ToString(), 2);

            // set which files to upload
            m_filesToUploadIndexes = CreateOrderIndex(OverideCompleted);

            // call the run method
            RunUploading();
        }

        // this method uploads only the files the index of which is set in filesIndex
        public void UploadSpecificFiles(int[] filesIndex)
        {
            LogWriter.WriteLog("Debug", "Recieved Upload specific files, " + filesIndex.Length.ToString() + " files recieved.", 2);

            // set which files to upload
            m_filesToUploadIndexes = (int[])filesIndex.Clone();

            // call the run method
            RunUploading();
        }

        public void StopUploading()
        {
            LogWriter.WriteLog("Debug", "Stoping Upload", 2);

            // if running stop CRC thread
            if (m_CRCEngineThread != null)
            {
                CrossPlatform.Tracer.Trace("Stopping CRC Thread...");
                this.m_CRCEngineThreadRequestToStop = true;
                while (m_CRCEngineThread.IsAlive)
                {
                    Thread.Sleep(100);
                }
                CrossPlatform.Tracer.Trace("CRC Thread Stopped");
                m_CRCEngineThread = null;

                m_CRCEngineThreadRequestToStop = false;
            }

            // if running stop upload thread
            if (m_uploadEngineThread != null)
            {

                CrossPlatform.Tracer.Trace("Stopping Upload Thread");
                m_uploadEngineThreadRequestToStop = true;
                // The agents are stopped before waiting, so the engine loop is not left waiting on
                // a transfer in progress.
                this.ShutDownThreads();

                while (m_uploadEngineThread.IsAlive)
                {
                    Thread.Sleep(100);
                }
                CrossPlatform.Tracer.Trace("Upload Thread Stopped");
                // clean up 
                this.m_uploadEngineThreadRequestToStop = false;
                this.m_uploadEngineThread = null;
                
            }

            this.ShutDownThreads();

            // write config to file
            SetConfigData();
        }

        // Files attribute returns file list array.
        public string[] GetFileNameList()
        {
            LogWriter.WriteLog("Debug", "Recieved request for file names", 3);

            return m_fileTrueNameList.ToArray();
        }

        // Files attribute returns file list array.
        public string[] GetFileAndPathList()
        {
            LogWriter.WriteLog("Debug", "Recieved request for file and path names", 3);
            return m_fileTruePathList.ToArray();
        }

        // returns the files current upload status.
        public FileStatus[] GetFileStatusList()
        {
            LogWriter.WriteLog("Debug", "Recieved request for file status", 3);

            return m_fileStatusList.ToArray();

        }

        // returns an array of the file sizes (in bytes)
        public ulong[] GetFileSizeList()
        {
            LogWriter.WriteLog("Debug", "Recieved request for file sizes", 3);

            return m_fileSizes.ToArray();

        }

        // returns an array of file sizes (as strings)
        public string[] GetFileStrSizeList()
        {
            LogWriter.WriteLog("Debug", "Recieved request for file sizes strings", 3);

            return m_fileStrSizes.ToArray();
        }

        public bool HasFinishedUploadingOrder()
        {
            LogWriter.WriteLog("Debug", "Asked if Finished to upload", 5);

            // All indexes are checked, so this asks whether the whole order is done, not only this
            // session.
            int[] OrderIndex = CreateOrderIndex(true);

            bool result = EngineHasFinishedUploading(OrderIndex);

            LogWriter.WriteLog("Debug", "Responded to Ask if Finished to upload with : " + result.ToString(), 5);

            return result;
        }


        #endregion

        #region =================================================================== PRIVATE METHODS

        #region Order & Upload Helper methods

        // this method sets the indexes of the files to upload while parsing the order INI file and returning a list of the files to upload
        // the base for the ini parsing is the m_fileStatusList
        private int[] CreateOrderIndex(bool OverideCompleted)
        {
            List<int> res = new List<int>();
            for (int i = 0; i < m_fileStatusList.Count; i++)
            {
                if (!OverideCompleted)
                {
                    // The completed flag decides, not the status, so a file marked Completed
                    // without its flag is sent again.
                    if (!m_fileCompletedList[i])
                        res.Add(i);
                }
                else
                {
                    res.Add(i);
                }
            }

            LogWriter.WriteLog("Debug", "Created Order index with overide set as " + OverideCompleted.ToString() + " , " + res.Count + " files prepared", 5);

            return res.ToArray();
        }


        // this method goes through the m_filesToUploadIndexes array and calculate all the files to upload sizes.
        private void UpdateUploadFileSize()
        {
            LogWriter.WriteLog("Debug", "Requested to update the upload file size", 3);

            this.m_currentUploadSize = 0;
            for (int i = 0;
                 i < m_filesToUploadIndexes.Length;
                 i++)
            {
                // The total is taken from the selected files only, and it is the 100% base for the
                // progress bar and time left.
                m_currentUploadSize += m_fileSizes[m_filesToUploadIndexes[i]];
            }
        }

        // this method does all the managment of the upload threads. running them, checking for errors and completeness.
        // this is the CORE of this APP.
        // this method also handles sending CRC files.
        private void RunUploading()
        {
            LogWriter.WriteLog("Debug", "starting to run Uploading with current order , uploading with " + m_FTPSettings.NumOfThreadsStr + " threads", 2);

            // start with FTP params - no. of connections
            for (int i = 0; i < m_FTPSettings.NumOfThreads; i++)
            {
                // create upload thread with proper parameters
                FTPAgent newThrd = CreateUploadThread();

                // add the thread to the Threads list.
                m_uploadThreadsList.Add(newThrd);
            }

            // prepare lists for upload 
            SetUploadIndexes();

            // calculate the amount of bytes we are uploading.
            UpdateUploadFileSize();

            //  Start uploading engine Thread called only once, as the thread Manager thread , it creates crc pool thread and start calculating upload status
            m_GUIUpdateEvents.SendEventMessage(FTPManagerMessageArgs.EventType.StartUpload, OrderId);

            m_currentUploadCompleted = 0;

            m_lastMessage = string.Empty;

            SetConfigData();
            // The state is written before work starts, so the INI file exists for the resume logic
            // even if the run is cut short.
            m_orderSettings.SaveData();

            m_CRCEngineThreadRequestToStop = false;
            // Only the checksum thread is started here; the upload thread is started when the
            // checksum thread finishes.
            m_CRCEngineThread = new Thread(CRCPoolThreadEngine);
            m_CRCEngineThread.IsBackground = true;
            m_CRCEngineThread.Start();
        }


        // this method is called when setting a new order and it loads the data of the order from the INI file
        private bool GetConfigData(FTPUploaderLocalConfig localCfg)
        {
            // read fields from INI file.
            m_orderSettingsPath = localCfg.OrderQuePath;

            m_FTPSettings = localCfg.GetFTPSettings();

            return true;
        }

        // called by FTPUploadManager to set uploaded config data to INI file
        // goes through the lists and uploads their updated values into the INI object.
        private void SetConfigData()
        {
            // order not loaded proparly - don't write information , AVOID CRASH!
            if (!m_orderSettings.IsFileLoaded)
                return;

            LogWriter.WriteLog("Debug", "Setting Data to INI File", 2);

            // Three sections are written per file, each keyed by the local full path: the order id
            // ("1"/"0" completed flag), order id + "_STATUS", and order id + "_CRC" (number or
            // "NOT CHECKED").
            for (int i = 0; i < m_fileList.Count; i++)
            {
                if (m_fileCompletedList[i])
                {
                    m_orderSettings.SetData(m_orderID, m_fileList[i], "1");
                }
                else
                {
                    m_orderSettings.SetData(m_orderID, m_fileList[i], "0");
                }

                m_orderSettings.SetData(m_orderID + "_STATUS", m_fileList[i], m_fileStatusList[i].ToFileString());   

                if (m_fileCRCListReady[i])
                    m_orderSettings.SetData(m_orderID + "_CRC", m_fileList[i], m_fileCRCList[i].ToString());
                else
                    m_orderSettings.SetData(m_orderID + "_CRC", m_fileList[i], "NOT CHECKED");
            }

        }

        // This method makes sure that the m_fileList amd the m_fileStatusList contain the same files as path
        private bool PrepareFilesList(string Path)
        {
            LogWriter.WriteLog("Debug", "Preparing file list from path vs INI file", 2);

            if (!Directory.Exists(Path))
            {
                string str = LocalLanguage.DIRECTORY.ToLangString() + " '" + Path + "':\n";

                str += LocalLanguage.DOES_NOT_EXISTS_ABORTING_ORDER.ToLangString() + " ' " + OrderId + " ' ";

                // send error message to ftp manager so it will activate GUI event to try again.
                m_GUIUpdateEvents.SendErrorMessage(str, FTPManagerMessageArgs.Recomendation.TryAgain);
                return false;
            }

            //retrieving files list from path pictures
            List<string> files = new List<string>();
            // Folders.zip is always listed first, even if it does not exist; its size is then
            // recorded as 0.
            files.Add(System.IO.Path.Combine(Path, "Folders.zip"));

            string[] CurrentFiles = new string[0];
            try
            {
                // The PreviewPictures folder is optional, so a missing folder is only logged.
                CurrentFiles = Directory.GetFiles(System.IO.Path.Combine(Path, "PreviewPictures"));
            }
            catch (Exception e)
            {
                LogWriter.WriteLog("Debug", "Could not retrieve files from PreviewPictures folder , " + e.Message, 3);
            }

            if (CurrentFiles.Length > 0)
                files.AddRange(CurrentFiles);

            // The Pictures folder is required: GetFiles throws here if it is missing, and the
            // lists are left as they were.
            string[] filesUrls = Directory.GetFiles(System.IO.Path.Combine(Path, "Pictures"));
            files.AddRange(filesUrls);


            try
            {
                Directory.CreateDirectory(m_orderSettingsPath);
                m_orderSettings.OpenFile(System.IO.Path.Combine(m_orderSettingsPath, m_orderID + ".ini"), FileMode.OpenOrCreate);
            }
            catch (Exception e)
            {
                LogWriter.WriteLog("Error", "Error opening order file : " + e.Message, 1);
            }


            // All per-file lists are cleared and refilled together. They are parallel and must
            // keep the same length and order, because one index addresses all of them.
            this.m_currentUploadSize = 0;
            // prepare all files list members
            m_fileList.Clear();
            m_fileTrueNameList.Clear();
            m_fileTruePathList.Clear();
            m_fileSizes.Clear();
            m_fileStrSizes.Clear();
            m_fileStatusList.Clear();
            m_fileCompletedList.Clear();
            m_fileCRCList.Clear();
            m_fileCRCListReady.Clear();

            // prepare order vars
            m_totalFileSize = 0;
            m_orderPath = Path;

            // fill out file list members
            for (int i = 0; i < files.Count; i++)
            {
                // retrieving file structure after the current order's dir - > the name of the file remote
                string[] range = files[i].Split(new string[] { Path + CrossPlatform.OsUtils.DirSepStr }, StringSplitOptions.RemoveEmptyEntries);
                string remotePath = string.Empty;
                if (range.Length != 0)
                    remotePath = range[range.Length - 1];

                // retrieving name of file - this is the name of the file remote..
                string fileName = files[i].Substring(files[i].LastIndexOf(CrossPlatform.OsUtils.DirSepStr));

                // A name of length 1 is just a separator and is skipped. Thumbs.db and .DS_Store
                // files are never uploaded.
                if (fileName.Length > 1)
                {
                    if (fileName.IndexOf("Thumbs.db") == -1)
                    {
                        if (fileName.IndexOf(".DS_Store") == -1)
                        {
                            // add file to list of files to upload.
                            m_fileList.Add(files[i]);
                            m_fileTrueNameList.Add(fileName.Substring(1));
                            m_fileTruePathList.Add(remotePath);

                            // calculate file size
                            long fileSizet = 0;
                            try
                            {
                                // An unreadable file is still listed, with size 0, so it keeps its
                                // index.
                                FileStream testFile = File.OpenRead(files[i]);
                                fileSizet = testFile.Length;
                                testFile.Close();
                            }
                            catch (Exception e)
                            {
                                LogWriter.WriteLog("Error", "Failed to read file '" + files[i] + "' : " + e.ToString(), 1);
                            }

                            // add file size to file sizes list
                            m_fileSizes.Add((ulong)fileSizet);

                            // add file size str to file sizes string list
                            m_fileStrSizes.Add(SizeToStrSize((ulong)fileSizet));

                            // retrieving value from ini file for completed
                            // if the value for completed doesn't yet exist - default to false - mark file as not uploaded - will be uploaded.
                            string OrderLocalPath = m_orderSettings.GetData(m_orderID, files[i]);

                            // creating the file status member - reading it from ini file.
                            string fileStatus = m_orderSettings.GetData(m_orderID + "_STATUS", files[i]);

                            // parse file status
                            FileStatus status = FileStatus.Not_Started;
                            try
                            {
                                if (!String.IsNullOrEmpty(fileStatus))
                                {
                                    object tempStatus = EnumEx.FromFileString(typeof(FileStatus), fileStatus);
                                    if (tempStatus != null)
                                        status = (FileStatus)tempStatus;
                                }

                            }
                            catch (Exception e)
                            {
                                LogWriter.WriteLog("Error", "Cannot Parse FileStatus Value " + fileStatus + " : " + e.Message, 1);
                            }
                            // Any stored status other than Completed, including Is_Running left by
                            // an interrupted run, resumes as Not_Started.
                            if (status != FileStatus.Completed)
                                status = FileStatus.Not_Started;
                            // adding the completed bool member and file status to their respitive lists.
                            if (OrderLocalPath == "1")
                            {
                                m_fileCompletedList.Add(true);
                                m_fileStatusList.Add(FileStatus.Completed);
                            }
                            else
                            {
                                m_fileCompletedList.Add(false);
                                m_fileStatusList.Add(status);
                            }

                            // adding the CRC calculated memeber from the ini file

                            ulong tCRCInt = 0;

                            // A checksum counts as ready only if the stored text parses as an
                            // unsigned number, so "NOT CHECKED" or a missing value means it must
                            // be computed.
                            m_fileCRCListReady.Add(ulong.TryParse(m_orderSettings.GetData(m_orderID + "_CRC", files[i]), out tCRCInt));

                            m_fileCRCList.Add(tCRCInt);

                            // add file's size to the total size of the order
                            m_totalFileSize += (ulong)fileSizet;
                        }
                    }

                }
            }


            return true;
        }

        // Convert file size (in bytes) to string of file size, alot of if's here , but allways with order of 1024.
        private string SizeToStrSize(ulong L_Size)
        {
            LogWriter.WriteLog("Debug", "Asked to convert raw size to file size string . Size is : " + L_Size.ToString(), 5);

            string res = "0";
            string ResStr = "Kb";

            // Sizes use powers of 1024 with one decimal: 1536 gives "1.5 Kb", and 3145728 gives
            // "3.0 Mb" (decimal separator per culture).
            if (L_Size < 1024)
            {
                res = L_Size.ToString();
                ResStr = "bytes";
            }
            else if (L_Size >= 1024 && L_Size < 1048576)
            {
                res = CultureSupport.FromDoubleLocalFormat((double)L_Size / 1024, 1);
                ResStr = "Kb";
            }
            else
            {
                res = CultureSupport.FromDoubleLocalFormat((double)L_Size / 1048576, 1);
                ResStr = "Mb";
            }

            res += " " + ResStr;

            return res;
        }
        #endregion

        #region Upload Engine

        // This method runs in a seperate thread taking care of calculating every file's crc , ensuring we are going to
        // be able to run the some of the crc calculations in parallel as well as partially overlaping the crc and the upload process
        // avoiding unwise crc stops during upload.
        private void CRCPoolThreadEngine()
        {
            LogWriter.WriteLog("Debug", "main CRC Check manager's thread has started", 1);



            m_GUIUpdateEvents.SendUpdateMessage(FTPAgent.LocalLanguage.FTP_UPLOADER_Started.ToLangString());

            // flag that all files are checked.
            bool filesAreNotBeingSent = false;

            // activation index
            int uploaderIndx = 0;

            int filesCounter = 0;
            
            m_currentUploadCompleted = 0;

            this.m_timeUploadStarted = DateTime.Now;

            // This is a private copy, because claimed files are overwritten with -1 and
            // m_filesToUploadIndexes must stay intact for the upload phase.
            int[] filesToCheck = (int[])m_filesToUploadIndexes.Clone();

            FileStatus[] statusList = GetFileStatusList();

            ulong[] currentUploadedSizes = new ulong[m_uploadThreadsList.Count];

            DateTime[] lastUploadActivity = new DateTime[m_uploadThreadsList.Count];

            // as long as we have something to check - keep the threads working.
            while (!filesAreNotBeingSent)
            {
                // as long as we are not requested to exit.
                if (m_CRCEngineThreadRequestToStop)
                    return;

                // The counter reaches the number of files once every selected file has a checksum.
                // The outer loop then ends without running another agent pass.
                if (filesCounter >= filesToCheck.Length)
                    filesAreNotBeingSent = true;

                // resetting index to working threads
                uploaderIndx = 0;

                // one time setting current upload size to 0.
                this.m_currentlyUnfinishedUpload = 0;

                // cycling the working upload threads and checking for completed or "time out" threads
                while (!filesAreNotBeingSent && uploaderIndx < m_uploadThreadsList.Count)
                {
                    // as long as we are not requested to exit.
                    if (m_CRCEngineThreadRequestToStop)
                        return;

                    // setting ref of manager thread to the upload thread
                    FTPAgent current = m_uploadThreadsList[uploaderIndx];

                    bool checkForError = false;

                    // if not currently running then the thread finished or error
                    if (!current.IsCheckingCRC)
                    {
                        // An agent that is idle with a ready checksum has just finished a file.
                        // Its slot in filesToCheck is set to -1 so the file is not handed out
                        // again.
                        if (current.IsCRCReady)
                        {
                            // removing item from files to check,
                            int tempIndex = Array.IndexOf(filesToCheck, current.ItemIndex);

                            if (tempIndex != -1)
                                filesToCheck[tempIndex] = -1;

                            // Files still to upload show "0 %"; files already completed show their
                            // status text.
                            if (statusList[current.ItemIndex] != FileStatus.Completed)
                                m_GUIUpdateEvents.SendItemMessage("0 %", current.ItemIndex);
                            else
                                m_GUIUpdateEvents.SendItemMessage(statusList[current.ItemIndex].ToLangString(), current.ItemIndex);

                            // assigning new upload
                            m_fileCRCList[current.ItemIndex] = current.CRCCheckSum;
                            m_fileCRCListReady[current.ItemIndex] = true;

                            // setting the ini file so that the CRC Checksum will be saved.
                            m_orderSettings.SetData(m_orderID + "_CRC", m_fileList[current.ItemIndex], m_fileCRCList[current.ItemIndex].ToString());
                            // Each checksum is saved at once, so a restart reuses it through
                            // m_fileCRCListReady instead of computing it again.
                            m_orderSettings.SaveData();

                            // During this phase the "uploaded" counter counts checksummed bytes.
                            // Together with the ×10 total, this drives the 0–10% part of the bar.
                            m_currentUploadCompleted += m_fileSizes[current.ItemIndex];

                            // incrementing number of finished files counter - for bar actions
                            filesCounter++;
                        }

                        checkForError = true;
                    }
                    else
                    {
                        bool timedOut = false;

                        // The timestamps start at DateTime.MinValue, so on the first pass every
                        // busy agent is past the deadline. Its nested check is false while the
                        // agent is checksumming, so it is not marked timed out.
                        if (DateTime.Compare(DateTime.Now, lastUploadActivity[uploaderIndx].AddSeconds(m_FTPSettings.TransferTimeout)) > 0)
                        {
                            if (!current.IsCheckingCRC)
                                timedOut = true;
                        }
                        else
                        {
                            currentUploadedSizes[uploaderIndx] = current.BytesCompleted;
                            lastUploadActivity[uploaderIndx] = DateTime.Now;
                        }

                        if (timedOut)
                        {
                            // writing a warning
                            m_GUIUpdateEvents.SendItemMessage(FTPAgent.LocalLanguage.CONNECTING.ToLangString(), current.ItemIndex);

                            currentUploadedSizes[uploaderIndx] = current.BytesCompleted;
                            lastUploadActivity[uploaderIndx] = DateTime.Now;

                            checkForError = true;
                        }

                        // if the file's index is -1 we are currently waiting for a thread to become free
                        // and running , update the status and
                        // continues to next thread
                        if (current.ItemIndex != -1)
                        {

                            // send thread's status to GUI
                            m_GUIUpdateEvents.SendItemMessage(current.Status, current.ItemIndex);

                        }

                    }

                    if (checkForError)
                    {
                        // An agent that stopped without a ready checksum is given the same file
                        // again. Otherwise it takes the first unclaimed file in filesToCheck and
                        // claims it by setting the slot to -1.
                        int indexOfUnfinishedFile = -1;

                        if (current.ItemIndex != -1)
                        {
                            if (!current.IsCRCReady)
                            {
                                indexOfUnfinishedFile = current.ItemIndex;
                            }
                        }

                        if (indexOfUnfinishedFile == -1)
                        {

                            int i = 0;

                            while (i < filesToCheck.Length && indexOfUnfinishedFile == -1)
                            {
                                if (filesToCheck[i] != -1)
                                {
                                    indexOfUnfinishedFile = filesToCheck[i];
                                    filesToCheck[i] = -1;
                                }

                                i++;
                            }
                        }

                        if (indexOfUnfinishedFile != -1)
                        {
                            // writing a warning
                            m_GUIUpdateEvents.SendItemMessage(FTPAgent.LocalLanguage.CALCULATING_CRC.ToLangString(), indexOfUnfinishedFile);

                            // assigning new upload
                            current.StartCheckingCRC(m_fileList[indexOfUnfinishedFile], indexOfUnfinishedFile);
                        }
                        else
                        {
                            // An agent with nothing left to check is stopped; the same agents are
                            // reused for uploading.
                            current.StopTransfering();
                        }
                    }


                    uploaderIndx++;
                }

                // check for error and gui panel update cycle
                string percentage = FTPAgent.RawToPercentageStr(BytesUploaded, m_currentUploadSize * 10);
                m_GUIUpdateEvents.SendPercentageMessage(percentage);

                m_GUIUpdateEvents.SendTimeLeftMessage(EngineCalculateTimeRemaining());

                m_GUIUpdateEvents.SendTransferRateMessage(EngineCalculateTransferRate());

                Thread.Sleep(100);

            }

            // These fixed steps (9% before SendCRC, 10% after it) continue the 0–10% checksum
            // range before the upload engine starts at 10%.
            m_GUIUpdateEvents.SendPercentageMessage(FTPAgent.RawToPercentageStr(9, 100));

            if (m_CRCEngineThreadRequestToStop) return;

            // send CRC file to ftp - retrieve CRC and delete itempty

            SendCRC();

            m_GUIUpdateEvents.SendPercentageMessage(FTPAgent.RawToPercentageStr(10, 100));

            if (m_CRCEngineThreadRequestToStop) return;

            // All agents are stopped before the upload engine starts, so no checksum work overlaps
            // the upload pass.
            for (int i = 0; i < m_uploadThreadsList.Count; i++)
            {
                m_uploadThreadsList[i].StopTransfering();
            }

            m_GUIUpdateEvents.SendUpdateMessage(FTPAgent.LocalLanguage.CRC_FINISHED.ToLangString());

            if (m_CRCEngineThreadRequestToStop) return;

            // The upload engine is started only from here, after the checksum list has been sent.
            // A stop request at any of the checks above prevents the upload entirely.
            m_uploadEngineThreadRequestToStop = false;            
            m_uploadEngineThread = new Thread(UploadPoolThreadEngine);
            m_uploadEngineThread.IsBackground = true;
            m_uploadEngineThread.Start();

            LogWriter.WriteLog("Debug", "Main Upload manager's thread has ended", 1);
        }

        // this method runs in a seperate thread taking care of the upload itself ,handling errors and restarts 
        private void UploadPoolThreadEngine()
        {
            LogWriter.WriteLog("Debug", "main upload manager's thread has started", 1);
            bool OrderProcessHasFinished = false;
            int uploaderIndx = 0;
            // The sample time starts now but is moved by EngineCalculateTimeRemaining at most once
            // a second. TimeTookToUpload measures up to the last such sample.
            m_timeUploadSampled = DateTime.Now;
            DateTime timeToNotify = DateTime.Now;
            bool nofityInternetDown = false;

            m_LastTimeRemainingCheck = TimeSpan.FromDays(2);
            m_LastTimeTransRateSampled = DateTime.Now;
            m_lastBitsUploaded = 0;
            m_lastBitsPerSec = 0;

            // The counter is reset here because the checksum phase used it to count checked bytes.
            // Upload progress therefore starts from zero.
            m_currentUploadCompleted = 0;

            ulong[] currentUploadedSizes = new ulong[m_uploadThreadsList.Count];

            // all of these are needed to recover from errors
            DateTime[] lastUploadActivity = new DateTime[m_uploadThreadsList.Count];

            DateTime[] startedUpload = new DateTime[m_uploadThreadsList.Count];

            for (int i = 0; i < m_uploadThreadsList.Count; i++)
            {
                currentUploadedSizes[i] = 0;
                lastUploadActivity[i] = DateTime.Now;
            }
            // this flag is used to calculate the current uploaded size , not counting the AddCurrentUpload of finished or not running FTP agents
            m_currentlyUnfinishedUpload = 0;

            if (m_uploadEngineThreadRequestToStop)
                return;

            // as long as we have something to upload - create the upload threads to hang on.
            while (!OrderProcessHasFinished)
            {
                if (m_uploadEngineThreadRequestToStop)
                    return;

                // checking if finished uploading all files - as long as we haven't finished marking order as done.
                OrderProcessHasFinished = EngineHasFinishedUploading(m_filesToUploadIndexes);

                uploaderIndx = 0;

                // clearing total unfinished upload from previos run
                m_currentlyUnfinishedUpload = 0;

                // as long as we are not requested to exit.
                while (!OrderProcessHasFinished && uploaderIndx < m_uploadThreadsList.Count)
                {
                    if (m_uploadEngineThreadRequestToStop)
                        return;

                    // setting ref of manager thread to the upload thread
                    FTPAgent current = m_uploadThreadsList[uploaderIndx];

                    bool timedOut = false;

                    // if current thread finished uploading
                    if (!current.IsRunning)
                    {
                        // if completed uploading file update file as completed and assign new file to upload
                        if (current.Completed )
                        {
                            CrossPlatform.Tracer.Trace("locking m_ListLock");
                            lock (this.m_listLock)
                            {
                                // check that the file that was written as completed really was a file to upload this session
                                int indxFound = Array.IndexOf(m_filesToUploadIndexes, current.ItemIndex);

                                // A completion is booked only if the file belongs to this
                                // session's index list. This prevents a late result from an agent
                                // left over from an earlier selection from changing the counters.
                                if (indxFound != -1)
                                {
                                    // Only a fresh completion shows the connection works; an idle
                                    // agent keeps saying Completed for its last file.
                                    timeToNotify = DateTime.Now;
                                    m_fileStatusList[current.ItemIndex] = FileStatus.Completed;
                                    m_fileCompletedList[current.ItemIndex] = true;


                                    m_GUIUpdateEvents.SendItemMessage(FTPAgent.LocalLanguage.UPLOADING_COMPLETED.ToLangString(), current.ItemIndex);

                                    if (current.SuposedToCheckCRC)
                                    {
                                        if (current.IsCRCReady)
                                        {
                                            m_fileCRCList[current.ItemIndex] = current.CRCCheckSum;
                                            m_fileCRCListReady[current.ItemIndex] = true;
                                        }
                                    }
                                    // set ini file - thus saving to file
                                    m_orderSettings.SetData(m_orderID, m_fileList[current.ItemIndex], "1");
                                    // Each completion is saved to the INI file at once, so a crash
                                    // or connection drop resumes without re-sending this file.
                                    m_orderSettings.SaveData();

                                    //incrementing bytes for finished upload
                                    m_currentUploadCompleted += current.BytesCompleted;

                                    //removing finished file from list.
                                    m_filesToUploadIndexes[indxFound] = -1;

                                    // incrementing number of finished files counter

                                    m_finishedCounter++;
                                }
                            }
                            CrossPlatform.Tracer.Trace("unlocking m_ListLock");
                        }

                        // if finished uploading but didn't complete task - assign same file for upload again or new file
                        // hack for multi threaded server connection timeout
                        if (!current.Completed)
                        {
                            // ItemIndex -1 means the agent was never assigned a file, so it gets a
                            // fresh one immediately.
                            if (current.ItemIndex == -1)
                            {
                                EngineAssignNewUpload(current);

                                startedUpload[uploaderIndx] = DateTime.Now;
                            }
                            else
                            {
                                // A failed file is restarted only after RestartInterval seconds
                                // since its last start, and with an increased timeout factor. This
                                // keeps a dropped connection from being hammered with reconnects.
                                if (DateTime.Compare(DateTime.Now, startedUpload[uploaderIndx].AddSeconds(m_FTPSettings.RestartInterval)) > 0)
                                {
                                    EngineAssignNewUpload(current, true);

                                    startedUpload[uploaderIndx] = DateTime.Now;

                                    m_GUIUpdateEvents.SendItemMessage(FTPAgent.LocalLanguage.CONNECTING.ToLangString(), current.ItemIndex);
                                }

                                // The connection-lost event fires at most once per NotifyInterval.
                                // nofityInternetDown makes sure exactly one connection-found event
                                // follows when an agent is running again.
                                if (DateTime.Compare(DateTime.Now, timeToNotify.AddSeconds(m_FTPSettings.NotifyInterval)) > 0)
                                {
                                    timeToNotify = DateTime.Now;
                                    nofityInternetDown = true;
                                    m_GUIUpdateEvents.SendEventMessage(FTPManagerMessageArgs.EventType.NotifyInternetConnectionLost, "");
                                }
                            }
                        }
                        else
                        {
                            EngineAssignNewUpload(current);

                            startedUpload[uploaderIndx] = DateTime.Now;
                        }


                    }
                    else
                    {
                        m_GUIUpdateEvents.SendUpdateMessage(FTPAgent.LocalLanguage.UPLOADING.ToLangString());

                        if (nofityInternetDown)
                        {
                            nofityInternetDown = false;
                            m_GUIUpdateEvents.SendEventMessage(FTPManagerMessageArgs.EventType.NotifyInternetConnectionFound, "");
                        }
                        // calculating unfinished bytes uploaded for GUI display

                        m_currentlyUnfinishedUpload += current.BytesCompleted;

                        // The agent counts as stalled only when its byte count has not moved for
                        // TransferTimeout seconds. An agent busy checksumming is never treated as
                        // stalled, because checksumming does not advance the count.
                        if (currentUploadedSizes[uploaderIndx] == current.BytesCompleted)
                        {
                            if (DateTime.Compare(DateTime.Now, lastUploadActivity[uploaderIndx].AddSeconds(m_FTPSettings.TransferTimeout)) > 0)
                            {
                                if (!current.IsCheckingCRC)
                                    timedOut = true;
                            }
                        }
                        else
                        {
                            currentUploadedSizes[uploaderIndx] = current.BytesCompleted;
                            lastUploadActivity[uploaderIndx] = DateTime.Now;
                        }

                        if (timedOut)
                        {
                            m_GUIUpdateEvents.SendItemMessage(FTPAgent.LocalLanguage.CONNECTING.ToLangString(), current.ItemIndex);

                            currentUploadedSizes[uploaderIndx] = current.BytesCompleted;
                            lastUploadActivity[uploaderIndx] = DateTime.Now;

                            if (DateTime.Compare(DateTime.Now, timeToNotify.AddSeconds(m_FTPSettings.NotifyInterval)) > 0)
                            {
                                timeToNotify = DateTime.Now;
                                nofityInternetDown = true;
                                m_GUIUpdateEvents.SendEventMessage(FTPManagerMessageArgs.EventType.NotifyInternetConnectionLost, "");
                            }

                            // assigning new upload
                            EngineAssignNewUpload(current);

                            startedUpload[uploaderIndx] = DateTime.Now;
                        }
                        else
                        {
                            timeToNotify = DateTime.Now;
                        }

                        // if the file's index is -1 we are currently waiting for a thread to become free
                        // and running , update the status and
                        string status = LocalLanguage.ERROR.ToLangString();
                        string percentage = "0.0 %";
                        string timeLeft = string.Empty;
                        // The three values are read together under the agent's lock so status,
                        // percentage and time left come from one update.
                        lock (current)
                        {
                            status = current.Status;
                            percentage = current.Percentage;
                            timeLeft = current.TimeLeft;
                        }
                        if (current.ItemIndex != -1)
                        {
                            // The percentage with time left ("||"-separated) is shown only while
                            // the status says uploading and the progress is not exactly "0.0 %".
                            // Otherwise the plain status text is shown.
                            if (status.IndexOf(FTPAgent.LocalLanguage.UPLOADING.ToLangString()) != -1 && percentage != "0.0 %")
                            {
                                m_GUIUpdateEvents.SendItemMessage(percentage + "||" + timeLeft, current.ItemIndex);
                            }
                            else
                            {
                                m_GUIUpdateEvents.SendItemMessage(status, current.ItemIndex);
                            }
                        }
                    }

                    // continues to next thread
                    uploaderIndx++;
                }


                // The bar spends its first 10% on the checksum phase. The raw upload share is
                // mapped into the remaining range by p + (100 - p) / 10, so 0 maps to 10, 50 to 55
                // and 100 to 100.
                float currentDisplayPercentage = FTPAgent.RawToPercentage(BytesUploaded, m_currentUploadSize);

                // just for visual hack
                currentDisplayPercentage += ((float)100 - currentDisplayPercentage) / 10;
                // The final steps are held back so the bar cannot show done before the wrap-up
                // runs. A raw 100 becomes 100, then 99, then 98. This lines up with the fixed 98
                // sent after the loop and the 100 sent after WrapUpOrder.
                if (currentDisplayPercentage > 90)
                {
                    currentDisplayPercentage--;
                }
                if (currentDisplayPercentage > 96)
                {
                    currentDisplayPercentage--;
                }                

                string percentageStr = FTPAgent.RawPercentageToStr(currentDisplayPercentage);
                
                m_GUIUpdateEvents.SendPercentageMessage(percentageStr);

                m_GUIUpdateEvents.SendTimeLeftMessage(EngineCalculateTimeRemaining());

                m_GUIUpdateEvents.SendTransferRateMessage(EngineCalculateTransferRate());

                Thread.Sleep(100);

            }

            if (m_uploadEngineThreadRequestToStop)
                return;

            m_GUIUpdateEvents.SendPercentageMessage(FTPAgent.RawToPercentageStr(98, 100));

            // WrapUpOrder itself checks whether every file of the order is completed, so a partial
            // selection never sends Finished.txt.
            WrapUpOrder();

            if (m_uploadEngineThreadRequestToStop)
                return;

            // last update
            m_GUIUpdateEvents.SendPercentageMessage(FTPAgent.RawToPercentageStr(100, 100));
            // The average rate is taken over the whole run, from the start of the checksum phase
            // to the last sample, and formatted with the same 1024-based size units.
            ulong bitsPerSecs = TransferStatistics.TransferRatePerSec(m_timeUploadStarted, m_timeUploadSampled, 0, BytesUploaded);

            m_GUIUpdateEvents.SendTransferRateMessage(FTPAgent.LocalLanguage.RESULT_TRANSFER_RATE.ToLangString() + " " + SizeToStrSize(bitsPerSecs));

            m_GUIUpdateEvents.SendTimeLeftMessage(FTPAgent.LocalLanguage.RESULT_TIME_TOOK_TO_UPLOAD.ToLangString() + " " + TimeTookToUpload);

            ShutDownThreads();

            // tying to login - and open the specific URL.
            if (m_uploadEngineThreadRequestToStop)
                return;

            // The pay dialog is modal and opens on this worker thread. The finished event below is
            // raised only after it closes.
            RunUrlPay();

            if (m_uploadEngineThreadRequestToStop)
                return;

            m_GUIUpdateEvents.SendUpdateMessage(FTPAgent.LocalLanguage.FTP_UPLOADER_Finished.ToLangString());

            // All files of the order are checked, not just this session's selection, to tell full
            // completion from partial completion.
            if (HasFinishedUploadingOrder())
            {
                m_GUIUpdateEvents.SendEventMessage(FTPManagerMessageArgs.EventType.UploadOrderFinished, m_orderID);
            }
            else
            {
                m_GUIUpdateEvents.SendEventMessage(FTPManagerMessageArgs.EventType.UploadOrderPartialyFinished, m_orderID);
            }
            

            LogWriter.WriteLog("Debug", "Main Upload manager's thread has ended", 1);
        }

        // return the next file to upload in the list
        private int EngineGetNextFileToUpload()
        {
            // return -1 if all were uploaded
            int currFileIndx = -1;
            int indx = 0;

            CrossPlatform.Tracer.Trace("locking m_ListLock");
            lock (this.m_listLock)
            {

                while (indx < m_filesToUploadIndexes.Length && currFileIndx == -1)
                {
                    if (m_filesToUploadIndexes[indx] != -1)
                    {
                        FileStatus currstatus = m_fileStatusList[m_filesToUploadIndexes[indx]];

                        if (!m_fileCompletedList[m_filesToUploadIndexes[indx]])
                        {
                            // Only Not_Started and Completed statuses are eligible, and only while
                            // the completed flag is false. Is_Running files already belong to an
                            // agent. An entry of -1 means the file is already done in this
                            // session.
                            if (currstatus == FileStatus.Not_Started ||
                                currstatus == FileStatus.Completed)
                                currFileIndx = m_filesToUploadIndexes[indx];
                        }
                    }
                    indx++;
                }
            }
            CrossPlatform.Tracer.Trace("unlocking m_ListLock");
            LogWriter.WriteLog("Debug", "Next file to upload returned index " + currFileIndx.ToString(), 5);

            return currFileIndx;

        }

        // sends CRC file to the FTP and deletes other CRC's
        private bool SendCRC()
        {
            LogWriter.WriteLog("Debug", "Sending CRC File to FTP", 1);
            
            m_GUIUpdateEvents.SendUpdateMessage(FTPAgent.LocalLanguage.CRC_SENDING_LIST.ToLangString());

            // The first upload agent is borrowed for listing and deleting, so the list must not be
            // empty when this runs.
            FTPAgent checkCRC = m_uploadThreadsList[0];

            string[] CRCFileList = null;

            // DirEx and DeleteFileEx block until a call returns within the timeout or a stop is
            // requested, so this method can wait indefinitely while the connection is down.
            CRCFileList = DirEx(checkCRC, OrderId, m_FTPSettings.TransferTimeout, m_FTPSettings.NotifyInterval);

            if (CRCFileList != null)
            {

                bool hasFinished = false;

                bool allFilesSelected = false;

                bool allFilesCompleted = false;

                int CompletedFilesAsChecked = 0;

                // check of CRC files are finished, updating status
                // check if a finish txt file exists.

                int j = 0;
                // Only an entry that ends with "Finished.txt" counts; a name merely containing it
                // does not.
                while (!hasFinished && j < CRCFileList.Length)
                {
                    int index = CRCFileList[j].LastIndexOf("Finished.txt");
                    index = CRCFileList[j].LastIndexOf("Finished.txt");
                    if (index != -1)
                    {
                        if (index == (CRCFileList[j]).Length - ("Finished.txt").Length)
                            hasFinished = true;
                    }
                    j++;
                }

                // check for all files in flienamelist if selected for upload.
                allFilesSelected = m_filesToUploadIndexes.Length == m_fileTrueNameList.Count;


                // go over files status!
                CompletedFilesAsChecked = 0;
                for (int i = 0; i < m_fileStatusList.Count; i++)
                {
                    if (m_fileStatusList[i] == FileStatus.Completed)
                        CompletedFilesAsChecked++;
                }

                allFilesCompleted = m_fileStatusList.Count == CompletedFilesAsChecked;

                // correcting hack - as status of all Files trump the filename list.
                if (!hasFinished && allFilesCompleted && allFilesSelected)
                {
                    for (int i = 0; i < m_fileCompletedList.Count; i++)
                    {
                        m_fileCompletedList[i] = true;
                    }
                }

                List<string> deletFiles = new List<string>();
                // go over CRC files to see if they need deleting.
                for (int i = 0; i < CRCFileList.Length; i++)
                {

                    // if found the file as a CRC txt , delete it!
                    if (CRCFileList[i].ToLower().IndexOf("crc_") != -1 &&
                        CRCFileList[i].ToLower().IndexOf(".txt") != -1)
                    {
                        // add file to delete file list
                        deletFiles.Add(CRCFileList[i]);
                    }
                }

                if (m_CRCEngineThreadRequestToStop) return true;


                // delete the old CRC files
                for (int i = 0; i < deletFiles.Count; i++)
                {
                    DeleteFileEx(checkCRC, deletFiles[i], m_FTPSettings.TransferTimeout, m_FTPSettings.NotifyInterval);
                }

            }

            // ok deleted CRC - now finished file..

            string toBeFinishedPath = m_FTPSettings.FTPWorkDir;
            toBeFinishedPath = toBeFinishedPath + OrderId + "/Finished.txt";
            // Finished.txt is removed before the new checksum list is uploaded, so the server
            // never sees a finished marker next to a list from an earlier run.
            DeleteFileEx(checkCRC, toBeFinishedPath, m_FTPSettings.TransferTimeout, m_FTPSettings.NotifyInterval);

            // send CRC file
            m_GUIUpdateEvents.SendUpdateMessage(FTPAgent.LocalLanguage.CRC_CALCULATING_CHECKSUM_OF_ORDER.ToLangString());


            // Local CRC*.txt files from earlier runs are removed so the list written below starts
            // empty.
            string[] deleteFiles = Directory.GetFiles(m_orderPath, "CRC*.txt");
            for (int i = 0; i < deleteFiles.Length; i++)
            {
                File.Delete(deleteFiles[i]);
            }

            string CRCFilePath = Path.Combine(m_orderPath, "CRC_.txt");

            // creating CRC List and sending it.
            CfgFileParser CRCFile = new CfgFileParser();

            CRCFile.OpenFile(CRCFilePath, FileMode.Create);

            for (int i = 0; i < m_fileCRCList.Count; i++)
            {
                string filePath = m_fileTruePathList[i];
                string fileCRC = m_fileCRCList[i].ToString();
                // Remote paths in the list always use backslashes, whatever the local separator
                // is.
                filePath = filePath.Replace(CrossPlatform.OsUtils.DirSepChr, '\\');

                 CRCFile.SetData("CRC_CHECKSUM", filePath, fileCRC);
            }

            CRCFile.SaveData();
            CRCFile.CloseFile();
            CRCFile = null;

            System.Threading.Thread.Sleep(100);
            // calculatiing hash algo
            string hashStr = CRCTool.GetDefaultCRCStrEx(CRCFilePath);

            // A failed hash is detected by the localized ERROR text in the result. The message
            // stays visible for 3 seconds, and then nothing is sent.
            if (hashStr.IndexOf(LocalLanguage.ERROR.ToLangString()) != -1)
            {
                m_GUIUpdateEvents.SendUpdateMessage(FTPAgent.LocalLanguage.CRC_FAILED_ALGO.ToLangString() + hashStr);
                System.Threading.Thread.Sleep(3000);
                return false;
            }


            // adding hash to file
            string crcHashPath = Path.Combine(m_orderPath, "CRC_" + hashStr + ".txt");

            // possibly deleting the file if it exists.
            if (File.Exists(crcHashPath)) File.Delete(crcHashPath);

            // Move the file
            File.Move(CRCFilePath, crcHashPath);

            // sending CRC txt File
            SendSpecialFile(crcHashPath, FTPAgent.LocalLanguage.CRC_SENDING.ToLangString());


            return true;


        }

        // tries to delete files
        private bool DeleteFileEx(FTPAgent agent, string FilePath, int timeout, int ConnectionLostMessageTimeInterval)
        {
            LogWriter.WriteLog("Debug", "Asked to delete file " + FilePath, 3);

            DateTime sampled = DateTime.Now;
            bool response = false;
            bool work = false;
            bool stillLost = false;

            while (!work && !m_CRCEngineThreadRequestToStop)
            {
                DateTime tryingToDeleteTime = DateTime.Now;
                response = agent.DeleteFile(FilePath,
                                            timeout);
                // A call is retried only when it took longer than timeout seconds. A call that
                // returns in time ends the loop, whatever its result. The connection-lost event
                // fires at most once per interval.
                if (DateTime.Compare(DateTime.Now, tryingToDeleteTime.AddSeconds(timeout)) > 0)
                {

                    if (DateTime.Compare(DateTime.Now, sampled.AddSeconds(ConnectionLostMessageTimeInterval)) > 0)
                    {
                        LogWriter.WriteLog("Error", "Connection is timed out for too long while trying to perform Dir", 1);
                        stillLost = true;
                        m_GUIUpdateEvents.SendEventMessage(FTPManagerMessageArgs.EventType.NotifyInternetConnectionLost, "");
                        sampled = DateTime.Now;
                    }

                    // do nothing here - or get stuck.
                }
                else
                {
                    work = true;

                    if (stillLost)
                        m_GUIUpdateEvents.SendEventMessage(FTPManagerMessageArgs.EventType.NotifyInternetConnectionFound, "");
                }
            }

            return response;
        }


        // tries to extract the dir until succesful ( will stall the server if error occurs )
        private string[] DirEx(FTPAgent agent, string OrderId, int timeout, int ConnectionLostMessageTimeInterval)
        {
            LogWriter.WriteLog("Debug", "Performing smart Dir for " + OrderId, 3);

            string[] res = null;

            DateTime sampled = DateTime.Now;
            bool work = false;
            bool stillLost = false;

            while (!work && !m_CRCEngineThreadRequestToStop)
            {
                DateTime tryingToDirTimeCompleted = DateTime.Now;
                // The agent gets one extra second over the timeout used below, so a listing that
                // ends right at its own limit is still measured as in time.
                res = agent.Dir(OrderId, timeout+1);
                if (DateTime.Compare(DateTime.Now, tryingToDirTimeCompleted.AddSeconds(timeout)) > 0)
                {

                    if (DateTime.Compare(DateTime.Now, sampled.AddSeconds(ConnectionLostMessageTimeInterval)) > 0)
                    {
                        LogWriter.WriteLog("Error", "Connection is timed out for too long while trying to perform Dir", 1);
                        stillLost = true;
                        m_GUIUpdateEvents.SendEventMessage(FTPManagerMessageArgs.EventType.NotifyInternetConnectionLost, "");
                        sampled = DateTime.Now;
                    }

                    // do nothing here - or get stuck.
                }
                else
                {
                    // A connection-found event follows only when a connection-lost event was
                    // raised during this call.
                    work = true;

                    if (stillLost)
                        m_GUIUpdateEvents.SendEventMessage(FTPManagerMessageArgs.EventType.NotifyInternetConnectionFound, "");
                }
            }


            return res;

        }

        // this method is used to notify the upload team with the special "Finished File".
        private bool WrapUpOrder()
        {
            // Nothing is sent unless every file of the order is completed. It still returns true,
            // so the caller goes on to the pay step.
            if (!HasFinishedUploadingOrder())
            {
                LogWriter.WriteLog("Debug", "Finished uploading files but havn't finished uploading order", 2);
                return true;
            }

            LogWriter.WriteLog("Debug", "Wrapping up uploading", 2);
            // finishing order and creating a special empty file
            m_GUIUpdateEvents.SendUpdateMessage(FTPAgent.LocalLanguage.FTP_FINISHING_ORDER.ToLangString());

            // it has to be like this as some customers aren't conventionalists !
            string specialFileName = Path.Combine(m_orderPath, "Finished.txt");

            try
            {
                // Finished.txt is an empty marker file. A creation failure is only logged, and the
                // send below is still attempted.
                File.Create(specialFileName).Close();
            }
            catch (Exception e)
            {
                LogWriter.WriteLog("Error", "Error Creating file " + specialFileName + " , " +
                    e.Message, 1);
            }

            // sending special file
            SendSpecialFile(specialFileName, FTPAgent.LocalLanguage.FTP_UPLOADING_FINISHED_FILE.ToLangString());

            return true;
        }

        public void RunUrlPay()
        {
            // The pay page opens only when both a URL and an order id are set.
            if (m_PayUrl == string.Empty)
                return;

            if (m_orderID == string.Empty)
                return;

            EndFTPPayDlg payDlg = new EndFTPPayDlg(m_PayUrl, m_orderID);
            payDlg.ShowDialog();
        }

        // this method sends a special file to the ftp as part of the protocol, the server will create special events.
        private bool SendSpecialFile(string FileName, string UploadText)
        {
            LogWriter.WriteLog("Debug", "Asked to send special file " + FileName, 3);

            DateTime sampled = DateTime.Now;

            // stop uploading if uploading
            if (this.m_specialFileUploader != null)
            {
                this.m_specialFileUploader.StopTransfering();
            }

            sampled = DateTime.Now;

            // send finished file to main thread - this section needs to become mutex!!!
            m_specialFileUploader = CreateUploadThread();
            m_specialFileUploader.StartTransfering(FileName, m_orderID, 0, false, false);

            bool done = false;

            bool inalert = false;

            DateTime lastActivity = DateTime.Now;
            ulong currActivity = 0;

            // this is the main loop that will keep us here until the upload is complete
            while (!done)
            {
                // This blocks until the file completes. A stop request to either engine thread
                // also returns true, so callers cannot tell that case from success.
                if (m_uploadEngineThreadRequestToStop || m_CRCEngineThreadRequestToStop)
                    return true;

                if (!m_specialFileUploader.IsRunning)
                {
                    // check if finished
                    if (m_specialFileUploader.Completed)
                    {
                        // stop main loop!
                        done = true;
                    }
                    else
                    {
                        // try to reassign the same file again
                        if (DateTime.Compare(DateTime.Now, m_specialFileUploader.TimeTransferStarted.AddSeconds(m_FTPSettings.RestartInterval)) > 0)
                        {
                            m_specialFileUploader.StartTransfering(FileName, m_orderID, 0, false, false);
                        }

                        // writing message
                        m_GUIUpdateEvents.SendUpdateMessage(UploadText + m_specialFileUploader.Status);
                    }


                }
                else
                {
                    if (currActivity == m_specialFileUploader.BytesCompleted)
                    {

                        // try to recover from upload error
                        if (DateTime.Compare(DateTime.Now, lastActivity.AddSeconds(m_FTPSettings.TransferTimeout)) > 0)
                        {
                            // writing warning
                            m_GUIUpdateEvents.SendUpdateMessage(UploadText + FTPAgent.LocalLanguage.CONNECTING.ToLangString());

                            currActivity = m_specialFileUploader.BytesCompleted;
                            lastActivity = DateTime.Now;

                            m_specialFileUploader.StartTransfering(FileName, m_orderID, 0, false, false);

                            // to flicker inet message!
                            if (DateTime.Compare(DateTime.Now, sampled.AddSeconds(m_FTPSettings.NotifyInterval)) > 0)
                            {
                                sampled = DateTime.Now;
                                inalert = true;
                                m_GUIUpdateEvents.SendEventMessage(FTPManagerMessageArgs.EventType.NotifyInternetConnectionLost, "");
                            }

                        }

                    }
                    else
                    {
                        // refresh last activity
                        currActivity = m_specialFileUploader.BytesCompleted;
                        lastActivity = DateTime.Now;
                        if (inalert)
                        {
                            inalert = false;
                            m_GUIUpdateEvents.SendEventMessage(FTPManagerMessageArgs.EventType.NotifyInternetConnectionFound, "");
                        }
                    }

                    m_GUIUpdateEvents.SendUpdateMessage(UploadText + m_specialFileUploader.Status);
                }
                System.Threading.Thread.Sleep(300);
            }

            // This sends the connection-found event that pairs with a connection-lost event still
            // open when the upload completed.
            if (inalert)
            {
                m_GUIUpdateEvents.SendEventMessage(FTPManagerMessageArgs.EventType.NotifyInternetConnectionFound, "");
            }

            // Done , can continue to next state

            return true;
        }


        // helper method to create an upload thread
        private FTPAgent CreateUploadThread()
        {
            // Each agent gets its own copy of the settings, so timeout-factor changes on one agent
            // do not affect the others.
            return new FTPAgent(new FTPSettings(m_FTPSettings));
        }
        
        #endregion

        #region upload engine helper methods

        private string EngineCalculateTimeRemaining()
        {
            // The time-left estimate is recalculated at most once a second. Calls in between
            // return the cached value, so the GUI loop, which ticks every 100 ms, does not make
            // the display jitter.
            if (DateTime.Now.Subtract(TimeSpan.FromSeconds(1)).CompareTo(m_timeUploadSampled) < 0)
            {
                return TransferStatistics.ToTimeLeftStr(m_LastTimeRemainingCheck);
            }

            m_timeUploadSampled = DateTime.Now;

            TimeSpan currTimeLeft = TransferStatistics.TimeLeft(m_timeUploadStarted,
                                                          m_timeUploadSampled,
                                                          BytesUploaded,
                                                          CurrentUploadSize);

            double diffTimeLeft = currTimeLeft.TotalSeconds - m_LastTimeRemainingCheck.TotalSeconds;
            TimeSpan TimeLeft = m_LastTimeRemainingCheck;
            // if not more the 5 seconds of difference update last check.. so switch only on minimum differences , in order of at least 5 seconds.
            if (diffTimeLeft > 5 || diffTimeLeft < 0)
            {
                TimeLeft = currTimeLeft;
                m_LastTimeRemainingCheck = currTimeLeft;
            }
            // for visual hack.
            if (TimeLeft.TotalSeconds < 1)
                TimeLeft = TimeSpan.FromSeconds(1);

            LogWriter.WriteLog("Debug", "Calculating remaining time to upload . Time left is " + TimeLeft.TotalMinutes.ToString() + " min", 5);

            return TransferStatistics.ToTimeLeftStr(TimeLeft);
        }

        private string EngineCalculateTransferRate()
        {
            LogWriter.WriteLog("Debug", "Calculating current transfer rate", 5);

            // The transfer rate is resampled only when more than 2 seconds have passed since the
            // last sample. It is measured over that window from the byte delta, not from the start
            // of the upload. Between samples the previous rate is shown again.
            if (DateTime.Now.Subtract(TimeSpan.FromSeconds(2)).CompareTo(m_LastTimeTransRateSampled) > 0)
            {
                UInt64 temp = TransferStatistics.TransferRatePerSec(m_LastTimeTransRateSampled, DateTime.Now, m_lastBitsUploaded, BytesUploaded);

                if (m_lastBitsPerSec != temp)
                    LogWriter.WriteLog("Debug", "Calculated current transfer rate . TR is " + SizeToStrSize(temp), 5);

                m_LastTimeTransRateSampled = DateTime.Now;
                m_lastBitsUploaded = BytesUploaded;
                m_lastBitsPerSec = temp;

            }
            
            string res = SizeToStrSize(m_lastBitsPerSec);

            res += "/Sec";

            LogWriter.WriteLog("Debug", "Calculated current transfer rate . TR is " + res, 5);

            return res;
        }

        // this method is used to determain if we have finished uploading all the files.
        private bool EngineHasFinishedUploading(int[] filesToCheckIndex)
        {
            LogWriter.WriteLog("Debug", "Checking if finished uploading", 4);
            int CompletedFiles = 0;

            CrossPlatform.Tracer.Trace("locking m_ListLock");
            lock (this.m_listLock)
            {
                for (int i = 0; i < filesToCheckIndex.Length; i++)
                {
                    // An entry of -1 counts as completed, because finished files are overwritten
                    // with -1 in the index array. An empty array counts as finished.
                    if (filesToCheckIndex[i] != -1)
                    {
                        if (m_fileCompletedList[filesToCheckIndex[i]])
                            CompletedFiles++;
                    }
                    else
                    {
                        CompletedFiles++;
                    }
                }

            }
            CrossPlatform.Tracer.Trace("unlocking m_ListLock");
            // if the number of completed files is the order size
            if (CompletedFiles == filesToCheckIndex.Length)
            {
                return true;
            }

            return false;
        }

        // for use of UploadPoolThreadEngine - assigns a new file to upload for the uploader..
        private void EngineAssignNewUpload(FTPAgent uploader)
        {
            EngineAssignNewUpload(uploader, false);
        }

        private void EngineAssignNewUpload(FTPAgent uploader, bool increaseTimeoutFactor)
        {
            bool foundFile = false;

            int currIndexToUpload = -1;

            bool checkCRCForNewUpload = true;

            if (increaseTimeoutFactor)
            {
                uploader.IncreaseTimeoutFactor();
            }
            else
            {
                uploader.ResetTimeoutFactor();
            }

            // An agent that still holds an unfinished file is restarted on that same file rather
            // than given a new one. A checksum the agent had already finished is kept, so that
            // file is not checked again.
            if (uploader.ItemIndex != -1 && !m_fileCompletedList[uploader.ItemIndex])
            {
                foundFile = true;
                if (uploader.SuposedToCheckCRC)
                {
                    if (uploader.IsCRCReady)
                    {
                        checkCRCForNewUpload = false;
                        m_fileCRCList[uploader.ItemIndex] = uploader.CRCCheckSum;
                        m_fileCRCListReady[uploader.ItemIndex] = true;
                    }
                }
                currIndexToUpload = uploader.ItemIndex;
            }
            else
            {
                // assign new files with thread safe.
                currIndexToUpload = EngineGetNextFileToUpload();

                // if valid index found..
                if (currIndexToUpload != -1)
                {
                    foundFile = true;
                }
            }

            // assign file and write status as doing it.
            if (foundFile)
            {
                uploader.StopTransfering();

                // easier to just remove the OrderId and the file name from the remote path
                string newFilePath = Path.Combine(OrderId , m_fileTruePathList[currIndexToUpload]);
                string tempstr = newFilePath;
                // This drops the file name from the remote path so only the remote directory is
                // passed to the agent. With OrderId "123" and true path "Pictures/a.jpg",
                // "123/Pictures/a.jpg" becomes "123/Pictures". It relies on the true name being
                // the last segment of the true path.
                newFilePath = tempstr.Split(new string[] { CrossPlatform.OsUtils.DirSepStr + m_fileTrueNameList[currIndexToUpload] }, StringSplitOptions.RemoveEmptyEntries)[0];
                
                // A checksum is computed during upload only if none is stored yet, either from
                // this agent or from the INI file.
                if (checkCRCForNewUpload)
                {
                    if (this.m_fileCRCListReady[currIndexToUpload])
                        checkCRCForNewUpload = false;
                }

                // start session for next file to upload!
                uploader.StartTransfering(m_fileList[currIndexToUpload], newFilePath, currIndexToUpload, checkCRCForNewUpload, false);

                // write status to thread safe for finished file
                CrossPlatform.Tracer.Trace("locking m_ListLock");
                lock (this.m_listLock)
                {
                    // The file is marked Is_Running only after StartTransfering has set the
                    // agent's ItemIndex. EngineGetNextFileToUpload skips Is_Running files, so two
                    // agents are never given the same file.
                    m_fileStatusList[uploader.ItemIndex] = FileStatus.Is_Running;
                }
                CrossPlatform.Tracer.Trace("unlocking m_ListLock");
                LogWriter.WriteLog("Debug", "Assigned new file for Uploader . File is " + uploader.FileName, 2);
            }

            // update ini file of new file
            SetConfigData();
        }

        /// <summary>
        /// This is also called when no upload thread exists, which is why StopUploading calls it
        /// again after the thread checks.
        /// </summary>
        private void ShutDownThreads()
        {
            // stop special file uploader
            if (m_specialFileUploader != null)
            {
                m_specialFileUploader.StopTransfering();
                m_specialFileUploader = null;
            }


            // disconnecting and stoping threads
            if (m_uploadThreadsList == null)
                return;

            LogWriter.WriteLog("Debug", "Shutting down FTPUpload Threads", 2);

            CrossPlatform.Tracer.Trace("locking m_uploadThreadsList");
            lock (m_uploadThreadsList)
            {
                for (int i = 0; i < m_uploadThreadsList.Count; i++)
                {
                    m_uploadThreadsList[i].StopTransfering();
                }

                // The list is replaced with a new, empty one rather than cleared, so a running
                // engine loop that still holds the old list is not changed under it.
                if (m_uploadThreadsList.Count != 0)
                    m_uploadThreadsList = new List<FTPAgent>();
            }

            CrossPlatform.Tracer.Trace("locking m_uploadThreadsList");
            m_finishedCounter = 0;
        }
        #endregion



        // event handler
        private void onGUIMessageToSend(FTPManagerMessageArgs status)
        {
            if (this.NewMessage != null)
                NewMessage(status);
        }


        #endregion

    }
}
