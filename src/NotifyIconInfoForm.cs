/*
 * Shows a small borderless, always-on-top panel with the current upload order's ID, size, status,
 * progress bar, percentage, and time-left and transfer-rate text, and fades it in and out near a
 * given screen point. Callers push values through the Update methods; UpdateGUI turns upload event
 * types into status text and keeps the status line across a lost connection. UpdateMouseOverIcon
 * stamps a time and position that a background thread polls every 100 ms: within VisibilityTime
 * seconds of that stamp it shows the panel and raises Opacity, and after it lowers Opacity and
 * finally hides the panel. SmartShow, SmartHide and SetOpacity reach the UI thread through
 * BeginInvoke.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;

using TelbeLia.Utilities;

namespace Album_FTP_Uploader
{
    public partial class NotifyIconInfoForm : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components = null;
        public delegate void StrUpdater(string value);
        public delegate void DecUpdater(int value);
        public delegate void MouseOverIconUpdater(Point CurrentMousePosition);

        public ManualResetEvent FormVisible = new ManualResetEvent(false);

        private Thread VisibilityCheckThread = null;
        private Point LastMousePosition = new Point();
        /// <summary>
        /// Window in seconds after the last UpdateMouseOverIcon call during which the polling
        /// thread keeps the panel shown; once it passes, fading out starts.
        /// </summary>
        private int m_VisibilityTime = 30;//how many seconds until hide , since the user has stoped moving the mouse
        private bool m_AutoShow = true;
        /// <summary>
        /// Starts one day in the past so the first polling ticks take the fade-out branch and the
        /// panel stays hidden until something stamps a mouse-over.
        /// </summary>
        private DateTime LastTimeMouseWasOver = DateTime.Now.Subtract(TimeSpan.FromDays(1.0));

        /// <summary>
        /// Builds the controls only: no dialog texts are applied and no polling thread is started,
        /// so this instance never shows or hides itself.
        /// </summary>
        public NotifyIconInfoForm(bool forText)
        {
            /* dummy constructor */
            InitializeComponent();
        }
        public NotifyIconInfoForm()
        {
            InitializeComponent();
            TelbeLia.Utilities.ApplicationTexts.Global.SetDialogTexts(this);

            // Background thread, so it does not keep the process alive after the main form exits.
            VisibilityCheckThread = new Thread(new ThreadStart(VisibilityCheckThreadFunc));
            VisibilityCheckThread.IsBackground = true;
            VisibilityCheckThread.Start();
        }
        /// <summary>
        /// Same teardown as the FormClosing handler; the null check and reset make whichever runs
        /// second do nothing.
        /// </summary>
        ~NotifyIconInfoForm()
        {
            if (VisibilityCheckThread != null)
            {
                VisibilityCheckThread.Abort();
                VisibilityCheckThread = null;
            }
        }
        string currentTransferRate=string.Empty;
        string currentTimeLeft = string.Empty;
        bool isConnectionLost = false;
        string lastUpdateMessage = string.Empty;

        /// <summary>
        /// Sets control properties directly, like the other Update methods, so it has to be called
        /// on the form's UI thread.
        /// </summary>
        public void UpdateGUI(TelbeLia.Utilities.FTPManagerMessageArgs status)
        {
            if (status.eventType == TelbeLia.Utilities.FTPManagerMessageArgs.EventType.None)
            {
                return;
            }
            
            if (status.eventType == TelbeLia.Utilities.FTPManagerMessageArgs.EventType.LostConnection)
            {
                // Only the first LostConnection saves the current status text; repeated loss
                // events would otherwise save the "connection lost" text itself and lose the real
                // status.
                if (!isConnectionLost)
                {
                    isConnectionLost = true;
                    lastUpdateMessage = OrderStatusLabel.Text;
                    OrderStatusLabel.Text = TelbeLia.Utilities.FTPAgent.LocalLanguage.L_CONNECTION_LOST.ToLangString();
                }             
            }
            else if (status.eventType == TelbeLia.Utilities.FTPManagerMessageArgs.EventType.Connected)
            {
                // Connected with no preceding loss leaves the label alone. A status event handled
                // while the connection is lost changes the label, but this still restores the text
                // saved at the loss.
                if (isConnectionLost)
                {
                    isConnectionLost = false;
                    OrderStatusLabel.Text = lastUpdateMessage;
                }
            }
            else
            {
                if (status.eventType == TelbeLia.Utilities.FTPManagerMessageArgs.EventType.FileUploadFinished)
                {
                    // Unqualified LocalLanguage resolves to the enum declared in Program.cs in
                    // this namespace, unlike the connection-lost text above, which uses FTPAgent's
                    // own LocalLanguage.
                    OrderStatusLabel.Text = LocalLanguage.L_FINISHED_FILES.ToLangString(); // "Finished Files";
                }
                else
                    if (status.eventType == TelbeLia.Utilities.FTPManagerMessageArgs.EventType.UploadFinished)
                    {
                        OrderStatusLabel.Text = LocalLanguage.L_FINISHED_ORDER.ToLangString(); // "Finished Order";
                    }
                    else
                        if (status.eventType == TelbeLia.Utilities.FTPManagerMessageArgs.EventType.UploadCanceled)
                        {
                            OrderStatusLabel.Text = LocalLanguage.L_CANCELED_ORDER.ToLangString(); // "Canceled Order";
                            // Canceled, Starting and NOT_STARTED events carry the order ID in
                            // Message; the two finished events leave the ID label as it is.
                            OrderIDLabel.Text = status.Message;
                        }
                        else
                            if (status.eventType == TelbeLia.Utilities.FTPManagerMessageArgs.EventType.UploadStarting)
                            {
                                OrderStatusLabel.Text = LocalLanguage.L_STARTED_ORDER.ToLangString(); // "Started Order";
                                OrderIDLabel.Text = status.Message;
                            }
                            else
                                if (status.eventType == TelbeLia.Utilities.FTPManagerMessageArgs.EventType.NOT_STARTED)
                                {
                                    OrderStatusLabel.Text = LocalLanguage.L_NOT_STARTED.ToLangString(); // "Not Started";
                                    OrderIDLabel.Text = status.Message;

                                }
            }

        }
        public void UpdatePercentage(int value)
        {
            // ProgressBar throws ArgumentOutOfRangeException for values outside Minimum..Maximum,
            // which are 0..100 unless set elsewhere.
            OrderProgressBar.Value = value;
        }
        public void UpdateOrderId(string OrderId)
        {
            OrderIDLabel.Text = OrderId;
        }
        public void UpdateOrderSize(string OrderSize)
        {
            OrderSizeLabel.Text = OrderSize;
        }
        public void UpdatePercentageStr(string ProgressStr)
        {
            CompletedPercentageLabel.Text = ProgressStr;
        }
        public void UpdateTimeLeft(string TimeLeft)
        {
            currentTimeLeft = TimeLeft;
            UpdateToolTip();
        }

        /// <summary>
        /// Update transfer progess feedback
        /// </summary>
        public void UpdateTransferRate(string TransferRate)
        {
            currentTransferRate = TransferRate;
            UpdateToolTip();            
        }
        private void UpdateToolTip()
        {
            // Combines both parts, e.g. "2 min" and "150 KB/s" give "2 min (150 KB/s)"; before
            // either is set the label reads " ()".
            TransferProgressLabel.Text = currentTimeLeft  + " (" + currentTransferRate + ")";
        }
        public void UpdateMouseOverIcon(Point MousePosition)
        {
            // The polling thread compares this time against VisibilityTime, and SmartShow and
            // SmartHide place and test the panel against this position.
            LastTimeMouseWasOver = DateTime.Now;
            LastMousePosition = MousePosition;
        }
        #region Private
        private void VisibilityCheckThreadFunc()
        {
            // True once the start-up auto-show step has run, or once it is known to be skipped
            // because AutoShow is off.
            bool FirstLoop = false;
            while (true)
            {
                if (!FirstLoop)
                {
                    if (!m_AutoShow)
                    {
                        FirstLoop = true;
                    }
                    else if (!this.Visible)
                    {
                        if (this.Created)
                        {
                            // The designer starts the form at Opacity 0 and the Shown handler sets
                            // it to 1.0 after hiding, so Opacity above 0 marks that the first
                            // Show/Hide cycle is done.
                            if (this.Opacity > 0)
                            {
                                //Show it at start of AutoShow display mode;
                                Point CurrentMousePosition = new Point(Screen.PrimaryScreen.Bounds.Size);
                                // Fakes a mouse-over 15 px in from the primary screen's
                                // bottom-right corner, e.g. (1905, 1065) on a 1920x1080 screen, so
                                // the panel pops up there once.
                                CurrentMousePosition = Point.Subtract(CurrentMousePosition, new Size(15, 15));
                                UpdateMouseOverIcon(CurrentMousePosition);
                                FirstLoop = true;
                            }
                        }
                    }
                }

                // True while the last mouse-over lies within the last VisibilityTime seconds.
                if (LastTimeMouseWasOver.CompareTo(DateTime.Now.Subtract(TimeSpan.FromSeconds(m_VisibilityTime))) > 0)
                {
                    try
                    {
                        this.BeginInvoke(new FormUpdater(SmartShow));
                        if (Opacity < 1.0)
                        {
                            // Steps of 0.3 capped at 1.0: from 0.01 the panel goes 0.31, 0.61,
                            // 0.91, 1.0, fully opaque after about four ticks.
                            double val = Opacity + 0.3;
                            if (val > 1.0) val = 1.0;
                            this.BeginInvoke(new System.Threading.ParameterizedThreadStart(SetOpacity), val);
                        }
                    }
                    catch (Exception e)
                    {
                        // BeginInvoke throws InvalidOperationException while the window handle
                        // does not exist; the exception is dropped and the loop tries again on the
                        // next tick.
                        string str = e.Message;
                    }
                }
                else
                {
                    try
                    {
                        if (Opacity > 0.01)
                        {
                            // Steps down by 0.3 with a floor of 0.01: from 1.0 it goes 0.7, 0.4,
                            // about 0.1, then 0.01, and the tick after that calls SmartHide.
                            double val = Opacity - 0.3;
                            if (val < 0.01) val = 0.01;
                            this.BeginInvoke(new System.Threading.ParameterizedThreadStart(SetOpacity), val);
                        }
                        else
                        {
                            this.BeginInvoke(new FormUpdater(SmartHide));
                        }
                    }
                    catch (Exception e)
                    {
                        string str = e.Message;
                    }
                }
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Takes object because it is invoked through a ParameterizedThreadStart delegate, which
        /// passes its one argument as object.
        /// </summary>
        private void SetOpacity(object value)
        {
            try
            {
                Opacity = (double)value;
            }
            catch (Exception e)
            {
                string str = e.Message;
            }
        }
        private delegate void FormUpdater();
        private void SmartShow()
        {
            if (!Visible)
            {
                // Centres the panel horizontally on the stored point and puts its bottom edge 20
                // px above it. E.g. point (1900, 1060) and size 251x102 give (1775, 938); on a
                // 1920-wide screen 1775+251 exceeds 1920, so X becomes 1920-251-5 = 1664.
                Point location = LastMousePosition;
                location.X -= Size.Width / 2;
                location.Y -= 20 + Size.Height;
                int ScreenWidth = Screen.PrimaryScreen.Bounds.Width;
                if (ScreenWidth < (location.X + Size.Width))
                    location.X = ScreenWidth - Size.Width - 5;
                this.Location = location;
                base.Show();
                base.Select();
                this.BringToFront();
                base.Select();
            }
        }
        private void SmartHide()
        {
            if (Visible)
            {
                // Hides only once the cursor is more than 30 px from the stored point on either
                // axis; e.g. stored (1900, 1060) and cursor (1880, 1050) differ by 20 and 10, so
                // the panel stays at minimum opacity and the check repeats on later ticks.
                Point CurrentMousePosition = Control.MousePosition;
                int X = CurrentMousePosition.X - LastMousePosition.X;
                int Y = CurrentMousePosition.Y - LastMousePosition.Y;
                if (X > 30 || X < -30 || Y > 30 || Y < -30)
                    this.Hide();
            }
        }

        #endregion

        #region Forms Events
        private void OnNotifyIconInfoFormShown(object sender, EventArgs e)
        {
            // First showing happens at Opacity 0, so the panel is hidden before it becomes opaque;
            // the polling thread then sees Opacity above 0 and runs the auto-show step.
            this.Hide();
            Opacity = 1.0;
        }
        private void OnNotifyIconInfoFormClosing(object sender, FormClosingEventArgs e)
        {
            if (VisibilityCheckThread != null)
            {
                VisibilityCheckThread.Abort();
                VisibilityCheckThread = null;
            }
        }

        #endregion
        private void m_MinimizeBtn_Click(object sender, EventArgs e)
        {
            // Moves the mouse-over stamp an hour back, so for any VisibilityTime under an hour the
            // next tick starts fading the panel out.
            LastTimeMouseWasOver = DateTime.Now - TimeSpan.FromHours(1.0);
        }
    }
}
