using System;
using System.Diagnostics;
using System.Windows.Forms;
using CrossPlatform;
using TelbeLia.Utilities;

namespace Album_FTP_Uploader
{
    /// <summary>
    /// Shown when an order's upload has ended and the lab asks for payment: it opens the lab's pay
    /// page for the order (the pay URL with the order id appended) in the user's browser.
    /// </summary>
    public partial class EndFTPPayDlg : Form
    {
        private string m_payAddress = string.Empty;

        /// <summary>
        /// open the form for text use
        /// </summary>
        public EndFTPPayDlg(bool forText)
        {
            InitializeComponent();
        }

        public EndFTPPayDlg(string payUrl, string orderId)
        {
            InitializeComponent();
            ApplicationTexts.Global.SetDialogTexts(this);

            m_payAddress = payUrl + orderId;
            OrderIDLabel.Text = orderId;
            PayUrlLabel.Text = m_payAddress;
        }

        private void PayButton_Click(object sender, EventArgs e)
        {
            LogWriter.WriteLog("Debug", "User Pressed 'Pay Now' for " + m_payAddress);
            try
            {
                if (OsUtils.IsWin)
                    Process.Start(m_payAddress);
                else
                    Process.Start(OsUtils.IsMac ? "open" : "xdg-open", "\"" + m_payAddress + "\"");
            }
            catch (Exception ex)
            {
                CultureSupport.ShowMessageBox(ex.Message, LocalLanguage.ERROR.ToLangString());
                return;
            }
            this.Close();
        }

        private void CloseButton_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
