using System.Collections.Generic;
using System.Linq;

namespace ReaderCommunication
{
    /// <summary>
    /// Converts between byte addresses and RF blocks, and reads and writes whole blocks
    /// </summary>
    internal static class AddressCalculator
    {
        private const int BYTES_PER_RF_BLOCK = 4;

        /// <summary>
        /// Gets the block that holds a byte address
        /// </summary>
        /// <param name="byteAddress">The byte address</param>
        /// <param name="byteOffset">The offset of the byte in its block</param>
        /// <returns>The block address</returns>
        internal static int GetBlockAddress(int byteAddress, out int byteOffset)
        {
            // Byte address 10 gives offset 2 in block 2.
            byteOffset = byteAddress % BYTES_PER_RF_BLOCK;
            return byteAddress / BYTES_PER_RF_BLOCK;
        }

        /// <summary>
        /// Gets the number of blocks that hold a number of bytes starting at an offset in the first block
        /// </summary>
        /// <param name="byteOffset">The offset in the first block</param>
        /// <param name="numberOfBytes">The number of bytes</param>
        /// <returns>The number of blocks</returns>
        internal static int GetNumberOfBlocks(int byteOffset, int numberOfBytes)
        {
            // Rounds up: offset 2 and 7 bytes give (2 + 7 + 3) / 4 = 3 blocks.
            return (byteOffset + numberOfBytes + BYTES_PER_RF_BLOCK - 1) / BYTES_PER_RF_BLOCK;
        }

        /// <summary>
        /// Writes blocks to the device
        /// </summary>
        /// <returns>Whether all blocks were written</returns>
        internal static bool WriteBlocks(int blockAddress, int numberOfBlocks, byte[] data, IDriverNFCId deviceNfcId)
        {
            // Stops at the first failed block, so blocks before it stay written.
            for (int i = 0; i < numberOfBlocks; i++)
            {
                // If data holds fewer than numberOfBlocks * 4 bytes, the trailing slices are
                // shorter or empty and are passed on as they are.
                if (deviceNfcId.WriteBlock(blockAddress + i, data.Skip(i * BYTES_PER_RF_BLOCK).Take(BYTES_PER_RF_BLOCK).ToArray()) != ResultValue.Success)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Reads blocks from the device
        /// </summary>
        /// <returns>Whether all blocks were read</returns>
        internal static bool ReadBlocks(int blockAddress, int numberOfBlocks, out byte[] data, IDriverNFCId deviceNfcId)
        {
            List<byte> bytes = new List<byte>();
            // Null whenever a block fails, so callers must check the return value before using
            // data.
            data = null;
            for (int i = 0; i < numberOfBlocks; i++)
            {
                if (deviceNfcId.ReadBlock(blockAddress + i, out byte[] blockData) != ResultValue.Success)
                {
                    return false;
                }

                bytes.AddRange(blockData);
            }

            data = bytes.ToArray();
            return true;
        }
    }
}
