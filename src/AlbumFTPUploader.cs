/*
 * Runs the main window of an uploader that shows one FTP upload order (its files, sizes, per-file
 * status, overall progress, time left and transfer rate) and lets the user pick an order and
 * upload chosen files. Startup has a set order: the constructor only builds controls and defers
 * the rest to HandleCreated, where the form subscribes to the order manager's NewMessage, loads
 * the dialog texts, passes the config, starts the message-box thread and finally calls
 * StartWorking. Each manager message is posted with BeginInvoke to UpdateGUI, which rebuilds or
 * patches the file list and labels by event or message type. On Windows the form lives in the
 * tray: minimizing hides it, user messages go through a stack drained by a background thread as
 * balloon tips, and a small info form mirrors the labels.
 */
namespace Album_FTP_Uploader {
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using System.Collections;
	using System.ComponentModel;
	using System.Collections.Generic;
	using System.Threading;
	using TelbeLia.Utilities;
	using TelbeLia.Files;
	using CrossPlatform;
	
    /// <summary>
    /// Main window of the uploader.
    /// </summary>
    public class AlbumFTPUploader : System.Windows.Forms.Form {
        #region GUI Variables
        /// <summary>
        /// Each row holds four subitems in this order: name, size, status, time left; GUIUpdateItem
        /// writes status and time left by subitem index 2 and 3.
        /// </summary>
        private System.Windows.Forms.ListView FileViewList;
		private System.Windows.Forms.ColumnHeader File;
		private System.Windows.Forms.ColumnHeader FileSize;
		private System.Windows.Forms.ColumnHeader Progress;
		private System.Windows.Forms.ColumnHeader TimeLeft;
		/// <summary>
		/// Whether this icon is visible also decides, in ShowMessageBoxEx, between a balloon tip
		/// and a modal message box.
		/// </summary>
		private System.Windows.Forms.NotifyIcon AlbumFTPUploaderNotifyIcon;
		private System.Windows.Forms.ContextMenuStrip NotifyIconContextMenu;
		private System.Windows.Forms.ToolStripMenuItem ShowDetailsCommand;
		private System.Windows.Forms.ToolStripMenuItem ExitCommand;
		private System.Windows.Forms.Label TransferRateLabel;
		private System.Windows.Forms.Label EstimatedLabel;
		private System.Windows.Forms.Label EstimatedTextLabel;
		private System.Windows.Forms.ProgressBar PercentageProgress;
		private System.Windows.Forms.Label SimpleGBox;
		private System.Windows.Forms.Label CompletedPercentageTextLabel;
		private System.Windows.Forms.Label CompletedPercentageLabel;		
		private System.Windows.Forms.Label OrderSizeTextLabel;
		private System.Windows.Forms.Label OrderSizeLabel;
		private System.Windows.Forms.Label OrderIDTextLabel;
		private System.Windows.Forms.Label OrderIDLabel;
		private System.Windows.Forms.Label progressGBox;
		private System.Windows.Forms.Label statusLabel;
		private System.Windows.Forms.Label statusGBox;
		private System.Windows.Forms.Button UploadFilesButton;
		private System.Windows.Forms.Button SelectOrderButton;
        #endregion
        /// <summary>
        /// Required designer variable.
        /// </summary> 
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// The NewMessage handler forwards each message with BeginInvoke instead of handling it
        /// inline, so all label and list updates run on the form's thread.
        /// </summary>
        private FTPOrderManager orderManager = new FTPOrderManager();
        /// <summary>
        /// Created only on Windows, so it stays null elsewhere and every use is null-checked.
        /// </summary>
        private NotifyIconInfoForm miniInfoForm = null;
        /// <summary>
        /// Non-null only while SelectOrderButton_Click has the order dialog open; event messages
        /// are forwarded to it during that time.
        /// </summary>
        private OrderForm orderForm = null;
        /// <summary>
        /// The last on-screen bounds, put back by OnNotifyIconDClick when the restored window is
        /// still far off screen.
        /// </summary>
        private Rectangle originalBounds = Rectangle.Empty;
        private FTPUploaderLocalConfig localCfg = null;
        /// <summary>
        /// These two flags make GUIUpdateList rebuild the file list once per change between
        /// uploading and not uploading, not on every message.
        /// </summary>
        private bool isOrderUpdated = false;
        private bool isOrderRunning = false;
        private string currentPercentage = string.Empty;
        private string currentTimeLeft = string.Empty;
        /// <summary>
        /// While the connection is lost, lastUpdateMessage holds the status text that was shown
        /// before, and CONNECTED puts it back.
        /// </summary>
        private bool isConnectionLost = false;
        private string lastUpdateMessage = string.Empty;

        /// <summary>
        /// The rest of startup waits for HandleCreated because OnAlbumFTPUploader_Created calls
        /// BeginInvoke, which needs a window handle.
        /// </summary>
        public AlbumFTPUploader(FTPUploaderLocalConfig localCfg) {
            InitializeComponent();
			// With the icon visible from the start, Windows messages appear as balloon tips rather
			// than message boxes.
			if (OsUtils.IsWin)
				AlbumFTPUploaderNotifyIcon.Visible = true;

            this.localCfg = localCfg;
            // No sorting keeps row indexes equal to the manager's file indexes, which
            // UploadFilesButton_Click and GUIUpdateItem both depend on.
            FileViewList.Sorting = SortOrder.None;

            this.HandleCreated += new EventHandler(OnAlbumFTPUploader_Created);
        }

        /// <summary>
        /// Builds the controls only, with no HandleCreated hook, so SetApplicationTexts can read
        /// the dialog texts without starting the order manager; the flag's value is not used.
        /// </summary>
        public AlbumFTPUploader(bool forText) {
            InitializeComponent();
        }

        /// <summary>
        /// Applies the texts that SetApplicationTexts read, so it must run after it, as
        /// OnAlbumFTPUploader_Created does.
        /// </summary>
        private void SetLanguage() {
            TelbeLia.Utilities.ApplicationTexts.Global.SetDialogTexts(this);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            LogWriter.WriteLog("Debug", "AlbumFTPUploader Was Disposed", 1);

            // The tray icon is hidden before it is disposed; the message thread is aborted and any
            // exception from Abort is caught and discarded.
            if (disposing == true) {
                AlbumFTPUploaderNotifyIcon.Visible = false;
                AlbumFTPUploaderNotifyIcon.Dispose();

                if (messageBoxShowThread != null) {
                    try {
                        messageBoxShowThread.Abort();
                    } catch (Exception ex) {
                        string Error_Description = ex.Message;
                    }
                    messageBoxShowThread = null;
                }

                if (components != null) {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AlbumFTPUploader));
            this.FileViewList = new System.Windows.Forms.ListView();
            this.File = new System.Windows.Forms.ColumnHeader();
            this.FileSize = new System.Windows.Forms.ColumnHeader();
            this.Progress = new System.Windows.Forms.ColumnHeader();
            this.TimeLeft = new System.Windows.Forms.ColumnHeader();
            this.AlbumFTPUploaderNotifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.NotifyIconContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.ShowDetailsCommand = new System.Windows.Forms.ToolStripMenuItem();
            this.ExitCommand = new System.Windows.Forms.ToolStripMenuItem();
            this.TransferRateLabel = new System.Windows.Forms.Label();
            this.EstimatedLabel = new System.Windows.Forms.Label();
            this.EstimatedTextLabel = new System.Windows.Forms.Label();
            this.PercentageProgress = new System.Windows.Forms.ProgressBar();
            this.SimpleGBox = new System.Windows.Forms.Label();
            this.CompletedPercentageTextLabel = new System.Windows.Forms.Label();
            this.CompletedPercentageLabel = new System.Windows.Forms.Label();
            this.OrderSizeTextLabel = new System.Windows.Forms.Label();
            this.OrderSizeLabel = new System.Windows.Forms.Label();
            this.OrderIDTextLabel = new System.Windows.Forms.Label();
            this.OrderIDLabel = new System.Windows.Forms.Label();
            this.progressGBox = new System.Windows.Forms.Label();
            this.statusLabel = new System.Windows.Forms.Label();
            this.statusGBox = new System.Windows.Forms.Label();
            this.UploadFilesButton = new System.Windows.Forms.Button();
            this.SelectOrderButton = new System.Windows.Forms.Button();
            this.NotifyIconContextMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // FileViewList
            // 
            this.FileViewList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.File,
            this.FileSize,
            this.Progress,
            this.TimeLeft});
            this.FileViewList.Location = new System.Drawing.Point(13, 170);
            this.FileViewList.Name = "FileViewList";
            this.FileViewList.Size = new System.Drawing.Size(398, 287);
            this.FileViewList.TabIndex = 17;
            this.FileViewList.UseCompatibleStateImageBehavior = false;
            this.FileViewList.View = System.Windows.Forms.View.Details;
            // 
            // File
            // 
            this.File.Text = "File Name";
            this.File.Width = 179;
            // 
            // FileSize
            // 
            this.FileSize.Text = "File Size";
            this.FileSize.Width = 64;
            // 
            // Progress
            // 
            this.Progress.Text = "Status";
            this.Progress.Width = 73;
            // 
            // TimeLeft
            // 
            this.TimeLeft.Text = "Time Left";
            this.TimeLeft.Width = 78;
            // 
            // AlbumFTPUploaderNotifyIcon
            // 
            this.AlbumFTPUploaderNotifyIcon.ContextMenuStrip = this.NotifyIconContextMenu;
            this.AlbumFTPUploaderNotifyIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("AlbumFTPUploaderNotifyIcon.Icon")));
            this.AlbumFTPUploaderNotifyIcon.Text = "Album FTP Uploader";
            this.AlbumFTPUploaderNotifyIcon.Visible = false;
            this.AlbumFTPUploaderNotifyIcon.BalloonTipClosed += new System.EventHandler(this.OnNotifyIconBaloonClosed);
            this.AlbumFTPUploaderNotifyIcon.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnNotifyIconMouseOver);
            this.AlbumFTPUploaderNotifyIcon.BalloonTipShown += new System.EventHandler(this.OnNotifyIconBaloonShown);
            this.AlbumFTPUploaderNotifyIcon.BalloonTipClicked += new System.EventHandler(this.OnNotifyIconBaloonClicked);
            this.AlbumFTPUploaderNotifyIcon.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.OnNotifyIconDClick);
            // 
            // NotifyIconContextMenu
            // 
            this.NotifyIconContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ShowDetailsCommand,
            this.ExitCommand});
            this.NotifyIconContextMenu.Name = "NotifyIconContextMenu";
            this.NotifyIconContextMenu.Size = new System.Drawing.Size(148, 48);
            // 
            // ShowDetailsCommand
            // 
            this.ShowDetailsCommand.Name = "ShowDetailsCommand";
            this.ShowDetailsCommand.Size = new System.Drawing.Size(147, 22);
            this.ShowDetailsCommand.Text = "Details Window";
            this.ShowDetailsCommand.Click += new System.EventHandler(this.ShowDetailsCommand_Click);
            // 
            // ExitCommand
            // 
            this.ExitCommand.Name = "ExitCommand";
            this.ExitCommand.Size = new System.Drawing.Size(147, 22);
            this.ExitCommand.Text = "Exit";
            this.ExitCommand.Click += new System.EventHandler(this.ExitCommand_Click);
            // 
            // TransferRateLabel
            // 
            this.TransferRateLabel.BackColor = System.Drawing.Color.Transparent;
            this.TransferRateLabel.Location = new System.Drawing.Point(261, 33);
            this.TransferRateLabel.Name = "TransferRateLabel";
            this.TransferRateLabel.Size = new System.Drawing.Size(96, 16);
            this.TransferRateLabel.TabIndex = 22;
            this.TransferRateLabel.TextChanged += new System.EventHandler(this.OnTransferRateLabelTextChanged);
            // 
            // EstimatedLabel
            // 
            this.EstimatedLabel.BackColor = System.Drawing.Color.Transparent;
            this.EstimatedLabel.Location = new System.Drawing.Point(117, 33);
            this.EstimatedLabel.Name = "EstimatedLabel";
            this.EstimatedLabel.Size = new System.Drawing.Size(120, 16);
            this.EstimatedLabel.TabIndex = 21;
            this.EstimatedLabel.Text = "NOT STARTED";
            this.EstimatedLabel.TextChanged += new System.EventHandler(this.OnTimeLeftLabelTextChanged);
            // 
            // EstimatedTextLabel
            // 
            this.EstimatedTextLabel.BackColor = System.Drawing.Color.Transparent;
            this.EstimatedTextLabel.Location = new System.Drawing.Point(21, 33);
            this.EstimatedTextLabel.Name = "EstimatedTextLabel";
            this.EstimatedTextLabel.Size = new System.Drawing.Size(90, 16);
            this.EstimatedTextLabel.TabIndex = 20;
            this.EstimatedTextLabel.Text = "Estimated Time";
            // 
            // PercentageProgress
            // 
            this.PercentageProgress.Location = new System.Drawing.Point(21, 57);
            this.PercentageProgress.Name = "PercentageProgress";
            this.PercentageProgress.Size = new System.Drawing.Size(384, 16);
            this.PercentageProgress.TabIndex = 19;
            // 
            // SimpleGBox
            // 
            this.SimpleGBox.BackColor = System.Drawing.Color.Transparent;
            this.SimpleGBox.Location = new System.Drawing.Point(12, 9);
            this.SimpleGBox.Name = "SimpleGBox";
            this.SimpleGBox.Size = new System.Drawing.Size(100, 15);
            this.SimpleGBox.TabIndex = 23;
            this.SimpleGBox.Text = "Progress";
            // 
            // CompletedPercentageTextLabel
            // 
            this.CompletedPercentageTextLabel.BackColor = System.Drawing.Color.Transparent;
            this.CompletedPercentageTextLabel.Location = new System.Drawing.Point(21, 141);
            this.CompletedPercentageTextLabel.Name = "CompletedPercentageTextLabel";
            this.CompletedPercentageTextLabel.Size = new System.Drawing.Size(73, 16);
            this.CompletedPercentageTextLabel.TabIndex = 29;
            this.CompletedPercentageTextLabel.Text = "Completed:";
            // 
            // CompletedPercentageLabel
            // 
            this.CompletedPercentageLabel.BackColor = System.Drawing.Color.Transparent;
            this.CompletedPercentageLabel.Location = new System.Drawing.Point(125, 141);
            this.CompletedPercentageLabel.Name = "CompletedPercentageLabel";
            this.CompletedPercentageLabel.Size = new System.Drawing.Size(98, 16);
            this.CompletedPercentageLabel.TabIndex = 28;
            this.CompletedPercentageLabel.Text = "0 %";
            this.CompletedPercentageLabel.TextChanged += new System.EventHandler(this.OnPercentageLabelTextChanged);
            // 
            // OrderSizeTextLabel
            // 
            this.OrderSizeTextLabel.BackColor = System.Drawing.Color.Transparent;
            this.OrderSizeTextLabel.Location = new System.Drawing.Point(21, 109);
            this.OrderSizeTextLabel.Name = "OrderSizeTextLabel";
            this.OrderSizeTextLabel.Size = new System.Drawing.Size(73, 16);
            this.OrderSizeTextLabel.TabIndex = 24;
            this.OrderSizeTextLabel.Text = "Order Size";
            // 
            // OrderSizeLabel
            // 
            this.OrderSizeLabel.BackColor = System.Drawing.Color.Transparent;
            this.OrderSizeLabel.Location = new System.Drawing.Point(125, 109);
            this.OrderSizeLabel.Name = "OrderSizeLabel";
            this.OrderSizeLabel.Size = new System.Drawing.Size(98, 16);
            this.OrderSizeLabel.TabIndex = 25;
            this.OrderSizeLabel.Text = "NOT STARTED";
            this.OrderSizeLabel.TextChanged += new System.EventHandler(this.OnOrderSizeLabelTextChanged);
            // 
            // OrderIDTextLabel
            // 
            this.OrderIDTextLabel.BackColor = System.Drawing.Color.Transparent;
            this.OrderIDTextLabel.Location = new System.Drawing.Point(21, 125);
            this.OrderIDTextLabel.Name = "OrderIDTextLabel";
            this.OrderIDTextLabel.Size = new System.Drawing.Size(73, 16);
            this.OrderIDTextLabel.TabIndex = 26;
            this.OrderIDTextLabel.Text = "Order ID:";
            // 
            // OrderIDLabel
            // 
            this.OrderIDLabel.BackColor = System.Drawing.Color.Transparent;
            this.OrderIDLabel.Location = new System.Drawing.Point(125, 125);
            this.OrderIDLabel.Name = "OrderIDLabel";
            this.OrderIDLabel.Size = new System.Drawing.Size(98, 16);
            this.OrderIDLabel.TabIndex = 27;
            this.OrderIDLabel.Text = "NOT SELECTED";
            this.OrderIDLabel.TextChanged += new System.EventHandler(this.OnOrderIdLabelTextChanged);
            // 
            // progressGBox
            // 
            this.progressGBox.BackColor = System.Drawing.Color.Transparent;
            this.progressGBox.Location = new System.Drawing.Point(12, 89);
            this.progressGBox.Name = "progressGBox";
            this.progressGBox.Size = new System.Drawing.Size(82, 13);
            this.progressGBox.TabIndex = 30;
            this.progressGBox.Text = "Information";
            // 
            // statusLabel
            // 
            this.statusLabel.BackColor = System.Drawing.Color.Transparent;
            this.statusLabel.Location = new System.Drawing.Point(240, 109);
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new System.Drawing.Size(168, 48);
            this.statusLabel.TabIndex = 31;
            this.statusLabel.Text = "Waiting for new order to be submited";
            // 
            // statusGBox
            // 
            this.statusGBox.BackColor = System.Drawing.Color.Transparent;
            this.statusGBox.Location = new System.Drawing.Point(234, 89);
            this.statusGBox.Name = "statusGBox";
            this.statusGBox.Size = new System.Drawing.Size(82, 13);
            this.statusGBox.TabIndex = 32;
            this.statusGBox.Text = "Status";
            // 
            // UploadFilesButton
            // 
            this.UploadFilesButton.BackColor = System.Drawing.Color.Gainsboro;
            this.UploadFilesButton.Enabled = false;
            this.UploadFilesButton.Location = new System.Drawing.Point(12, 464);
            this.UploadFilesButton.Name = "UploadFilesButton";
            this.UploadFilesButton.Size = new System.Drawing.Size(176, 32);
            this.UploadFilesButton.TabIndex = 34;
            this.UploadFilesButton.Text = "Upload Files";
            this.UploadFilesButton.UseVisualStyleBackColor = false;
            this.UploadFilesButton.Click += new System.EventHandler(this.UploadFilesButton_Click);
            // 
            // SelectOrderButton
            // 
            this.SelectOrderButton.BackColor = System.Drawing.Color.Gainsboro;
            this.SelectOrderButton.Location = new System.Drawing.Point(237, 464);
            this.SelectOrderButton.Name = "SelectOrderButton";
            this.SelectOrderButton.Size = new System.Drawing.Size(176, 32);
            this.SelectOrderButton.TabIndex = 33;
            this.SelectOrderButton.Text = "Select Order";
            this.SelectOrderButton.UseVisualStyleBackColor = false;
            this.SelectOrderButton.Click += new System.EventHandler(this.SelectOrderButton_Click);
            // 
            // AlbumFTPUploader
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = global::Album_FTP_Uploader.Properties.Resources.UploaderMainForm;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ClientSize = new System.Drawing.Size(422, 508);
            this.Controls.Add(this.UploadFilesButton);
            this.Controls.Add(this.SelectOrderButton);
            this.Controls.Add(this.statusLabel);
            this.Controls.Add(this.CompletedPercentageTextLabel);
            this.Controls.Add(this.statusGBox);
            this.Controls.Add(this.progressGBox);
            this.Controls.Add(this.CompletedPercentageLabel);
            this.Controls.Add(this.OrderSizeTextLabel);
            this.Controls.Add(this.OrderSizeLabel);
            this.Controls.Add(this.OrderIDTextLabel);
            this.Controls.Add(this.OrderIDLabel);
            this.Controls.Add(this.TransferRateLabel);
            this.Controls.Add(this.SimpleGBox);
            this.Controls.Add(this.EstimatedLabel);
            this.Controls.Add(this.EstimatedTextLabel);
            this.Controls.Add(this.PercentageProgress);
            this.Controls.Add(this.FileViewList);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "AlbumFTPUploader";
            this.Text = "Album FTPUploader v0.4.5";
            this.WindowState = System.Windows.Forms.FormWindowState.Normal;
            this.ResizeBegin += new System.EventHandler(this.OnAlbumFTPUploaderResizeBegin);
            this.Resize += new System.EventHandler(this.OnAlbumFTPUploaderResize);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnAlbumFTPUploader_Closing);
            this.NotifyIconContextMenu.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

		#region EventHandlers
		/// <summary>
		/// Hide is queued with BeginInvoke so it runs after the current show and handle creation
		/// finish, leaving the Windows window hidden in the tray.
		/// </summary>
		private void OnAlbumFTPUploader_Created(object sender, EventArgs e) {
			if (OsUtils.IsWin)
				this.BeginInvoke(new System.Threading.ThreadStart(this.Hide));

			LogWriter.WriteLog("Debug", "AlbumFTPUploader Was Created", 1);

            // Subscribing here, before StartWorking at the end, means messages raised as soon as
            // work starts already reach the handler.
            orderManager.NewMessage += new GUIUpdate.NewMessageHandler(OnOrderManagerNewMessageRecieved);
            SetApplicationTexts();
            SetLanguage();

            // Captures the starting position as the first fallback for restoring from the tray.
            originalBounds = this.Bounds;

			if (OsUtils.IsWin) {
				miniInfoForm = new NotifyIconInfoForm();
	            miniInfoForm.ShowInTaskbar = false;
	            miniInfoForm.Show();
			}

            // The config must reach the manager before StartWorking is called.
            orderManager.SetConfig(localCfg);
			
			messageBoxShowThread = new Thread(new ThreadStart(MessageBoxShowThreadFunc));
			// A background thread does not keep the process alive, which matters because its loop
			// never ends.
			messageBoxShowThread.IsBackground = true;
			messageBoxShowThread.Start();
			
            orderManager.StartWorking();
        }

        /// <summary>
        /// Args[0] is the program path, so Args[1] is the first real argument; starting with the
        /// argument WRITETEXTS makes text-only instances of the four dialogs, collects their texts
        /// and writes the English language file. The language file for the current language is read
        /// in every case.
        /// </summary>
        public void SetApplicationTexts() {
            GUITexts LocalTexts = new GUITexts();
            GUITexts finalTexts = new GUITexts();
            string[] Args = Environment.GetCommandLineArgs();
			
            if (Args.Length > 1 && Args[1] == "WRITETEXTS") {
                AlbumFTPUploader CurrentAlbumFTPUploader = new AlbumFTPUploader(true);
                LocalTexts = new GUITexts();
                LocalTexts.GetDialogTexts(CurrentAlbumFTPUploader);
                ApplicationTexts.Global.AddDialogText(CurrentAlbumFTPUploader.GetType().ToString(), LocalTexts);

                NotifyIconInfoForm CurrentNotifyIconInfoForm = new NotifyIconInfoForm(true);
                LocalTexts = new GUITexts();
                LocalTexts.GetDialogTexts(CurrentNotifyIconInfoForm);
                ApplicationTexts.Global.AddDialogText(CurrentNotifyIconInfoForm.GetType().ToString(), LocalTexts);

                OrderForm CurrentOrderForm = new OrderForm(true);
                LocalTexts = new GUITexts();
                LocalTexts.GetDialogTexts(CurrentOrderForm);
                ApplicationTexts.Global.AddDialogText(CurrentOrderForm.GetType().ToString(), LocalTexts);

                EndFTPPayDlg CurrentEndFTPPayDlg = new EndFTPPayDlg(true);
                LocalTexts = new GUITexts();
                LocalTexts.GetDialogTexts(CurrentEndFTPPayDlg);
                ApplicationTexts.Global.AddDialogText(CurrentEndFTPPayDlg.GetType().ToString(), LocalTexts);

                ApplicationTexts.Global.WriteDialogTexts(ApplicationTexts.GetEnglishLangFilePath("AlbumFTPUploaderDialogs.txt"));
            }

            ApplicationTexts.Global.ReadDialogTexts(ApplicationTexts.GetLangFilePath("AlbumFTPUploaderDialogs.txt"));
        }

        /// <summary>
        /// On Windows the first close only minimizes; OnAlbumFTPUploaderResize then hides the form
        /// to the tray. Only a close while already minimized asks to exit. m_forceQuit skips the
        /// minimizing and the question, so a fatal error closes without asking.
        /// </summary>
        private void OnAlbumFTPUploader_Closing(object sender, System.Windows.Forms.FormClosingEventArgs e) {
            if ( OsUtils.IsMac ) {
				if ( m_forceQuit )
					return;
				
				// On Mac there is no minimize-to-tray step: every close asks, unless m_forceQuit
				// is set.
				if ( CultureSupport.ShowMessageBox(LocalLanguage.EXIT_QUESTION.ToLangString(), 
					LocalLanguage.EXIT.ToLangString(), MessageBoxButtons.YesNo) == DialogResult.No )
						e.Cancel = true;
			}

			else {
				if (!m_forceQuit && WindowState != FormWindowState.Minimized) {
					WindowState = FormWindowState.Minimized;
					e.Cancel = true;
				} else {
					if (!m_forceQuit && CultureSupport.ShowMessageBox(LocalLanguage.EXIT_QUESTION.ToLangString(), 
						LocalLanguage.EXIT.ToLangString(), MessageBoxButtons.YesNo) == DialogResult.No) {
						e.Cancel = true;
					} else {
						// Each cleanup step has its own try, so a failure in one is logged and the
						// rest still run while the close goes ahead.
						LogWriter.WriteLog("Debug", "AlbumFTPUploader Is Closing", 1);
						
						try {					
							// The manager is stopped first, before the forms that show its
							// messages are taken down.
							if(orderManager != null) orderManager.StopWorking();
						} catch (Exception ex) {
							string Error_Description = ex.Message;	
							LogWriter.WriteLog("Error", "When closing(orderManager):\n" + ex.Message, 1);				
						}

						try {
							if(miniInfoForm != null) {
								miniInfoForm.Hide();
          						miniInfoForm.Close();
          						miniInfoForm = null;			
							}					
						} catch (Exception ex) {
							string Error_Description = ex.Message;	
							LogWriter.WriteLog("Error", "When closing(miniInfoForm):\n" + ex.Message, 1);
						}

						try {
							// Hiding the icon keeps it from staying in the tray after the process
							// exits.
							if(AlbumFTPUploaderNotifyIcon.Visible)
	          					AlbumFTPUploaderNotifyIcon.Visible = false;						
						} catch (Exception ex) {
							string Error_Description = ex.Message;	
							LogWriter.WriteLog("Error", "When closing(AlbumFTPUploaderNotify...):\n" + ex.Message, 1);
						}
					}
				}
			}
        }

        /// <summary>
        /// Bounds are stored only when X and Y are both above zero, so a minimized window's
        /// negative position is not saved; a window at exactly X = 0 is not saved either.
        /// </summary>
        private void OnAlbumFTPUploaderResizeBegin(object sender, EventArgs e) {
            if (this.Bounds.X > 0 && this.Bounds.Y > 0)
                originalBounds = this.Bounds;
        }

        /// <summary>
        /// On Windows, minimizing hides the form and shows the tray icon; once the icon is visible,
        /// messages go to balloon tips.
        /// </summary>
        private void OnAlbumFTPUploaderResize(object sender, EventArgs e) {
			if (OsUtils.IsWin) {
				if (FormWindowState.Minimized == WindowState) {
		            this.Hide();
		            AlbumFTPUploaderNotifyIcon.Visible = true;
        		} 
			}
        }
		#endregion
		
        #region MessageBox Code
        /// <summary>
        /// The queue is a stack, so messages come out newest first: if A is pushed and then B, the
        /// show thread pops B first.
        /// </summary>
        private delegate void SendMessageBoxDelegate(string Message, string Caption, bool AllwaysShow, ToolTipIcon MessageType);
        private Stack<object[]> messageBoxQueues = new Stack<object[]>();
        private Thread messageBoxShowThread = null;
		/// <summary>
		/// Set only by a DIE error so that the closing handler skips both the minimize step and the
		/// exit question.
		/// </summary>
		bool m_forceQuit = false;

        /// <summary>
        /// On Mac the message is shown at once on the form's thread, calling itself through Invoke
        /// when made from another thread; AllwaysShow and MessageType are not used there. Elsewhere
        /// the message is pushed under the lock for MessageBoxShowThreadFunc to pick up.
        /// </summary>
        private void SendMessageBoxToQueue(string Message, string Caption, bool AllwaysShow, ToolTipIcon MessageType) {
			if ( OsUtils.IsMac ) {
	            if(this.InvokeRequired == true) {
	                SendMessageBoxDelegate CurrentSendMessageBoxDelegate = new SendMessageBoxDelegate(SendMessageBoxToQueue);
	                object[] args = new object[] { Message, Caption, AllwaysShow, MessageType };
	                this.Invoke(CurrentSendMessageBoxDelegate, args);
	            }
	            else
					CultureSupport.ShowMessageBox(Message, Caption);
			}
            else {
				Tracer.Trace("locking messageBoxQueues");
                lock (messageBoxQueues) {
                    messageBoxQueues.Push(new object[] { Message, Caption, AllwaysShow, MessageType });
                }
				Tracer.Trace("unlocking messageBoxQueues");
            }
        }

        private DateTime lastMessageSendTime = DateTime.Now;
        /// <summary>
        /// Manual reset and starting signaled: it is reset while a balloon is up and set when the
        /// balloon is closed or clicked, so the show thread waits until the current balloon goes
        /// away.
        /// </summary>
        private EventWaitHandle messageBoxWaitHandle = new EventWaitHandle(true, EventResetMode.ManualReset);
        private string[] lastMessage = new string[2];
        /// <summary>
        /// Runs on the message thread, not the form's thread. The icon type is mapped as Error to
        /// Error, Info to Asterisk and Warning to Exclamation, with anything else giving no icon.
        /// When the tray icon is hidden and AllwaysShow is false, the message is dropped.
        /// </summary>
        private void ShowMessageBoxEx(string Message, string Caption, bool AllwaysShow, ToolTipIcon MessageType) {
            MessageBoxIcon mbIcon = MessageBoxIcon.None;
            if (MessageType == ToolTipIcon.Error) mbIcon = MessageBoxIcon.Error;
            else if (MessageType == ToolTipIcon.Info) mbIcon = MessageBoxIcon.Asterisk;
            else if (MessageType == ToolTipIcon.Warning) mbIcon = MessageBoxIcon.Exclamation;

            lastMessage[0] = Message;
            lastMessage[1] = Caption;

            if (AlbumFTPUploaderNotifyIcon.Visible == true) {
                lastMessageSendTime = DateTime.Now;
                // Reset before the balloon is requested, so the thread waits even if the
                // BalloonTipShown event has not arrived yet.
                messageBoxWaitHandle.Reset();
                AlbumFTPUploaderNotifyIcon.ShowBalloonTip(50, Caption, Message, MessageType);
            }
            else if(AllwaysShow == true) {
                lastMessageSendTime = DateTime.Now;
                // This modal box blocks the message thread, so no further queued message is shown
                // until the user dismisses it.
                CultureSupport.ShowMessageBox(Message, Caption, MessageBoxButtons.OK, mbIcon);
            }
        }

        /// <summary>
        /// This function cares of sending message boxes to the GUI Writer so we won't get a Thread Safe operation problem.
        /// </summary>
        private void MessageBoxShowThreadFunc() {
            // Each pass waits for the handle, pops at most one message and then sleeps 500 ms, so
            // no more than about two messages are shown per second. The loop ends only with the
            // process or the Abort in Dispose.
            while (true) {
                messageBoxWaitHandle.WaitOne();
                
                object[] objsToReceive = null;
                lock (messageBoxQueues) {
                    if(messageBoxQueues.Count > 0) 
                        objsToReceive = messageBoxQueues.Pop();
                }

                if (objsToReceive != null) {
                    Tracer.Trace("Recieved to show message: " + (string)objsToReceive[0] + ", " + (string)objsToReceive[1]);
                    ShowMessageBoxEx((string)objsToReceive[0], (string)objsToReceive[1], (bool)objsToReceive[2], (ToolTipIcon)objsToReceive[3]);
                }

                Thread.Sleep(500);
            }
        }
        #endregion

        /// <summary>
        /// Row indexes are passed as manager file indexes. The button stays disabled until
        /// GUIUpdateControls sees that the manager is no longer uploading.
        /// </summary>
        private void UploadFilesButton_Click(object sender, System.EventArgs e) {
            LogWriter.WriteLog("Debug", "User Pressed Upload Selected Files Button", 1);
            if (FileViewList.SelectedItems.Count == 0) {
                CultureSupport.ShowMessageBox(LocalLanguage.PLEASE_SELECT_FILE.ToLangString(),
                  LocalLanguage.ERROR.ToLangString());
                return;
            }

            UploadFilesButton.Enabled = false;
            
            int[] indexes = new int[FileViewList.SelectedItems.Count];
            for (int i = 0; i < FileViewList.SelectedItems.Count; i++) {
                indexes[i] = FileViewList.SelectedItems[i].Index;
            }
            orderManager.UploadSpecificFiles(indexes);
        }

        /// <summary>
        /// The dialog is modal, and orderForm is non-null only for its lifetime, which is the
        /// window in which OnOrderManagerNewMessageRecieved forwards event messages to it.
        /// </summary>
        private void SelectOrderButton_Click(object sender, System.EventArgs e) {
            orderForm = new OrderForm(orderManager);
            orderForm.ShowDialog();
			Tracer.Trace("UI Logics: shown orderForm. NeedsToUpdateGUI == " + orderForm.NeedsToUpdateGUI);
            if (orderForm.NeedsToUpdateGUI)
                GUIUpdateControls();

            orderForm.Close();
            orderForm.Dispose();
            orderForm = null;
        }

        /// <summary>
        /// Close goes through OnAlbumFTPUploader_Closing. From the tray menu the hidden form is
        /// still Minimized, so on Windows the exit question comes right away instead of a minimize.
        /// </summary>
        private void OnExitSelect(object sender, EventArgs e) {
            LogWriter.WriteLog("Debug", "User Pressed Close", 1);
            this.Close();
        }

        /// <summary>
        /// The signature used to post FTPManagerMessageArgs to this form, the order dialog and the
        /// mini info form.
        /// </summary>
        public delegate void updater(FTPManagerMessageArgs status);
        /// <summary>
        /// GUIUpdateList runs first on every message. Any event type other than NULL is handled
        /// only by GUIUpdateEvent and never by the message-type branches.
        /// </summary>
        private void UpdateGUI(FTPManagerMessageArgs status) {
            GUIUpdateList();

            if (status.eventType != FTPManagerMessageArgs.EventType.NULL) {
                GUIUpdateEvent(status);
            } else {
                if (status.messageType == FTPManagerMessageArgs.MessageType.ERROR) {
                    GUIUpdateError(status);
                } else if (status.messageType == FTPManagerMessageArgs.MessageType.GENERAL) {
                    GUIUpdateGeneral(status);
                } else if (status.messageType == FTPManagerMessageArgs.MessageType.LIST) {
                    GUIUpdateItem(status);
                } else if (status.messageType == FTPManagerMessageArgs.MessageType.STATISTICS) {
                    GUIUpdateStatistics(status);
                }
            }
        }

        /// <summary>
        /// The upload button is enabled exactly when the manager is not uploading.
        /// </summary>
        private void GUIUpdateControls() {
            if (orderManager.IsCurrentlyUploading == false) {
                if (UploadFilesButton.Enabled != true) UploadFilesButton.Enabled = true;
            } else {
                if (UploadFilesButton.Enabled != false) UploadFilesButton.Enabled = false;
            }


            Tracer.Trace("Setting order to " + orderManager.CurrentOrderId);
            if (OrderIDLabel.Text != orderManager.CurrentOrderId)
                OrderIDLabel.Text = orderManager.CurrentOrderId;
            Tracer.Trace("OrderIdLabel is now " + OrderIDLabel.Text);


            // The three arrays are read as parallel by index and must be at least as long as
            // fileNames. The list is rebuilt from scratch, and any file that is not Completed
            // shows "0 %" until a LIST message updates its row.
            string[] fileNames = orderManager.GetFileAndPathList();
            FTPUploadManager.FileStatus[] fileStatus = orderManager.GetFileStatusList();
            string[] fileSizes = orderManager.GetFileStrSizeList();
            FileViewList.Items.Clear();
            for (int i = 0; i < fileNames.Length; i++) {
                FileViewList.Items.Add(fileNames[i]);
                FileViewList.Items[i].SubItems.Add(fileSizes[i]);
                if (fileStatus[i] != FTPUploadManager.FileStatus.Completed)
                    FileViewList.Items[i].SubItems.Add("0 %");
                else
                    FileViewList.Items[i].SubItems.Add(fileStatus[i].ToLangString());
                // The empty fourth subitem is the time-left cell that GUIUpdateItem writes as
                // subitem 3.
                FileViewList.Items[i].SubItems.Add(string.Empty);
            }

            OrderSizeLabel.Text = orderManager.CurrentTotalStrFileSize;
            // The status text changes only when the order is finished; otherwise the current text
            // is left as it is.
            if (orderManager.HasFinishedUploadingOrder == true) {
                statusLabel.Text = LocalLanguage.L_FINISHED_UPLOADING.ToLangString();
            }
        }

		/// <summary>
		/// Example: the first call while idle rebuilds and sets isOrderUpdated, so later idle calls
		/// skip the rebuild. When uploading starts, isOrderRunning flips and isOrderUpdated is
		/// cleared, giving one more rebuild, and the same happens when uploading stops.
		/// </summary>
		private void GUIUpdateList() {
			Tracer.Trace("UI Logics: GUIUpdateList with isOrderUpdated == " + isOrderUpdated.ToString());
			
			if (orderManager.IsCurrentlyUploading == false) {
				if (isOrderRunning == true) {
					isOrderRunning = false;
					isOrderUpdated = false;
				}
			} else {				
				if (isOrderRunning == false) {
					isOrderRunning = true;
					isOrderUpdated = false;
				}
			}
			
			if (isOrderUpdated == false) {
				isOrderUpdated = true;
				GUIUpdateControls();
			}
		}

        private void GUIUpdateEvent(FTPManagerMessageArgs status) {
			Tracer.Trace("UI Logics: GUIUpdateEvent");
			
            // On Mac these five events are dropped here completely, including the control refresh
            // further down, not only their popups.
            if ((status.eventType == FTPManagerMessageArgs.EventType.ORDERCANCEL ||
                status.eventType == FTPManagerMessageArgs.EventType.FILEFINISHED ||
                status.eventType == FTPManagerMessageArgs.EventType.ORDERFINISHED ||
                status.eventType == FTPManagerMessageArgs.EventType.ORDERSTART ||
                status.eventType == FTPManagerMessageArgs.EventType.ORDERPAUSE)) {
					if ( OsUtils.IsMac ) // There is no popup window in Mac. The messages pop up in the form
                		return;           
			}

            // The status label is swapped only on the first LOSTCONNETION, so repeats do not
            // overwrite the saved text. The popup is queued each time with AllwaysShow false, so
            // it appears only while the tray icon is visible.
            if (status.eventType == FTPManagerMessageArgs.EventType.LOSTCONNETION) {
                if (isConnectionLost == false) {
                    isConnectionLost = true;
                    lastUpdateMessage = statusLabel.Text;
                    statusLabel.Text = TelbeLia.Utilities.FTPAgent.LocalLanguage.L_DISCONNECT.ToLangString();
                }

                SendMessageBoxToQueue(
                    LocalLanguage.LOST_FTP_CONNECTION_START_.ToLangString()
                    + "\n" +
                    LocalLanguage._LOST_FTP_CONNECTION_END.ToLangString()
                    , "Error", false, ToolTipIcon.Error);
            } else if (status.eventType == FTPManagerMessageArgs.EventType.CONNECTED) {
                if (isConnectionLost == true) {
                    isConnectionLost = false;
                    statusLabel.Text = lastUpdateMessage;
                }
            } else {
                string currentEventDesc = string.Empty;

                if (status.eventType == FTPManagerMessageArgs.EventType.FILEFINISHED)
                    currentEventDesc = LocalLanguage.FINISHED_FILES.ToLangString() + " " + status.Message;
                else if (status.eventType == FTPManagerMessageArgs.EventType.ORDERFINISHED)
                    currentEventDesc = LocalLanguage.FINISHED_ORDER.ToLangString() + " " + status.Message;
                else if (status.eventType == FTPManagerMessageArgs.EventType.ORDERCANCEL)
                    currentEventDesc = LocalLanguage.CANCELED_ORDER.ToLangString() + " " + status.Message;
                else if (status.eventType == FTPManagerMessageArgs.EventType.ORDERSTART)
                    currentEventDesc = LocalLanguage.STARTED_ORDER.ToLangString() + " " + status.Message;

                // ORDERPAUSE and any event not listed above produce no text and return here with
                // no refresh and no popup.
                if (currentEventDesc == string.Empty)
                    return;

                GUIUpdateControls();
                
                if ( OsUtils.IsMac )
                	return;

                SendMessageBoxToQueue(currentEventDesc,
                    LocalLanguage.INFORMATION.ToLangString(), false, ToolTipIcon.Info);
            }
        }

        private void GUIUpdateError(FTPManagerMessageArgs status) {
            LogWriter.WriteLog("Debug", "Updating GUI : " + status.messageType + " - " + status.Message + " , Recommend : " + status.recomendation, 5);
            // With DIE, m_forceQuit is set before Close so that the exit question is skipped.
            // An empty message skips the box but still closes.
            if (status.recomendation == FTPManagerMessageArgs.Recomendation.DIE) {
                // The DIE box is shown directly on the form's thread, not through the queue, so it
                // appears before the close.
                if (status.Message != string.Empty)
                    CultureSupport.ShowMessageBox(status.Message,
                        LocalLanguage.ERROR.ToLangString());
				
				m_forceQuit = true;
				this.Close();
            } else if (status.recomendation == FTPManagerMessageArgs.Recomendation.POPUP_MESSAGE) {
                // AllwaysShow is true, so this error still appears as a modal box when the tray
                // icon is hidden. Other recommendations are ignored.
                SendMessageBoxToQueue(status.Message, LocalLanguage.ERROR.ToLangString(), true, ToolTipIcon.Error);
            }
        }

        /// <summary>
        /// A POPUP_MESSAGE update is queued with AllwaysShow false, so it is dropped while the tray
        /// icon is hidden.
        /// </summary>
        private void GUIUpdateGeneral(FTPManagerMessageArgs status) {
            LogWriter.WriteLog("Debug", "Updating GUI : " + status.messageType + " - " + status.Message + " , Recomendation : " + status.recomendation, 5);
            if (status.recomendation == FTPManagerMessageArgs.Recomendation.UPDATE_STATUS) {
                statusLabel.Text = status.Message;
            } else if (status.recomendation == FTPManagerMessageArgs.Recomendation.POPUP_MESSAGE) {
                SendMessageBoxToQueue(status.Message, LocalLanguage.UPDATE.ToLangString(), false, ToolTipIcon.Info);
            }
        }

        /// <summary>
        /// MessageIndex -1 means no row; any other value must be a valid row of the list that
        /// GUIUpdateControls built. Example: "45 %||00:02:10" puts "45 %" in the status cell and
        /// "00:02:10" in the time-left cell, while a message without "||" goes to the status cell
        /// and leaves time left empty.
        /// </summary>
        private void GUIUpdateItem(FTPManagerMessageArgs status) {
            LogWriter.WriteLog("Debug", "Updating GUI : " + status.messageType + " At Index " + status.MessageIndex + " - " + status.Message, 5);
            if (status.MessageIndex != -1) {
                FileViewList.Items[status.MessageIndex].SubItems[3].Text = string.Empty;

                if (status.Message.IndexOf("||") != -1) {
                    string[] messages = status.Message.Split(new string[] { "||" }, StringSplitOptions.None);
                    FileViewList.Items[status.MessageIndex].SubItems[2].Text = messages[0];
                    if (messages.Length > 1)
                        FileViewList.Items[status.MessageIndex].SubItems[3].Text = messages[1];
                } else {
                    FileViewList.Items[status.MessageIndex].SubItems[2].Text = status.Message;
                }
            }
        }

        /// <summary>
        /// The percentage text is parsed by StrToRawPercentage and truncated for the bar, so 57.9
        /// becomes 57; the bar's default range is 0 to 100 and the value must lie in it. The ETA
        /// and rate labels reach the mini form through their TextChanged handlers.
        /// </summary>
        private void GUIUpdateStatistics(FTPManagerMessageArgs status) {
            LogWriter.WriteLog("Debug", "Updating GUI : " + status.messageType + " of type " + status.statistics + " - " + status.Message, 5);
            if (status.statistics == FTPManagerMessageArgs.Statistics.PERCENTAGE) {
                CompletedPercentageLabel.Text = status.Message;

				float p = FTPAgent.StrToRawPercentage(status.Message);
                PercentageProgress.Value = (int)(p);

                if (miniInfoForm != null)
                    GUIUpdateMiniInfo(new NotifyIconInfoForm.DecUpdater(miniInfoForm.UpdatePercentage), PercentageProgress.Value);
            } else if (status.statistics == FTPManagerMessageArgs.Statistics.ETA) {
                EstimatedLabel.Text = status.Message;
            } else if (status.statistics == FTPManagerMessageArgs.Statistics.TRANSFERRATE) {
                TransferRateLabel.Text = status.Message;
            }
        }

        /// <summary>
        /// BeginInvoke queues the update on the mini form's thread; an exception, such as one
        /// raised when that form has no handle, is logged rather than passed up.
        /// </summary>
        private void GUIUpdateMiniInfo(NotifyIconInfoForm.StrUpdater FuncToInvoke, string ValueToPass) {
            try {
                if (miniInfoForm != null) {
                    miniInfoForm.BeginInvoke(FuncToInvoke, new object[] { ValueToPass });
                }
            } catch (Exception ex) {
                LogWriter.WriteLog("Error", "Error Invoking MiniInfo Command " + FuncToInvoke.ToString() + " : " + ex.Message, 1);
            }

        }

        /// <summary>
        /// The same as the string overload, but for updaters that take an integer such as the
        /// progress value.
        /// </summary>
        private void GUIUpdateMiniInfo(NotifyIconInfoForm.DecUpdater FuncToInvoke, int ValueToPass) {
            try {
                if (miniInfoForm != null) {
                    miniInfoForm.BeginInvoke(FuncToInvoke, new object[] { ValueToPass });
                }
            } catch (Exception ex) {
                LogWriter.WriteLog("Error", "Error Invoking MiniInfo Command " + FuncToInvoke.ToString() + " : " + ex.Message, 1);
            }
        }

		/// <summary>
		/// These TextChanged handlers copy each label to the mini info form whenever its text
		/// changes, whatever set it.
		/// </summary>
		private void OnOrderSizeLabelTextChanged(object sender, EventArgs e) {
			if (miniInfoForm != null)
                GUIUpdateMiniInfo(new NotifyIconInfoForm.StrUpdater(miniInfoForm.UpdateOrderSize), OrderSizeLabel.Text);
		}
		
		/// <summary>
		/// Mirrors the order ID, which GUIUpdateControls sets.
		/// </summary>
		private void OnOrderIdLabelTextChanged(object sender, EventArgs e) {
			if (miniInfoForm != null)
                GUIUpdateMiniInfo(new NotifyIconInfoForm.StrUpdater(miniInfoForm.UpdateOrderId), OrderIDLabel.Text);
		}
		
        /// <summary>
        /// Mirrors the percentage text; GUIUpdateStatistics sends the numeric bar value separately.
        /// </summary>
        private void OnPercentageLabelTextChanged(object sender, EventArgs e) {
            if (miniInfoForm != null)
                GUIUpdateMiniInfo(new NotifyIconInfoForm.StrUpdater(miniInfoForm.UpdatePercentageStr), CompletedPercentageLabel.Text);
        }

        /// <summary>
        /// Mirrors the estimated time left.
        /// </summary>
        private void OnTimeLeftLabelTextChanged(object sender, EventArgs e) {
            if (miniInfoForm != null)
                GUIUpdateMiniInfo(new NotifyIconInfoForm.StrUpdater(miniInfoForm.UpdateTimeLeft), EstimatedLabel.Text);
        }

        /// <summary>
        /// Mirrors the transfer rate.
        /// </summary>
        private void OnTransferRateLabelTextChanged(object sender, EventArgs e) {
            if (miniInfoForm != null)
                GUIUpdateMiniInfo(new NotifyIconInfoForm.StrUpdater(miniInfoForm.UpdateTransferRate), TransferRateLabel.Text);
        }

        /// <summary>
        /// Up to 10 tries with a 50 ms pause if any BeginInvoke throws; success sets tries to 0 to
        /// end the loop. A retry repeats every post, including any that already went through. The
        /// order dialog gets only event messages, while the mini form gets all of them.
        /// </summary>
        private void OnOrderManagerNewMessageRecieved(FTPManagerMessageArgs status) {
            LogWriter.WriteLog("Debug", "Sending Update '" + status.Message + "' To GUI", 5);
            for (int tries = 10; tries > 0; ) {
                try {
                    object[] objTable = new object[1];
                    objTable[0] = (object)status;

                    this.BeginInvoke(new updater(UpdateGUI), objTable);

                    if (status.eventType != FTPManagerMessageArgs.EventType.NULL) {
                        if (orderForm != null) {
							Tracer.Trace("Invoking orderForm.NewMessageRecieved");
                            orderForm.BeginInvoke(new updater(orderForm.NewMessageRecieved), objTable);
							Tracer.Trace("Invoked orderForm.NewMessageRecieved");
						}
                    }
                    if (miniInfoForm != null) {
						Tracer.Trace("Invoking miniInfoForm.UpdateGUI");
                        miniInfoForm.BeginInvoke(new updater(miniInfoForm.UpdateGUI), objTable);
						Tracer.Trace("Invoked miniInfoForm.UpdateGUI");
					}

                    tries = 0;
                } catch (Exception ex) {
					Tracer.Trace("error : " + ex.ToString());
                    LogWriter.WriteLog("Error", "Can't Send Message '" + status.Message + "' : " + ex.ToString(), 1);
                    tries--;
                    Thread.Sleep(50);
                }
            }
        }

        /// <summary>
        /// The cursor position is read here and passed to the mini form; any exception is ignored.
        /// </summary>
        private void OnNotifyIconMouseOver(object sender, System.Windows.Forms.MouseEventArgs e) {
            Point mousePos = Control.MousePosition;
            try {
                if (miniInfoForm != null) {
                    miniInfoForm.BeginInvoke(new NotifyIconInfoForm.MouseOverIconUpdater(miniInfoForm.UpdateMouseOverIcon), new object[] { mousePos });
                }
            } catch (Exception ex) {
                string Error_Description = ex.Message;
            }
        }

        /// <summary>
        /// If the window is further left than its own width, for example X = -32000 with a width of
        /// 428, the saved bounds are put back.
        /// </summary>
        private void OnNotifyIconDClick(object sender, System.Windows.Forms.MouseEventArgs e) {
            AlbumFTPUploaderNotifyIcon.Visible = false;

            this.WindowState = FormWindowState.Normal;
            this.Show();
            this.WindowState = FormWindowState.Normal;
            if (this.Bounds.X < (-this.Bounds.Width))
                this.Bounds = originalBounds;

            this.BringToFront();
            UIUtil.BringFormToTop(this);
        }

        /// <summary>
        /// Closing or clicking the balloon releases the message thread so it can show the next
        /// message.
        /// </summary>
        private void OnNotifyIconBaloonClosed(object sender, EventArgs e) {
            messageBoxWaitHandle.Set();
        }

        private void OnNotifyIconBaloonClicked(object sender, EventArgs e) {
            messageBoxWaitHandle.Set();
        }

        /// <summary>
        /// Keeps the message thread waiting while the balloon is on screen.
        /// </summary>
        private void OnNotifyIconBaloonShown(object sender, EventArgs e) {
            messageBoxWaitHandle.Reset();
        }

        /// <summary>
        /// Restores the window the same way a double click on the tray icon does.
        /// </summary>
        private void ShowDetailsCommand_Click(object sender, EventArgs e) {
            OnNotifyIconDClick(null, null);
        }

        /// <summary>
        /// Goes through OnExitSelect, so the normal closing checks apply.
        /// </summary>
        private void ExitCommand_Click(object sender, EventArgs e) {
            OnExitSelect(null, null);
        }

        private void SelectOrderButton_Click_1(object sender, EventArgs e) {

        }


    }
}
