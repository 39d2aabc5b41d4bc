/*
 * Reader kinds; EnumEnd equals 2, the count of the members before it.
 */
namespace ReaderCommunication.ReaderInterop;
public enum NfcReaderType
{
    Feig,
    St,
    EnumEnd
}
