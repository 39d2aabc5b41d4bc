#nullable disable
using ReaderCommunication;

internal class DirtyBitReaderV5(IDriverNFCId deviceNfcId, NfcDataStructureV5 nfcDataStructureV5) : DirtyBitReaderV4(deviceNfcId, nfcDataStructureV5)
{
}
