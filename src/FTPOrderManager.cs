/*
 * Keeps a queue of upload orders and feeds them one at a time to an FTPUploadManager, which does
 * the transfer itself. Each order is one index across four parallel lists (path, ID, status,
 * submit time). These lists are guarded by m_ListLock and written back to OrderQue.ini by
 * SaveOrderPool, with the submit time as the key in three sections. SetConfig is needed before
 * StartWorking, since it reads the queue folders and loads the saved pool. StartWorking runs two
 * background loops: one turns files dropped in the input folder into queued orders, and the other
 * waits on m_bOrdersNeedsToBeProcessed and starts the resumed or earliest-submitted waiting order.
 * End-of-upload events come back through OnUploadManagerNewMessageRecieved, which updates the
 * status and wakes the worker again, and the program is registered to start at logon while uploads
 * run and removed once nothing is left.
 */
using System;
using System.Collections.Generic;
using CrossPlatform;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Reflection;
using System.Threading;
using TelbeLia.Files;
using TelbeLia.Utilities;

namespace Album_FTP_Uploader
{
    public class FTPOrderManager
    {
        #region Types and Variables
        /// <summary>
        /// Life cycle of one queued order. Only Not_Started orders are picked by the earliest-first
        /// search, and Finished and Canceled orders are left out of GetQueueOrderList unless asked
        /// for. The values are stored in the pool file with ToFileString and read back with
        /// EnumEx.FromFileString.
        /// </summary>
        public enum OrderStatus
        {
            Not_Started = 50080,
            In_Progress,
            Finished,
            Canceled,
        }
        /// <summary>
        /// Its NewMessage is wired in the constructor to the same handler as the upload manager's,
        /// so the cancel and error messages sent through it reach the same handler.
        /// </summary>
        private readonly GUIUpdate m_GUIUpdateEvents;
        private string m_defaultOrderPath;
        public string DefaultOrderPath { get { return m_defaultOrderPath; } }
        /// <summary>
        /// Index into the parallel lists of the order now being uploaded, or -1 when none is.
        /// OrderThreadProcessOrder does nothing while it is not -1, so this value is what keeps
        /// uploads to one at a time.
        /// </summary>
        private int _currentUploadIndex;
        public int CurrentUploadIndex { get { return _currentUploadIndex; } }
        public bool IsCurrentlyUploading { get { return _currentUploadIndex != -1 ? true : false; } }
        public string CurrentTotalStrFileSize { get { if (m_uploadManager != null) return m_uploadManager.TotalStrFileSize; return string.Empty; } }
        public string CurrentOrderId { get { if (m_uploadManager != null) return m_uploadManager.OrderId; return string.Empty; } }
        /// <summary>
        /// After StopWorking sets the upload manager to null, this reports true, and the two
        /// properties above report empty strings.
        /// </summary>
        public bool HasFinishedUploadingOrder { get { if (m_uploadManager == null) return true; return m_uploadManager.HasFinishedUploadingOrder(); } }
        private string m_orderQuePath;
        private string m_inputQuePath;
        /// <summary>
        /// The four lists below are indexed alike: entry i of each describes the same order. They
        /// are appended together under m_ListLock, and this class only changes an entry's status or
        /// time, never removes one, so an index stays valid for the life of the object.
        /// </summary>
        private List<string> m_OrderPathList;
        private List<string> m_OrderIDList;
        private List<OrderStatus> m_OrderStatusList;
        /// <summary>
        /// Submit times as DateTime.ToFileTime values. They are the sort key for the queue (smaller
        /// means earlier) and also the key under which the order is saved in OrderQue.ini.
        /// </summary>
        private List<long> m_OrderSubmittedDateList;
        /// <summary>
        /// Set once any upload has been started; when the queue later runs empty, it makes the
        /// worker send the delayed empty error message.
        /// </summary>
        private bool m_hasStartedUploadingSomething;
        /// <summary>
        /// Guards the four lists; most reads and writes of _currentUploadIndex also happen inside
        /// it. C# locks are reentrant, so methods here that lock can call each other while holding
        /// it.
        /// </summary>
        private readonly object m_ListLock;
        private CfgFileParser m_orderQueParser;
        private FTPUploaderLocalConfig m_localCfg;
        private FTPUploadManager m_uploadManager;
        private Thread m_orderManagerThread;
        private Thread m_inputManagerThread;
        /// <summary>
        /// Outside listener for upload events; while it is null, the handler returns at once and
        /// does not update any order status.
        /// </summary>
        public GUIUpdate.NewMessageHandler NewMessage;
        /// <summary>
        /// Wake-up flag for the worker thread. It is set by m_SetOrderManagerNotReady and polled
        /// and cleared by OrderThreadWaitForOrder. It starts true so that the first pass of the
        /// worker runs without waiting.
        /// </summary>
        private bool m_bOrdersNeedsToBeProcessed;
        #endregion
        #region Constructor
        /// <summary>
        /// Starts with empty lists and empty folder paths; both are filled only by SetConfig
        /// through GetConfigData.
        /// </summary>
        public FTPOrderManager()
        {
            m_localCfg = null;
            _currentUploadIndex = -1;
            m_defaultOrderPath = string.Empty;
            m_orderQuePath = string.Empty;
            m_inputQuePath = string.Empty;
            m_GUIUpdateEvents = new GUIUpdate();
            m_uploadManager = new FTPUploadManager();
            m_orderQueParser = new CfgFileParser();
            m_OrderPathList = new List<string>();

            m_OrderIDList = new List<string>();
            m_OrderStatusList = new List<OrderStatus>();
            m_OrderSubmittedDateList = new List<long>();
            m_hasStartedUploadingSomething = false;
            m_ListLock = new object();
            m_GUIUpdateEvents.NewMessage += OnUploadManagerNewMessageRecieved;
            m_bOrdersNeedsToBeProcessed = true;
        }
        /// <summary>
        /// Finalizer path: aborts both threads, stops the upload manager and saves the pool.
        /// </summary>
        ~FTPOrderManager()
        {
            StopWorking();
        }
        #endregion

        #region Controls
        /// <summary>
        /// Steps run in order: store the config, hook the upload manager's messages, read the
        /// folder paths and load the saved pool, set the pay URL from AlbumMaker.ini, then hand the
        /// config to the upload manager. Returns false when the pool file can't be opened, before
        /// the upload manager gets the config.
        /// </summary>
        public bool SetConfig(FTPUploaderLocalConfig localCfg)
        {
            LogWriter.WriteLog("Debug", "Recieved local config", 2);
            m_localCfg = localCfg;
            m_uploadManager.NewMessage += OnUploadManagerNewMessageRecieved;
            if (!GetConfigData())
            {
                return false;
            }
            m_uploadManager.SetPayUrl(this.GetPayUrl());
            return m_uploadManager.SetLocalConfig(localCfg);
        }
        /// <summary>
        /// Loads an order straight into the upload manager without adding it to the queue.
        /// </summary>
        public void SetOrder(string OrderPath)
        {
            m_uploadManager.SetOrder(OrderPath);
        }
        public void AddOrderToQueue(string OrderPath)
        {
            AddOrderToQueue(FTPUploadManager.ExtractOrderFromPath(OrderPath), OrderPath);
        }
        public void AddOrderToQueue(string OrderId, string OrderPath)
        {
            // Uses the current time as the submit time, so the order sorts after every order
            // already queued with an earlier time.
            AddOrderToQueue(OrderId, OrderPath, DateTime.Now.ToFileTime());
        }
        /// <summary>
        /// Appends the order as Not_Started to all four lists at once so they stay the same length.
        /// It then saves the pool and wakes the worker. m_SetOrderManagerNotReady sleeps 300 ms, so
        /// the caller is held that long.
        /// </summary>
        public void AddOrderToQueue(string OrderId, string OrderPath, long SubmitTime)
        {
            Tracer.Trace("locking m_ListLock");
            lock (m_ListLock)
            {
                m_OrderIDList.Add(OrderId);
                m_OrderStatusList.Add(OrderStatus.Not_Started);
                m_OrderSubmittedDateList.Add(SubmitTime);
                m_OrderPathList.Add(OrderPath);
            }
            Tracer.Trace("unlocking m_ListLock");
            SaveOrderPool();
            m_SetOrderManagerNotReady();
        }
        /// <summary>
        /// Orders are marked Canceled rather than removed, so the indexes of other orders stay
        /// valid. Finished orders are left as they are. If the order being uploaded is among them,
        /// its upload is stopped, a cancel message and an order-finished event are sent, and the
        /// worker is woken to pick the next one. Example: OrdersToDelete {0, 2} with order 0
        /// Finished and order 2 current leaves 0 alone and cancels and stops 2.
        /// </summary>
        public void RemoveOrdersFromQueue(int[] OrdersToDelete)
        {
            var needToStop = false;
            lock (m_ListLock)
            {
                for (var i = 0; i < OrdersToDelete.Length; i++)
                {
                    if (m_OrderStatusList[OrdersToDelete[i]] != OrderStatus.Finished)
                    {
                        m_OrderStatusList[OrdersToDelete[i]] = OrderStatus.Canceled;
                        if (OrdersToDelete[i] == _currentUploadIndex) needToStop = true;
                    }
                }
            }
            if (needToStop)
            {
                m_uploadManager.StopUploading();
                m_GUIUpdateEvents.SendUpdateMessage(OrderStatus.Canceled.ToLangString());

                // Reads the order ID through _currentUploadIndex, so this must run before the
                // index is cleared on the next line.
                m_GUIUpdateEvents.SendEventMessage(FTPManagerMessageArgs.EventType.FTPManagerEvent_OrderFinished, m_OrderIDList[_currentUploadIndex]);
                _currentUploadIndex = -1;
                
                m_SetOrderManagerNotReady();
            }
        }
        /// <summary>
        /// Moves an order to the front of the queue by giving it a submit time one tick before the
        /// earliest Not_Started order. Example: if the best order has time 1000, OrderIndex gets
        /// 999. Nothing changes when no order is Not_Started or OrderIndex already is the best.
        /// Because the time is also the save key, the order is saved under a new key the next time
        /// the pool is saved.
        /// </summary>
        private void SetOrderPriority(int OrderIndex)
        {
            var bestOrder = OrderThreadGetNextOrderToUpload();
            if (bestOrder == -1)
                return;
            if (bestOrder == OrderIndex) return;
            Tracer.Trace("locking m_ListLock");
            lock (m_ListLock)
            {
                m_OrderSubmittedDateList[OrderIndex] = m_OrderSubmittedDateList[bestOrder] - 1;
            }
            Tracer.Trace("unlocking m_ListLock");
        }
        /// <summary>
        /// Stops any running upload and puts that order back to Not_Started, then loads the chosen
        /// order into the upload manager. If loading fails, the worker is woken and nothing is
        /// started. With ReUpload the chosen order is moved to the front, marked In_Progress, saved
        /// and started at once.
        /// </summary>
        public void SwitchSystem(int NewOrderIndex, bool ReUpload)
        {
            Tracer.Trace("locking m_ListLock");
            lock (m_ListLock)
            {
                var origUploadIndex = _currentUploadIndex;
                // always stop uploading, and reset the status
                if (_currentUploadIndex != -1)
                {
                    m_uploadManager.StopUploading();
                    m_OrderStatusList[origUploadIndex] = OrderStatus.Not_Started;
                }
                // then proceed to set the order
                var success = m_uploadManager.SetOrder(m_OrderPathList[NewOrderIndex], m_OrderIDList[NewOrderIndex]);
                // Cleared before the ReUpload check, so without ReUpload no order counts as
                // uploading and the worker is free to choose one on its next pass.
                _currentUploadIndex = -1;
                if (!success)
                {
                    m_SetOrderManagerNotReady();
                    return;
                }
                // if we need to reupload, do it now
                if (ReUpload)
                {
                    // Called while the order still has its old status; if it is Not_Started and
                    // already the earliest, its time is left unchanged.
                    SetOrderPriority(NewOrderIndex);
                    _currentUploadIndex = NewOrderIndex;
                    m_OrderStatusList[NewOrderIndex] = OrderStatus.In_Progress;
                    SaveOrderPool();
                    AddToStartup();
                    m_uploadManager.StartUploading(m_uploadManager.HasFinishedUploadingOrder());
                }
            }
            Tracer.Trace("unlocking m_ListLock");
        }
        /// <summary>
        /// Both threads are background threads, so they do not keep the process alive when the main
        /// program exits. Each loops until aborted by StopWorking.
        /// </summary>
        public void StartWorking()
        {
            m_orderManagerThread = new Thread(OrderManagerMainThread);
            m_inputManagerThread = new Thread(OrderManagerInputThread);
            m_orderManagerThread.IsBackground = true;
            m_inputManagerThread.IsBackground = true;
            m_orderManagerThread.Start();
            m_inputManagerThread.Start();
        }
        /// <summary>
        /// Aborts both loops, stops the upload and drops the upload manager, then saves the pool.
        /// After this, the properties that read the upload manager fall back to their defaults.
        /// </summary>
        public void StopWorking()
        {
            LogWriter.WriteLog("Debug", "Stoping Upload", 2);
            if (m_orderManagerThread != null)
            {
                if (m_orderManagerThread.IsAlive) m_orderManagerThread.Abort();
                m_orderManagerThread = null;
            }
            if (m_inputManagerThread != null)
            {
                if (m_inputManagerThread.IsAlive) m_inputManagerThread.Abort();
                m_inputManagerThread = null;
            }
            if (m_uploadManager != null)
            {
                m_uploadManager.StopUploading();
                m_uploadManager = null;
            }
            SaveOrderPool();
        }
        /// <summary>
        /// Uploads whatever order is loaded in the upload manager: it finds or creates that order's
        /// queue entry, registers at startup and starts the upload through the queue.
        /// </summary>
        public void UploadOrder(bool OverideCompleted)
        {           
            _currentUploadIndex = this.CreateOrderIndex();
            AddToStartup();
            this.StartUploading(_currentUploadIndex);
        }
        /// <summary>
        /// Same as UploadOrder, but only the given file indexes of the loaded order are uploaded.
        /// </summary>
        public void UploadSpecificFiles(int[] filesToUpload)
        {
            _currentUploadIndex = CreateOrderIndex();
            AddToStartup();
            StartUploading(_currentUploadIndex, filesToUpload);
        }
        /// <summary>
        /// Finds the queue entry for the order loaded in the upload manager (CurrentOrderId). The
        /// first matching ID is taken, and a later match replaces it only when that match is
        /// neither Finished nor Canceled. Example: IDs [A, B, A, A] with statuses [Finished, -,
        /// Not_Started, Canceled] give 2. With no match, a new Not_Started entry is appended with
        /// the manager's path and the current time, and the pool is saved.
        /// </summary>
        private int CreateOrderIndex()
        {
            var OrderIndex = -1;
            Tracer.Trace("locking m_ListLock");
            lock (m_ListLock)
            {
                for (var i = 0; i < m_OrderIDList.Count; i++)
                {
                    if (m_OrderIDList[i] != CurrentOrderId)
                        continue;
                    if (OrderIndex == -1)
                    {
                        OrderIndex = i;
                    }
                    else if (m_OrderStatusList[i] != OrderStatus.Finished && m_OrderStatusList[i] != OrderStatus.Canceled)
                    {
                        OrderIndex = i;
                    }
                }
                if (OrderIndex == -1)
                {
                    m_OrderIDList.Add(CurrentOrderId);
                    m_OrderPathList.Add(m_uploadManager.OrderPath);
                    m_OrderStatusList.Add(OrderStatus.Not_Started);
                    m_OrderSubmittedDateList.Add(DateTime.Now.ToFileTime());
                    OrderIndex = m_OrderStatusList.Count - 1;
                    SaveOrderPool();
                }
            }
            Tracer.Trace("unlocking m_ListLock");
            return OrderIndex;
        }
        #endregion

        #region Gets
        /// <summary>
        /// These file lists, sizes and statuses describe the order loaded in the upload manager,
        /// not the queue.
        /// </summary>
        public string[] GetFileNameList()
        {
            LogWriter.WriteLog("Debug", "Recieved request for file names", 3);
            return m_uploadManager.GetFileNameList();
        }
        public string[] GetFileAndPathList()
        {
            LogWriter.WriteLog("Debug", "Recieved request for file and path names", 3);
            return m_uploadManager.GetFileAndPathList();
        }
        public FTPUploadManager.FileStatus[] GetFileStatusList()
        {
            LogWriter.WriteLog("Debug", "Recieved request for file status", 3);
            return m_uploadManager.GetFileStatusList();
        }
        public ulong[] GetFileSizeList()
        {
            LogWriter.WriteLog("Debug", "Recieved request for file sizes", 3);
            return m_uploadManager.GetFileSizeList();
        }
        public string[] GetFileStrSizeList()
        {
            LogWriter.WriteLog("Debug", "Recieved request for file sizes strings", 3);
            return m_uploadManager.GetFileStrSizeList();
        }
        /// <summary>
        /// Copies the list under the lock, so the caller gets a snapshot that the worker threads
        /// cannot change while it is being read.
        /// </summary>
        public string[] GetOrderIdList()
        {
            lock (m_ListLock)
                return m_OrderIDList.ToArray();
        }
        public string[] GetOrderPathList()
        {
            lock (m_ListLock)
                return m_OrderPathList.ToArray();
        }
        public OrderStatus[] GetOrderStatusList()
        {
            lock (m_ListLock)
                return m_OrderStatusList.ToArray();
        }
        // returns the indexes of the orders in the queue, sorted by submission date (earliest first);
        // if GetFinished = true, finished and canceled orders are included as well.
        public int[] GetQueueOrderList(bool GetFinished)
        {
            // The two lists grow in step: addedDate[k] is the submit time of addedIndex[k]. Each
            // kept order is placed by insertion sort.
            var addedIndex = new List<int>();
            var addedDate = new List<long>();

            Tracer.Trace("locking m_ListLock");
            lock (m_ListLock)
            {
                for (var i = 0; i < m_OrderSubmittedDateList.Count; i++)
                {
                    var foundIndex = false;
                    var pos = 0;
                    if (!GetFinished
                        && (m_OrderStatusList[i] == OrderStatus.Finished || m_OrderStatusList[i] == OrderStatus.Canceled)
                        )
                        continue;
                    // Walks to the first stored date that is strictly later and inserts there, or
                    // appends at the end. Equal dates keep list order. Example: dates [30, 10, 20]
                    // give [0], then [1, 0], then [1, 2, 0].
                    while (pos <= addedIndex.Count && !foundIndex)
                    {
                        if (pos == addedIndex.Count)
                        {
                            foundIndex = true;
                        }
                        else if (m_OrderSubmittedDateList[i] < addedDate[pos])	// if there is an order submited later than this one, put it in front
                        {
                            foundIndex = true;
                        }
                        if (foundIndex)
                        {
                            addedDate.Insert(pos, m_OrderSubmittedDateList[i]);
                            addedIndex.Insert(pos, i);
                        }
                        else
                        {
                            pos++;
                        }
                    }  // while - break at the right position
                }	// for i++
            }
            Tracer.Trace("unlocking m_ListLock");
            return addedIndex.ToArray();
        }
        #endregion

        #region Threads

        /// <summary>
        /// Polls the input folder about every 2.1 seconds (2000 ms wait plus 100 ms) and wakes the
        /// worker only when some files were taken in. It never returns; only Abort ends it.
        /// </summary>
        private void OrderManagerInputThread()
        {
            while (true)
            {
                InputThreadWaitForInput();
                if (InputThreadProcessInput())
                    m_SetOrderManagerNotReady();	// processes the notifications, only stopping if there were changes
                Thread.Sleep(100);
            }
        }
        /// <summary>
        /// Each pass waits for the wake-up flag and then tries once to start an order.
        /// </summary>
        private void OrderManagerMainThread()
        {
            while (true)
            {
                OrderThreadWaitForOrder();
                OrderThreadProcessOrder();
                Thread.Sleep(100);
            }
        }

        private void InputThreadWaitForInput()
        {
            Thread.Sleep(2000);
        }
        /// <summary>
        /// Each file in the input folder is one order. Its name gives the ID, its text gives the
        /// order path, and its last write time gives the submit time. The folder is created first
        /// so that listing it works on a fresh setup. Returns true when at least one file was
        /// handled.
        /// </summary>
        private bool InputThreadProcessInput()
        {
            Directory.CreateDirectory(m_inputQuePath);
            var inputs = Directory.GetFiles(m_inputQuePath);
            if (inputs.Length == 0)
                return false;
            for (var i = 0; i < inputs.Length; i++)
            {
                // The order ID is the file name without its last extension, or the whole name
                // when it has no dot.
                var orderId = inputs[i].Substring(inputs[i].LastIndexOf(OsUtils.DirSepChr) + 1);
                // Example: "a.b.txt" gives the ID "a.b", and "abc" stays "abc".
                if (orderId.LastIndexOf('.') != -1)
                    orderId = orderId.Substring(0, orderId.LastIndexOf('.'));
                // The file's last write time becomes the submit time, so files dropped earlier are
                // queued ahead of later ones.
                var fileDate = File.GetLastWriteTime(inputs[i]);
                var fileTime = fileDate.ToFileTime();
                var path = File.ReadAllText(inputs[i]);
                try
                {
                    // If the text can't be turned into a full path, the raw text is kept as the
                    // path and the error is only logged.
                    path = Path.GetFullPath(path);
                }
                catch (Exception e)
                {
                    Tracer.SetErrorLog("On full path retrieval: " + e, 2);
                }
                AddOrderToQueue(orderId, path, fileTime);
                // Deleted after queueing so that the next poll does not add the same order again.
                File.Delete(inputs[i]);
            }
            SaveOrderPool();
            return true; 
        }
        /// <summary>
        /// Sets the worker's wake-up flag, then sleeps 300 ms in the calling thread. When it is
        /// called inside lock (m_ListLock), the lock stays held for that sleep.
        /// </summary>
        private void m_SetOrderManagerNotReady()
        {
            m_bOrdersNeedsToBeProcessed = true;    // say to process the orders
            Thread.Sleep(300);
        }
        /// <summary>
        /// Polls every 300 ms. The flag is cleared only after waking, so a request raised while an
        /// order is being processed causes one more pass.
        /// </summary>
        private void OrderThreadWaitForOrder()
        {
            while (!m_bOrdersNeedsToBeProcessed) Thread.Sleep(300);   // wait for the orders to be processed -> there are events to react to
            Tracer.Trace("** Recieved to process orders (m_bOrdersNeedsToBeProcessed) **");
            m_bOrdersNeedsToBeProcessed = false;
        }
        /// <summary>
        /// Prefers an order already In_Progress (for example one loaded that way from the pool
        /// file), then the earliest Not_Started one.
        /// </summary>
        private void OrderThreadProcessOrder()
        {
            // if there is any order in progress skip it
            if (_currentUploadIndex != -1) return;

            // looking for one unfinished order in progress 
            var bestOrder = OrderThreadGetUnfinishedOrder();
            // if no order is in progress, get the next oldest order possible
            if (bestOrder == -1) bestOrder = OrderThreadGetNextOrderToUpload();
            // if we still havent found any order, do clean up and return (all orders are finished)
            if (bestOrder == -1)
            {
                // Queue is empty: the startup entry is removed. If anything was uploaded since
                // this object started, the worker waits 15 seconds and sends an empty error
                // message. This repeats on every later empty pass, since the flag is never reset.
                RemoveFromStartup();
                if (m_hasStartedUploadingSomething)
                {
                    Thread.Sleep(15000);
                    m_GUIUpdateEvents.SendErrorMessage(string.Empty, FTPManagerMessageArgs.Recomendation.None);
                }
                return;
            }
            // otherwise, start uploading the decided order
            StartUploading(bestOrder);
        }

        /// <summary>
        /// Linear scan for the smallest submit time among Not_Started orders. The strict comparison
        /// keeps the lower index on ties. Returns -1 when no order is Not_Started. returnVal is the
        /// loop counter, and idx is the result.
        /// </summary>
        private int OrderThreadGetNextOrderToUpload()
        {
            long bestVal = long.MaxValue;
            var returnVal = 0;
            var idx = -1;
            Tracer.Trace("locking m_ListLock");
            lock (m_ListLock)
            {
                // select the not started order submitted earliest
                while (returnVal < m_OrderSubmittedDateList.Count)
                {
                    if (m_OrderStatusList[returnVal] == OrderStatus.Not_Started)
                    {
                        if (m_OrderSubmittedDateList[returnVal] < bestVal)
                        {
                            bestVal = m_OrderSubmittedDateList[returnVal];
                            idx = returnVal;
                        }
                    }
                    returnVal++;
                }
            }
            Tracer.Trace("unlocking m_ListLock");
            return idx;
        }
        /// <summary>
        /// Returns the first In_Progress index in list order, or -1.
        /// </summary>
        private int OrderThreadGetUnfinishedOrder()
        {
            var returnVal = -1;
            var i = 0;
            Tracer.Trace("locking m_ListLock");
            lock (m_ListLock)
            {
                while (returnVal == -1 && i < m_OrderStatusList.Count)
                {
                    if (m_OrderStatusList[i] == OrderStatus.In_Progress)
                        returnVal = i;
                    i++;
                }
            }
            Tracer.Trace("unlocking m_ListLock");
            return returnVal;
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Marks the order In_Progress and current, moves it ahead of the waiting orders, and loads
        /// it into the upload manager. An order with an empty ID takes the ID the manager works out
        /// from its path. On success only the given files are uploaded, and on failure the order is
        /// Canceled and the worker is woken.
        /// </summary>
        private void StartUploading(int OrderIndex, int[] FileIndex)
        {
            Tracer.Trace("locking m_ListLock");
            lock (m_ListLock)
            {
                _currentUploadIndex = OrderIndex;
                m_OrderStatusList[OrderIndex] = OrderStatus.In_Progress;
                // The order is already In_Progress here, so it is compared with the earliest other
                // Not_Started order and given a time one tick before it; with none waiting, its
                // time stays.
                SetOrderPriority(OrderIndex);
                bool success;
                if (m_OrderIDList[OrderIndex] == string.Empty)
                {
                    success = m_uploadManager.SetOrder(m_OrderPathList[OrderIndex]);
                    m_OrderIDList[OrderIndex] = m_uploadManager.OrderId;
                }
                else
                {
                    success = m_uploadManager.SetOrder(m_OrderPathList[OrderIndex], m_OrderIDList[OrderIndex]);
                }

                if (success)
                {
                    m_uploadManager.UploadSpecificFiles(FileIndex);
                    AddToStartup();
                    SaveOrderPool();
                    m_hasStartedUploadingSomething = true;
                }
                else
                {
                    m_OrderStatusList[OrderIndex] = OrderStatus.Canceled;
                    SaveOrderPool();
                    m_SetOrderManagerNotReady();
                }
            }
            Tracer.Trace("unlocking m_ListLock");
        }
        /// <summary>
        /// Loads and starts a whole order for the worker thread. On a failed load the index is
        /// cleared, the order is Canceled and saved, and the worker is woken so it moves on to the
        /// next order instead of retrying this one. On success the upload starts, the startup entry
        /// is added and the pool is saved.
        /// </summary>
        private void StartUploading(int OrderIndex)
        {
            Tracer.Trace("locking m_ListLock");
            lock (m_ListLock)
            {
                _currentUploadIndex = OrderIndex;
                m_OrderStatusList[OrderIndex] = OrderStatus.In_Progress;
                var success = true;
                // An order without an ID takes the one SetOrder works out from the path.
                if (m_OrderIDList[OrderIndex] == string.Empty)
                {
                    success = m_uploadManager.SetOrder(m_OrderPathList[OrderIndex]);
                    m_OrderIDList[OrderIndex] = m_uploadManager.OrderId;
                }
                else
                {
                    success = m_uploadManager.SetOrder(m_OrderPathList[OrderIndex], m_OrderIDList[OrderIndex]);
                }

                if (!success)
                {
                    _currentUploadIndex = -1;
                    m_OrderStatusList[OrderIndex] = OrderStatus.Canceled;
                    SaveOrderPool();
                    m_SetOrderManagerNotReady();
                    return;
                }
            
                
                // The manager's own finished state decides the argument passed to StartUploading.
                if (m_uploadManager.HasFinishedUploadingOrder())
                {
                    m_uploadManager.StartUploading(true);
                }
                else
                {
                    m_uploadManager.StartUploading(false);
                }
                m_hasStartedUploadingSomething = true;
                AddToStartup();
                SaveOrderPool();
            }
            Tracer.Trace("unlocking m_ListLock");
        }
        /// <summary>
        /// Registers the program to start at logon. On macOS, the bundle path under
        /// OsUtils.ApplicationStartup is added to login items. Elsewhere, the executing assembly's
        /// path is written to the machine-wide Windows Run registry key. It is called on each
        /// upload start, and SetValue overwrites the same named value, so one entry remains. Errors
        /// are logged and never thrown.
        /// </summary>
        private void AddToStartup()
        {
            if (OsUtils.IsMac)
            {
                try
                {
                    var startPath = OsUtils.ApplicationStartup;
                    startPath = Path.Combine(startPath, "AlbumFTPUploader") + ".app";
                    LogWriter.WriteLog("Debug", "Adding to startup:\n" + startPath, 1);
                    VSMBridge.XCode.AddToLoginItems(startPath);
                    LogWriter.WriteLog("Debug", "Added to startup:\n" + startPath, 1);
                }
                catch (Exception e)
                {
                    Tracer.SetLastError("AddToStartup(Mac): " + e);
                }
            }
            else
            {
                var location = Assembly.GetExecutingAssembly().Location;
                try
                {
                    var registryKey = Registry.LocalMachine.CreateSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run");
                    registryKey.SetValue("Album FTP Uploader", location);
                    Registry.LocalMachine.Flush();
                    registryKey.Close();
                }
                catch (Exception e)
                {
                    LogWriter.WriteLog("Error", "Could not add the program to startup : " + e.Message, 1);
                }
            }
        }
        /// <summary>
        /// Undoes AddToStartup. On Windows the value is deleted only when GetValue finds it, since
        /// DeleteValue throws for a missing name. Errors are logged and never thrown.
        /// </summary>
        private void RemoveFromStartup()
        {
            if (OsUtils.IsMac)
            {
                try
                {
                    var startPath = OsUtils.ApplicationStartup;
                    startPath = Path.Combine(startPath, "AlbumFTPUploader") + ".app";
                    LogWriter.WriteLog("Debug", "Removing from startup:\n" + startPath, 1);
                    VSMBridge.XCode.RemoveFromLoginItems(startPath);
                    LogWriter.WriteLog("Debug", "Removed from startup:\n" + startPath, 1);
                }
                catch (Exception e)
                {
                    Tracer.SetLastError("RemoveFromStartup(Mac): " + e);
                }
            }
            else
            {
                try
                {
                    var location = Assembly.GetExecutingAssembly().Location;
                    var registryKey = Registry.LocalMachine.CreateSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run");
                    var name = registryKey.GetValue("Album FTP Uploader");
                    if (name != null) registryKey.DeleteValue("Album FTP Uploader");
                    Registry.LocalMachine.Flush();
                    registryKey.Close();
                }
                catch (Exception e)
                {
                    LogWriter.WriteLog("Error", "Could not remove the program from startup : " + e.Message, 1);
                }
            }
        }
        // From the album maker ini file get the pay url
        private string GetPayUrl()
        {
            var fileParser = new CfgFileParser();
            // Any failure to open the file yields an empty URL.
            var success = fileParser.OpenFile("AlbumMaker.ini", FileMode.Open);
            if (!success) return string.Empty;
            // FTP_PAY_URL is returned only when both FTP_PAY and PAY_AFTER_UPLOAD read exactly
            // "1"; in every other case the result is empty.
            if (fileParser.GetData(string.Empty, "FTP_PAY") == "1")
                if (fileParser.GetData(string.Empty, "PAY_AFTER_UPLOAD") == "1")
                    return fileParser.GetData(string.Empty, "FTP_PAY_URL");
            return string.Empty;
        }
        /// <summary>
        /// Copies the three folder paths from the local config, then loads the saved queue; its
        /// result is the load result.
        /// </summary>
        private bool GetConfigData()
        {
            m_orderQuePath = m_localCfg.OrderQuePath;
            m_defaultOrderPath = m_localCfg.DefaultOrderPath;
            m_inputQuePath = m_localCfg.InputQuePath;
            return GetOrderPool();
        }
        /// <summary>
        /// Creates the queue folder and opens or creates OrderQue.ini. Each SUBMITED_ORDERS entry
        /// is one order, keyed by its submit time with the path as data. Its status and ID are then
        /// looked up under the same key in ORDERS_STATUS and ORDERS_ID. Loaded orders are appended
        /// to the lists, and the pool is saved back at the end. Returns false only when the file
        /// can't be opened.
        /// </summary>
        private bool GetOrderPool()
        {
            Directory.CreateDirectory(m_orderQuePath);
            var success = m_orderQueParser.OpenFile(Path.Combine(m_orderQuePath, "OrderQue.ini"), FileMode.OpenOrCreate);
            if (!success)
            {
                LogWriter.WriteLog("Error", "Could not open file " + m_orderQuePath + " for order que settings", 1);
                m_GUIUpdateEvents.SendErrorMessage("Error: " + m_orderQuePath + " - Could not open file ", FTPManagerMessageArgs.Recomendation.None);
                return false;
            }
            var regData = m_orderQueParser.GetData("SUBMITED_ORDERS");
            if (regData == null)
                return true;
            
            Tracer.Trace("locking m_ListLock");
            lock (m_ListLock)
            {
                for (var i = 0; i < regData.Count; i++)
                {
                    var val = regData[i];
                    // A key that is not a number becomes the current time (see StringToFileDate),
                    // so the status and ID are then looked up under that new key rather than the
                    // stored one.
                    var entry = StringToFileDate(val.Name);
                    m_OrderPathList.Add(val.Data);
                    m_OrderSubmittedDateList.Add(entry);
                    var strDate = FileDateToLongString(entry);
                    var statusVal = m_orderQueParser.GetData("ORDERS_STATUS", strDate);
                    var statusVall = OrderStatus.Not_Started;
                    try
                    {
                        // A status that can't be parsed leaves the order Not_Started, so it will
                        // be uploaded again.
                        statusVall = (OrderStatus)EnumEx.FromFileString(typeof(OrderStatus), statusVal);
                    }
                    catch (Exception e)
                    {
                        LogWriter.WriteLog("Error", "Cannot Parse OrderStatus " + statusVal + " : " + e.Message, 1);
                    }
                    var idval = m_orderQueParser.GetData("ORDERS_ID", strDate);
                    m_OrderIDList.Add(idval);
                    m_OrderStatusList.Add(statusVall);
                }
            }
            Tracer.Trace("unlocking m_ListLock");
            SaveOrderPool();
            return true;
        }
        /// <summary>
        /// Returns false without writing when the pool file was never opened, which is the case
        /// before SetConfig. Otherwise it rewrites the file from the lists, with each order under
        /// its submit-time string in three sections. Two orders with equal submit times map to the
        /// same key in each section.
        /// </summary>
        private bool SaveOrderPool()
        {
            if (!m_orderQueParser.IsFileLoaded)
                return false;
            Tracer.Trace("locking m_ListLock");
            lock (m_ListLock)
            {
                // The file is started anew, so no entry stays under a key the order has left
                // (SetOrderPriority moves an order to a new key).
                m_orderQueParser.OpenFile(Path.Combine(m_orderQuePath, "OrderQue.ini"), FileMode.Create);
                for (var i = 0; i < m_OrderPathList.Count; i++)
                {
                    m_orderQueParser.SetData("SUBMITED_ORDERS", FileDateToLongString(m_OrderSubmittedDateList[i]), m_OrderPathList[i]);
                    m_orderQueParser.SetData("ORDERS_STATUS", FileDateToLongString(m_OrderSubmittedDateList[i]), m_OrderStatusList[i].ToFileString());
                    m_orderQueParser.SetData("ORDERS_ID", FileDateToLongString(m_OrderSubmittedDateList[i]), m_OrderIDList[i]);
                }
                m_orderQueParser.SaveData();
            }
            Tracer.Trace("unlocking m_ListLock");
            return true;
        }

        // Converts file datetime to long to store it
        private string FileDateToLongString(long date)
        {
            var val = date.ToString();
            return val;
        }
        // Converts storred data to DateTime type
        private DateTime FileDateToDateString(long date)
        {
            var val = DateTime.Now;
            try
            {
                val = DateTime.FromFileTime(date);
            }
            catch (Exception e)
            {
                var dbg = e.Message;
                LogWriter.WriteLog("Error", "Error converting value " + date + " to DateTime", 1);
            }
            return val;
        }
        // Converts stored string into the orginal long type
        private long StringToFileDate(string dateStr)
        {
            var val = DateTime.Now.ToFileTime();
            try
            {
                val = long.Parse(dateStr);
            }
            catch (Exception e)
            {
                var dbg = e.Message;
                LogWriter.WriteLog("Error", "Error parsing FileDateStr " + dateStr + " to long time", 1);
            }
            return val;
        }

        // recieve user and process events, call NewMessage, store the data
        private void OnUploadManagerNewMessageRecieved(FTPManagerMessageArgs status)
        {
            // With no subscriber, the end-of-upload, block and cancel events are ignored
            // entirely, including the status changes below.
            if (NewMessage == null)
                return;
            // These four events end the current upload, so the current index is cleared and the
            // order's status is set before the message is passed on.
            if (status.eventType == FTPManagerMessageArgs.EventType.FTPManagerEvent_UserBlocked
                || status.eventType == FTPManagerMessageArgs.EventType.FTPManagerEvent_UserCancelledUpload
                || status.eventType == FTPManagerMessageArgs.EventType.UploadOrderFinished
                || status.eventType == FTPManagerMessageArgs.EventType.UploadOrderPartialyFinished)
            {
                Tracer.Trace("locking m_ListLock");
                lock (m_ListLock)
                {
                    // The index is read and cleared in one step under the lock, so the worker
                    // cannot see the old upload as still running once the status changes.
                    var pos = _currentUploadIndex;
                    _currentUploadIndex = -1;
                    if (status.eventType == FTPManagerMessageArgs.EventType.FTPManagerEvent_UserBlocked
                        || status.eventType == FTPManagerMessageArgs.EventType.UploadOrderFinished)
                    {
                        // A whole uploaded order, or a blocked user's order, is marked Finished so
                        // it is not picked again, and the worker moves on to the next one.
                        m_OrderStatusList[pos] = OrderStatus.Finished;
                        SaveOrderPool();
                        m_SetOrderManagerNotReady();
                    }
                    else
                    {
                        // A partly uploaded order or a canceled upload goes back to Not_Started
                        // but does not wake the worker, so it waits for the next trigger.
                        m_OrderStatusList[pos] = OrderStatus.Not_Started;
                        SaveOrderPool();
                    }
                }
                Tracer.Trace("unlocking m_ListLock");
            }
            // Raise the NewMessage event
            NewMessage(status);
        }

        /// <summary>
        /// Copies each selected order's folder into orderCopyToPath under a subfolder named after
        /// its ID, while a ProgressDlg shows the progress. The lists stay locked the whole time, so
        /// the queue threads wait until copying ends. folderToShowInExplorer is set to the first
        /// destination only when the caller passes it in empty.
        /// </summary>
        internal void CopyOrdersToFolder(int[] ordersToCopy, string orderCopyToPath, ref string folderToShowInExplorer)
        {
            Tracer.Trace("locking m_ListLock");
            lock (m_ListLock)
            {
                var copiedFolders = new List<string>();
                var progressDlg = new ProgressDlg();
                var progressText = "Copying...";
                progressDlg.Show();
                for (var i = 0; i < ordersToCopy.Length; i++)
                {
                    var counterText = string.Empty;
                    if (ordersToCopy.Length > 1)
                        counterText = "( " + (i + 1) + " / " + ordersToCopy.Length + " ) ";
                    // Example: the second of three orders shows "( 2 / 3 ) Copying..."; a single
                    // order shows just "Copying...".
                    progressDlg.Text = progressText.Insert(0, counterText);
                    var sourcePath = m_OrderPathList[ordersToCopy[i]];
                    var destinationPath = Path.Combine(orderCopyToPath, m_OrderIDList[ordersToCopy[i]]);
                    // Orders with the same ID share a destination, so only the first of them is
                    // copied in one call; a missing source folder is skipped.
                    if (copiedFolders.IndexOf(destinationPath) == -1)
                    {
                        if (Directory.Exists(sourcePath))
                        {
                            if (FileSupport.CopyDirectory(sourcePath, destinationPath, true, true, progressDlg))
                                copiedFolders.Add(destinationPath);
                        }
                    }
                    try
                    {
                        var finishedFile = Path.Combine(destinationPath, "Finished.txt");
                        // The Finished.txt marker is created only in a folder that was copied
                        // whole. An error here is ignored.
                        if (copiedFolders.IndexOf(destinationPath) != -1)
                            using (File.Create(finishedFile))
                            {
                            }
                    }
                    catch (Exception e)
                    {
                        var dbg = e.Message;
                    }
                    try
                    {
                        // CRC_*.txt files are removed from the top level of every destination that
                        // exists, copied in this call or not. A missing folder only raises an
                        // exception that is caught here.
                        var crcFiles = Directory.GetFiles(destinationPath, "CRC_*.txt", SearchOption.TopDirectoryOnly);
                        for (var j = 0; j < crcFiles.Length; j++)
                        {
                            try
                            {
                                File.Delete(crcFiles[j]);
                            }
                            catch (Exception e)
                            {
                                var dbg = e.Message;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        var dbg = e.Message;
                    }
                    if (string.IsNullOrEmpty(folderToShowInExplorer))
                        folderToShowInExplorer = destinationPath;
                }
                // Runs once, after every selected order has been handled.
                progressDlg.CleanProgressDisplay();
            }
            Tracer.Trace("unlocking m_ListLock");
        }

        #endregion
    }
}
