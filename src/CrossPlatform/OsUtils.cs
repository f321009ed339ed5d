using System;
using System.IO;
using System.Windows.Forms;

namespace CrossPlatform
{
    /// <summary>
    /// Which platform the program runs on, and its path conventions.
    /// </summary>
    public static class OsUtils
    {
        public static bool IsWin
        {
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT; }
        }

        // Mono reports macOS as Unix, so the system folder that only macOS has tells the two apart.
        public static bool IsMac
        {
            get
            {
                return Environment.OSVersion.Platform == PlatformID.MacOSX
                    || (Environment.OSVersion.Platform == PlatformID.Unix && Directory.Exists("/System/Library/CoreServices"));
            }
        }

        public static char DirSepChr
        {
            get { return Path.DirectorySeparatorChar; }
        }

        public static string DirSepStr
        {
            get { return DirSepChr.ToString(); }
        }

        // The folder that holds the application bundle: StartupPath lies inside "<name>.app/Contents/MacOS".
        public static string ApplicationStartup
        {
            get
            {
                string path = Application.StartupPath;
                int bundle = path.IndexOf(".app" + DirSepStr);
                if (bundle == -1)
                    return path;
                return Path.GetDirectoryName(path.Substring(0, bundle + 4));
            }
        }
    }
}
