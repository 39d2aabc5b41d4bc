using ReaderCommunication;

/// <summary>
/// Handled like V4; V5 differs only in how its factory parses the layout.
/// </summary>
internal class NfcMemoryBankHandlerV5(IDriverNFCId deviceNfcId, NfcDataStructureV5 nfcDataStructureV5) : NfcMemoryBankHandlerV4(deviceNfcId, nfcDataStructureV5)
{
}
