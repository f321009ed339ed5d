/*
 * Wraps each kind of manager message in a new FTPManagerMessageArgs and hands it to the NewMessage
 * subscribers. Every public sender fills only the fields of its kind and leaves the rest at their
 * defaults, so a receiver tells messages apart by messageType, eventType or statistics. Handlers
 * run synchronously on the calling thread, before the send returns.
 */
namespace TelbeLia.Utilities
{
    /// <summary>
    /// Sends the managers' messages to whoever listens on NewMessage.
    /// </summary>
    public class GUIUpdate
    {
        public delegate void NewMessageHandler(FTPManagerMessageArgs status);

        public event NewMessageHandler NewMessage;

        // A status text for the main window.
        public void SendUpdateMessage(string text)
        {
            Send(FTPManagerMessageArgs.MessageType.GENERAL, text, FTPManagerMessageArgs.Recomendation.UPDATE_STATUS);
        }

        public void SendErrorMessage(string text, FTPManagerMessageArgs.Recomendation recomendation)
        {
            Send(FTPManagerMessageArgs.MessageType.ERROR, text, recomendation);
        }

        public void SendEventMessage(FTPManagerMessageArgs.EventType eventType, string text)
        {
            // Event messages keep messageType GENERAL and Recomendation None, so only eventType
            // and the text mark them.
            FTPManagerMessageArgs status = new FTPManagerMessageArgs();
            status.eventType = eventType;
            status.Message = text;
            Send(status);
        }

        // The text of one file row.
        public void SendItemMessage(string text, int index)
        {
            FTPManagerMessageArgs status = new FTPManagerMessageArgs();
            status.messageType = FTPManagerMessageArgs.MessageType.LIST;
            status.Message = text;
            // Only item messages set MessageIndex; every other sender leaves it at -1.
            status.MessageIndex = index;
            Send(status);
        }

        public void SendPercentageMessage(string text)
        {
            SendStatistics(FTPManagerMessageArgs.Statistics.PERCENTAGE, text);
        }

        public void SendTimeLeftMessage(string text)
        {
            SendStatistics(FTPManagerMessageArgs.Statistics.ETA, text);
        }

        public void SendTransferRateMessage(string text)
        {
            SendStatistics(FTPManagerMessageArgs.Statistics.TRANSFERRATE, text);
        }

        /// <summary>
        /// The three statistic kinds differ only in the statistics field; the value arrives already
        /// formatted as text.
        /// </summary>
        private void SendStatistics(FTPManagerMessageArgs.Statistics statistics, string text)
        {
            FTPManagerMessageArgs status = new FTPManagerMessageArgs();
            status.messageType = FTPManagerMessageArgs.MessageType.STATISTICS;
            status.statistics = statistics;
            status.Message = text;
            Send(status);
        }

        private void Send(FTPManagerMessageArgs.MessageType messageType, string text, FTPManagerMessageArgs.Recomendation recomendation)
        {
            FTPManagerMessageArgs status = new FTPManagerMessageArgs();
            status.messageType = messageType;
            status.Message = text;
            status.recomendation = recomendation;
            Send(status);
        }

        private void Send(FTPManagerMessageArgs status)
        {
            // Copying the delegate first keeps a handler removed on another thread between the
            // null check and the call from causing a NullReferenceException; with no subscribers
            // the message is dropped.
            NewMessageHandler handler = NewMessage;
            if (handler != null)
                handler(status);
        }
    }
}
