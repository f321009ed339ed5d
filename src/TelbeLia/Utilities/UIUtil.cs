using System.Windows.Forms;

namespace TelbeLia.Utilities
{
    public static class UIUtil
    {
        // Raising the window to topmost and back puts it in front of other programs' windows.
        public static void BringFormToTop(Form form)
        {
            form.TopMost = true;
            form.TopMost = false;
            form.Activate();
        }
    }
}
