/*
 * Maps memory bank IDs to the dirty-bit positions held in the version 4 data structure, stopping
 * with a DirtyBitError result as soon as a known bank has no dirty-bit index.
 */
using System.Collections.Generic;
using ReaderCommunication;

internal class NfcMemoryBankHandlerV4(
  IDriverNFCId deviceNfcId,
  NfcDataStructureV4 nfcDataStructureV4)
  : NfcMemoryBankHandlerBase(deviceNfcId, nfcDataStructureV4)
{
  private readonly NfcDataStructureV4 _nfcDataStructureV4 = nfcDataStructureV4;

  internal override CommunicationResult GetDirtyBitIndices(
    IEnumerable<ushort> memoryBankIds,
    out List<int> indices)
  {
    indices = new List<int>();
    foreach (ushort memoryBankId in memoryBankIds)
    {
      MemoryBank memoryBank;
      // IDs that the data structure does not know are skipped silently. On an error, indices keeps
      // whatever was added before the failing bank, so callers should check the result before
      // using the list.
      if (this._nfcDataStructureV4.TryGetMemoryBank(memoryBankId, out memoryBank))
      {
        if (memoryBank.DirtyBitIndex.HasValue)
          indices.Add(memoryBank.DirtyBitIndex.Value);
        else
          return new CommunicationResult(ResultValue.DirtyBitError, null);
      }
    }
    return new CommunicationResult(ResultValue.Success, null);
  }
}
