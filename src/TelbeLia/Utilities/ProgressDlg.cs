using System.Drawing;
using System.Windows.Forms;

namespace TelbeLia.Utilities
{
    /// <summary>
    /// A small window that names the file being worked on, for long copies.
    /// </summary>
    public class ProgressDlg : Form
    {
        private readonly Label m_fileLabel = new Label();

        public ProgressDlg()
        {
            m_fileLabel.Dock = DockStyle.Fill;
            m_fileLabel.TextAlign = ContentAlignment.MiddleLeft;
            Controls.Add(m_fileLabel);
            ClientSize = new Size(400, 50);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.CenterScreen;
        }

        public void ShowFileName(string fileName)
        {
            m_fileLabel.Text = fileName;
            m_fileLabel.Refresh();
        }

        public void CleanProgressDisplay()
        {
            // Hide and free rather than Close: Mono ignores Close on a form shown while another is modal.
            Hide();
            Dispose();
        }
    }
}
