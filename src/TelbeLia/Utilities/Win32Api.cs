using System;
using System.Runtime.InteropServices;

namespace TelbeLia.Utilities.Win32Api
{
    /// <summary>
    /// Windows shell calls; elsewhere the library is missing and the call throws.
    /// </summary>
    public static class Shell
    {
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr ShellExecute(IntPtr hwnd, string operation, string file, string parameters, string directory, int showCmd);
    }
}
