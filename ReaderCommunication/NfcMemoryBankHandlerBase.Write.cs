using System.Collections.Generic;
using ReaderCommunication;

/// <summary>
/// Writing of the memory bank layouts that support it
/// </summary>
internal partial class NfcMemoryBankHandlerBase
{
    /// <inheritdoc/>
    internal override CommunicationResult WriteMultiOneDirtyBits(List<ushort> memoryBankIds)
    {
        // Only updates the in-memory bytes and the lock bit; nothing is written to the device.
        return this.SetMultiOneDirtyBits(memoryBankIds);
    }

    /// <inheritdoc/>
    internal override CommunicationResult GetMemoryBankIndicesAndCheckUpdate(IEnumerable<ushort> memoryBankIds, out List<int> indices)
    {
        indices = new List<int>();
        foreach (var memoryBankId in memoryBankIds)
        {
            // Unknown identifiers are skipped without error. SetDeviceDirtyBit detects them by
            // comparing counts.
            if (!this.NfcDataStructure.TryGetMemoryBank(memoryBankId, out MemoryBank memoryBank))
            {
                continue;
            }

            // only memory banks flagged writable in the layout may be updated
            if (memoryBank.MemorybankProperties.HasValue && (memoryBank.MemorybankProperties & 1) != 1)
            {
                // Banks without properties pass. One non-writable bank fails the whole call and
                // leaves indices partly filled.
                return new CommunicationResult(ResultValue.DirtyBitError);
            }

            indices.Add(memoryBank.IndexInLayout);
        }

        return new CommunicationResult(ResultValue.Success);
    }
}
