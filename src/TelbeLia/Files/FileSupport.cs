/*
 * Copies a folder tree, creating the target folders and reporting each file to an optional
 * progress window. Any exception is logged at level 1 and turned into false. A failing subfolder
 * stops the whole copy, and files copied before it stay in place.
 */
using System;
using System.IO;
using TelbeLia.Utilities;

namespace TelbeLia.Files
{
    public static class FileSupport
    {
        // Copies the folder's files, and with includeSubfolders its whole tree, naming each file on
        // the progress window. False when a file could not be copied.
        public static bool CopyDirectory(string from, string to, bool overwrite, bool includeSubfolders, ProgressDlg progress)
        {
            try
            {
                // This makes the target and any missing parents, and keeps a folder that exists.
                Directory.CreateDirectory(to);
                foreach (string file in Directory.GetFiles(from))
                {
                    if (progress != null)
                        progress.ShowFileName(file);
                    // With overwrite false, an existing target file throws, which ends the copy
                    // with false.
                    File.Copy(file, Path.Combine(to, Path.GetFileName(file)), overwrite);
                }
                if (includeSubfolders)
                {
                    foreach (string folder in Directory.GetDirectories(from))
                    {
                        if (!CopyDirectory(folder, Path.Combine(to, Path.GetFileName(folder)), overwrite, true, progress))
                            return false;
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                LogWriter.WriteLog("Error", "Copying " + from + " to " + to + " : " + e.Message, 1);
                return false;
            }
        }
    }
}
