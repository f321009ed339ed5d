/*
 * Sends trace and error lines to LogWriter under the categories "Trace" and "Error". Trace lines
 * are dropped unless EnableTrace is set, and they go out at level 5.
 */
using TelbeLia.Utilities;

namespace CrossPlatform
{
    /// <summary>
    /// Trace and error lines, written through the log.
    /// </summary>
    public static class Tracer
    {
        public static bool EnableTrace = false;

        public static void Trace(string text)
        {
            if (EnableTrace)
                LogWriter.WriteLog("Trace", text, 5);
        }

        public static void SetErrorLog(string text, int level)
        {
            LogWriter.WriteLog("Error", text, level);
        }

        public static void SetLastError(string text)
        {
            // This always logs at LEVEL_1, while SetErrorLog lets the caller pick the level.
            LogWriter.WriteLog("Error", text, (int)LogWriter.WriteLevel.LEVEL_1);
        }
    }
}
