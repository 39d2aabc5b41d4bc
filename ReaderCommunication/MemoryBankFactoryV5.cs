/*
 * Extends the V4 parser with a 19-byte entry stride, two-byte ids for a few high-byte values, and
 * a step that rebuilds the response when the layout exceeds a given entry limit. The V4
 * layout-count parsing is kept, so LimitSectors and ParseMemoryBanks both depend on it having run.
 */
using System.Collections.Generic;
using System.Linq;
using ReaderCommunication;

internal class MemoryBankFactoryV5 : MemoryBankFactoryV4
{
	internal MemoryBankFactoryV5()
	{
		NewDataStructure = 13;
		MaxAllowedMemoryBanks = 19;
	}

	protected override void CreateDataStructure()
	{
		nfcDataStructure = new NfcDataStructureV5();
	}

	protected override void ParseMemoryBanks(byte[] receivedData)
	{
		int dirtyBitIndex = 0;
		((NfcDataStructureV5)nfcDataStructure).DeviceDirtyBytes = new byte[4]
		{
			receivedData[4],
			receivedData[SUBMEMORYBANKID_OFFSET_V5],
			receivedData[15],
			receivedData[19]
		};
		for (int index = 0; index < nfcDataStructure.MemoryLayoutCount; index++)
		{
			MemoryBank memoryBank = new MemoryBank
			{
				IndexInLayout = index
			};
			ushort memoryBankId;
			byte highByte = receivedData[index * 19 + 21];
			// For high bytes 28 and 29, the low byte at entry offset 30 completes the id; for
			// example, 28 and 5 give 7173. Any other high byte gives an id with a zero low byte,
			// so 2 gives 512.
			if (highByte < 28 || highByte > 29)
			{
				memoryBankId = (ushort)(highByte << 8);
			}
			else
			{
				byte lowByte = receivedData[index * 19 + 30];
				memoryBankId = (ushort)((highByte << 8) + lowByte);
			}
			memoryBank.MemorybankProperties = receivedData[index * 19 + 22];
			memoryBank.MemoryAddressInLayout = (receivedData[index * 19 + 24] << 8) + receivedData[index * 19 + 25];
			memoryBank.MemoryBankMajorVersion = receivedData[index * 19 + 26];
			memoryBank.MemoryBankMinorVersion = receivedData[index * 19 + 27];
			byte? memorybankProperties = memoryBank.MemorybankProperties;
			if ((memorybankProperties & 1) == 1)
			{
				memoryBank.DirtyBitIndex = dirtyBitIndex;
				dirtyBitIndex++;
			}
			if (memoryBankId != 13)
			{
				nfcDataStructure.AddMemoryBank(memoryBankId, memoryBank);
			}
		}
	}

	protected override byte[] LimitSectors(byte[] receivedData, int maxNumberOfSector1Mbs)
	{
		// Above the limit, the result is the first 31 bytes followed by every byte from index 17
		// on, so a 100-byte array becomes 31 + 83 = 114 bytes. Otherwise the same array is
		// returned.
		if (nfcDataStructure.MemoryLayoutCount > maxNumberOfSector1Mbs)
		{
			IEnumerable<byte> source = receivedData.Take(31);
			IEnumerable<byte> second = receivedData.Skip(17);
			return source.Concat(second).ToArray();
		}
		return receivedData;
	}

	protected override NfcMemoryBankHandler CreateMemoryBankHandler(IDriverNFCId deviceNfcId)
	{
		return new NfcMemoryBankHandlerV5(deviceNfcId, (NfcDataStructureV5)nfcDataStructure);
	}
}
