using System;
using System.IO;

namespace TelbeLia.Utilities
{
    /// <summary>
    /// Appends time-stamped lines to AlbumFTPUploader.log beside the program. A line is written
    /// only when its level is at most DefaultDebugLevel; several threads write at once.
    /// </summary>
    public static class LogWriter
    {
        public enum WriteLevel
        {
            LEVEL_1 = 1,
            LEVEL_2 = 2,
        }

        public static int DefaultDebugLevel = 1;

        private static readonly object m_lock = new object();
        private static readonly string m_logPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AlbumFTPUploader.log");

        public static void WriteLog(string category, string text)
        {
            WriteLog(category, text, (int)WriteLevel.LEVEL_1);
        }

        public static void WriteLog(string category, string text, int level)
        {
            if (level > DefaultDebugLevel)
                return;
            lock (m_lock)
            {
                try
                {
                    File.AppendAllText(m_logPath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + category + "] " + text + Environment.NewLine);
                }
                catch (IOException)
                {
                    // A log that cannot be written must not stop the program.
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }
    }
}
