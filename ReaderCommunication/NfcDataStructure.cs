using System.Collections.Generic;
using System.Linq;

namespace ReaderCommunication
{
    /// <summary>
    /// Memory layout of a device: the header, the memory banks and the dirty bytes
    /// </summary>
    public abstract class NfcDataStructure
    {
        public byte LayoutVersion { get; set; }
        public byte LayoutMinorVersion { get; set; }
        public byte TamperFlags { get; set; }
        public int MemoryLayoutCount { get; set; }
        /// <summary>
        /// Keyed by bank identifier. AddMemoryBank replaces an existing entry, so each identifier
        /// appears once.
        /// </summary>
        public Dictionary<ushort, MemoryBank> MemoryBanks { get; } = new Dictionary<ushort, MemoryBank>();
        /// <summary>
        /// Builds a new list on every access, so changing it does not change MemoryBanks.
        /// </summary>
        public List<ushort> MemoryBankIds => this.MemoryBanks.Keys.ToList();
        public byte[] MultiOneDirtyBytes { get; set; }
        public byte[] DeviceDirtyBytes { get; set; }

        public void AddMemoryBank(ushort memoryBankId, MemoryBank memoryBank)
        {
            this.MemoryBanks[memoryBankId] = memoryBank;
        }

        /// <summary>
        /// Gets a memory bank by its identifier
        /// </summary>
        public bool TryGetMemoryBank(ushort memoryBankId, out MemoryBank memoryBank)
        {
            return this.MemoryBanks.TryGetValue(memoryBankId, out memoryBank);
        }

        /// <summary>
        /// Gets the identifier of the memory bank that owns a dirty bit index
        /// </summary>
        public bool TryGetMemoryBankId(int dirtyBitIndex, out ushort memoryBankId)
        {
            // A linear search for the first bank with that dirty bit index. When none matches, the
            // default pair gives memoryBankId 0 and the method returns false.
            KeyValuePair<ushort, MemoryBank> memoryBank = this.MemoryBanks.FirstOrDefault(mb => mb.Value.DirtyBitIndex == dirtyBitIndex);
            memoryBankId = memoryBank.Key;
            return memoryBank.Value != null;
        }
    }

    /// <summary>
    /// Only V1 to V3 carry MemoryBankCount; V4 and V5 derive directly from the base.
    /// </summary>
    public class NfcDataStructureV1 : NfcDataStructure
    {
        public int MemoryBankCount { get; set; }
    }

    public class NfcDataStructureV2 : NfcDataStructureV1
    {
    }

    public class NfcDataStructureV3 : NfcDataStructureV2
    {
    }

    public class NfcDataStructureV4 : NfcDataStructure
    {
    }

    public class NfcDataStructureV5 : NfcDataStructureV4
    {
    }
}
