/*
 * Operation outcomes; Success is 0, so an unset ResultValue reads as Success.
 */
namespace ReaderCommunication
{
    public enum ResultValue
    {
        Success,
        Failed,
        CommunicationError,
        ConnectionError,
        DirtyBitError,
        NoData
    }
}
