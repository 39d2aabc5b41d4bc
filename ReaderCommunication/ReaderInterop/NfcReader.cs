namespace ReaderCommunication.ReaderInterop;

public class NfcReader
{
    public string ReaderName { get; set; }
    public string UniqueId { get; set; }
    public NfcReaderType Type { get; set; }
}
