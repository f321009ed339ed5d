/*
 * Routes message boxes through one overload that honours HideMessageBox and the RightToLeft flag
 * of ApplicationTexts.Global. The shorter overloads fill in OK, no icon and the first button as
 * the default. Numbers are formatted with the current culture.
 */
using System.Globalization;
using System.Windows.Forms;

namespace TelbeLia.Utilities
{
    /// <summary>
    /// Message boxes in the reading direction of the current language, and numbers in the
    /// current culture.
    /// </summary>
    public static class CultureSupport
    {
        // While true no box is shown, and DialogResult.None is returned.
        public static bool HideMessageBox = false;

        public static DialogResult ShowMessageBox(string text, string caption)
        {
            return ShowMessageBox(text, caption, MessageBoxButtons.OK);
        }

        public static DialogResult ShowMessageBox(string text, string caption, MessageBoxButtons buttons)
        {
            return ShowMessageBox(text, caption, buttons, MessageBoxIcon.None);
        }

        public static DialogResult ShowMessageBox(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return ShowMessageBox(text, caption, buttons, icon, MessageBoxDefaultButton.Button1);
        }

        public static DialogResult ShowMessageBox(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            if (HideMessageBox)
                return DialogResult.None;
            // Left-to-right languages get no options; right-to-left ones read and align from the
            // right.
            MessageBoxOptions options = 0;
            if (ApplicationTexts.Global.RightToLeft)
                options = MessageBoxOptions.RtlReading | MessageBoxOptions.RightAlign;
            return MessageBox.Show(text, caption, buttons, icon, defaultButton, options);
        }

        public static string FromDoubleLocalFormat(double value, int decimals)
        {
            // For example, 45.0 with 1 decimal gives "45.0" in a culture with a decimal point and
            // "45,0" in one with a comma.
            return value.ToString("F" + decimals, CultureInfo.CurrentCulture);
        }
    }
}
