namespace ReaderCommunication
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Representation of the memory bank data structure
    /// </summary>
    public abstract partial class NfcMemoryBankHandler : IDisposable
    {
        private const int MO_DIRTY_BYTES_BLOCK_ADDRESS = 63;
        private const int NUMBER_OF_DIRTY_BYTES = 4;
        private const int MEMORYBANK_LENGTH_ADDRESS = 0;
        private const int CHECKSUM_ADDRESS = 1;
        private const int LOCKBYTE_ADDRESS = 2;
        private const int MEMORYBANK_VERSION_ADDRESS = 3;
        private const int DALI_MB_VERSION_ADDRESS = 1;

        private const byte UNLOCKED_VALUE = 0x55;

        private readonly IDriverNFCId _deviceNfcId;

        /// <summary>
        /// Helping field
        /// </summary>
        public readonly NfcDataStructure NfcDataStructure;

        /// <summary>
        /// Constructor of MemoryBankHandler
        /// </summary>
        /// <param name="deviceNfcId"></param>
        /// <param name="nfcDataStructure">memorybank layout to map (V1 or V2) structure</param>
        protected NfcMemoryBankHandler(IDriverNFCId deviceNfcId, NfcDataStructure nfcDataStructure)
        {
            this._deviceNfcId = deviceNfcId;
            this.NfcDataStructure = nfcDataStructure;
        }

        /// <summary>
        /// Gets or sets the memorybank address offset in the data structure
        /// </summary>
        protected int MemoryBankAddressOffsetInDataStructure { get; set; }

        /// <summary>
        /// Writes the MultiOne dirty bits of the passed memory banks
        /// </summary>
        /// <param name="memoryBankIds">The identifiers of the memory banks</param>
        /// <returns>Whether the operation succeeded</returns>
        internal abstract CommunicationResult WriteMultiOneDirtyBits(List<ushort> memoryBankIds);

        /// <summary>
        /// Gets the layout indices of the passed memory banks
        /// </summary>
        /// <param name="memoryBankIds">The identifiers of the memory banks</param>
        /// <param name="indices">The indices of the memory banks in the layout</param>
        /// <returns>Whether the operation succeeded</returns>
        internal abstract CommunicationResult GetMemoryBankIndicesAndCheckUpdate(IEnumerable<ushort> memoryBankIds, out List<int> indices);

        /// <inheritdoc/>
        public virtual void Dispose()
        {
            // nothing to do here, keeping the method for inheritance
        }

        /// <summary>
        /// Checks the different lockbytes and multi one dirty bytes when creating a new NfcMemoryBankProvider
        /// </summary>
        /// <param name="invalidMemorybankIds">Memory bank Ids that are invalid</param>
        /// <returns>Specifies if we need to create a new memory bank data structure aka new flash all memory banks</returns>
        internal bool TryFindInvalidMemoryBanks(out List<ushort> invalidMemorybankIds)
        {
            // Starts empty, so callers get an empty list, not null, when the bits are valid.
            invalidMemorybankIds = new List<ushort>();
            // Item1 is true when every bit except the last is set. Item2 is true when the last bit
            // matches the parity of the others.
            Tuple<bool, bool> tuple = this.CheckMultioneValueAndLockbits();
            // A parity mismatch means the bytes cannot be relied on, so every bank in the layout
            // is reported, not only those with clear bits.
            if (!tuple.Item2)
            {
                invalidMemorybankIds = this.GetNextWritableMemoryBankIds();
            }
            else if (!tuple.Item1)
            {
                // The parity holds but some bits are clear, so only the banks owning those bits
                // are reported.
                invalidMemorybankIds = this.GetInvalidForTheDevice(this.NfcDataStructure.MultiOneDirtyBytes);
            }

            // all the dirty bits are set and the lock bit is valid
            return tuple.Item1 ? tuple.Item2 : false;
        }

        /// <summary>
        /// Sets the MultiOne dirty bits of passed memory banks
        /// </summary>
        /// <param name="memoryBankIds">The identifiers of the memory banks for which to set the dirty bits</param>
        /// <returns>Whether the operation succeeded</returns>
        public CommunicationResult SetMultiOneDirtyBits(List<ushort> memoryBankIds)
        {
            // Null throws. An empty list succeeds without touching the bytes or the lock bit.
            if (memoryBankIds == null)
            {
                throw new ArgumentNullException(ResourceLoader.LookupString(31806));
            }
            else if (!memoryBankIds.Any())
            {
                return new CommunicationResult(ResultValue.Success);
            }

            // Marking banks as being written clears their bits (false), and no writable filter
            // applies.
            return this.SetOrUnsetMultiOneDirtyBits(null, memoryBankIds, false);
        }

        /// <summary>
        /// Unsets the MultiOne dirty bits of passed memory banks
        /// </summary>
        /// <param name="allWritableMemoryBanks">All layout memory banks which are writable for the NFC device driver</param>
        /// <param name="memoryBankIds">The identifiers of the memory banks for which to unset the dirty bits</param>
        /// <returns>Whether the operation succeeded</returns>
        public CommunicationResult UnsetMultiOneDirtyBits(List<ushort> allWritableMemoryBanks, List<ushort> memoryBankIds)
        {
            if (memoryBankIds == null)
            {
                throw new ArgumentNullException(ResourceLoader.LookupString(31784));
            }
            else if (!memoryBankIds.Any())
            {
                return new CommunicationResult(ResultValue.Success);
            }

            // Restoring the bits writes true, limited to allWritableMemoryBanks when that list is
            // given.
            return this.SetOrUnsetMultiOneDirtyBits(allWritableMemoryBanks, memoryBankIds, true);
        }

        /// <summary>
        /// Sets the device dirty bits of passed memory bank Ids
        /// </summary>
        /// <param name="memoryBankIds">Memory bank Ids for which the dirty bits has to be set</param>
        /// <returns>Result of the operation</returns>
        public CommunicationResult SetDeviceDirtyBit(List<ushort> memoryBankIds)
        {
            if (memoryBankIds == null)
            {
                throw new ArgumentNullException(ResourceLoader.LookupString(31962));
            }
            else if (!memoryBankIds.Any())
            {
                return new CommunicationResult(ResultValue.Success);
            }

            // Uses layout indices, not DirtyBitIndex, even for V4 and V5 layouts.
            CommunicationResult result = this.GetMemoryBankIndicesAndCheckUpdate(memoryBankIds, out List<int> indices);
            if (result.Result != ResultValue.Success)
            {
                return result;
            }

            // do a check if all the indices were found
            if (indices.Count < memoryBankIds.Count)
            {
                return new CommunicationResult(ResultValue.CommunicationError);
            }

            // sets all the needed indices for the device dirty bits
            foreach (int index in indices)
            {
                // Device dirty bytes count from the end. Index 0 is bit 0 of byte 3, and index 9
                // is bit 1 of byte 2. Index 32 or above gives a negative byte address and throws.
                int byteAddress = 3 - (index / 8);
                int bitnumber = index % 8;

                if (byteAddress < 0)
                {
                    throw new InvalidOperationException(string.Format(Strings.DirtyBitModificationNotAllowed, index));
                }

                // Requires DeviceDirtyBytes to be set; only the V2 and later factories fill it.
                this.NfcDataStructure.DeviceDirtyBytes[byteAddress] |= (byte)(1 << bitnumber);
            }

            // The lookup result is returned, and it carries no data.
            return result;
        }

        /// <summary>
        /// Writes the MultiOne dirty bytes to the hardware and reads them back to check them
        /// </summary>
        /// <returns>Whether the bytes read back equal the written ones</returns>
        private CommunicationResult WriteAndVerifyDirtyBytes()
        {
            byte[] originalDirtyBytes = this.NfcDataStructure.MultiOneDirtyBytes;
            // The block is written and then read back, because a successful write call alone does
            // not prove the stored content.
            if (!AddressCalculator.WriteBlocks(33, 1, originalDirtyBytes, this._deviceNfcId))
            {
                return new CommunicationResult(ResultValue.CommunicationError);
            }

            if (!AddressCalculator.ReadBlocks(33, 1, out byte[] readDirtyBytes, this._deviceNfcId))
            {
                return new CommunicationResult(ResultValue.CommunicationError);
            }

            if (readDirtyBytes.SequenceEqual(originalDirtyBytes))
            {
                return new CommunicationResult(ResultValue.Success, originalDirtyBytes);
            }

            // On a mismatch, the read-back bytes replace the in-memory copy, so the structure
            // reflects the device. The error result carries those bytes.
            this.NfcDataStructure.MultiOneDirtyBytes = readDirtyBytes;
            return new CommunicationResult(ResultValue.CommunicationError, readDirtyBytes);
        }

        /// <summary>
        /// Wrapper function for setting or unsetting the multi one dirty bits regarding the function inputs
        /// </summary>
        /// <param name="dirtyBitIndices">The indices of the dirty bits to set</param>
        /// <param name="valueToSet">Whether to set or unset the dirty bits</param>
        private void SetMultiOneDirtyBits(IEnumerable<int> dirtyBitIndices, bool valueToSet)
        {
            // BitArray takes bit 0 from the low bit of the first byte. Reversing first makes index
            // 0 the low bit of the last byte. For example, with four bytes, index 8 is bit 0 of
            // byte 2.
            BitArray bitArray = new BitArray(this.NfcDataStructure.MultiOneDirtyBytes.Reverse().ToArray());

            foreach (int index in dirtyBitIndices)
            {
                // An index at or beyond the bit count makes BitArray.Set throw. The last index is
                // the lock bit, which SetLockBits recomputes afterwards.
                bitArray.Set(index, valueToSet);
            }

            bitArray.CopyTo(this.NfcDataStructure.MultiOneDirtyBytes, 0);
            // Reversing again restores the original byte order after CopyTo wrote into the
            // existing array.
            this.NfcDataStructure.MultiOneDirtyBytes = this.NfcDataStructure.MultiOneDirtyBytes.Reverse().ToArray();
        }

        /// <summary>
        /// Wrapper function for setting or unsetting all the multi one dirty bits
        /// </summary>
        /// <param name="valueToSet">Whether to set or unset the dirty bits</param>
        private void SetMultiOneDirtyBits(bool valueToSet)
        {
            BitArray bitArray = new BitArray(this.NfcDataStructure.MultiOneDirtyBytes.Reverse().ToArray());

            // SetAll also writes the lock bit, so SetLockBits must follow for it to match the
            // parity again.
            bitArray.SetAll(valueToSet);
            bitArray.CopyTo(this.NfcDataStructure.MultiOneDirtyBytes, 0);
            this.NfcDataStructure.MultiOneDirtyBytes = this.NfcDataStructure.MultiOneDirtyBytes.Reverse().ToArray();
        }

        /// <summary>
        /// Sets the lockbits regarding the number of dirty bits in the MultiOne dirty bits
        /// </summary>
        private void SetLockBits()
        {
            // byte array copy needed for checking the lock bits validity:
            // First lockbit has to be set from the left (MSB vs. LSB) and
            // the second lockbit has to be set from the right (MSB vs. LSB)
            BitArray bitArray = new BitArray(this.NfcDataStructure.MultiOneDirtyBytes.Reverse().ToArray());
            // The last bit, the top bit of byte 0, is the lock bit and is left out of the count.
            // For example, with four bytes, 5 of the 31 data bits set gives an odd count and a
            // lock bit of 1.
            int count = 0;
            for (int i = 0; i < bitArray.Length - 1; i++)
            {
                if (bitArray.Get(i))
                {
                    ++count;
                }
            }

            bool lockBit1 = count % 2 == 1;
            bitArray.Set(bitArray.Length - 1, lockBit1);
            bitArray.CopyTo(this.NfcDataStructure.MultiOneDirtyBytes, 0);
            this.NfcDataStructure.MultiOneDirtyBytes = this.NfcDataStructure.MultiOneDirtyBytes.Reverse().ToArray();
        }

        /// <summary>
        /// Checks the validity of the lockbits
        /// </summary>
        /// <returns>Whether all the dirty bits are set and whether the lockbit matches the number of set bits</returns>
        private Tuple<bool, bool> CheckMultioneValueAndLockbits()
        {
            // byte array copy needed for checking the lock bits validity:
            // First lockbit has to be set from the left (MSB vs. LSB) and
            // the second lockbit has to be set from the right (MSB vs. LSB)
            BitArray bitArray = new BitArray(this.NfcDataStructure.MultiOneDirtyBytes.Reverse().ToArray());
            // Same bit order as SetLockBits. When all 31 data bits are set the count is odd, so a
            // valid lock bit is 1 and all 32 bits are set.
            int i = 0;
            for (int j = 0; j < bitArray.Length - 1; j++)
            {
                if (bitArray.Get(j))
                {
                    ++i;
                }
            }

            bool lockBit1Condition = i % 2 == 1;
            bool lockBit2Condition = bitArray.Get(bitArray.Length - 1);
            return new Tuple<bool, bool>(i.Equals(bitArray.Length - 1), lockBit1Condition.Equals(lockBit2Condition));
        }

        /// <summary>
        /// Gets the identifiers of all the memory banks of the data structure
        /// </summary>
        /// <returns>The identifiers of all memory banks</returns>
        private List<ushort> GetNextWritableMemoryBankIds()
        {
            // Returns a new list of every bank identifier in the layout.
            return this.NfcDataStructure.MemoryBankIds;
        }

        private List<ushort> GetInvalidForTheDevice(byte[] dirtyBytes)
        {
            // Collects the indices of clear data bits, leaving out the lock bit.
            BitArray bitArray = new BitArray(dirtyBytes.Reverse().ToArray());
            int i = 0;
            List<int> answer = new List<int>();
            for (; i < bitArray.Length - 1; i++)
            {
                if (bitArray.Get(i))
                {
                    continue;
                }

                answer.Add(i);
            }

            return this.GetMemoryBankIds(answer);
        }

        /// <summary>
        /// Gets the memory bank ids by a list of memory bank indices
        /// </summary>
        /// <param name="indices">The memory bank indices for which to retrieve the identifiers</param>
        /// <returns>The identifiers of the requested memory banks</returns>
        private List<ushort> GetMemoryBankIds(IEnumerable<int> indices)
        {
            var memoryBankIds = new List<ushort>();

            foreach (int index in indices)
            {
                // Matches by DirtyBitIndex; indices that no bank owns are dropped.
                if (this.NfcDataStructure.TryGetMemoryBankId(index, out ushort memoryBankId))
                {
                    memoryBankIds.Add(memoryBankId);
                }
            }

            return memoryBankIds;
        }
    }
}
