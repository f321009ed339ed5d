namespace TelbeLia.Utilities
{
    /// <summary>
    /// Where and how to upload. Times are in seconds. Each FTPAgent works on its own copy, since
    /// it changes its TimeoutFactor.
    /// </summary>
    public class FTPSettings
    {
        public string Host = "127.0.0.1";
        public int Port = 21;
        public string User = string.Empty;
        public string Password = string.Empty;
        // Ends with '/': remote paths are FTPWorkDir + "<order id>/...".
        public string FTPWorkDir = "/";
        public int NumOfThreads = 1;
        public int TransferTimeout = 30;
        public int RestartInterval = 5;
        public int NotifyInterval = 10;
        public int TimeoutFactor = 1;

        public string NumOfThreadsStr
        {
            get { return NumOfThreads.ToString(); }
        }

        public FTPSettings()
        {
        }

        public FTPSettings(FTPSettings other)
        {
            Host = other.Host;
            Port = other.Port;
            User = other.User;
            Password = other.Password;
            FTPWorkDir = other.FTPWorkDir;
            NumOfThreads = other.NumOfThreads;
            TransferTimeout = other.TransferTimeout;
            RestartInterval = other.RestartInterval;
            NotifyInterval = other.NotifyInterval;
            TimeoutFactor = other.TimeoutFactor;
        }
    }
}
