using ReaderCommunication;

/// <summary>
/// Common handler for the memory bank layouts that support writing
/// </summary>
internal partial class NfcMemoryBankHandlerBase : NfcMemoryBankHandler
{
    private const int DIRTY_BYTES_BLOCK_ADDRESS = 33;

    private readonly IDriverNFCId _deviceNfcId;

    /// <summary>
    /// Constructor for the NfcMemoryBankHandler
    /// </summary>
    /// <param name="deviceNfcId">NFC Device UID - not used but kept to inherit class from base!</param>
    /// <param name="nfcDataStructure">memorybank layout to map V1 or V2 structure</param>
    public NfcMemoryBankHandlerBase(IDriverNFCId deviceNfcId, NfcDataStructure nfcDataStructure) : base(deviceNfcId, nfcDataStructure)
    {
        this._deviceNfcId = deviceNfcId;
        // This runs after the base constructor, so this offset replaces any value the base
        // constructor set, for every handler built through this class.
        this.MemoryBankAddressOffsetInDataStructure = 4;
    }

    /// <inheritdoc/>
    public override void Dispose()
    {
        base.Dispose();
    }
}
