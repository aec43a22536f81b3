/*
 * Describes one outgoing request: the raw bytes to transmit and the command byte that the reply
 * wait is keyed on.
 */
namespace Connection.Class
{
    public class Message
    {
        public Message(byte command, byte[] byteArray)
        {
            ByteArray = byteArray;
            Command = command;
        }

        /// <summary>
        /// SendMessageAsync splits these bytes into report-sized or BLE-package-sized chunks.
        /// </summary>
        internal byte[] ByteArray { get; set; }

        #region Original byte
        /// <summary>
        /// Passed to WaitForCallBack so a subclass can pick a reply timeout for each command.
        /// </summary>
        internal byte Command { get; set; }
        #endregion
    }
}
