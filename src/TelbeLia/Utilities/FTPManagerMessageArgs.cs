namespace TelbeLia.Utilities
{
    /// <summary>
    /// One message from the managers to the windows. Messages that are not events carry
    /// EventType.NULL; MessageIndex is the file row, -1 for none.
    /// </summary>
    public class FTPManagerMessageArgs
    {
        public enum MessageType { ERROR, GENERAL, LIST, STATISTICS }

        public enum Recomendation { None, DIE, POPUP_MESSAGE, TryAgain, UPDATE_STATUS }

        public enum Statistics { PERCENTAGE, ETA, TRANSFERRATE }

        // The managers send the first name of each event; the windows read it under the other
        // names, which are the same values.
        public enum EventType
        {
            NULL,
            None = NULL,
            StartUpload,
            ORDERSTART = StartUpload,
            UploadStarting = StartUpload,
            UploadOrderFinished,
            ORDERFINISHED = UploadOrderFinished,
            UploadFinished = UploadOrderFinished,
            UploadOrderPartialyFinished,
            FILEFINISHED = UploadOrderPartialyFinished,
            FileUploadFinished = UploadOrderPartialyFinished,
            FTPManagerEvent_OrderFinished,
            ORDERCANCEL = FTPManagerEvent_OrderFinished,
            UploadCanceled = FTPManagerEvent_OrderFinished,
            NotifyInternetConnectionLost,
            LOSTCONNETION = NotifyInternetConnectionLost,
            LostConnection = NotifyInternetConnectionLost,
            NotifyInternetConnectionFound,
            CONNECTED = NotifyInternetConnectionFound,
            Connected = NotifyInternetConnectionFound,
            ORDERPAUSE,
            NOT_STARTED,
            FTPManagerEvent_UserBlocked,
            FTPManagerEvent_UserCancelledUpload,
        }

        public EventType eventType = EventType.NULL;
        public MessageType messageType = MessageType.GENERAL;
        public Recomendation recomendation = Recomendation.None;
        public Statistics statistics = Statistics.PERCENTAGE;
        public string Message = string.Empty;
        public int MessageIndex = -1;
    }
}
