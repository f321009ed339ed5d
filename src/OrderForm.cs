/*
 * Shows the FTP upload orders held by an FTPOrderManager and lets the user add an order folder,
 * remove orders (optionally copying them to a folder first), or switch the manager to a chosen
 * order. The form keeps local copies of the manager's order ids, paths and statuses, plus a
 * row-order array that maps each list row to an index in those copies. UpdateQueueList refreshes
 * all four and rebuilds the rows. Each handler that changes the manager calls it afterwards, as do
 * incoming manager messages and the finished-orders checkbox. Choosing an order sets
 * NeedsToUpdateGUI and closes the form.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using TelbeLia.Utilities;
using TelbeLia.Files;
using TelbeLia.Utilities.Win32Api;

namespace Album_FTP_Uploader
{
    public partial class OrderForm : Form
    {
        /// <summary>
        /// These three arrays run in parallel, indexed by the manager's order index, and
        /// UpdateQueueList replaces each of them as a whole.
        /// </summary>
        private string[] OrderIdList = null;
        private string[] OrderPathList = null;
        private FTPOrderManager.OrderStatus[] OrderStatusList = null;
        /// <summary>
        /// Row r of the list view shows the order at manager index OrderQueueOrderList[r], so a
        /// selected item's Index must be translated through this array before it is used with the
        /// other lists or the manager.
        /// </summary>
        private int[] OrderQueueOrderList = null;
        /// <summary>
        /// Set to true only just before SelectOrderButton_Click closes the form.
        /// </summary>
        public bool NeedsToUpdateGUI = false;
        /// <summary>
        /// Assigned only by the constructor that takes a manager; UpdateQueueList and every button
        /// handler read it.
        /// </summary>
        private FTPOrderManager orderManager = null;

        /// <summary>
        /// open the form for text use
        /// </summary>
        /// <param name="forText"></param>
        public OrderForm(bool forText)
        {
            // Builds the controls only; this constructor does not apply texts, store a manager or
            // fill the list.
            InitializeComponent();
        }

        /// <summary>
        /// Normal constructor, when the manager has been initialized 
        /// </summary>
        /// <param name="Manager"></param>
        public OrderForm(FTPOrderManager Manager)
        {
            InitializeComponent();

            // Texts are applied before the list is filled, so the column headers and buttons are
            // already localized.
            ApplicationTexts.Global.SetDialogTexts(this);

            if (ApplicationTexts.Global.RightToLeft)
            {
                // Only the form's direct children are visited here; the buttons inside the group
                // box are not set one by one.
                for (int i = 0; i < Controls.Count; i++)
                {
                    Control c = Controls[i];
                    c.RightToLeft = RightToLeft.Yes;
                }
            }

            // The manager must be stored before UpdateQueueList, which reads every list from it.
            orderManager = Manager;
            UpdateQueueList();
        }

        /// <summary>
        /// A new message is recieved by the event
        /// </summary>
        /// <param name="status"></param>
        public void NewMessageRecieved(FTPManagerMessageArgs status)
        {
            // The message contents are not used; any message triggers a full reload of the list.
            UpdateQueueList();
        }

        /// <summary>
        /// Update the queue list with new information
        /// </summary>
        private void UpdateQueueList()
        {
            this.OrderIdList = orderManager.GetOrderIdList();
            this.OrderPathList = orderManager.GetOrderPathList();
            this.OrderStatusList = orderManager.GetOrderStatusList();
            // The checkbox state is passed to the manager, which returns the row order. The other
            // three arrays are fetched by separate calls.
            this.OrderQueueOrderList = orderManager.GetQueueOrderList(this.ShowFinishedOrdersCheckBox.Checked);
            // Clearing first keeps row positions aligned one to one with the new
            // OrderQueueOrderList.
            OrderQueueControlList.Items.Clear();

            for (int i = 0; i < OrderQueueOrderList.Length; i++)
            {
                AddOrderItem(OrderQueueOrderList[i]);
            }
        }

        /// <summary>
        /// Add a new order row to the order queue list
        /// </summary>
        /// <param name="ItemIndex">Index of the order in the managers lists</param>
        private void AddOrderItem(int ItemIndex)
        {
            // The count is read before Add, so it is the index of the row about to be added; with
            // 3 rows, the new row lands at index 3.
            int i = OrderQueueControlList.Items.Count;
            OrderQueueControlList.Items.Add(OrderIdList[ItemIndex]);
            OrderQueueControlList.Items[i].SubItems.Add(OrderPathList[ItemIndex]);
            // The status column shows the localized text of the status value.
            OrderQueueControlList.Items[i].SubItems.Add(OrderStatusList[ItemIndex].ToLangString());
        }



        private void AddOrderButton_Click(object sender, EventArgs e)
        {
            // log
            LogWriter.WriteLog("Debug", "User Pressed 'Add Order'");

            // get the path to transfer
            FolderBrowserDialog diag = new FolderBrowserDialog();
            // The browser opens at the manager's default order path; a cancel ends the handler
            // with no change.
            diag.SelectedPath = orderManager.DefaultOrderPath;
            DialogResult result = diag.ShowDialog();
            if (result == DialogResult.Cancel)
                return;

            // check if its an order thats being transferred now
            int i;
            // A folder counts as an order only if it has a Pictures subfolder and a Folders.zip
            // file directly inside it. The file test compares the full paths that GetFiles returns
            // against the combined path.
            if (!(Directory.Exists(Path.Combine(diag.SelectedPath, "Pictures"))) || Array.IndexOf<string>(Directory.GetFiles(diag.SelectedPath), Path.Combine(diag.SelectedPath, "Folders.zip")) == -1)
            {
                CultureSupport.ShowMessageBox(LocalLanguage.INVALID_ORDER_SELECTED.ToLangString(), LocalLanguage.ERROR.ToLangString());
                LogWriter.WriteLog("Error", "User Selected Path " + diag.SelectedPath + " , But the path is not a valid Order ID");
                return;
            }

            // check if there is an order thats already being transffered
            bool AlreadyExists = false;
            // Only orders listed in OrderQueueOrderList are searched, newest row first. The loop
            // exits with i on the matching row, or -1 if none matches. Paths must be exactly equal
            // strings.
            for (i = OrderQueueOrderList.Length - 1; (i >= 0) && !AlreadyExists; )
            {
                if (OrderPathList[OrderQueueOrderList[i]] == diag.SelectedPath)
                    AlreadyExists = true;
                else
                    i--;
            }
            if (AlreadyExists)
            {
                // A finished or canceled order may be queued again after a Yes. The same path is
                // added once more rather than reusing the old entry.
                if (OrderStatusList[OrderQueueOrderList[i]] == FTPOrderManager.OrderStatus.Finished ||
                    OrderStatusList[OrderQueueOrderList[i]] == FTPOrderManager.OrderStatus.Canceled)
                {
                    DialogResult r = CultureSupport.ShowMessageBox(LocalLanguage.RESUBMIT_ORDER_QUESTION.ToLangString(), LocalLanguage.ARE_YOU_SURE.ToLangString(), MessageBoxButtons.YesNo);
                    if (r == DialogResult.Yes)
                    {
                        orderManager.AddOrderToQueue(diag.SelectedPath);
                        UpdateQueueList();
                    }
                }
                else
                {
                    // Any other status means the order is still pending or uploading, so the
                    // duplicate is refused.
                    CultureSupport.ShowMessageBox(LocalLanguage.ORDER_IS_IN_UPLOAD_QUEUE.ToLangString(),
                                                    LocalLanguage.ERROR.ToLangString());
                }
                return;
            }

            // add the order to the queue
            orderManager.AddOrderToQueue(diag.SelectedPath);
            UpdateQueueList();
        }

        /// <summary>
        /// Removes the selected orders from the manager's queue, first offering to copy them to a
        /// folder of the user's choice.
        /// </summary>
        private void RemoveOrderButton_Click(object sender, EventArgs e)
        {
            // log
            LogWriter.WriteLog("Debug", "User Pressed Upload Selected Files Button");

            // check if the user selected an order
            if (OrderQueueControlList.SelectedItems.Count == 0)
            {
                CultureSupport.ShowMessageBox(LocalLanguage.PLEASE_SELECT_ORDER.ToLangString(),
                                                LocalLanguage.ERROR.ToLangString());
                return;
            }

            // ask if the user really wants to remove
            DialogResult r = CultureSupport.ShowMessageBox(
                                LocalLanguage.REMOVE_ORDER_QUESTION.ToLangString(),
                                LocalLanguage.ARE_YOU_SURE.ToLangString(),
                                MessageBoxButtons.YesNo);
            if (r == DialogResult.No)
                return;


            // remove the selected order
            int[] OrdersIndex = new int[OrderQueueControlList.SelectedItems.Count];
            // An empty result means the user declined the export or gave up choosing a folder.
            string exportPath = AskBringToLabPath();
            for (int i = 0; i < OrderQueueControlList.SelectedItems.Count; i++)
            {
                // Rows are turned into manager indexes now, before any manager call can change the
                // arrays.
                OrdersIndex[i] = OrderQueueOrderList[OrderQueueControlList.SelectedItems[i].Index];
            }

            if (!String.IsNullOrEmpty(exportPath))
            {
                LogWriter.WriteLog("Debug", "User Chose to copy orders to " + exportPath);
                String orderToSelect = String.Empty;
                try
                {
                    // On success the manager may set orderToSelect to a path to highlight in
                    // Explorer.
                    orderManager.CopyOrdersToFolder(OrdersIndex, exportPath, ref orderToSelect);
                }
                catch (Exception ex)
                {
                    CultureSupport.ShowMessageBox("Error:\n" + ex.Message, "Error",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    LogWriter.WriteLog("Error", "Copy order to destination: " + ex.Message);
                    // Cleared so that Explorer is not opened after a failed copy.
                    orderToSelect = String.Empty;
                }
                if (!String.IsNullOrEmpty(orderToSelect))
                {
                    // open the included folder, and select the files
                    try
                    {
                        IntPtr ptr = new IntPtr(0);
                        // Explorer's "/select," argument opens the parent folder with that item
                        // selected. Any failure here is ignored.
                        TelbeLia.Utilities.Win32Api.Shell.ShellExecute(ptr, "open", "explorer", "/select," + orderToSelect, null, 1);
                    }
                    catch (Exception ex)
                    {
                        string st = ex.Message;
                    }
                }
            }

            // Removal goes ahead whether the copy succeeded, failed or was skipped.
            orderManager.RemoveOrdersFromQueue(OrdersIndex);
            UpdateQueueList();
        }


        /// <summary>
        /// Asks whether the orders should be exported, then loops on a folder browser until a
        /// usable folder is picked or the user stops. It returns the folder path or an empty
        /// string.
        /// </summary>
        private string AskBringToLabPath()
        {
            string exportPath = String.Empty;
            if (CultureSupport.ShowMessageBox(LocalLanguage.EXPORT_BRING_BY_YOURSELF_FULL.ToLangString(), LocalLanguage.EXPORT_BRING_BY_YOURSELF.ToLangString(), MessageBoxButtons.YesNo , MessageBoxIcon.Question ,MessageBoxDefaultButton.Button1 ) == DialogResult.Yes)
            {
                bool retryDialog = true;
                while (retryDialog)
                {
                    exportPath = String.Empty;
                    String errorMessage = LocalLanguage.EXPORT_CANCEL_FULL.ToLangString();
                    String errorMessageArg2 = LocalLanguage.EXPORT_CANCEL.ToLangString();
                    // By default the follow-up prompt reads as "cancel the export", and its answer
                    // No is the default button.
                    DialogResult defButton = DialogResult.No; // default to 'cancel order'
                    try
                    {
                        FolderBrowserDialog diag = new FolderBrowserDialog();
                        diag.Description = LocalLanguage.EXPORT_SELECT_FOLDER.ToLangString();
                        if (diag.ShowDialog() == DialogResult.OK)
                        {
                            // A folder that does not exist leaves exportPath empty, just as a
                            // cancel does.
                            if (Directory.Exists(diag.SelectedPath))
                            {
                                exportPath = diag.SelectedPath;
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        // After an exception the prompt switches to a retry question, and Yes
                        // becomes the default.
                        errorMessage = LocalLanguage.EXPORT_ERROR.ToLangString() +
                                             "\n" + ex.Message + "\n\n" +
                                             LocalLanguage.EXPORT_RETRY_FULL.ToLangString();
                        errorMessageArg2 = LocalLanguage.EXPORT_RETRY.ToLangString();
                        defButton = DialogResult.Yes; // default to 'retry select folder'
                    }
                    if (exportPath == String.Empty)
                    {
                        // The loop repeats only when the answer equals defButton. After a cancel,
                        // No reopens the browser and Yes ends with an empty path. After an error,
                        // Yes retries and No ends.
                        if (CultureSupport.ShowMessageBox(errorMessage, errorMessageArg2,
                            MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation,
                            (defButton == DialogResult.Yes ? MessageBoxDefaultButton.Button1 : MessageBoxDefaultButton.Button2))
                            == defButton) // only retry when given permission
                        {
                            retryDialog = true;
                        }
                        else
                        {
                            retryDialog = false;
                        }
                    }
                    else
                    {
                        retryDialog = false;
                    }
                }
            }
            // Empty when the first question was answered No or the user stopped retrying.
            return exportPath;
        }

        /// <summary>
        /// Switches the manager to the first selected order, telling it whether to start uploading
        /// at once, then closes the form.
        /// </summary>
        private void SelectOrderButton_Click(object sender, EventArgs e)
        {
            // log
            LogWriter.WriteLog("Debug", "User Pressed Upload Selected Files Button");

            // check if the user selected an order
            if (OrderQueueControlList.SelectedItems.Count == 0)
            {
                CultureSupport.ShowMessageBox(LocalLanguage.PLEASE_SELECT_ORDER.ToLangString(), LocalLanguage.ERROR.ToLangString());
                return;
            }

            // get the selected order and ask if the user wishes to really switch
            int index = OrderQueueOrderList[OrderQueueControlList.SelectedItems[0].Index];
            DialogResult result = DialogResult.No;

            // Confirmation is asked only while an upload is running; otherwise the switch goes
            // straight to the submit question.
            if (orderManager.IsCurrentlyUploading)
            {
                result = CultureSupport.ShowMessageBox(
                    LocalLanguage.SWITCH_ORDER_QUESTION.ToLangString(),
                    LocalLanguage.ARE_YOU_SURE.ToLangString(), 
                    MessageBoxButtons.YesNo);

                if (result == DialogResult.No)
                    return;

                // it seems that the orderManager doesn't like the change instantly, and he deletes a line or two from the queue list
                // so let's give him a second wake up
                System.Threading.Thread.Sleep(500);
            }



            // bright info message about what's going to happand

            string actionName = String.Empty;
            // Finished or canceled orders get the "submit order" wording, all other statuses the
            // "submit files" wording.
            if (OrderStatusList[index] == FTPOrderManager.OrderStatus.Canceled ||
                    OrderStatusList[index] == FTPOrderManager.OrderStatus.Finished)
            {
                actionName = LocalLanguage._SUBMIT_ORDER_.ToLangString();
            }
            else
            {
                actionName += LocalLanguage._SUBMIT_FILES_.ToLangString();
            }

            // The prompt is assembled from localized pieces, with actionName inserted twice.
            String msg = LocalLanguage.ORDER_IS_CURRENTLY_.ToLangString() + " ";
            msg += "'"+OrderStatusList[index].ToLangString()+"'.\n";
            msg += LocalLanguage._ORDER_SUBMIT_START.ToLangString() + " "; // Would you like to
            msg += actionName + " ";	// Submit Order / Submit Files
            msg += LocalLanguage._ORDER_SUBMIT_MID_.ToLangString() + "\n\n";	// your photos now?
            msg += LocalLanguage._ORDER_SUBMIT_YES_START.ToLangString() + " ";		//Pressing 'Yes' will
            msg += actionName + " ";	// Submit Order / Submit Files
            msg += LocalLanguage._ORDER_SUBMIT_YES_END.ToLangString() + "\n";			//and move on to Order status
            msg += LocalLanguage._ORDER_SUBMIT_NO.ToLangString();    //Pressing 'No' will select the right Order


            // Check if order is queued or selected
            result = CultureSupport.ShowMessageBox(
                msg,
                LocalLanguage.START_UPLOADING_ORDER.ToLangString(),
                MessageBoxButtons.YesNo);
            // Both answers lead to SwitchSystem. Yes passes true to start at once, No passes false
            // so the order is only selected.
            bool StartNow = (result == DialogResult.Yes); // If pressed Yes, Start uploading now.
            orderManager.SwitchSystem(index, StartNow);

            // The flag is set before Close so the caller can read it once the dialog returns.
            this.NeedsToUpdateGUI = true;
            this.Close();
        }

        private void OnShowFinishedOrdersCheckChanged(object sender, EventArgs e)
        {
            // Toggling the checkbox asks the manager for a new row order, so finished orders are
            // shown or hidden.
            UpdateQueueList();
        }

        /// <summary>
        /// Wired to the form's Load event but does nothing; the list is filled in the constructor.
        /// </summary>
        private void OrderForm_Load(object sender, EventArgs e)
        {

        }
    }
}
