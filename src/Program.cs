/*
 * Starts the uploader: on Windows it allows one running instance through a named mutex, moves the
 * working directory to the executable's folder, then loads and validates FTPConfig.ini and sets up
 * language texts before running the main form. A configuration failure shows a message and ends
 * the program; an exception out of the message loop is logged, reported in a message box and ends
 * it as well. RetrieveGeneralData throws on unreadable or invalid configuration, but a missing or
 * broken Lang folder only produces an error box and startup goes on. The enum below holds the
 * numeric text identifiers the code converts with ToLangString.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using System.Threading;

using CrossPlatform;
using TelbeLia;
using TelbeLia.Utilities;
using TelbeLia.Files;
namespace Album_FTP_Uploader
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            CultureSupport.HideMessageBox = false;

            LogWriter.WriteLog("Debug", "Starting AlbumFTPUploader", (int)LogWriter.WriteLevel.LEVEL_1);

            Mutex RunningMutex = null;
            if (OsUtils.IsWin)
            {
                try
                {
                    bool createdNew;
                    // Requests initial ownership; createdNew is false when another process already
                    // has a mutex of this name, i.e. another instance is running.
                    RunningMutex = new Mutex(true, "FTPUploader_Running", out createdNew);
                    if (!createdNew)
                    {
                        LogWriter.WriteLog("Debug", "AlbumFTP_Uploader is allready running.Closing", (int)LogWriter.WriteLevel.LEVEL_1);
                        // The message loop has not started yet, so the return is what actually
                        // ends Main here.
                        Application.Exit();
                        return;
                    }
                }
                catch (Exception exp)
                {
                    string s = exp.Message;
                    LogWriter.WriteLog("Error", "Error when checking app mutex: " + exp.Message, (int)LogWriter.WriteLevel.LEVEL_1);
                    return;
                }
            }
            // A failure is only logged; startup continues, and the relative "FTPConfig.ini" path
            // below is then resolved against whatever directory is current.
            try
            {
                SetWorkingDirectory();
            }
            catch (Exception e)
            {
                LogWriter.WriteLog("Error", "Error in running SetWorkingDirectory(): " + e.ToString(), (int)LogWriter.WriteLevel.LEVEL_1);
            }

            FTPUploaderLocalConfig GeneralConfiguration = null;
            try
            {
                GeneralConfiguration = RetrieveGeneralData("FTPConfig.ini");
            }
            catch (Exception e2)
            {
                MessageBox.Show("Error opening configurations:\r\n\r\n" + e2.Message, "Album FTP Uploader");
                LogWriter.WriteLog("Error", "On open FTPConfig.ini: " + e2.ToString(), (int)LogWriter.WriteLevel.LEVEL_1);

                // RunningMutex stays null off Windows, which is why each Close is guarded by the
                // same OsUtils.IsWin test.
                if (OsUtils.IsWin) RunningMutex.Close();
                return;
            }            
            AlbumFTPUploader MainForm = new AlbumFTPUploader(GeneralConfiguration);
            Tracer.EnableTrace = true;
            try 
            {                
                Application.Run(MainForm);                
            }
            catch (Exception exp)
            {
                LogWriter.WriteLog("Error", "AlbumFTPUploader Encountered an error :" + exp.ToString(), (int)LogWriter.WriteLevel.LEVEL_1);
                     
                string errorstr = "Album Uploader has encountered an error\n\r\n\r";
                errorstr += "Error : " + exp.Message + "\n\r";
                // TargetSite names the method that threw, giving the user a location alongside the
                // message.
                errorstr += "At : " + exp.TargetSite.ToString() + "\n\r\n\r";
                errorstr += "This Program will now close.";
                string caption = LocalLanguage.ERROR.ToLangString();
                // An empty result means no translated text was available, so a fixed English
                // caption is used instead.
                if (caption == string.Empty)
                    caption = "Error";
                        
                CultureSupport.ShowMessageBox(errorstr, caption);

                // Cleanup runs in its own try so a failure while disposing or aborting is dropped
                // instead of escaping Main.
                try
                {
                    MainForm.Dispose();
                    Thread.CurrentThread.Abort();
                }
                catch (Exception ex) { string str = ex.Message; }
            }
            // The local reference keeps the mutex object alive for the whole run; closing it
            // releases the single-instance handle on exit.
            if (OsUtils.IsWin)RunningMutex.Close();
        }

        private static void SetWorkingDirectory()
        {
            // Directory of the executing assembly, so relative paths such as the config file
            // resolve next to the program and not in the launch directory.
            string currentPath = Assembly.GetExecutingAssembly().Location;
            currentPath = System.IO.Path.GetDirectoryName(currentPath);
            LogWriter.WriteLog("Debug", "Current directory is set to " + currentPath, (int)LogWriter.WriteLevel.LEVEL_1);
            Directory.SetCurrentDirectory(currentPath);
        }
        static TelbeLia.Files.FTPUploaderLocalConfig RetrieveGeneralData(string iniPath)
        {
            TelbeLia.Files.FTPUploaderLocalConfig GeneralConfiguration = new TelbeLia.Files.FTPUploaderLocalConfig(iniPath);
            LogWriter.WriteLog("Debug", "Getting Data from INI file", (int)LogWriter.WriteLevel.LEVEL_2);

            // Both failures become exceptions, which Main turns into a message box and an early
            // exit.
            if (!GeneralConfiguration.ReadLocalConfig())
            {
                throw new Exception("Error: " + iniPath + " - the file is either missing or in use");
            }

            if (!GeneralConfiguration.ValidateConfig())
            {
                throw new Exception(GeneralConfiguration.GetLastError());
            }
            // Applies the configured log verbosity for every later LogWriter call.
            LogWriter.DefaultDebugLevel = GeneralConfiguration.DebugLevel;

            string appStartPath = System.IO.Path.Combine(Application.StartupPath , "Lang");
            bool isLanguageOK = false;
            // The assignment inside the condition stores and tests the result at once, so
            // isLanguageOK stays false when Lang is missing or has no subfolders.
            if (isLanguageOK = Directory.Exists(appStartPath))
            {
                string[] langfolders = Directory.GetDirectories(appStartPath);
                if (isLanguageOK = langfolders.Length > 0)
                {
                    try
                    {
                        // Uses the configured language folder if it exists, otherwise the first
                        // subfolder GetDirectories returns; an Init failure only clears the flag.
                        TelbeLia.Utilities.MPRAppTexts.Init(appStartPath, Directory.Exists(System.IO.Path.Combine(appStartPath, GeneralConfiguration.Language)) ? GeneralConfiguration.Language : langfolders[0]);
                    }
                    catch 
                    {
                        isLanguageOK = false;
                    }
                }
            }
            if (!isLanguageOK)
            {
                MessageBox.Show("Error: Language support is not available . Please check the 'Lang' folder", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // Returned even when language setup failed; only the error box above reports that.
            return GeneralConfiguration;
        }
    }

    /// <summary>
    /// Numeric text identifiers on which ToLangString is called; the form's status label uses
    /// L_FINISHED_FILES through L_CANCELED_ORDER (50051 to 50055).
    /// </summary>
    public enum LocalLanguage
    {
        EXIT = 50001,
        ERROR = 50002,
        INFORMATION = 50003,
        UPDATE = 50004,
        DIRECTORY = 50005,


        ERROR_ = 50010,
        ARE_YOU_SURE = 50011,
        START_UPLOADING_ORDER = 50012,

        LANGUAGE_ERROR = 50020,
        EXIT_QUESTION = 50021,
        PLEASE_SELECT_FILE=50022,
        PLEASE_SELECT_ORDER = 50023,
        _FILE_IS_CORRUPT = 50024,
        INVALID_ORDER_SELECTED = 50025,
        RESUBMIT_ORDER_QUESTION=50026,
        ORDER_IS_IN_UPLOAD_QUEUE=50027,
        REMOVE_ORDER_QUESTION=50028,
        SWITCH_ORDER_QUESTION=50029,
        ORDER_IS_CURRENTLY_=50030,
        _ORDER_SUBMIT_START=50031,
        _SUBMIT_ORDER_=50032,  
        _SUBMIT_FILES_ = 50033,
        _ORDER_SUBMIT_MID_=50034,
        _ORDER_SUBMIT_YES_START=50035,
        _ORDER_SUBMIT_YES_END = 50036,
        _ORDER_SUBMIT_NO = 50037,
        LOST_FTP_CONNECTION_START_ = 50038,
        _LOST_FTP_CONNECTION_END = 50039,


        FINISHED_FILES = 50040,
        FINISHED_ORDER = 50041,
        STARTED_ORDER = 50042,
        CANCELED_ORDER = 50043,


        EXPORT_BRING_BY_YOURSELF = 50301,
        EXPORT_BRING_BY_YOURSELF_FULL = 50302,
        EXPORT_CANCEL_FULL = 50303,
        EXPORT_CANCEL = 50304,
        EXPORT_SELECT_FOLDER = 50305,
        EXPORT_RETRY = 50306,
        EXPORT_RETRY_FULL = 50307,
        EXPORT_ERROR = 50308,
        L_FINISHED_UPLOADING = 50050 ,
        L_FINISHED_FILES = 50051,
        L_FINISHED_ORDER = 50052,
        L_STARTED_ORDER = 50053,
        L_NOT_STARTED = 50054,
        L_CANCELED_ORDER = 50055,
        DOES_NOT_EXISTS_ABORTING_ORDER = 50300
    }
}
