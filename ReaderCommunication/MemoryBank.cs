namespace ReaderCommunication
{
    /// <summary>
    /// A memory bank of the memory layout
    /// </summary>
    public class MemoryBank
    {
        /// <summary>
        /// Position and version of a bank in the layout, its optional dirty bit index and
        /// properties, and its payload bytes.
        /// </summary>
        public int MemoryAddressInLayout { get; set; }
        public int MemoryBankMajorVersion { get; set; }
        public int MemoryBankMinorVersion { get; set; }
        public int IndexInLayout { get; set; }
        public int? DirtyBitIndex { get; set; }
        public byte? MemorybankProperties { get; set; }
        public byte[] Payloads { get; set; }
    }
}
