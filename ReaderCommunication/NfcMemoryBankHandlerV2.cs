using System.Collections.Generic;
using ReaderCommunication;

/// <summary>
/// Handler for MemoryBankHandler V2
/// </summary>
internal class NfcMemoryBankHandlerV2 : NfcMemoryBankHandlerBase
{
    /// <summary>
    /// Typed reference to the same object held in the base NfcDataStructure field.
    /// </summary>
    private readonly NfcDataStructureV2 _nfcDataStructureV2;

    /// <summary>
    /// Constructor of MemoryBankProviderV2
    /// </summary>
    /// <param name="deviceNfcId">NFC Device UID - just used for super class</param>
    /// <param name="nfcDataStructureV2">memorybank layout to map V2 structure</param>
    internal /* internal for unit tests */ NfcMemoryBankHandlerV2(IDriverNFCId deviceNfcId, NfcDataStructureV2 nfcDataStructureV2)
        : base(deviceNfcId, nfcDataStructureV2)
    {
        this._nfcDataStructureV2 = nfcDataStructureV2;
    }

    /// <inheritdoc/>
    internal override CommunicationResult GetMemoryBankIndicesAndCheckUpdate(IEnumerable<ushort> memoryBankIds, out List<int> indices)
    {
        // Replaces the base writability check. Every known bank returns its layout index, unknown
        // ones are skipped, and the result is always Success.
        indices = new List<int>();
        foreach (var memoryBankId in memoryBankIds)
        {
            if (!this._nfcDataStructureV2.TryGetMemoryBank(memoryBankId, out MemoryBank memoryBank))
            {
                continue;
            }

            indices.Add(memoryBank.IndexInLayout);
        }

        return new CommunicationResult(ResultValue.Success);
    }
}
