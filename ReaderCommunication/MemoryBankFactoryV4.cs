/*
 * Parses a layout in which each 15-byte entry carries a properties byte. Dirty-bit slots go only
 * to banks that flag them, and the filled structure is handed to NfcMemoryBankHandlerV4.
 */
using ReaderCommunication;

internal class MemoryBankFactoryV4 : MemoryBankFactoryV3
{
	internal MemoryBankFactoryV4()
	{
		NewDataStructure = 13;
	}

	protected override void CreateDataStructure()
	{
		nfcDataStructure = new NfcDataStructureV4();
	}

	protected override void ParseSizeFields(byte[] receivedData)
	{
		// Only the layout count is read here; this override does not set MemoryBankCount.
		nfcDataStructure.MemoryLayoutCount = receivedData[3];
	}

	protected override void ParseMemoryBanks(byte[] receivedData)
	{
		int dirtyBitIndex = 0;
		((NfcDataStructureV4)nfcDataStructure).DeviceDirtyBytes = new byte[4]
		{
			receivedData[4],
			receivedData[16],
			receivedData[15],
			receivedData[19]
		};
		for (int index = 0; index < nfcDataStructure.MemoryLayoutCount; index++)
		{
			MemoryBank memoryBank = new MemoryBank();
			ushort memoryBankId = (ushort)(receivedData[index * 15 + 21] << 8);
			memoryBank.MemoryAddressInLayout = (receivedData[index * 15 + 24] << 8) + receivedData[index * 15 + 25];
			memoryBank.MemoryBankMajorVersion = receivedData[index * 15 + 26];
			memoryBank.MemoryBankMinorVersion = receivedData[index * 15 + 27];
			memoryBank.MemorybankProperties = receivedData[index * 15 + 22];
			memoryBank.IndexInLayout = index;
			byte? memorybankProperties = memoryBank.MemorybankProperties;
			// Banks with bit 0 of the properties byte set get consecutive dirty-bit indices. For
			// example, properties 0x01, 0x00, 0x03 give 0, none, then 1, while IndexInLayout still
			// counts every entry.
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

	protected override NfcMemoryBankHandler CreateMemoryBankHandler(IDriverNFCId deviceNfcId)
	{
		return new NfcMemoryBankHandlerV4(deviceNfcId, (NfcDataStructureV4)nfcDataStructure);
	}
}
