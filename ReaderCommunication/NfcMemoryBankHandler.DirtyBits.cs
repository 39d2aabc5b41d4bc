namespace ReaderCommunication
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// The MultiOne dirty bits of the memory bank data structure
    /// </summary>
    public abstract partial class NfcMemoryBankHandler
    {
        /// <summary>
        /// Gets the MultiOne dirty bit indices of the passed memory banks
        /// </summary>
        /// <param name="memoryBankIds">The identifiers of the memory banks</param>
        /// <param name="indices">The dirty bit indices of the memory banks</param>
        /// <returns>Whether the operation succeeded</returns>
        internal virtual CommunicationResult GetDirtyBitIndices(IEnumerable<ushort> memoryBankIds, out List<int> indices)
        {
            // the dirty bit index is the index in the layout
            return this.GetMemoryBankIndicesAndCheckUpdate(memoryBankIds, out indices);
        }

        /// <summary>
        /// Sets or unsets the MultiOne dirty bits of the passed memory banks and updates the lock bit
        /// </summary>
        /// <param name="allWritableMemoryBanks">All layout memory banks which are writable, or null when all passed banks are</param>
        /// <param name="memoryBankIds">The identifiers of the memory banks</param>
        /// <param name="valueToSet">The value of the dirty bits: false before the memory banks are written, true after</param>
        /// <returns>Whether the operation succeeded, with the new MultiOne dirty bytes</returns>
        private CommunicationResult SetOrUnsetMultiOneDirtyBits(List<ushort> allWritableMemoryBanks, List<ushort> memoryBankIds, bool valueToSet)
        {
            // With null, all passed banks are used. Otherwise only those also in
            // allWritableMemoryBanks are changed, and the others keep their bits.
            IEnumerable<ushort> writableMemoryBankIds = allWritableMemoryBanks == null ? memoryBankIds : memoryBankIds.Intersect(allWritableMemoryBanks);
            // The subclass decides the bit numbering: layout index by default, DirtyBitIndex in V4
            // and V5.
            CommunicationResult result = this.GetDirtyBitIndices(writableMemoryBankIds, out List<int> indices);
            if (result.Result != ResultValue.Success)
            {
                return result;
            }

            // The dirty bits must change before the lock bit, because the lock bit is the parity
            // of the final dirty bits.
            this.SetMultiOneDirtyBits(indices, valueToSet);
            this.SetLockBits();
            // Only the in-memory bytes change; nothing is written to the device here.
            return new CommunicationResult(ResultValue.Success, this.NfcDataStructure.MultiOneDirtyBytes);
        }
    }
}
