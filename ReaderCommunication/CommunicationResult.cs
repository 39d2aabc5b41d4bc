namespace ReaderCommunication
{
    /// <summary>
    /// Result of a communication with the device, with the bytes it gave
    /// </summary>
    public class CommunicationResult
    {
        /// <summary>
        /// Data stays null unless the communication supplied bytes.
        /// </summary>
        public CommunicationResult(ResultValue result, byte[] data = null)
        {
            this.Result = result;
            this.Data = data;
        }

        public ResultValue Result { get; }

        public byte[] Data { get; }
    }
}
