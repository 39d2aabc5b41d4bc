using System.Linq;

namespace ReaderCommunication
{
    /// <summary>
    /// Parses the memory layout header of sector 1; each layout version overrides the steps it parses differently
    /// </summary>
    internal abstract class MemoryBankFactory
    {
        protected const int MAX_ALLOWED_MBS_V2 = 19;
        protected const int MEMORYBANKMINORVERSION_OFFSET_V2 = 15;
        protected const int SUBMEMORYBANKID_OFFSET_V5 = 16;
        private const int RF_BLOCK_ADDRESS_SECTOR_1 = 0x20;
        private const int MO_DIRTY_BYTES_BLOCK_ADDRESS = 0x3F;
        private const int DIRTY_BYTES_BLOCK_ADDRESS = 0x21;
        private const int NUMBER_OF_DIRTY_BYTES = 4;

        protected NfcDataStructure nfcDataStructure;

        protected int NewDataStructure { get; set; }

        protected int MaxAllowedMemoryBanks { get; set; }

        protected abstract void CreateDataStructure();

        protected abstract void ParseHeader(byte[] receivedData);

        protected abstract void ParseSizeFields(byte[] receivedData);

        protected abstract byte[] FilterResponse(byte[] receivedData);

        protected abstract byte[] LimitSectors(byte[] receivedData, int maxNumberOfSector1Mbs);

        protected abstract void ParseMemoryBanks(byte[] receivedData);

        protected abstract NfcMemoryBankHandler CreateMemoryBankHandler(IDriverNFCId deviceNfcId);

        /// <summary>
        /// Parses the header sector into the data structure and creates its memory bank handler
        /// </summary>
        /// <param name="deviceNfcId">The device</param>
        /// <param name="receivedData">The header sector, followed by the indirected header bytes</param>
        /// <param name="maxNumberOfMemoryBanksSector1">The number of memory banks sector 1 can hold</param>
        /// <returns>The memory bank handler of the layout</returns>
        internal NfcMemoryBankHandler Create(IDriverNFCId deviceNfcId, byte[] receivedData, int maxNumberOfMemoryBanksSector1)
        {
            // Must run first; every parse step below fills nfcDataStructure.
            this.CreateDataStructure();
            this.ParseHeader(receivedData);
            this.ParseSizeFields(receivedData);
            // Filtering runs before limiting, so the limit on sector 1 banks applies to the
            // filtered bytes.
            this.ParseMemoryBanks(this.LimitSectors(this.FilterResponse(receivedData), maxNumberOfMemoryBanksSector1));
            // The dirty bytes are set only after the banks are parsed, and the handler is created
            // last so it sees the filled structure.
            this.nfcDataStructure.MultiOneDirtyBytes = ReadBlock(receivedData, MO_DIRTY_BYTES_BLOCK_ADDRESS);
            this.nfcDataStructure.DeviceDirtyBytes = ReadBlock(receivedData, DIRTY_BYTES_BLOCK_ADDRESS);
            return this.CreateMemoryBankHandler(deviceNfcId);
        }

        private static byte[] ReadBlock(byte[] receivedData, int blockAddress)
        {
            // receivedData starts at block 0x20, so block 0x3F starts at byte (0x3F - 0x20) * 4 =
            // 124 and block 0x21 at byte 4; shorter data yields a shorter or empty array.
            return receivedData.Skip((blockAddress - RF_BLOCK_ADDRESS_SECTOR_1) * NUMBER_OF_DIRTY_BYTES).Take(NUMBER_OF_DIRTY_BYTES).ToArray();
        }
    }
}
