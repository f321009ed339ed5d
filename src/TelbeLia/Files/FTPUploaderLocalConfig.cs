/*
 * Wraps one CfgFileParser over a fixed INI path and exposes its values as typed settings.
 * ReadLocalConfig must load the file first; until then every getter sees empty text, so numbers
 * read as 0 and folders resolve to the INI file's own folder. ValidateConfig checks that each
 * listed key has text and that numeric keys parse. It stops at the first failure and leaves the
 * message for GetLastError. GetFTPSettings then copies the [FTP] values into an FTPSettings.
 */
using System.IO;
using TelbeLia.Utilities;

namespace TelbeLia.Files
{
    /// <summary>
    /// The program's settings from FTPConfig.ini: the [FTP] server and the [GENERAL] folders,
    /// language and log level. Relative folders are taken from the INI file's folder.
    /// </summary>
    public class FTPUploaderLocalConfig
    {
        private static readonly string[] m_ftpKeys = { "Host", "Port", "User", "Password", "WorkDir", "NumOfThreads", "TransferTimeout", "RestartInterval", "NotifyInterval" };
        private static readonly string[] m_generalKeys = { "DebugLevel", "Language", "OrderQuePath", "InputQuePath", "DefaultOrderPath" };
        /// <summary>
        /// Keys that must also parse as int. A key here is checked only if its section's array
        /// lists it too.
        /// </summary>
        private static readonly string[] m_numberKeys = { "Port", "NumOfThreads", "TransferTimeout", "RestartInterval", "NotifyInterval", "DebugLevel" };

        private readonly string m_iniPath;
        private readonly CfgFileParser m_parser = new CfgFileParser();
        private string m_lastError = string.Empty;

        public FTPUploaderLocalConfig(string iniPath)
        {
            // The path is made absolute once, so the folders and error messages do not depend on
            // later changes of the current directory.
            m_iniPath = Path.GetFullPath(iniPath);
        }

        public int DebugLevel { get { return GetNumber("GENERAL", "DebugLevel"); } }
        public string Language { get { return m_parser.GetData("GENERAL", "Language"); } }
        public string OrderQuePath { get { return GetFolder("OrderQuePath"); } }
        public string InputQuePath { get { return GetFolder("InputQuePath"); } }
        public string DefaultOrderPath { get { return GetFolder("DefaultOrderPath"); } }

        // False when the file is missing or cannot be read.
        public bool ReadLocalConfig()
        {
            return m_parser.OpenFile(m_iniPath, FileMode.Open);
        }

        // False when a value is missing or a number is not one; GetLastError names it.
        public bool ValidateConfig()
        {
            return ValidateSection("FTP", m_ftpKeys) && ValidateSection("GENERAL", m_generalKeys);
        }

        public string GetLastError()
        {
            return m_lastError;
        }

        public FTPSettings GetFTPSettings()
        {
            FTPSettings settings = new FTPSettings();
            settings.Host = m_parser.GetData("FTP", "Host");
            settings.Port = GetNumber("FTP", "Port");
            settings.User = m_parser.GetData("FTP", "User");
            settings.Password = m_parser.GetData("FTP", "Password");
            settings.FTPWorkDir = m_parser.GetData("FTP", "WorkDir");
            // Ending with one '/' lets FTPAgent add a remote folder directly; an empty WorkDir
            // becomes "/".
            if (!settings.FTPWorkDir.EndsWith("/"))
                settings.FTPWorkDir += "/";
            settings.NumOfThreads = GetNumber("FTP", "NumOfThreads");
            settings.TransferTimeout = GetNumber("FTP", "TransferTimeout");
            settings.RestartInterval = GetNumber("FTP", "RestartInterval");
            settings.NotifyInterval = GetNumber("FTP", "NotifyInterval");
            return settings;
        }

        private bool ValidateSection(string section, string[] keys)
        {
            foreach (string key in keys)
            {
                string value = m_parser.GetData(section, key);
                int number;
                // Missing and empty read the same, since GetData returns string.Empty for both.
                if (value == string.Empty)
                    m_lastError = m_iniPath + ": the value " + key + " in [" + section + "] is missing";
                else if (System.Array.IndexOf(m_numberKeys, key) != -1 && !int.TryParse(value, out number))
                    m_lastError = m_iniPath + ": the value " + key + " in [" + section + "] is not a number: " + value;
                else
                    continue;
                // The first bad key ends the check, so m_lastError names only that key.
                return false;
            }
            return true;
        }

        private int GetNumber(string section, string key)
        {
            int number;
            // Text that is not a number gives 0, because int.TryParse sets the out value to 0 when
            // it fails.
            int.TryParse(m_parser.GetData(section, key), out number);
            return number;
        }

        private string GetFolder(string key)
        {
            // An absolute value is kept as it is and a relative one joins the INI folder. For
            // example, an INI file in C:\App and the value "Orders" give C:\App\Orders, and an
            // empty value gives C:\App.
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(m_iniPath), m_parser.GetData("GENERAL", key)));
        }
    }
}
