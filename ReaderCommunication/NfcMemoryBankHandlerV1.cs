using System.Collections.Generic;
using ReaderCommunication;

/// <summary>
/// Handler for MemoryBankHandler V1
/// </summary>
internal sealed class NfcMemoryBankHandlerV1 : NfcMemoryBankHandler
{
    /// <summary>
    /// Typed reference to the same object held in the base NfcDataStructure field.
    /// </summary>
    private readonly NfcDataStructureV1 _nfcDataStructureV1;

    /// <summary>
    /// Constructor of MemoryBankProviderV1
    /// </summary>
    /// <param name="adapter">The driver to use for the communication</param>
    /// <param name="nfcDataStructureV1">memorybank layout to map V1 structure</param>
    public NfcMemoryBankHandlerV1(IDriverNFCId adapter, NfcDataStructureV1 nfcDataStructureV1)
        : base(adapter, nfcDataStructureV1)
    {
        this._nfcDataStructureV1 = nfcDataStructureV1;
        // Derives directly from NfcMemoryBankHandler, so it does not use the
        // NfcMemoryBankHandlerBase writing path.
        this.MemoryBankAddressOffsetInDataStructure = 3;
    }

    /// <inheritdoc/>
    internal override CommunicationResult WriteMultiOneDirtyBits(List<ushort> memoryBankIds)
    {
        // there is no implementation for the Multi Ones for writing in V1
        return new CommunicationResult(ResultValue.Success);
    }

    /// <inheritdoc/>
    internal override CommunicationResult GetMemoryBankIndicesAndCheckUpdate(IEnumerable<ushort> memoryBankIds, out List<int> indices)
    {
        // No writability check is made here. Unknown identifiers are skipped, and the result is
        // always Success.
        indices = new List<int>();
        foreach (var memoryBankId in memoryBankIds)
        {
            if (!this._nfcDataStructureV1.TryGetMemoryBank(memoryBankId, out MemoryBank memoryBank))
            {
                continue;
            }

            indices.Add(memoryBank.IndexInLayout);
        }

        return new CommunicationResult(ResultValue.Success);
    }
}
